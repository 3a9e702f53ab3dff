namespace FWUpdater
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.IO;
  using System.IO.Ports;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Security.Cryptography;
  using System.Threading;
  using System.Windows.Forms;
  using Org.BouncyCastle.Crypto;
  using Org.BouncyCastle.Crypto.Parameters;
  using Org.BouncyCastle.Security;

  /// <summary>
  /// serial link to the device: frames, CRC, session encryption and counter
  /// </summary>
  public class Comm
  {
    public enum UsbConnectState_t
    {
      connectOk,
      connectError,
      connectOpenError,
      connectNoUsb,
    }

    /// <summary>
    /// the fields of the next frame that SendUsbData sends
    /// </summary>
    public struct FrameParam_t
    {
      public byte dst;
      public byte src;
      public byte cluster;
      public byte cmd;
      public byte cmdVersion;
      public byte jobNo;
      public MainWindow.ControlStruct_t pldCtrl;
      public int len;
      public byte[] inByte;
    }

    public FrameParam_t frameParam;

    private const int HeaderSize = 12;
    private const int CrcSize = 2;

    private readonly MainWindow mainWindow;
    private readonly object sendLock = new object();
    private readonly ConcurrentQueue<byte[]> rxFrames = new ConcurrentQueue<byte[]>();
    private readonly List<byte> rxBuffer = new List<byte>();
    private volatile SerialPort serialPort;
    private Thread reader;
    private byte[] sessionKey;
    private ushort counter;
    private int rssiSize;

    public Comm(MainWindow mainWindow)
    {
      this.mainWindow = mainWindow;
      CreateHandles(mainWindow);
    }

    /// <summary>
    /// opens the port and starts reading it on a thread of its own
    /// </summary>
    public UsbConnectState_t OpenUsbPort(string portName)
    {
      if (this.serialPort != null)
      {
        return UsbConnectState_t.connectError;
      }
      if (!SerialPort.GetPortNames().Contains(portName) && !File.Exists(portName))
      {
        return UsbConnectState_t.connectNoUsb;
      }
      if (this.reader != null && this.reader != Thread.CurrentThread)
      {
        // the last reader must not read what the device sends on the new port
        this.reader.Join(500);
      }
      SerialPort port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
      port.ReadTimeout = 100;
      try
      {
        port.Open();
      }
      catch (Exception)
      {
        return UsbConnectState_t.connectOpenError;
      }
      this.rxBuffer.Clear();
      this.serialPort = port;
      this.reader = new Thread(() => this.ReadPort(port));
      this.reader.IsBackground = true;
      this.reader.Start();
      return UsbConnectState_t.connectOk;
    }

    /// <summary>
    /// ends the session; the reading thread closes the port once its last read returns,
    /// and CloseUsbPort does not wait for it, since it may be inside a Control.Invoke
    /// </summary>
    public void CloseUsbPort()
    {
      this.serialPort = null;
      this.sessionKey = null;
      byte[] frame;
      while (this.rxFrames.TryDequeue(out frame))
      {
      }
    }

    public bool sessionKeyValid()
    {
      return this.sessionKey != null;
    }

    /// <summary>
    /// takes the session key: the first 16 bytes of the shared secret
    /// </summary>
    public void SetSessionInfos(IntPtr sharedSecret)
    {
      byte[] key = new byte[16];
      Marshal.Copy(sharedSecret, key, 0, key.Length);
      this.sessionKey = key;
    }

    public void SetRssiSize(int size)
    {
      this.rssiSize = size;
    }

    public ushort GetCounter()
    {
      return this.counter;
    }

    public void SetCounter(ushort value)
    {
      this.counter = value;
    }

    public void IncrementCounter()
    {
      this.counter++;
    }

    public ushort GenerateRandom()
    {
      byte[] random = new byte[2];
      using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(random);
      }
      return BitConverter.ToUInt16(random, 0);
    }

    /// <summary>
    /// sends frameParam as one frame, counted and, with the aes flag, encrypted;
    /// nothing once the port is closed, as a handler may still answer a frame then
    /// </summary>
    public void SendUsbData()
    {
      lock (this.sendLock)
      {
        SerialPort port = this.serialPort;
        byte[] key = this.sessionKey;
        MainWindow.ControlStruct_t ctrl = this.frameParam.pldCtrl;
        if (port == null || (ctrl.aes != 0 && key == null))
        {
          return;
        }
        this.counter++;
        byte[] payload = this.frameParam.len == 0 ? new byte[0] : this.frameParam.inByte.Mid(0, this.frameParam.len);
        if (ctrl.aes != 0)
        {
          payload = Crypt(key, this.counter, payload);
        }
        byte[] frame = new byte[]
        {
          0x55, 0xAA, this.frameParam.dst, this.frameParam.src, this.frameParam.jobNo,
          (byte)((ctrl.ack & 0x03) | ((ctrl.aes & 0x01) << 2) | (ctrl.protocolVersion << 4)),
          this.frameParam.cluster, this.frameParam.cmd, this.frameParam.cmdVersion,
          (byte)(this.counter & 0xFF), (byte)(this.counter >> 8), (byte)payload.Length,
        }.Append(payload);
        ushort crc = FrameCrc(frame, frame.Length);
        port.Write(frame.Append(new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }), 0, frame.Length + CrcSize);
      }
    }

    /// <summary>
    /// next received frame, payload decrypted; empty when there is none
    /// </summary>
    public byte[] GetUsbData()
    {
      byte[] frame;
      return this.rxFrames.TryDequeue(out frame) ? frame : new byte[0];
    }

    private void ReadPort(SerialPort port)
    {
      byte[] buffer = new byte[1024];
      try
      {
        while (port == this.serialPort)
        {
          int count;
          try
          {
            count = port.Read(buffer, 0, buffer.Length);
          }
          catch (TimeoutException)
          {
            continue;
          }
          if (port == this.serialPort && this.CutFrames(buffer, count))
          {
            this.mainWindow.ReadUsbRxData();
          }
        }
      }
      catch (IOException)
      {
      }
      finally
      {
        port.Close();
      }
    }

    /// <summary>
    /// queues every complete frame with a valid CRC; true when one was queued
    /// </summary>
    private bool CutFrames(byte[] data, int count)
    {
      bool queued = false;
      this.rxBuffer.AddRange(data.Take(count));
      while (true)
      {
        int start = 0;
        while (start < this.rxBuffer.Count && !(this.rxBuffer[start] == 0x55 && (start + 1 == this.rxBuffer.Count || this.rxBuffer[start + 1] == 0xAA)))
        {
          start++;
        }
        this.rxBuffer.RemoveRange(0, start);
        if (this.rxBuffer.Count < HeaderSize)
        {
          return queued;
        }
        int len = this.rxBuffer[HeaderSize - 1];
        int size = HeaderSize + len + CrcSize + this.rssiSize;
        if (this.rxBuffer.Count < size)
        {
          return queued;
        }
        byte[] frame = this.rxBuffer.GetRange(0, size).ToArray();
        ushort crc = FrameCrc(frame, HeaderSize + len);
        if (frame[HeaderSize + len] != (byte)(crc & 0xFF) || frame[HeaderSize + len + 1] != (byte)(crc >> 8))
        {
          this.rxBuffer.RemoveAt(0);
          continue;
        }
        this.rxBuffer.RemoveRange(0, size);
        if ((frame[5] & 0x04) != 0 && this.sessionKey != null)
        {
          ushort frameCounter = (ushort)(frame[9] | (frame[10] << 8));
          Array.Copy(Crypt(this.sessionKey, frameCounter, frame.Mid(HeaderSize, len)), 0, frame, HeaderSize, len);
        }
        this.rxFrames.Enqueue(frame);
        queued = true;
      }
    }

    /// <summary>
    /// the main window handles frames on the reading thread and reaches its controls
    /// through Invoke where InvokeRequired; Mono ties a control to a thread only when its
    /// handle is made, which for the hidden pages would be late and on the reading thread:
    /// make every handle now, on the window's thread
    /// </summary>
    private static void CreateHandles(Control control)
    {
      if (control.Handle != IntPtr.Zero)
      {
        foreach (Control child in control.Controls)
        {
          CreateHandles(child);
        }
      }
    }

    private static unsafe ushort FrameCrc(byte[] frame, int length)
    {
      fixed (byte* data = frame)
      {
        return new Crc().Get_crc(data, length);
      }
    }

    /// <summary>
    /// AES-128-CTR, counter block = frame counter (LE) and 14 zero bytes
    /// </summary>
    private static byte[] Crypt(byte[] key, ushort frameCounter, byte[] data)
    {
      byte[] counterBlock = new byte[16];
      counterBlock[0] = (byte)(frameCounter & 0xFF);
      counterBlock[1] = (byte)(frameCounter >> 8);
      IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CTR/NoPadding");
      cipher.Init(true, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("AES", key), counterBlock));
      return cipher.DoFinal(data);
    }
  }
}
