// Part of the device stand-in: the pseudo-terminal that stands in for the
// device's USB serial port.
namespace FWUpdater.Device
{
  using System;
  using System.ComponentModel;
  using System.Runtime.InteropServices;

  /// <summary>
  /// pseudo-terminal in raw mode; the device talks on the master side, the
  /// updater opens the slave side, of which this class keeps a handle open so
  /// that the updater can close and reopen the port
  /// </summary>
  public class Pty
  {
    private const int O_RDWR = 2;
    private const int O_NOCTTY = 0x100;
    private const int EINTR = 4;

    private readonly int master;
    private readonly int slave;

    public Pty()
    {
      this.master = Check(posix_openpt(O_RDWR | O_NOCTTY));
      Check(grantpt(this.master));
      Check(unlockpt(this.master));
      this.SlavePath = Marshal.PtrToStringAnsi(ptsname(this.master));
      this.slave = Check(open(this.SlavePath, O_RDWR | O_NOCTTY));
      byte[] termios = new byte[256];
      Check(tcgetattr(this.slave, termios));
      cfmakeraw(termios);
      Check(tcsetattr(this.slave, 0, termios));
    }

    public string SlavePath { get; private set; }

    public int Read(byte[] buffer)
    {
      int count;
      while ((count = read(this.master, buffer, (IntPtr)buffer.Length)) < 0 && Marshal.GetLastWin32Error() == EINTR)
      {
      }
      return Check(count);
    }

    public void Write(byte[] data)
    {
      Check(write(this.master, data, (IntPtr)data.Length));
    }

    private static int Check(int result)
    {
      if (result < 0)
      {
        throw new Win32Exception(Marshal.GetLastWin32Error());
      }
      return result;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int posix_openpt(int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int grantpt(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern int unlockpt(int fd);

    [DllImport("libc")]
    private static extern IntPtr ptsname(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern int open(string path, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int tcgetattr(int fd, byte[] termios);

    [DllImport("libc")]
    private static extern void cfmakeraw(byte[] termios);

    [DllImport("libc", SetLastError = true)]
    private static extern int tcsetattr(int fd, int optionalActions, byte[] termios);

    [DllImport("libc", SetLastError = true)]
    private static extern int read(int fd, byte[] buffer, IntPtr count);

    [DllImport("libc", SetLastError = true)]
    private static extern int write(int fd, byte[] buffer, IntPtr count);
  }
}
