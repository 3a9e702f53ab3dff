/*
 * Turns off parallel runs for the whole test assembly, because tests share the Win32_PnPEntity
 * entry and fixed temp files. Checks that the window opens on its start page listing the port from
 * that entry, and provides FileEntity to the other tests.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FWUpdater.Tests
{
  using System.IO;
  using System.Linq;
  using System.Windows.Forms;
  using Xunit;

  public class StartTests
  {
    [Fact]
    public void OpensOnTheStartPageWithThePortsThatWmiLists()
    {
      string entry = FileEntity("COM7");
      try
      {
        using (UpdaterWindow window = new UpdaterWindow())
        {
          Assert.True(window.Visible("pan_StartPage"));
          Assert.Equal(new[] { "COM7" }, window.Ui(() => window.Field<ComboBox>("cbo_serialPortListBox").Items.Cast<string>().ToArray()));
          // 0403 is the VID in the PNPDeviceID line FileEntity writes.
          Assert.Equal("Vendor Identifier: 0403", window.Text("lbl_VendorID"));
          Assert.Equal("Disconnected", window.Status);
          Assert.Empty(window.Messages);
        }
      }
      finally
      {
        File.Delete(entry);
      }
    }

    /// <summary>
    /// files a serial port for the WMI stand-in
    /// </summary>
    internal static string FileEntity(string port)
    {
      string folder = Path.Combine(Path.GetTempPath(), "Win32_PnPEntity");
      Directory.CreateDirectory(folder);
      // The file name is fixed, so each call replaces the previous entry and only one port is ever
      // filed this way.
      string entry = Path.Combine(folder, "test-entity");
      File.WriteAllLines(entry, new[]
      {
        "Name=USB Serial Device (" + port + ")",
        "PNPDeviceID=USB\\VID_0403&PID_6001\\A100",
        "Description=USB Serial Device",
        "Manufacturer=Maker",
      });
      return entry;
    }
  }
}
