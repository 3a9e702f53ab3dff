namespace FWUpdater.Tests
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using Xunit;

  public class UpdateTests
  {
    private const string Connected76 = "Connected with SN760001";

    [Fact]
    public void FileSelectChecksTheImageAndShowsItsNewVersion()
    {
      string image = Images.Save(Images.WithCrc(Images.F1Body(0x46, "01.00.00", "01.00.00", 64, "01.06.00", Images.Fw(128), "01.01.00", new byte[0])), "select");
      using (DeviceStandIn device = new DeviceStandIn("--bundle", ""))
      using (UpdaterWindow window = Connect(device, Connected76))
      {
        window.FileToPick = image;
        window.Click("btn_fileSelect");
        Assert.Equal("01.06.00", window.Text("lbl_newFwVersionValue"));
        Assert.Equal("Update image valid", window.Status);
        Assert.EndsWith("select.img", window.Text("lbl_fileLabel"));

        // Picking nothing must reset label and status and raise exactly one message.
        window.FileToPick = null;
        window.Click("btn_fileSelect");
        Assert.Equal("Please select a file", window.Text("lbl_fileLabel"));
        Assert.Equal("Please select a file", window.Status);
        Assert.Equal(new[] { "Please select a file" }, window.Messages);
      }
    }

    [Fact]
    public void PlainF0UpdateOnA6xDevice()
    {
      byte[] fw = Images.Fw(500);
      string image = Images.Save(Images.F0(Images.F0Body(0x01, "01.60.00", fw, 0x08004000, 64)), "f0");
      using (DeviceStandIn device = new DeviceStandIn("--serial", "SN640001", "--fw", "01.50.00"))
      using (UpdaterWindow window = Connect(device, "Connected with SN640001"))
      {
        Update(window, image);
        window.WaitForStatus("FW Update succeeded", 30);
        device.WaitForLine(string.Format("plain FW received: 500 bytes, CRC16 0x{0:X4}", Images.Crc16(fw)), 1);
        // A second 'Connected' status comes from connecting again after the update; statuses keep
        // history, so the count is used.
        window.WaitFor(() => window.Statuses.Count(s => s == "Connected with SN640001") == 2, 20);
        Assert.Empty(window.Messages);
      }
    }

    [Fact]
    public void EncryptedF1UpdateWithBibRecords()
    {
      byte[] fw = Images.Fw(256);
      // Record 0x0707's data later shows as the installation number.
      byte[] records = Images.BibRecord(0x1234, new byte[] { 1, 2, 3 }).Concat(Images.BibRecord(0x0707, Encoding.ASCII.GetBytes("NEW-0707"))).ToArray();
      string image = Images.Save(Images.WithCrc(Images.F1Body(0x46, "01.00.00", "01.00.00", 64, "01.06.00", fw, "01.01.00", records)), "f1");
      using (DeviceStandIn device = new DeviceStandIn("--bundle", ""))
      using (UpdaterWindow window = Connect(device, Connected76))
      {
        Update(window, image);
        window.WaitForStatus("FW Update succeeded", 40);
        device.WaitForLine(string.Format("encrypted FW received: 256 bytes, CRC16 0x{0:X4}, version 01.06.00", Images.Crc16(fw)), 1);
        device.WaitForLine("BIB record 0x1234: 01-02-03", 1);
        device.WaitForLine("BIB update 01.01.00 received", 1);
        window.WaitFor(() => window.Text("lbl_installationNoValue") == "NEW-0707", 20);
        Assert.Equal("01.06.00", window.Text("lbl_curFwVersionValue"));
        Assert.Empty(window.Messages);
      }
    }

    [Fact]
    public void EncryptedF1UpdateWithoutBibSectionLeavesTheBibAlone()
    {
      byte[] body = Images.F1Body(0x46, "01.00.00", "01.00.00", 64, "01.06.00", Images.Fw(128), "01.01.00", new byte[0]);
      // Drops the last 20 bytes, the empty BIB section, before adding a new CRC, so the image ends
      // right after the FW.
      string image = Images.Save(Images.WithCrc(body.Take(body.Length - 20).ToArray()), "f1-nobib");
      using (DeviceStandIn device = new DeviceStandIn("--bundle", ""))
      using (UpdaterWindow window = Connect(device, Connected76))
      {
        Update(window, image);
        window.WaitForStatus("FW Update succeeded", 40);
        window.WaitFor(() => window.Statuses.Count(s => s == Connected76) == 2, 20);
        device.WaitForLine("rebooted: FW 01.06.00, BT 01.00.00, BIB 01.00.00", 1);
        Assert.Empty(window.Messages);
      }
    }

    [Fact]
    public void BundleUpdateWithBtPartOnA76()
    {
      byte[] app = Images.WithCrc(Images.F1Body(0x46, "01.00.00", "01.00.00", 64, "01.06.00", Images.Fw(128), "01.01.00", new byte[0]));
      byte[] bt = Images.WithCrc(Images.F1Body(0xFE, "01.00.00", "01.00.00", 32, "01.01.00", Images.Fw(64), "01.01.00", new byte[0]));
      // Bundle 03.02.00 for device id 2 with an app part (0x46, 64-byte blocks) and a BT part
      // (0xFE, 32-byte blocks).
      string image = Images.Save(Images.WithCrc(Images.F2Body("03.02.00", 2, Tuple.Create((byte)0x46, app), Tuple.Create((byte)0xFE, bt))), "bundle");
      using (DeviceStandIn device = new DeviceStandIn())
      using (UpdaterWindow window = Connect(device, Connected76))
      {
        Update(window, image);
        Assert.Equal("03.02.00", window.Text("lbl_newFwVersionValue"));
        window.WaitFor(() => window.Messages.Contains("Bundle update is finished!"), 150);
        Assert.Equal("03.02.00", window.Text("lbl_curFwVersionValue"));
        device.WaitForLine("encrypted FW received: 128 bytes", 1);
        device.WaitForLine("encrypted BT FW received: 64 bytes", 1);
        device.WaitForLine("BT updated to 01.01.00", 1);
        device.WaitForLine("rebooted: FW 01.06.00, BT 01.01.00, BIB 01.01.00, bundle 03.02.00", 1);
        // Exactly one message: the finish notice.
        Assert.Equal(new[] { "Bundle update is finished!" }, window.Messages);
      }
    }

    [Fact]
    public void BundleOnA75IsSentPlain()
    {
      // A bundle with no parts for device id 1.
      byte[] image = Images.WithCrc(Images.F2Body("03.02.00", 1));
      using (DeviceStandIn device = new DeviceStandIn("--serial", "SN750001"))
      using (UpdaterWindow window = Connect(device, "Connected with SN750001"))
      {
        Update(window, Images.Save(image, "f2-75"));
        device.WaitForLine(string.Format("plain FW received: {0} bytes, CRC16 0x{1:X4}", image.Length, Images.Crc16(image)), 20);
        window.WaitForStatus("FW Update succeeded", 80);
        window.WaitFor(() => window.Statuses.Count(s => s == "Connected with SN750001") == 2, 20);
        window.WaitFor(() => window.Text("lbl_curFwVersionValue") == "03.02.00", 5);
      }
    }

    /// <summary>
    /// Each row holds a serial, an image and the expected start of the single message. Rows for
    /// SN64 use F0 images; rows for SN76 use F1 and F2 images.
    /// </summary>
    public static IEnumerable<object[]> Refusals()
    {
      const string D6x = "SN640001";
      const string D76 = "SN760001";
      byte[] f0 = Images.F0Body(0x01, "01.60.00", Images.Fw(100), 0x08004000, 64);
      // Fw(101).Skip(1) has the same 100-byte length but other bytes, so its CRC differs.
      byte[] otherFw = Images.F0Body(0x01, "01.60.00", Images.Fw(101).Skip(1).ToArray(), 0x08004000, 64);
      // Index f0.Length is the first byte of the SHA-256 the image ends in.
      yield return new object[] { D6x, Flip(Images.F0(f0), f0.Length), "Image file not valid!" };
      // A header byte, so the header checksum no longer sums to 0.
      yield return new object[] { D6x, Flip(Images.F0(f0), 10), "Update image header not valid!" };
      // Byte 5 of the trailer, which the trailer checksum covers.
      yield return new object[] { D6x, Flip(Images.F0(f0), 16 + 5), "Component image header not valid!" };
      // The hash is recomputed over the changed body, so only the first byte of the magic is
      // wrong.
      yield return new object[] { D6x, Images.F0(Flip(f0, 0)), "Image file not valid!" };
      yield return new object[] { D6x, Images.F0(Images.F0Body(0x02, "01.60.00", Images.Fw(100), 0x08004000, 64)), "Update image does not match device!" };
      // Keeps the first 72 + 64 bytes of f0, its fields and its encrypted size-and-CRC block, and
      // takes the rest from otherFw. The blocks still decrypt and F0 hashes afresh, so only the
      // CRC check can fail.
      yield return new object[] { D6x, Images.F0(f0.Take(72 + 64).Concat(otherFw.Skip(72 + 64)).ToArray()), "Component image CRC error!" };

      // Index −1 is the last byte, part of the closing CRC.
      yield return new object[] { D76, Flip(F1(0x46, "01.00.00", "01.00.00", 64, "01.06.00"), -1), "Image file not valid!" };
      yield return new object[] { D76, F1(0x50, "01.00.00", "01.00.00", 64, "01.06.00"), "New FW does not match device!" };
      yield return new object[] { D76, F1(0x46, "01.00.00", "03.00.00", 64, "01.06.00"), "HW version is not compatible!" };
      yield return new object[] { D76, F1(0x46, "01.00.00", "01.00.00", 240, "01.06.00"), "Invalid block size!" };
      yield return new object[] { D76, F1(0x46, "01.00.00", "01.00.00", 64, "01.04.00"), "Please use the latest version!" };
      yield return new object[] { D76, F1(0x46, "01.05.50", "01.00.00", 64, "01.06.00"), "Please update the FW to 01.05.50" };

      byte[] app = F1(0x46, "01.00.00", "01.00.00", 64, "01.06.00");
      yield return new object[] { D76, Flip(Images.WithCrc(Images.F2Body("03.02.00", 2, Tuple.Create((byte)0x46, app))), -1), "Image file not valid!" };
      yield return new object[] { D76, Images.WithCrc(Images.F2Body("03.02.00", 0)), "New FW does not match device!" };
      yield return new object[] { D76, Images.WithCrc(Images.F2Body("03.00.00", 2, Tuple.Create((byte)0x46, app))), "Please use the latest version!" };
      // Strips the app's CRC, turns byte 8 (the 1 that F1Body writes after the magic) into 1 XOR 4
      // = 5, then closes it with a fresh CRC.
      byte[] format4 = Images.WithCrc(Flip(app.Take(app.Length - 2).ToArray(), 8));
      yield return new object[] { D76, Images.WithCrc(Images.F2Body("03.02.00", 2, Tuple.Create((byte)0x46, format4))), "Image file format not valid!" };
    }

    [Theory]
    [MemberData(nameof(Refusals))]
    public void TheImageChecksRefusalsReachTheUser(string serial, byte[] image, string message)
    {
      using (DeviceStandIn device = new DeviceStandIn("--serial", serial, "--fw", serial == "SN640001" ? "01.50.00" : "01.05.00"))
      using (UpdaterWindow window = Connect(device, "Connected with " + serial))
      {
        window.FileToPick = Images.Save(image, "refused");
        window.Click("btn_fileSelect");
        // Only the start is compared, so the message may carry more text after it.
        Assert.StartsWith(message, window.Messages.Single());
      }
    }

    private static byte[] F1(byte deviceId, string minVersion, string minHw, ushort blockSize, string version)
    {
      return Images.WithCrc(Images.F1Body(deviceId, minVersion, minHw, blockSize, version, Images.Fw(128), "01.01.00", new byte[0]));
    }

    /// <summary>
    /// a copy with the byte at index (from the end where negative) changed
    /// </summary>
    private static byte[] Flip(byte[] data, int index)
    {
      byte[] copy = data.ToArray();
      // XOR 0x04 always changes the byte; a negative index counts from the end, so −1 is the last
      // byte.
      copy[index < 0 ? copy.Length + index : index] ^= 0x04;
      return copy;
    }

    private static UpdaterWindow Connect(DeviceStandIn device, string connected)
    {
      UpdaterWindow window = new UpdaterWindow();
      window.Connect(device.Port);
      // All three must hold: the status seen, the update page shown and the file button visible.
      window.WaitFor(() => window.Statuses.Contains(connected) && window.Visible("pan_FWUpdatePage") && window.Visible("btn_fileSelect"), 20);
      return window;
    }

    private static void Update(UpdaterWindow window, string image)
    {
      // The file must be set before the select click, and the select click must come before the
      // start click.
      window.FileToPick = image;
      window.Click("btn_fileSelect");
      window.Click("btn_startUpdate");
    }
  }
}
