namespace FWUpdater
{
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// Entry point of the updater
  /// </summary>
  internal static class Program
  {
    [STAThread]
    private static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new MainWindow());
    }
  }
}
