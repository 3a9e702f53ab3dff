namespace FWUpdater.Tests
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Threading;

  /// <summary>
  /// the device stand-in (stubs/Device) as a process of its own, started as the README starts it
  /// </summary>
  internal sealed class DeviceStandIn : IDisposable
  {
    private readonly Process process;
    private readonly List<string> output = new List<string>();

    public DeviceStandIn(params string[] options)
    {
      string device = Path.Combine(Path.GetDirectoryName(typeof(DeviceStandIn).Assembly.Location), "Device.exe");
      ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + device + "\" " + string.Join(" ", options.Select(o => "\"" + o + "\"")));
      start.UseShellExecute = false;
      start.RedirectStandardOutput = true;
      this.process = Process.Start(start);
      this.process.OutputDataReceived += (sender, e) =>
      {
        lock (this.output)
        {
          this.output.Add(e.Data);
        }
      };
      this.process.BeginOutputReadLine();
      this.Port = Regex.Match(this.WaitForLine(" on /dev/", 20), "/dev/\\S+").Value;
    }

    public string Port { get; private set; }

    /// <summary>
    /// waits for the first printed line that holds text and returns it
    /// </summary>
    public string WaitForLine(string text, int seconds)
    {
      DateTime end = DateTime.Now.AddSeconds(seconds);
      while (this.Count(text) == 0)
      {
        if (DateTime.Now > end)
        {
          throw new TimeoutException("the device did not print " + text + "; it printed: " + string.Join(" | ", this.output));
        }
        Thread.Sleep(100);
      }
      lock (this.output)
      {
        return this.output.First(line => line != null && line.Contains(text));
      }
    }

    /// <summary>
    /// how many printed lines hold text
    /// </summary>
    public int Count(string text)
    {
      lock (this.output)
      {
        return this.output.Count(line => line != null && line.Contains(text));
      }
    }

    /// <summary>
    /// stops (true) or continues the process, as a device that hangs
    /// </summary>
    public void Hang(bool hang)
    {
      this.Signal(hang ? "STOP" : "CONT");
    }

    public void Dispose()
    {
      this.Signal("CONT");
      this.Signal("TERM");
      if (!this.process.WaitForExit(10000))
      {
        this.process.Kill();
      }
    }

    private void Signal(string signal)
    {
      Process.Start("kill", "-" + signal + " " + this.process.Id).WaitForExit();
    }
  }
}
