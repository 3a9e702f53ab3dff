// Stand-in for the access-control device, which is not on these machines: a
// console program that opens a pseudo-terminal as the device's USB serial port,
// files the port for the WMI stand-in and answers the updater as the device that
// its serial number names (3rd and 4th characters: the device type).
namespace FWUpdater.Device
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using Mono.Unix;
  using Mono.Unix.Native;

  internal static class Program
  {
    private static readonly string Usage =
      "Device [--serial SN760001] [--fw V] [--hw V] [--bib V] [--bootloader V] [--bundle V] [--bt V] [--wlan V]\n" +
      "       [--installation NR] [--next-associate-version] [--refuse-sync]\n" +
      "An empty version (\"\") is one the device does not have.";

    private static int Main(string[] args)
    {
      Dictionary<string, string> options = new Dictionary<string, string>
      {
        { "serial", "SN760001" },
        { "fw", "01.05.00" },
        { "hw", "02.00.00" },
        { "bib", "01.00.00" },
        { "bootloader", "01.00.00" },
        { "bundle", "03.01.00" },
        { "bt", "01.00.00" },
        { "wlan", "" },
        { "installation", "4711-0815" },
      };
      for (int i = 0; i < args.Length; i++)
      {
        string name = args[i].StartsWith("--") ? args[i].Substring(2) : null;
        if (name == "next-associate-version" || name == "refuse-sync")
        {
          options[name] = "";
        }
        else if (name != null && options.ContainsKey(name) && i + 1 < args.Length)
        {
          options[name] = args[++i];
        }
        else
        {
          Console.Error.WriteLine(Usage);
          return 2;
        }
      }
      if (options["serial"].Length != 8)
      {
        Console.Error.WriteLine("the serial number has 8 characters");
        return 2;
      }

      Pty pty = new Pty();
      string entry = FileEntry(pty.SlavePath, options["serial"]);
      Thread ending = new Thread(() =>
      {
        UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
        File.Delete(entry);
        Environment.Exit(0);
      });
      ending.IsBackground = true;
      ending.Start();
      Console.WriteLine("device {0} on {1}", options["serial"], pty.SlavePath);

      AccessComponent device = new AccessComponent(options, pty.Write);
      List<byte> received = new List<byte>();
      byte[] buffer = new byte[1024];
      while (true)
      {
        int count = pty.Read(buffer);
        received.AddRange(buffer.Take(count));
        byte[] frame;
        while ((frame = NextFrame(received)) != null)
        {
          device.Handle(frame);
        }
      }
    }

    /// <summary>
    /// takes the next frame with a valid CRC off the received bytes; null until one is complete
    /// </summary>
    private static byte[] NextFrame(List<byte> received)
    {
      while (true)
      {
        while (received.Count >= 2 && (received[0] != 0x55 || received[1] != 0xAA))
        {
          received.RemoveAt(0);
        }
        if (received.Count < 12 || received.Count < 14 + received[11])
        {
          return null;
        }
        byte[] frame = received.Take(14 + received[11]).ToArray();
        if (BitConverter.ToUInt16(frame, frame.Length - 2) == AccessComponent.Crc16(frame.Take(frame.Length - 2).ToArray()))
        {
          received.RemoveRange(0, frame.Length);
          return frame;
        }
        received.RemoveAt(0);
      }
    }

    /// <summary>
    /// files the port as a Win32_PnPEntity for the WMI stand-in
    /// </summary>
    private static string FileEntry(string port, string serial)
    {
      string folder = Path.Combine(Path.GetTempPath(), "Win32_PnPEntity");
      Directory.CreateDirectory(folder);
      string entry = Path.Combine(folder, "device-" + Path.GetFileName(port));
      File.WriteAllLines(entry, new[]
      {
        "Name=USB Serial Device (" + port + ")",
        "PNPDeviceID=USB\\VID_1209&PID_0001\\" + serial,
        "Description=USB Serial Device",
        "Manufacturer=Device stand-in",
      });
      return entry;
    }
  }
}
