/*
 * starts the updater's main window on its own STA thread, where Application.Run drives its message
 * loop, plus a background watcher thread that polls the open forms. every reach into the window
 * reflects over private fields of MainWindow, and the members that touch controls run through
 * Invoke on the UI thread. status texts are added on the UI thread and message box texts on the
 * watcher, and readers get copies. Dispose closes the port, stops the timers and closes the
 * window, then sets the flag that ends the watcher loop
 */
namespace FWUpdater.Tests
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using System.Threading;
  using System.Windows.Forms;

  /// <summary>
  /// the updater's main window on a UI thread of its own, as Program runs it; reaches its
  /// controls and handlers as the program does, records every status text, and closes and
  /// records every message box (and answers the file dialog) that a flow opens
  /// </summary>
  internal sealed class UpdaterWindow : IDisposable
  {
    /// <summary>
    /// selects private instance fields, used on both MainWindow and FileDialog
    /// </summary>
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
    private readonly List<string> statuses = new List<string>();
    private readonly List<string> messages = new List<string>();
    private readonly Thread watcher;
    private MainWindow window;
    /// <summary>
    /// volatile so the watcher thread sees the value Dispose sets rather than a cached one
    /// </summary>
    private volatile bool disposed;

    public UpdaterWindow()
    {
      // set by the window's Shown event, so the constructor returns only once the window is up and
      // Invoke can reach it
      ManualResetEventSlim shown = new ManualResetEventSlim();
      Thread ui = new Thread(() =>
      {
        this.window = new MainWindow();
        // the first text is stored before the handler is attached, so the opening status is in the
        // list too
        ToolStripStatusLabel status = this.Field<ToolStripStatusLabel>("statusLabel");
        this.statuses.Add(status.Text);
        status.TextChanged += (sender, e) => this.Record(this.statuses, status.Text);
        this.window.Shown += (sender, e) => shown.Set();
        Application.Run(this.window);
      });
      // forms and file dialogs need a single-threaded apartment; background threads do not keep
      // the test process alive
      ui.SetApartmentState(ApartmentState.STA);
      ui.IsBackground = true;
      ui.Start();
      this.watcher = new Thread(this.AnswerDialogs);
      this.watcher.IsBackground = true;
      this.watcher.Start();
      if (!shown.Wait(TimeSpan.FromSeconds(30)))
      {
        throw new TimeoutException("the window did not open");
      }
    }

    /// <summary>
    /// the file the next file dialog picks; null cancels it
    /// </summary>
    public string FileToPick { get; set; }

    public string Status
    {
      get { return this.Ui(() => this.Field<ToolStripStatusLabel>("statusLabel").Text); }
    }

    public List<string> Statuses
    {
      get { return this.Snapshot(this.statuses); }
    }

    public List<string> Messages
    {
      get { return this.Snapshot(this.messages); }
    }

    public T Field<T>(string name)
    {
      return (T)typeof(MainWindow).GetField(name, Private).GetValue(this.window);
    }

    public T Ui<T>(Func<T> read)
    {
      // Invoke returns object, so the result is cast back to T
      return (T)this.window.Invoke(read);
    }

    public string Text(string control)
    {
      // trailing NUL characters are trimmed so the text compares equal to a plain string
      return this.Ui(() => this.Field<Control>(control).Text.TrimEnd('\0'));
    }

    public bool Visible(string control)
    {
      return this.Ui(() => this.Field<Control>(control).Visible);
    }

    public void Click(string button)
    {
      this.window.Invoke(new Action(() =>
      {
        object item = this.Field<object>(button);
        // anything that is neither a ToolStripItem nor a Button fails the cast
        if (item is ToolStripItem)
        {
          ((ToolStripItem)item).PerformClick();
        }
        else
        {
          ((Button)item).PerformClick();
        }
      }));
    }

    public void SelectPort(string port)
    {
      this.window.Invoke(new Action(() =>
      {
        ComboBox ports = this.Field<ComboBox>("cbo_serialPortListBox");
        // IndexOf gives -1 for a missing port, which clears the selection; Connect waits for the
        // port first
        ports.SelectedIndex = ports.Items.IndexOf(port);
      }));
    }

    public void Connect(string port)
    {
      // the port list can fill after the window opens, so this polls for up to 10 seconds
      this.WaitFor(() => this.Ui(() => this.Field<ComboBox>("cbo_serialPortListBox").Items.Contains(port)), 10);
      this.SelectPort(port);
      this.Click("btn_Connect");
    }

    /// <summary>
    /// waits until the condition holds
    /// </summary>
    public void WaitFor(Func<bool> condition, int seconds)
    {
      // with 10 seconds and a 100 ms sleep the condition is tried about 100 times; the timeout
      // text carries both lists
      DateTime end = DateTime.Now.AddSeconds(seconds);
      while (!condition())
      {
        if (DateTime.Now > end)
        {
          throw new TimeoutException("statuses: " + string.Join(" | ", this.Statuses) + "; messages: " + string.Join(" | ", this.Messages));
        }
        Thread.Sleep(100);
      }
    }

    public void WaitForStatus(string status, int seconds)
    {
      // any status recorded since the window opened counts, not only the current one
      this.WaitFor(() => this.Statuses.Contains(status), seconds);
    }

    public void Dispose()
    {
      this.window.Invoke(new Action(() => this.Field<Comm>("commHandler").CloseUsbPort()));
      Thread.Sleep(500);
      this.window.Invoke(new Action(() =>
      {
        foreach (string timer in new[] { "refreshUsbPortTimer", "restartTimer", "fwUpdateTimer" })
        {
          this.Field<System.Timers.Timer>(timer).Stop();
        }
        this.window.Close();
      }));
      // set only after the close is invoked, so the watcher still answers dialogs raised while
      // closing
      this.disposed = true;
    }

    private void AnswerDialogs()
    {
      HashSet<Form> answered = new HashSet<Form>();
      while (!this.disposed)
      {
        Form[] forms;
        try
        {
          forms = Application.OpenForms.Cast<Form>().ToArray();
        }
        catch (InvalidOperationException)
        {
          // continue skips the sleep, so a copy that fails is retried at once
          continue;
        }
        // && short-circuits, so a hidden form is not added to answered and is picked up on a later
        // pass once visible; Add returning false keeps each form to one answer
        foreach (Form form in forms.Where(f => f != this.window && f.IsHandleCreated && f.Visible && answered.Add(f)))
        {
          this.Answer(form);
        }
        Thread.Sleep(50);
      }
    }

    private void Answer(Form form)
    {
      // a form is taken as a message box if it has a private msgbox_text field, or as a file
      // dialog if its private owner field holds a FileDialog
      FieldInfo text = form.GetType().GetField("msgbox_text", Private);
      FieldInfo owner = form.GetType().GetField("owner", Private);
      if (text != null)
      {
        this.Record(this.messages, (string)text.GetValue(form));
        // BeginInvoke posts the close to the form's thread without blocking the watcher
        form.BeginInvoke(new Action(form.Close));
      }
      else if (owner != null && owner.GetValue(form) is FileDialog)
      {
        FileDialog dialog = (FileDialog)owner.GetValue(form);
        // read now, so a later change to FileToPick does not affect this dialog
        string file = this.FileToPick;
        form.BeginInvoke(new Action(() =>
        {
          if (file == null)
          {
            Inner<Button>(dialog, "cancelButton").PerformClick();
          }
          else
          {
            Inner<ComboBox>(dialog, "fileNameComboBox").Text = file;
            Inner<Button>(dialog, "openSaveButton").PerformClick();
          }
        }));
      }
    }

    private static T Inner<T>(object owner, string name)
    {
      return (T)typeof(FileDialog).GetField(name, Private).GetValue(owner);
    }

    private void Record(List<string> list, string text)
    {
      lock (list)
      {
        list.Add(text);
      }
    }

    private List<string> Snapshot(List<string> list)
    {
      lock (list)
      {
        // returns a copy made under the lock, so callers can iterate while the threads keep adding
        return list.ToList();
      }
    }
  }
}
