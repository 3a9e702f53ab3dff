namespace FWUpdater.Tests
{
  using System.Threading;
  using Xunit;

  public class ConnectTests
  {
    [Fact]
    public void SelectingThePortShowsItsDevice()
    {
      using (DeviceStandIn device = new DeviceStandIn())
      using (UpdaterWindow window = new UpdaterWindow())
      {
        // Waits until the port box shows text, so the selection below does not race the window's
        // first fill of the list.
        window.WaitFor(() => window.Text("cbo_serialPortListBox") != "", 10);
        window.SelectPort(device.Port);
        Assert.Equal(device.Port, window.Text("cbo_serialPortListBox"));
        Assert.Equal("Description: USB Serial Device", window.Text("lbl_Description"));
        // Manufacturer and identifiers differ from what StartTests.FileEntity files (Maker, VID
        // 0403), so these must come from the selected port's own entry.
        Assert.Equal("Manufacturer: Device stand-in", window.Text("lbl_Manufacturer"));
        Assert.Equal("Vendor Identifier: 1209", window.Text("lbl_VendorID"));
        Assert.Equal("Product Identifier: 0001", window.Text("lbl_ProductID"));
      }
    }

    [Fact]
    public void ConnectShowsVersionsBundleAndInstallationNumberFromTheBib()
    {
      // Every option is handed quoted to Device.exe; serial and installation number are set here
      // so both can be checked in the window.
      using (DeviceStandIn device = new DeviceStandIn("--serial", "SN760001", "--installation", "BIB-76"))
      using (UpdaterWindow window = new UpdaterWindow())
      {
        window.Connect(device.Port);
        // Waits on the installation number, then checks the other labels, which are expected to be
        // in place by then.
        window.WaitFor(() => window.Text("lbl_installationNoValue") == "BIB-76", 20);
        Assert.True(window.Visible("pan_FWUpdatePage"));
        Assert.Equal("Connected with SN760001", window.Status);
        Assert.Equal("02.00.00", window.Text("lbl_curHwVersionValue"));
        Assert.Equal("Bundle version:", window.Text("lbl_curFwVersionLabel"));
        Assert.Equal("03.01.00", window.Text("lbl_curFwVersionValue"));
        Assert.Empty(window.Messages);
      }
    }

    [Fact]
    public void ConnectToA75ReadsTheInstallationNumberFromItsFileSystem()
    {
      // An empty --bundle together with --fw makes the label switch to 'FW version:' and show that
      // FW version.
      using (DeviceStandIn device = new DeviceStandIn("--serial", "SN750001", "--bundle", "", "--fw", "02.01.00", "--installation", "FS-75"))
      using (UpdaterWindow window = new UpdaterWindow())
      {
        window.Connect(device.Port);
        window.WaitFor(() => window.Text("lbl_installationNoValue") == "FS-75", 20);
        Assert.Equal("Connected with SN750001", window.Status);
        Assert.Equal("FW version:", window.Text("lbl_curFwVersionLabel"));
        Assert.Equal("02.01.00", window.Text("lbl_curFwVersionValue"));
      }
    }

    [Fact]
    public void A6xDeviceTakesTheShortPath()
    {
      using (DeviceStandIn device = new DeviceStandIn("--serial", "SN640001"))
      using (UpdaterWindow window = new UpdaterWindow())
      {
        window.Connect(device.Port);
        window.WaitFor(() => window.Visible("pan_FWUpdatePage"), 20);
        Assert.Equal("Connected with SN640001", window.Status);
        Assert.Equal("01.05.00", window.Text("lbl_curFwVersionValue"));
        // Both installation labels stay hidden for an SN64 device.
        Assert.False(window.Visible("lbl_installationNoLabel"));
        Assert.False(window.Visible("lbl_installationNoValue"));
      }
    }

    [Fact]
    public void NackAsksForTheNextAssociateVersion()
    {
      using (DeviceStandIn device = new DeviceStandIn("--next-associate-version"))
      using (UpdaterWindow window = new UpdaterWindow())
      {
        window.Connect(device.Port);
        window.WaitForStatus("Connected with SN760001", 20);
        device.WaitForLine("associated (cmdVersion 2)", 1);
      }
    }

    [Fact]
    public void RefusedSyncSetsTheInitialCounter()
    {
      using (DeviceStandIn device = new DeviceStandIn("--refuse-sync"))
      using (UpdaterWindow window = new UpdaterWindow())
      {
        window.Connect(device.Port);
        window.WaitFor(() => window.Text("lbl_installationNoValue") == "4711-0815", 20);
        device.WaitForLine("connected, initial counter set", 1);
        Assert.Equal("Connected with SN760001", window.Status);
      }
    }

    [Fact]
    public void ADeviceThatNeverAnswersTimesOutAfterThreeRetries()
    {
      using (DeviceStandIn device = new DeviceStandIn())
      using (UpdaterWindow window = new UpdaterWindow())
      {
        // Sends SIGSTOP before connecting, so no frame is answered until the CONT below.
        device.Hang(true);
        window.Connect(device.Port);
        window.WaitFor(() => window.Messages.Contains("Communication time out"), 30);
        window.WaitForStatus("Communication time out, please reconnect device", 5);
        device.Hang(false);
        window.WaitFor(() => device.Count("associated") >= 4, 10);
        // Waits one more second so that a late fifth attempt would be counted and fail the assert.
        Thread.Sleep(1000);
        Assert.Equal(4, device.Count("associated"));
      }
    }

    [Fact]
    public void DisconnectClosesThePortAndConnectWorksAgain()
    {
      using (DeviceStandIn device = new DeviceStandIn())
      using (UpdaterWindow window = new UpdaterWindow())
      {
        window.Connect(device.Port);
        window.WaitFor(() => window.Text("lbl_installationNoValue") == "4711-0815", 20);
        window.Click("btn_Disconnect");
        Assert.True(window.Visible("pan_StartPage"));
        Assert.Equal("Disconnected", window.Status);
        // Reads the window's private commHandler field to prove that disconnecting dropped the
        // session key.
        Assert.False(window.Field<Comm>("commHandler").sessionKeyValid());
        // Connect again without selecting a port, so the same port must still be selected.
        window.Click("btn_Connect");
        window.WaitFor(() => window.Visible("pan_FWUpdatePage"), 20);
        Assert.Equal("Connected with SN760001", window.Status);
      }
    }
  }
}
