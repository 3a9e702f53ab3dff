namespace FWUpdater.Tests
{
  using System;
  using System.Linq;
  using System.Text;
  using System.Windows.Forms;
  using Xunit;

  public class NetworkTests
  {
    [Fact]
    public void NetworkSettingsAreWrittenAndReadBackAfterTheReboot()
    {
      using (DeviceStandIn device = new DeviceStandIn("--serial", "SN740001"))
      using (UpdaterWindow window = new UpdaterWindow())
      {
        window.Connect(device.Port);
        // This text and the hidden file button below show FW update is off for this serial.
        window.WaitFor(() => window.Text("lbl_fileLabel") == "FW update on this device is not supported", 20);
        Assert.False(window.Visible("btn_fileSelect"));
        window.Click("btn_nwkSetting");
        Assert.True(window.Visible("pan_IpSettingPage"));
        Assert.True(window.Ui(() => window.Field<RadioButton>("radioButton_dhcp").Checked));
        Assert.False(window.Visible("textBox_ipAdr"));

        // Controls are set through window.Ui, as every access to them in these tests is.
        window.Ui(() => window.Field<RadioButton>("radioButton_fixIp").Checked = true);
        Assert.True(window.Visible("textBox_ipAdr"));
        window.Ui(() => window.Field<TextBox>("textBox_ipAdr").Text = "127.0.0.2");
        window.Ui(() => window.Field<TextBox>("textBox_subnetmask").Text = "255.0.0.0");
        window.Ui(() => window.Field<TextBox>("textBox_gateway").Text = "127.0.0.1");
        // The counts in Apply include earlier runs, so this first apply expects 1 and the DHCP
        // apply expects 2.
        Apply(window, device, 1);
        // Each address is written as a 16-byte zero-padded ASCII field, formatted as Hex shows.
        device.WaitForLine("file DeviceConfigDir/netIPv4IP.bin written: " + Hex("127.0.0.2"), 1);
        device.WaitForLine("file DeviceConfigDir/netIPv4Netmask.bin written: " + Hex("255.0.0.0"), 1);
        device.WaitForLine("file DeviceConfigDir/netIPv4Gateway.bin written: " + Hex("127.0.0.1"), 1);
        device.WaitForLine("file DeviceConfigDir/netConfig.bin written: 01", 1);

        // Apply ends on the start page, so the window connects again and opens the settings page
        // to show what the device read back.
        Reconnect(window);
        Assert.True(window.Ui(() => window.Field<RadioButton>("radioButton_fixIp").Checked));
        Assert.Equal("127.0.0.2", window.Text("textBox_ipAdr"));
        Assert.Equal("255.0.0.0", window.Text("textBox_subnetmask"));
        Assert.Equal("127.0.0.1", window.Text("textBox_gateway"));

        window.Ui(() => window.Field<RadioButton>("radioButton_dhcp").Checked = true);
        // The gateway box hides, like the IP box at 679, once DHCP is chosen.
        Assert.False(window.Visible("textBox_gateway"));
        Apply(window, device, 2);
        device.WaitForLine("file DeviceConfigDir/netConfig.bin written: 00", 1);
        Reconnect(window);
        Assert.True(window.Ui(() => window.Field<RadioButton>("radioButton_dhcp").Checked));

        // Returns to the update page, which still refuses FW update.
        window.Click("btn_update");
        Assert.True(window.Visible("pan_FWUpdatePage"));
        Assert.Equal("FW update on this device is not supported", window.Text("lbl_fileLabel"));
      }
    }

    [Fact]
    public void AboutShowsTheProgramsNameAndVersion()
    {
      using (UpdaterWindow window = new UpdaterWindow())
      {
        window.Click("btn_About");
        // Single asserts that About raised exactly one message.
        string about = window.Messages.Single();
        Assert.StartsWith("Access Component Updater from ", about);
        Assert.EndsWith("\nVersion: 02.02", about);
      }
    }

    private static void Apply(UpdaterWindow window, DeviceStandIn device, int times)
    {
      window.Click("btn_applyNwkSetting");
      // Messages and statuses keep earlier entries, so each count is waited on until it equals
      // times.
      window.WaitFor(() => window.Messages.Count(m => m == "Device will reboot, please connect again") == times, 20);
      window.WaitFor(() => window.Statuses.Count(s => s == "IP setting succeeded!") == times, 5);
      Assert.Equal("IP setting succeeded!", window.Status);
      Assert.True(window.Visible("pan_StartPage"));
      Assert.Equal(times, device.Count("rebooted"));
    }

    private static void Reconnect(UpdaterWindow window)
    {
      window.Click("btn_Connect");
      window.WaitFor(() => window.Visible("pan_FWUpdatePage") && window.Text("lbl_installationNoValue") == "4711-0815", 20);
      window.Click("btn_nwkSetting");
    }

    private static string Hex(string text)
    {
      byte[] field = new byte[16];
      Encoding.ASCII.GetBytes(text).CopyTo(field, 0);
      return BitConverter.ToString(field);
    }
  }
}
