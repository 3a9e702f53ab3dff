/*
 * Tests the serial link under the protocol. The window is pointed at ports that are missing or are
 * not terminals. Then the test plays the device itself on a raw pseudo-terminal. The reader must
 * skip stray bytes and a frame with a bad CRC and join a reply split over two writes.
 */
namespace FWUpdater.Tests
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Text;
  using FWUpdater.Device;
  using Xunit;

  public class LinkTests
  {
    [Theory]
    [InlineData("/dev/pts/999", "No USB is found")]
    [InlineData("not-a-port", "Can not open USB port, please reset USB device")]
    public void APortThatIsMissingOrWontOpenIsReported(string port, string status)
    {
      if (port == "not-a-port")
      {
        // A plain empty file: the path exists, but it cannot be opened as a port.
        port = Path.Combine(Path.GetTempPath(), port);
        File.WriteAllText(port, "");
      }
      // Files a WMI entry so the window lists the port; the finally block removes it so later
      // tests do not see it.
      string entry = StartTests.FileEntity(port);
      try
      {
        using (UpdaterWindow window = new UpdaterWindow())
        {
          window.Connect(port);
          Assert.Equal(status, window.Status);
          Assert.True(window.Visible("pan_StartPage"));
        }
      }
      finally
      {
        File.Delete(entry);
      }
    }

    [Fact]
    public void TheLinkSkipsNoiseAndFramesWithABadCrc()
    {
      Pty device = new Pty();
      string entry = StartTests.FileEntity(device.SlavePath);
      try
      {
        using (UpdaterWindow window = new UpdaterWindow())
        {
          window.Connect(device.SlavePath);
          // Reads the updater's first 71 bytes from the master side and checks the byte at index
          // 7.
          Assert.Equal(0x00, Frame(device, 71)[7]);

          EccPoint key = new EccPoint();
          Ecdh.Ecc_make_key(ref key, Enumerable.Repeat((byte)7, 24).ToArray());
          byte[] nack = Reply(2, new byte[] { 114 });
          // Flipping the last byte spoils the CRC, so this NACK must be dropped.
          nack[nack.Length - 1] ^= 0xFF;
          // The payload is the serial's bytes in reverse order, then the public x and y: 8 + 24 +
          // 24 = 56 bytes.
          byte[] reply = Reply(1, Encoding.ASCII.GetBytes("SN760001").Reverse().Concat(key.x).Concat(key.y).ToArray());
          // Three noise bytes, the bad NACK and the first 20 bytes of the reply, with the rest in
          // a second write.
          device.Write(new byte[] { 0x55, 0x00, 0xAA }.Concat(nack).Concat(reply.Take(20)).ToArray());
          device.Write(reply.Skip(20).ToArray());

          window.WaitForStatus("Associated", 5);
          byte[] connect = Frame(device, 18);
          Assert.Equal(new byte[] { 0x01, 0x03, 0x01 }, connect.Skip(6).Take(3).ToArray());
          // A single 'Associating' shows the dropped NACK started no second attempt.
          Assert.Equal(1, window.Statuses.Count(s => s == "Associating"));
        }
      }
      finally
      {
        File.Delete(entry);
      }
    }

    private static byte[] Reply(byte type, byte[] payload)
    {
      // A 12-byte header with the type ORed into 0x10 and a one-byte payload length, so payloads
      // stay under 256 bytes. The CRC16 covers header and payload.
      byte[] frame = new byte[] { 0x55, 0xAA, 0x00, 0xFF, 1, (byte)(0x10 | type), 0x01, 0x00, 0x01, 0x34, 0x12, (byte)payload.Length }.Concat(payload).ToArray();
      return frame.Concat(BitConverter.GetBytes(Images.Crc16(frame))).ToArray();
    }

    private static byte[] Frame(Pty device, int length)
    {
      byte[] frame = new byte[0];
      byte[] buffer = new byte[length];
      while (frame.Length < length)
      {
        // Blocks in Read until enough bytes arrive; Take drops anything past the requested length.
        frame = frame.Concat(buffer.Take(device.Read(buffer)).Take(length - frame.Length)).ToArray();
      }
      return frame;
    }
  }
}
