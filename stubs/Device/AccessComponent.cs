// Part of the device stand-in: a plain stand-in for the access component's
// firmware side of the link: the frames, the session and the clusters the updater
// uses. It keeps what it receives in memory and prints it; nothing is flashed.
namespace FWUpdater.Device
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Security.Cryptography;
  using System.Text;
  using Org.BouncyCastle.Crypto;
  using Org.BouncyCastle.Crypto.Parameters;
  using Org.BouncyCastle.Security;

  /// <summary>
  /// answers the updater's frames as the device its serial number names
  /// </summary>
  internal class AccessComponent
  {
    private const byte Done = 1;
    private const byte Nack = 2;
    private const byte DoneAck = 3;
    private const ushort TagInstallationNumber = 0x0707;
    private const ushort TagBundleVersion = 0x0205;
    private const int MaxPlainBlock = 232;
    private const int MaxEncryptedBlock = 237;
    private static readonly byte[] BundleImageStart = { 0x41, 0x42, 0x55, 0x53, 0x46, 0x57, 0x55, 0x50, 2 };

    private readonly Action<byte[]> send;
    private readonly string serialNumber;
    private readonly bool askNextAssociateVersion;
    private readonly bool refuseSync;
    private readonly Dictionary<ushort, byte[]> bib = new Dictionary<ushort, byte[]>();
    private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    private readonly Dictionary<ushort, byte[]> newBib = new Dictionary<ushort, byte[]>();
    private readonly List<byte> plainData = new List<byte>();
    private readonly List<byte> encryptedData = new List<byte>();
    private byte[] fwVersion;
    private byte[] hwVersion;
    private byte[] bibVersion;
    private byte[] bootloaderVersion;
    private byte[] btVersion;
    private byte[] wlanVersion;

    private byte[] sessionKey;
    private ushort associateCounter;
    private ushort counter;
    private byte[] request;
    private byte accessLevel;
    private uint nextAddress;
    private ushort blockSize;
    private byte[] announcedVersion;
    private bool btTransfer;
    private byte fwValid;
    private byte[] newFwVersion;
    private byte[] newBibVersion;

    public AccessComponent(Dictionary<string, string> options, Action<byte[]> send)
    {
      this.send = send;
      this.serialNumber = options["serial"];
      this.askNextAssociateVersion = options.ContainsKey("next-associate-version");
      this.refuseSync = options.ContainsKey("refuse-sync");
      this.fwVersion = Field(options["fw"]);
      this.hwVersion = Field(options["hw"]);
      this.bibVersion = Field(options["bib"]);
      this.bootloaderVersion = Field(options["bootloader"]);
      this.btVersion = Field(options["bt"]);
      this.wlanVersion = Field(options["wlan"]);
      this.bib[TagInstallationNumber] = Field(options["installation"]);
      this.bib[TagBundleVersion] = Field(options["bundle"]);
      this.files["DeviceInfoDir/InstallationNr.bin"] = Encoding.UTF8.GetBytes(options["installation"]);
      this.files["DeviceConfigDir/netConfig.bin"] = new byte[] { 0 };
    }

    /// <summary>
    /// handles one frame from the updater whose CRC is checked
    /// </summary>
    public void Handle(byte[] frame)
    {
      byte type = (byte)(frame[5] & 0x03);
      byte cluster = frame[6];
      byte cmd = frame[7];
      ushort frameCounter = (ushort)(frame[9] | (frame[10] << 8));
      byte[] payload = frame.Skip(12).Take(frame[11]).ToArray();
      if (type == DoneAck)
      {
        if (cluster == 0x01 && cmd == 0x03)
        {
          this.counter++;
        }
        return;
      }
      if ((frame[5] & 0x04) != 0)
      {
        if (this.sessionKey == null)
        {
          Console.WriteLine("encrypted frame without a session: dropped");
          return;
        }
        payload = Crypt(this.sessionKey, frameCounter, payload);
      }
      if (cluster != 0x01 || (cmd != 0x00 && cmd != 0x03 && cmd != 0x15))
      {
        if ((ushort)(frameCounter - this.counter) > 3)
        {
          Console.WriteLine("counter {0} outside {1}..{1}+3: dropped", frameCounter, this.counter);
          return;
        }
        this.counter = (ushort)(frameCounter + 1);
      }
      this.request = frame;
      switch (cluster)
      {
        case 0x01:
          this.General(cmd, payload);
          break;
        case 0xF0:
          this.Diagnosis(cmd);
          break;
        case 0xF1:
          this.FwUpdate(cmd, payload);
          break;
        case 0xF2:
          this.Bib(cmd, payload);
          break;
        case 0xF7:
          this.FileSystem(cmd, payload);
          break;
        default:
          this.Reply(Nack, new byte[1]);
          break;
      }
    }

    private void General(byte cmd, byte[] payload)
    {
      if (cmd == 0x00)
      {
        this.Associate(payload);
      }
      else if (cmd == 0x03)
      {
        ushort oldCounter = (ushort)(payload[0] | (payload[1] << 8));
        if (this.refuseSync || oldCounter != this.associateCounter)
        {
          this.Reply(Nack, new byte[1]);
          return;
        }
        this.counter = (ushort)(payload[2] | (payload[3] << 8));
        this.Reply(Done, payload.Skip(2).Take(2).ToArray());
        Console.WriteLine("connected");
      }
      else if (cmd == 0x15)
      {
        this.counter = (ushort)(payload[0] | (payload[1] << 8));
        this.Reply(Done, new byte[0]);
        Console.WriteLine("connected, initial counter set");
      }
      else
      {
        this.Reply(Nack, new byte[1]);
      }
    }

    private void Associate(byte[] payload)
    {
      if (this.askNextAssociateVersion && this.request[8] == 1)
      {
        this.Reply(Nack, new byte[] { 114 }, false);
        return;
      }
      byte[] privateKey = Random(24);
      EccPoint devicePoint = new EccPoint();
      Ecdh.Ecc_make_key(ref devicePoint, privateKey);
      EccPoint updaterPoint = new EccPoint();
      updaterPoint.x = payload.Skip(8).Take(24).ToArray();
      updaterPoint.y = payload.Skip(32).Take(24).ToArray();
      IntPtr secret = Marshal.AllocHGlobal(24);
      IntPtr shared = Marshal.AllocHGlobal(48);
      Marshal.Copy(privateKey, 0, secret, 24);
      Ecdh.Ecc_shared_secret(shared, ref updaterPoint, secret);
      this.sessionKey = new byte[16];
      Marshal.Copy(shared, this.sessionKey, 0, 16);
      Marshal.FreeHGlobal(secret);
      Marshal.FreeHGlobal(shared);

      this.associateCounter = BitConverter.ToUInt16(Random(2), 0);
      this.counter = this.associateCounter;
      byte[] serial = Encoding.ASCII.GetBytes(this.serialNumber).Reverse().ToArray();
      this.Reply(Done, serial.Append(devicePoint.x).Append(devicePoint.y), false);
      Console.WriteLine("associated (cmdVersion {0})", this.request[8]);
    }

    private void Diagnosis(byte cmd)
    {
      switch (cmd)
      {
        case 0x00:
        case 0x01:
          this.Reply(Done, new byte[0]);
          break;
        case 0x02:
          byte[] shadowSize = BitConverter.GetBytes(0x40000);
          byte[] battery = new byte[] { 100 };
          this.Reply(Done, this.fwVersion.Append(this.hwVersion).Append(shadowSize).Append(battery).Append(this.bibVersion).Append(this.bootloaderVersion));
          break;
        case 0x03:
          this.VersionReply(this.bib[TagBundleVersion]);
          break;
        case 0x04:
          this.VersionReply(this.btVersion);
          break;
        case 0x05:
          this.VersionReply(this.wlanVersion);
          break;
        case 0xFF:
          this.Reply(Done, new byte[0]);
          this.Reboot();
          break;
        default:
          this.Reply(Nack, new byte[1]);
          break;
      }
    }

    private void FwUpdate(byte cmd, byte[] payload)
    {
      switch (cmd)
      {
        case 0x00:
          this.plainData.Clear();
          this.encryptedData.Clear();
          this.nextAddress = 0;
          this.Reply(Done, new byte[0]);
          break;
        case 0x01:
          this.fwValid = payload[0];
          this.Reply(Done, new byte[0]);
          break;
        case 0x02:
          uint address = BitConverter.ToUInt32(payload, 0);
          if (payload.Length - 4 > MaxPlainBlock)
          {
            this.Reply(Done, new byte[] { 1 });
          }
          else if (this.plainData.Count > 0 && address != this.nextAddress)
          {
            this.Reply(Done, new byte[] { 2 });
          }
          else
          {
            this.plainData.AddRange(payload.Skip(4));
            this.nextAddress = address + (uint)(payload.Length - 4);
            this.Reply(Done, new byte[0]);
          }
          break;
        case 0x03:
          ushort crc = Crc16(this.plainData.ToArray());
          Console.WriteLine("plain FW received: {0} bytes, CRC16 0x{1:X4}", this.plainData.Count, crc);
          this.Reply(Done, BitConverter.GetBytes(crc));
          break;
        case 0x04:
          this.blockSize = BitConverter.ToUInt16(payload, 0);
          this.announcedVersion = payload.Skip(2).Take(16).ToArray();
          this.Reply(Done, this.blockSize == 0 || this.blockSize > MaxEncryptedBlock ? new byte[] { 0, 1 } : new byte[0]);
          break;
        case 0x05:
        case 0x06:
        case 0x08:
          if (cmd != 0x06)
          {
            this.encryptedData.Clear();
            this.btTransfer = cmd == 0x08;
          }
          if (payload.Length > this.blockSize)
          {
            this.Reply(Done, new byte[] { 0, 1 });
            break;
          }
          this.encryptedData.AddRange(payload);
          this.Reply(Done, new byte[0]);
          break;
        case 0x07:
        case 0x09:
          Console.WriteLine("encrypted {0} received: {1} bytes, CRC16 0x{2:X4}, version {3}", this.btTransfer ? "BT FW" : "FW",
                            this.encryptedData.Count, Crc16(this.encryptedData.ToArray()), Text(this.announcedVersion));
          if (!this.btTransfer)
          {
            this.newFwVersion = this.announcedVersion;
          }
          this.Reply(Done, new byte[0]);
          break;
        case 0x0A:
          this.Reply(Done, new byte[0]);
          this.btVersion = this.announcedVersion;
          Console.WriteLine("BT updated to {0}", Text(this.btVersion));
          this.Reboot();
          break;
        default:
          this.Reply(Nack, new byte[1]);
          break;
      }
    }

    private void Bib(byte cmd, byte[] payload)
    {
      switch (cmd)
      {
        case 0x00:
        case 0x01:
          this.Reply(Done, new byte[0]);
          break;
        case 0x02:
          this.accessLevel = payload[0];
          this.Reply(Done, new byte[0]);
          break;
        case 0x03:
          byte[] value;
          if (!this.bib.TryGetValue(BitConverter.ToUInt16(payload, 0), out value))
          {
            this.Reply(Nack, new byte[1]);
            break;
          }
          this.Reply(Done, new byte[] { this.accessLevel, 0, 0 }.Append(Field(value)));
          break;
        case 0x04:
          ushort tag = BitConverter.ToUInt16(payload, 0);
          this.newBib[tag] = payload.Skip(3).Take(payload[2]).ToArray();
          Console.WriteLine("BIB 0x{0:X4} written: {1}", tag, Text(this.newBib[tag]));
          this.Reply(Done, new byte[0]);
          break;
        case 0x08:
          this.newBib.Clear();
          this.Reply(Done, new byte[0]);
          break;
        case 0x09:
          ushort recordTag = BitConverter.ToUInt16(payload, 0);
          this.newBib[recordTag] = payload.Skip(6).Take(BitConverter.ToInt32(payload, 2)).ToArray();
          Console.WriteLine("BIB record 0x{0:X4}: {1}", recordTag, BitConverter.ToString(this.newBib[recordTag]));
          this.Reply(Done, new byte[0]);
          break;
        case 0x07:
          this.newBibVersion = payload.Take(16).ToArray();
          Console.WriteLine("BIB update {0} received", Text(this.newBibVersion));
          this.Reply(Done, new byte[0]);
          break;
        default:
          this.Reply(Nack, new byte[1]);
          break;
      }
    }

    private void FileSystem(byte cmd, byte[] payload)
    {
      if (cmd == 0x02 || cmd == 0x03)
      {
        string path = Text(payload.Take(32).ToArray()) + "/" + Text(payload.Skip(32).Take(32).ToArray());
        byte[] content;
        if (cmd == 0x03)
        {
          this.files[path] = payload.Skip(69).Take(payload[68]).ToArray();
          Console.WriteLine("file {0} written: {1}", path, BitConverter.ToString(this.files[path]));
          this.Reply(Done, new byte[] { 1 });
        }
        else if (this.files.TryGetValue(path, out content))
        {
          this.Reply(Done, new byte[] { 1, 0, 0, 0, 0, 0, (byte)content.Length }.Append(content));
        }
        else
        {
          this.Reply(Done, new byte[7]);
        }
      }
      else
      {
        this.Reply(cmd == 0x00 || cmd == 0x01 ? Done : Nack, new byte[cmd == 0x00 || cmd == 0x01 ? 0 : 1]);
      }
    }

    /// <summary>
    /// the restart: drops the session and applies what the update left
    /// </summary>
    private void Reboot()
    {
      if (this.fwValid == 1 && this.newFwVersion != null)
      {
        this.fwVersion = this.newFwVersion;
      }
      if (this.fwValid == 1 && this.plainData.Take(BundleImageStart.Length).SequenceEqual(BundleImageStart))
      {
        this.bib[TagBundleVersion] = this.plainData.Skip(BundleImageStart.Length).Take(16).ToArray();
      }
      foreach (KeyValuePair<ushort, byte[]> record in this.newBib)
      {
        this.bib[record.Key] = record.Value;
      }
      if (this.newBibVersion != null)
      {
        this.bibVersion = this.newBibVersion;
      }
      this.newBib.Clear();
      this.newFwVersion = null;
      this.newBibVersion = null;
      this.fwValid = 0;
      this.sessionKey = null;
      Console.WriteLine("rebooted: FW {0}, BT {1}, BIB {2}, bundle {3}", Text(this.fwVersion), Text(this.btVersion),
                        Text(this.bibVersion), Text(this.bib[TagBundleVersion]));
    }

    private void VersionReply(byte[] version)
    {
      if (version.All(b => b == 0))
      {
        this.Reply(Nack, new byte[1]);
      }
      else
      {
        this.Reply(Done, Field(version));
      }
    }

    /// <summary>
    /// sends a reply to the request in hand; it carries the device counter, which then counts on
    /// </summary>
    private void Reply(byte type, byte[] payload, bool aes = true)
    {
      byte[] body = aes ? Crypt(this.sessionKey, this.counter, payload) : payload;
      byte[] frame = new byte[]
      {
        0x55, 0xAA, this.request[3], this.request[2], this.request[4],
        (byte)(type | (aes ? 0x04 : 0x00) | (this.request[5] & 0xF0)),
        this.request[6], this.request[7], this.request[8],
        (byte)(this.counter & 0xFF), (byte)(this.counter >> 8), (byte)body.Length,
      }.Append(body);
      this.counter++;
      this.send(frame.Append(BitConverter.GetBytes(Crc16(frame))));
    }

    public static unsafe ushort Crc16(byte[] data)
    {
      fixed (byte* bytes = data)
      {
        return new Crc().Get_crc(bytes, data.Length);
      }
    }

    private static byte[] Crypt(byte[] key, ushort frameCounter, byte[] data)
    {
      IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CTR/NoPadding");
      byte[] counterBlock = BitConverter.GetBytes(frameCounter).Concat(new byte[14]).ToArray();
      cipher.Init(true, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("AES", key), counterBlock));
      return cipher.DoFinal(data);
    }

    private static byte[] Random(int length)
    {
      byte[] random = new byte[length];
      using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(random);
      }
      return random;
    }

    /// <summary>
    /// a 16-byte field, zero-padded
    /// </summary>
    private static byte[] Field(string text)
    {
      return Field(Encoding.UTF8.GetBytes(text));
    }

    private static byte[] Field(byte[] value)
    {
      byte[] field = new byte[16];
      Array.Copy(value, field, Math.Min(16, value.Length));
      return field;
    }

    private static string Text(byte[] value)
    {
      return Encoding.UTF8.GetString(value).TrimEnd('\0');
    }
  }
}
