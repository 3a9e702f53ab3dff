/*
 * Finds serial ports, associates with a device over a framed serial protocol using an ECDH key
 * exchange and a counter sync, and then reads device information, installs firmware images, writes
 * BIB records or changes network settings. Requests go out through DataOut. Each reply drained by
 * ReadUsbRxData passes through ParseRxData to one handler per cluster, and that handler sends the
 * next request. Each workflow is therefore a chain of request and reply steps, held together by
 * shared flags such as fwUpdateOn, bibUpdateOn and ipSettingOn and by the progress enums. Image
 * files are checked and unpacked into shared fields (newFwHex, blockSize, newFwCrc, newBibUpdate)
 * before a transfer starts, and the transfer methods read those fields with offsets kept between
 * replies. A reply timer resends the last frame when no answer arrives, and an update timer
 * reopens the port and associates again after the device reboots.
 */
namespace FWUpdater
{
  using System;
  using System.Management;
  using System.IO.Ports;
  using System.Collections.Generic;
  using System.Windows.Forms;
  using System.Text.RegularExpressions;
  using System.Linq;
  using System.Security.Cryptography;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Drawing;
  using System.Text;
  using System.ComponentModel;
  using System.Timers;



/// <summary>
/// Main window
/// </summary>
public class MainWindow : Form
{
    /// <summary>
    /// Port name saved by a successful OpenPort. ReopenPort opens this name again after a reboot
    /// without reading the combo box selection.
    /// </summary>
    private string comPort;

    /// <summary>
    /// Command version of the associate request. OpenPort and ReopenPort reset it to 1. A NACK with
    /// error byte 114 raises it by one and the request is sent again. Only version 1 appends the
    /// extra trailing byte in SendAssociateRequest.
    /// </summary>
    private byte associateCmdVersion;

    /// <summary>
    /// Counter taken from the header of each received frame, little-endian from bytes 9 and 10. For
    /// example, 0x34 at byte 9 and 0x12 at byte 10 give 0x1234. During association this old counter
    /// is sent back together with a new random one.
    /// </summary>
    private UInt16 recievedTxCnt;
    /// <summary>
    /// Random counter picked by the comm handler and proposed to the device by SendSyncTxCounter or
    /// SendSetInitTxCounter.
    /// </summary>
    private UInt16 newTxCnt;
    private Comm commHandler;

    //jobCnt -> running number of sent out messages, used in comm handler to get correct response
    private byte jobCnt;
    /// <summary>
    /// Payload buffer shared by all request builders. DataOut stores this reference in the comm
    /// frame parameters. A resend from RestartTimerTimeout therefore uses whatever the array holds
    /// at that moment.
    /// </summary>
    private byte[] outFrame;
    /// <summary>
    /// Resends of the current frame so far. ParseRxData clears it on every reply.
    /// RestartTimerTimeout stops resending when it reaches 3.
    /// </summary>
    private byte retries;

    /// <summary>
    /// Last port list read through WMI. It is null until the first FillUsbPorts, and
    /// CompareComPorts treats null as a changed list.
    /// </summary>
    private List<ComPort> comPorts;

    /// <summary>
    /// The 24-byte ECDH private key of the latest associate request. It is kept until the reply
    /// brings the device public point for the shared-secret step.
    /// </summary>
    private byte[] secret = new byte[24];
    /// <summary>
    /// Output buffer for the 48-byte shared secret computed while the associate reply is handled.
    /// </summary>
    private byte[] shared = new byte[48];
    /// <summary>
    /// Device serial from the associate reply, stored in reverse byte order. The characters at
    /// index 2 and 3 select device-specific paths across this class. For example, '7' followed by
    /// '4' disables firmware update and shows network settings instead.
    /// </summary>
    private byte[] devSnMsb;
    /// <summary>
    /// Serial of the previous association. When a different serial associates, the bundle progress
    /// is reset, so a half-done bundle update does not continue on another device.
    /// </summary>
    private byte[] devSnPrevious;
    /// <summary>
    /// True for serials with '7' at index 2 and '4' or '5' at index 3. For such devices ParseRxData
    /// answers every Done or NACK reply with a Done message, and a connect Done raises the expected
    /// counter by one.
    /// </summary>
    private bool sendDoneMsg;
    /// <summary>
    /// Device public key point. Its two 24-byte coordinates come from bytes 20..43 and 44..67 of
    /// the associate reply.
    /// </summary>
    private EccPoint Qdev;

    /// <summary>
    /// Reply watchdog. DataOut arms it after every send with an interval that depends on the
    /// command, and ParseRxData stops it when any frame arrives.
    /// </summary>
    private System.Timers.Timer restartTimer;
    /// <summary>
    /// Started after the device reports a reboot or begins flashing. Its handler closes the port
    /// and opens it again, so a new association follows.
    /// </summary>
    private System.Timers.Timer fwUpdateTimer;
    /// <summary>
    /// Polls the port list once a second while no port is open. OpenPort and ReopenPort stop it,
    /// and ClosePort starts it again.
    /// </summary>
    private System.Timers.Timer refreshUsbPortTimer;


    private String updateFileName;
    /// <summary>
    /// Byte 8 of the image file. 0 selects CheckImgFile_F0 and chunked sending by TransferFwData. 1
    /// or 3 selects CheckImgFile_F1_3 and encrypted block sending. 2 selects a bundle. Any other
    /// value, including 0xFF from getImgFormat, is rejected.
    /// </summary>
    private byte imgFormat;
    /// <summary>
    /// Encrypted block size read from the image. CheckImgFile_F1_3 rejects values above 237.
    /// TransferFwDataEncrytped cuts newFwHex into pieces of this size, and
    /// FwUpdateEncrytpedSetParameter announces it to the device.
    /// </summary>
    private UInt16 blockSize;
    /// <summary>
    /// Version text of the image. FwUpdateEncrytpedSetParameter copies exactly 16 bytes of its
    /// UTF-8 encoding into the set-parameter frame.
    /// </summary>
    private String newFwVersionString;
    /// <summary>
    /// Bundle version text from bytes 9..24 of a format 2 file. It is shown when the bundle
    /// finishes and written into the BIB by BibUpdateBundleVersion.
    /// </summary>
    private String newBundleVersionString;
    /// <summary>
    /// BIB version text of an encrypted image. It is null when the image has no BIB part, and
    /// TransferFwDataEncrytped uses that null to decide whether a BIB update follows the firmware.
    /// </summary>
    private String newBibVersionString;
    /// <summary>
    /// True while a bundle file is checked. The part checks in CheckImgFile_F1_3 then leave the
    /// new-version label showing the bundle version instead of each part's version.
    /// </summary>
    private bool showBundleVersion;

    private byte[] curFwVersion;
    private byte[] curBundleVersion;
    private byte[] curHwVersion;
    private byte[] curBibVersion;
    private byte[] curBootloaderVersion;
    private byte[] curBTVersion;
    private byte[] curWLANVersion;
    /// <summary>
    /// Little-endian value from bytes 44..47 of the device-info reply.
    /// </summary>
    private UInt32 curShadowSize;
    private byte curBatteryLevel;


    private byte[] newAppHex;             //hex of new fw for img F2
    private byte[] newBtHex;              //hex of new fw for img F2
    /// <summary>
    /// True when the bundle holds a BT part that CheckImgFile_F1_3 accepted with result 1.
    /// StartUpdate then plans a BT step before the bundle version write.
    /// </summary>
    private bool bundleBtAvailable = false;

    /// <summary>
    /// Steps of a bundle update in their order. StartUpdate moves to the next step before sending a
    /// part. After the reboot that follows each part, the diagnosis and FW update handlers use this
    /// value to tell what comes next.
    /// </summary>
    enum BundleUpdate_Progress_t
    {
      bundleUpdateApp,
      bundleUpdateBt,
      bundleUpdateBundleVersion,
      bundleUpdateEnd
    }
    /// <summary>
    /// Starts at the app step. Association with a new serial, choosing a file, pressing Update and
    /// ClosePort all reset it to this step.
    /// </summary>
    private BundleUpdate_Progress_t bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateApp;
    /// <summary>
    /// Set when the bundle version tag is due to be written. While it is set, the BIB access-level
    /// reply writes the tag through BibUpdateBundleVersion instead of starting a BIB record
    /// transfer.
    /// </summary>
    private bool bundleVersionUpdateOn = false;
    /// <summary>
    /// Makes the next diagnosis-enter reply reboot the device and shortens the reboot wait to 6 s.
    /// The reboot-done handler clears it.
    /// </summary>
    private bool rebootAfterBundleVersion = false;

    private byte[] newFwHex;              //the content of the update file (without first 16 bytes for F0 (including size)

    /// <summary>
    /// Number of bundle parts that passed their check. It is shown as N in the "Update step: x/N"
    /// label.
    /// </summary>
    private byte bundleFwAmount = 0;
    /// <summary>
    /// True while a bundle is being installed across several reboots. It is set only by the Update
    /// button, for format 2 files on devices other than '7','4' and '7','5'.
    /// </summary>
    private bool bundleUpdateOn = false;

    /// <summary>
    /// BIB records of an encrypted image, sent one record per reply by TransferBibUpdate.
    /// </summary>
    private byte[] newBibUpdate;

    /// <summary>
    /// Flash start address, read from the second data block of an F0 image. TransferFwData adds
    /// updateOffset to it for each chunk.
    /// </summary>
    private UInt32 newFWAdr;
    /// <summary>
    /// Length of newBibUpdate. It stays 0 when the image has no BIB part or the device BIB version
    /// sorts above the image's.
    /// </summary>
    private UInt32 newBibSize;
    /// <summary>
    /// Firmware length. F0 images take it from their first decrypted block, and encrypted images
    /// from a 4-byte field before the data. TransferFwData sends it in the CRC check frame.
    /// </summary>
    private UInt32 newFwSize;
    /// <summary>
    /// Firmware CRC. F0 images take it from their first decrypted block, and F2 files compute it
    /// over the whole file. The CRC-check reply is compared with it.
    /// </summary>
    private UInt16 newFwCrc;
    /// <summary>
    /// Bytes of newFwHex already sent. It is reset to 0 when the end frame goes out, so the next
    /// transfer starts at the first byte.
    /// </summary>
    private UInt32 updateOffset;
    /// <summary>
    /// Offset of the next record in newBibUpdate. BibUpdateSetParameter resets it to 0.
    /// </summary>
    private UInt32 bibUpdateOffset;
    /// <summary>
    /// Set once the firmware transfer ended and the device confirmed it. The FW-update-leave and
    /// diagnosis-enter replies then continue toward the reboot. The diagnosis handler clears it
    /// when it sends the reboot.
    /// </summary>
    private bool fwUpdateOn = false;
    /// <summary>
    /// Set at the first encrypted block when the image carries a BIB version. The FW-update-leave
    /// reply then enters the BIB cluster, and the reboot comes only after the BIB transfer.
    /// </summary>
    private bool bibUpdateOn = false;
    /// <summary>
    /// Set by CheckImgFile_F1_3 for images with device id 0xfe. It switches the encrypted transfer
    /// to the first-block command 0x08 and the end command 0x09.
    /// </summary>
    private bool btUpdateAvailable = false;
    private bool wlanUpdateAvailable = false;
    private bool bootloaderUpdateAvailable = false;
    /// <summary>
    /// Network settings held as 16-byte text buffers. They are filled from the device files or from
    /// the text boxes, and FsWriteIpSetting writes them back.
    /// </summary>
    private byte[] ipAdr = new byte[16];
    private byte[] subnetMask = new byte[16];
    private byte[] gateway = new byte[16];
    private bool ipSettingOn = false;
    /// <summary>
    /// 0 for DHCP and nonzero for a static address. It is read from byte 19 of the netConfig.bin
    /// read reply and written as the single data byte of that file.
    /// </summary>
    private byte fixIpEnalbed = 0;

    /// <summary>
    /// Pattern for the four hex digits after "VID_" in a PnP device id. For example, "VID_1A2B"
    /// yields "1A2B". pidPattern does the same for "PID_".
    /// </summary>
    private const string vidPattern = "VID_([0-9A-F]{4})";
    private const string pidPattern = "PID_([0-9A-F]{4})";

    /// <summary>
    /// BIB entry tags. BibUpdateBundleVersion and BibReadInstallationNo send them as little-endian
    /// byte pairs: 0x0205 as 0x05 0x02 and 0x0707 as 0x07 0x07.
    /// </summary>
    enum Bib_Tag_t
    {
      bib_BundleVersion = 0x0205,
      bib_AOC_InstallationNumber = 0x0707,
      bib_Empty_Value = 0xFFFF,
    }

    /// <summary>
    /// Only bibReadInstallNo makes the BIB replies read the installation number. bibReadEnd keeps
    /// later BIB replies from starting that read again.
    /// </summary>
    private enum BibRead_Progress_t
    {
      bibReadInstallNo,
      bibReadEnd
    }
    private BibRead_Progress_t bibReadProgress;

    /// <summary>
    /// Order of the file reads. FsReadStart picks the first step, and each read reply moves to the
    /// next step. The address files are skipped when the device reports DHCP.
    /// </summary>
    private enum FsRead_Progress_t
    {
      fsReadNetConfig,
      fsReadIpAdr,
      fsReadSubnetMask,
      fsReadGateway,
      fsReadInstallNo,
      fsReadEnd,
    }
    private FsRead_Progress_t fsReadProgress;

    /// <summary>
    /// Order of the network-setting writes. The address files come first and netConfig.bin is
    /// written last.
    /// </summary>
    private enum FsWrite_Progress_t
    {
      fsWriteIpAdr,
      fsWriteSubnetMask,
      fsWriteGateway,
      fsWriteNetConfig,
      fsWriteEnd,
    }
    private FsWrite_Progress_t fsWriteProgress;

    /// <summary>
    /// One serial port found through WMI: its COM name, the four-digit VID and PID, the description
    /// and the manufacturer.
    /// </summary>
    private struct ComPort
    {
      public string name;
      public string vid;
      public string pid;
      public string description;
      public string manufacturer;
    };

    /// <summary>
    /// Control bits attached to every frame. ack is 0 for requests and 3 in SendDoneMsg, and aes is
    /// 0 only for the associate exchange.
    /// </summary>
    public struct ControlStruct_t
    {
      public byte ack;
      public byte aes;
      public byte protocolVersion;
    };

    /// <summary>
    /// One value per pan_ panel. ChangeStackPage shows the matching panel, and pageUnknown shows
    /// none.
    /// </summary>
    private enum StackPage_t
    {
      pageStart,
      pageAssociate,
      pageFWUpdate,
      pageFWUpdating,
      pageIpSetting,
      pageUnknown,
    };

    //Status
    private enum fwUpdateError_t
    {
      /// <summary>
      /// Error codes compared with byte 13 of an error reply in the encrypted-transfer branch.
      /// InvalidBlockSize and InvalidAddress report an invalid image file.
      /// </summary>
      FwUpdateErrorDefault,
      FwUpdateErrorInvalidBlockSize,
      FwUpdateErrorInvalidAddress,
      FwUpdateErrorFlashWrite,
      fwUpdateErrorCrcCheck,
    };
    private enum FwUpdateStatus_t
    {
      FwUpdateStatusError,
      FwUpdateStatusSucceeded,
    };
    //Bib access level
    private enum Bib_AccessLevel_t
    {
      /// <summary>
      /// The enum value is sent as the single payload byte of BIB command 0x02.
      /// </summary>
      bal_userNormalOperation,
      bal_userSetup,
      bal_factorySetup,
    };


    /// <summary>
    /// constructor
    /// </summary>
    public MainWindow()
    {
      // The designer controls must exist first, because the lines below size the form from
      // pan_StartPage and write to labels.
      InitializeComponent();
      this.restartTimer = new System.Timers.Timer();
      this.fwUpdateTimer = new System.Timers.Timer();
      this.refreshUsbPortTimer = new System.Timers.Timer();


      // The comm handler receives this window when it is created.
      this.commHandler = new Comm(this);
      this.devSnMsb = new byte[8];
      this.devSnPrevious = new byte[8];
      this.jobCnt = 0;
      this.retries = 0;

      this.fwUpdateOn = false;
      this.bibUpdateOn = false;
      this.ipSettingOn = false;

      this.bundleUpdateOn = false;
      this.bundleVersionUpdateOn = false;
      this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateApp;
      try
      {
        // Timer handlers are attached before StartPage and FillUsbPorts run. The port poll starts
        // only after the first list fill, so that fill runs on the UI thread.
        this.restartTimer.Elapsed += new ElapsedEventHandler(this.RestartTimerTimeout);
        this.refreshUsbPortTimer.Elapsed += new ElapsedEventHandler(this.RefreshUsbPortTimerTimeout);
        this.fwUpdateTimer.Elapsed += new ElapsedEventHandler(this.FwUpdateTimerTimeout);
        // The designer places every panel side by side on a wide form. The form is shrunk to the
        // start panel plus margins instead: 364x245 in the designer gives 414x395.
        this.Width = this.pan_StartPage.Width + 50;
        this.Height = this.pan_StartPage.Height + 150;
        this.StartPosition = FormStartPosition.CenterScreen;

        // Buffers for the device public point are allocated once here and overwritten by every
        // association.
        this.Qdev = new EccPoint();
        this.Qdev.x = new byte[24];
        this.Qdev.y = new byte[24];

        this.StartPage();
        this.FillUsbPorts();
        this.refreshUsbPortTimer.Interval = 1000;
        this.refreshUsbPortTimer.Start();

        // Clears the placeholder version text set by the designer.
        if (lbl_newFwVersionValue.InvokeRequired)
        {
          lbl_newFwVersionValue.Invoke(new Action(() => lbl_newFwVersionValue.Text = ""));
        }
        else
        {
          lbl_newFwVersionValue.Text = "";
        }
      }

      catch (Exception e)
      {
        MessageBox.Show("Error: " + e.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);

      }
    }



    /// <summary>
    /// gets all USB serial ports with "(COMXX)").
    /// returns list of type ComPort
    /// </summary>
    private List<ComPort> GetSerialPorts()
    {
      // WMI query for Plug and Play entities whose name contains "(COM" followed by a digit. This
      // matches any device that exposes a COM port, not only USB adapters.
      using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM[0-9]%'"))
      {
        return searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p =>
        {
          ComPort port = new ComPort();
          port.name = p.GetPropertyValue("Name").ToString();
          // Keeps the text between the last "(" and the final character. For example, "Serial
          // Device (COM12)" becomes "COM12".
          port.name = port.name.Substring(port.name.LastIndexOf("(") + 1);
          port.name = port.name.Substring(0, port.name.Length - 1);
          // vid first holds the whole PnP id. The regex below replaces it with the VID digits.
          // When the id has no VID_ part, vid keeps the whole id, and pid stays null when no PID_
          // part exists.
          port.vid = p.GetPropertyValue("PNPDeviceID").ToString();
          port.description = p.GetPropertyValue("Description")?.ToString();
          port.manufacturer = p.GetPropertyValue("Manufacturer")?.ToString();
          Match vidMatch = Regex.Match(port.vid, vidPattern, RegexOptions.IgnoreCase);
          Match pidMatch = Regex.Match(port.vid, pidPattern, RegexOptions.IgnoreCase);
          if (vidMatch.Success)
          {
            port.vid = vidMatch.Groups[1].Value;
          }
          if (pidMatch.Success)
          {
            port.pid = pidMatch.Groups[1].Value;
          }
          return port;
        }).ToList();
      }
    }

    /// <summary>
    /// creates a messagebox with timer
    /// </summary>
    /// <param name="title">Title of the messagebox</param>
    /// <param name="text">Content of the messagebox</param>
    void ShowMsgBox(string title, string text)
    {
      // MessageBox.Show takes the text first and the caption second, hence the swapped order. The
      // box is modal, so the handler that called it does not send its next request until the user
      // clicks OK.
      MessageBox.Show(text, title, MessageBoxButtons.OK);
    }

    /// <summary>
    /// callback for restart timer
    /// closes port after timeout if no rx data
    /// </summary>
    private void RestartTimerTimeout(Object source, ElapsedEventArgs e)
    {
      // The timer repeats by default, so it is stopped before resending to keep it from firing
      // again during the resend. DataOut arms it again.
      this.restartTimer.Stop();
      if(this.retries < 3)
      {
        // Resends the frame parameters last written to the comm handler, including the same job
        // number. DataOut also rearms the timer for the next wait.
        this.DataOut(this.commHandler.frameParam.dst,
                    this.commHandler.frameParam.src,
                    this.commHandler.frameParam.cluster,
                    this.commHandler.frameParam.cmd,
                    this.commHandler.frameParam.cmdVersion,
                    this.commHandler.frameParam.jobNo,
                    this.commHandler.frameParam.pldCtrl,
                    (byte)this.commHandler.frameParam.len,
                    ref this.commHandler.frameParam.inByte);
        // With retries at 0, 1 and 2 the frame is sent again, so a frame goes out at most four
        // times in all before the timeout message.
        this.retries++;
      }
      else
      {
        // The count is reset so a later frame gets its own three resends. The port stays open, and
        // the user has to disconnect and reconnect.
        this.retries = 0;
        ShowMsgBox("Time out", "Communication time out");
        this.statusLabel.Text = "Communication time out, please reconnect device";
      }
    }

    /// <summary>
    /// timeout callback
    /// will refresh the serial com ports
    /// </summary>
    private void RefreshUsbPortTimerTimeout(Object source, ElapsedEventArgs e)
    {

      // Runs on a pool thread. This is why FillUsbPorts goes through Invoke when InvokeRequired is
      // true.
      this.refreshUsbPortTimer.Interval = 1000;
      this.refreshUsbPortTimer.Start();
      this.FillUsbPorts();
    }

    /// <summary>
    /// timeout callback
    /// will switch to start page after reboot
    /// </summary>
    private void FwUpdateTimerTimeout(Object source, ElapsedEventArgs e)
    {
      // Stopping first makes this a one-shot wait. Closing and reopening the port starts a new
      // association with the rebooted device, and the page then follows the association replies.
      this.fwUpdateTimer.Stop();
      this.commHandler.CloseUsbPort();
      this.statusLabel.Text = "FW Update succeeded";
      this.ReopenPort();
    }

    /// <summary>
    /// gets all available USB serial ports
    /// and shows the first one in the list.
    /// </summary>
    private void FillUsbPorts()
    {
      // Only a change in the ordered port names rebuilds the combo box and resets the detail
      // labels. An unchanged list keeps the user's selection.
      List<ComPort> newComPorts = this.GetSerialPorts();
      if (!this.CompareComPorts(comPorts, newComPorts))
      {
        comPorts = newComPorts;

        // The constructor calls this on the UI thread and the poll timer calls it on a pool
        // thread, hence the two branches for every control update.
        if (lbl_Description.InvokeRequired)
        {
          lbl_Description.Invoke(new Action(() => lbl_Description.Text = "Description:"));
          lbl_Manufacturer.Invoke(new Action(() => lbl_Manufacturer.Text = "Manufacturer:"));
          lbl_VendorID.Invoke(new Action(() => lbl_VendorID.Text = "Vendor Identifier:"));
          lbl_ProductID.Invoke(new Action(() => lbl_ProductID.Text = "Product Identifier:"));
        }
        else
        {
          lbl_Description.Text = "Description:";
          lbl_Description.Text = "Description:";
          lbl_Manufacturer.Text = "Manufacturer:";
          lbl_VendorID.Text = "Vendor Identifier:";
          lbl_ProductID.Text = "Product Identifier:";
        }
        if (cbo_serialPortListBox.InvokeRequired)
        {
          cbo_serialPortListBox.Invoke(new Action(() => cbo_serialPortListBox.Items.Clear()));

          comPorts = GetSerialPorts();
          foreach (var dev in comPorts)
          {
            cbo_serialPortListBox.Invoke(new Action(() => cbo_serialPortListBox.Items.Add(dev.name)));
          }
          // Selecting index 0 raises SelectedIndexChanged, which fills the detail labels for the
          // first port.
          if (cbo_serialPortListBox.Items.Count > 0)
          {
            cbo_serialPortListBox.Invoke(new Action(() => cbo_serialPortListBox.SelectedIndex = 0));
          }
        }
        else
        {
          cbo_serialPortListBox.Items.Clear();
          foreach (var dev in comPorts)
          {
            cbo_serialPortListBox.Items.Add(dev.name);
          }
          if (cbo_serialPortListBox.Items.Count > 0)
          {
            cbo_serialPortListBox.SelectedIndex = 0;
          }
        }
      }
      comPorts = newComPorts;
    }

    /// <summary>
    /// Compares the ordered names only. A null old list counts as changed, so the first call always
    /// fills the box. The same ports in a different order also count as changed. newComPorts must
    /// not be null.
    /// </summary>
    private bool CompareComPorts(List<ComPort> comPorts, List<ComPort> newComPorts)
    {
      if (comPorts == null)
      {
        return false;
      }
      if (comPorts.Count != newComPorts.Count)
      {
        return false;
      }
      for (int i = 0; i < comPorts.Count; i++)
      {
        if (comPorts[i].name != newComPorts[i].name)
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// When the box is empty, the index is -1 and ShowUsbPort matches no entry, so the labels keep
    /// their reset text.
    /// </summary>
    private void Cbo_serialPortListBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        int selectedIndex = this.cbo_serialPortListBox.SelectedIndex;
        this.ShowUsbPort(selectedIndex);
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }
    /// <summary>
    /// Works like indexing with a range check. An index outside the list changes no label.
    /// </summary>
    private void ShowUsbPort(int idx)
    {
      for (int i = 0; i < this.comPorts.Count; i++)
      {
        if (i == idx)
        {
          this.lbl_Description.Text = "Description: " + this.comPorts[i].description;
          this.lbl_VendorID.Text = "Vendor Identifier: " + this.comPorts[i].vid;
          this.lbl_ProductID.Text = "Product Identifier: " + this.comPorts[i].pid;
          this.lbl_Manufacturer.Text = "Manufacturer: " + this.comPorts[i].manufacturer;
        }
      }
    }
    /// <summary>
    /// Only the form's own controls are scanned. Each one whose name starts with "pan_" is hidden
    /// and moved to (12, 38), so all pages share one spot. Then the requested page is shown, and
    /// pageUnknown leaves every page hidden.
    /// </summary>
    private void ChangeStackPage(StackPage_t page)
    {
      try
      {
        foreach (Control c in Controls)
        {
          if (c.Name.IndexOf("pan_") == 0)
          {
            if(c.InvokeRequired)
            {
              c.Invoke(new Action(() => c.Visible = false));
              c.Invoke(new Action(() => c.Left = 12));
              c.Invoke(new Action(() => c.Top = 38));
            }
            else
            {
              c.Visible = false;
              c.Left = 12;
              c.Top = 38;
            }
            
          }
        }
        if (page == StackPage_t.pageStart)
        {
          if(this.pan_StartPage.InvokeRequired)
          {
            this.pan_StartPage.Invoke(new Action(() => pan_StartPage.Visible = true));
          }
          else
          {
            this.pan_StartPage.Visible = true;
          }

        }
        else if (page == StackPage_t.pageAssociate)
        {
          if (this.pan_AssociatePage.InvokeRequired)
          {
            this.pan_AssociatePage.Invoke(new Action(() => this.pan_AssociatePage.Visible = true));
          }
          else
          {
            this.pan_AssociatePage.Visible = true;
          }
        }
        else if (page == StackPage_t.pageFWUpdate)
        {
          if (this.pan_FWUpdatePage.InvokeRequired)
          {
            this.pan_FWUpdatePage.Invoke(new Action(() => this.pan_FWUpdatePage.Visible = true));
          }
          else
          {
            this.pan_FWUpdatePage.Visible = true;
          }

        }
        else if (page == StackPage_t.pageFWUpdating)
        {
          if (this.pan_FWUpdatingPage.InvokeRequired)
          {
            this.pan_FWUpdatingPage.Invoke(new Action(() => this.pan_FWUpdatingPage.Visible = true));
          }
          else
          {
            this.pan_FWUpdatingPage.Visible = true;
          }
        }
        else if (page == StackPage_t.pageIpSetting)
        {
          if (this.pan_IpSettingPage.InvokeRequired)
          {
            this.pan_IpSettingPage.Invoke(new Action(() => this.pan_IpSettingPage.Visible = true));
          }
          else
          {
            this.pan_IpSettingPage.Visible = true;
          }
        }
      }

      catch (Exception e)
      {
        MessageBox.Show("Error: " + e.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }


    }


    /// <summary>
    /// Acts only when a port is selected. On success it stops the port poll, saves the name for
    /// ReopenPort, waits 100 ms and sends the associate request with command version 1. The
    /// association continues in HandleClusterGeneral.
    /// </summary>
    private void OpenPort()
    {
      if (this.cbo_serialPortListBox.SelectedItem != null)
      {
        Comm.UsbConnectState_t state = this.commHandler.OpenUsbPort(this.cbo_serialPortListBox.SelectedItem.ToString());

        if (state == Comm.UsbConnectState_t.connectOk)
        {
          this.refreshUsbPortTimer.Stop();
          this.comPort = this.cbo_serialPortListBox.SelectedItem.ToString();

          //Sleep for 100 ms before sending asso request
          System.Threading.Thread.Sleep(100);
          this.associateCmdVersion = 1;
          this.SendAssociateRequest(associateCmdVersion);
          this.AssoPage();
          this.statusLabel.Text = "Associating";
        }
        else if (state == Comm.UsbConnectState_t.connectError)
        {
          this.statusLabel.Text = "Connect error";
        }
        else if (state == Comm.UsbConnectState_t.connectOpenError)
        {
          this.statusLabel.Text = "Can not open USB port, please reset USB device";
        }
        else if (state == Comm.UsbConnectState_t.connectNoUsb)
        {
          this.statusLabel.Text = "No USB is found";
        }
      }
    }

    /// <summary>
    /// Same sequence as OpenPort, but it uses the saved comPort name and has no 100 ms pause.
    /// FwUpdateTimerTimeout calls it after a reboot.
    /// </summary>
    private void ReopenPort()
    {
      Comm.UsbConnectState_t state = this.commHandler.OpenUsbPort(this.comPort);

      if (state == Comm.UsbConnectState_t.connectOk)
      {
        this.refreshUsbPortTimer.Stop();

        this.associateCmdVersion = 1;
        this.SendAssociateRequest(associateCmdVersion);
        this.AssoPage();
        this.statusLabel.Text = "Associating";
      }
      else if (state == Comm.UsbConnectState_t.connectError)
      {
        this.statusLabel.Text = "Connect error";
      }
      else if (state == Comm.UsbConnectState_t.connectOpenError)
      {
        this.statusLabel.Text = "Can not open USB port, please reset USB device";
      }
      else if (state == Comm.UsbConnectState_t.connectNoUsb)
      {
        this.statusLabel.Text = "No USB is found";
      }
    }

    /// <summary>
    /// When a session key is valid and the FW update page is visible, it first tells the device to
    /// leave FW update with result 0. The 5 ms pause lets that frame go out before the port closes.
    /// Afterwards every workflow flag and the bundle step go back to their start values, and the
    /// port poll restarts.
    /// </summary>
    private void ClosePort()
    {
      this.restartTimer.Stop();
      this.fwUpdateTimer.Stop();
      if(this.commHandler.sessionKeyValid() && this.pan_FWUpdatePage.Visible)
      {
        this.LeaveFWUpdate(0);
        System.Threading.Thread.Sleep(5);
      }

      this.refreshUsbPortTimer.Interval = 1000;
      this.refreshUsbPortTimer.Start();
      // The timers are stopped a second time because LeaveFWUpdate above went through DataOut,
      // which rearms the reply timer.
      this.restartTimer.Stop();
      this.fwUpdateTimer.Stop();
      this.fwUpdateOn = false;
      this.bibUpdateOn = false;
      this.ipSettingOn = false;

      this.bundleUpdateOn = false;
      this.bundleVersionUpdateOn = false;
      this.rebootAfterBundleVersion = false;
      this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateApp;
      this.retries = 0;
      this.statusLabel.Text = "Disconnected";
      this.commHandler.CloseUsbPort();
      this.StartPage();
    }


    /// <summary>
    /// Writes every frame field into the comm handler and sends the frame, then arms the reply
    /// timer. The wait is 5000 ms for the associate request (cluster 1, command 0), 2000 ms for
    /// clusters 241 (0xF1) and 242 (0xF2), and 500 ms otherwise. Stopping the timer first keeps an
    /// old timeout from firing during this send. RestartTimerTimeout resends the stored fields.
    /// </summary>
    private void DataOut(byte dst, byte src, byte cluster, byte cmd, byte cmdVersion, byte jobNo,
                    MainWindow.ControlStruct_t pldCtrl, byte len, ref byte[] inByte)
    {
      this.restartTimer.Stop();
      this.commHandler.frameParam.dst = dst;
      this.commHandler.frameParam.src = src;
      this.commHandler.frameParam.cluster = cluster;
      this.commHandler.frameParam.cmd = cmd;
      this.commHandler.frameParam.cmdVersion = cmdVersion;
      this.commHandler.frameParam.jobNo = jobNo;
      this.commHandler.frameParam.pldCtrl = pldCtrl;
      this.commHandler.frameParam.len = len;
      this.commHandler.frameParam.inByte = inByte;
      this.commHandler.SendUsbData();
      if(cmd == 0 && cluster == 1)
      {
        this.restartTimer.Interval = 5000;
      }
      else if(cluster == 241 || cluster == 242)//Fw update and BIB
      {
        this.restartTimer.Interval = 2000;
      }
      else
      {
        this.restartTimer.Interval = 500;
      }
      this.restartTimer.Start();
    }

    /// <summary>
    /// Takes buffered frames from the comm handler one at a time and passes each to ParseRxData,
    /// until GetUsbData returns an empty array. Requests sent by the handlers during this loop get
    /// their replies on a later call.
    /// </summary>
    public void ReadUsbRxData()
    {
      byte[] inBytes;
      do
      {
        inBytes = this.commHandler.GetUsbData();
        if (inBytes.Length > 0)
        {
          this.ParseRxData(inBytes);
        }
      } while (inBytes.Length > 0);
    }

    /// <summary>
    /// Draws a new random private key on every call and derives its public point. The frame holds 8
    /// zero bytes in the serial slot, then the 24-byte x and y coordinates. Command version 1 adds
    /// one zero byte, giving 57 bytes; other versions give 56. It goes unencrypted to cluster 1,
    /// command 0.
    /// </summary>
    private void SendAssociateRequest(byte cmdVersion)
    {

      ControlStruct_t pldCtrl;
      byte[] privateKey = new byte[24];

      using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(privateKey);    //randomized secret
      }
      // The private key is kept in secret for the shared-secret step when the reply arrives.
      Array.Copy(privateKey, 0, secret, 0, 24);

      EccPoint p = new EccPoint();
      p.x = new byte[24];
      p.y = new byte[24];
      Ecdh.Ecc_make_key(ref p, privateKey);


      // devSnMsb is cleared so the serial slot is sent as zeros. The reply fills it again, and the
      // previous serial stays in devSnPrevious for comparison.
      devSnMsb.Fill<byte>(0);
      this.outFrame = new byte[0];
      this.outFrame = outFrame.Append<byte>(devSnMsb);
      this.outFrame = outFrame.Append<byte>(p.x);
      this.outFrame = outFrame.Append<byte>(p.y);
      if (cmdVersion == 1)
      {

        // Only command version 1 carries this zero byte.
        byte[] maxUsbReceptions = new byte[1];
        this.outFrame = outFrame.Append<byte>(maxUsbReceptions);
      }

      pldCtrl.protocolVersion = 1;    //2 for CC20
      pldCtrl.aes = 0;
      pldCtrl.ack = (0 << 1) | 0x00;
      // Each request takes the next job number. jobCnt is a byte, so after 255 it wraps to 0.
      this.DataOut(0xff, 0x00, 0x01, 0x00, cmdVersion, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);

    }

    /// <summary>
    /// Acknowledges a device message by echoing its cluster, command, version and job number with
    /// ack bits 3 and no payload. It writes the comm frame parameters directly instead of going
    /// through DataOut, so no reply timer is armed. Only the associate acknowledgement goes
    /// unencrypted.
    /// </summary>
    private void SendDoneMsg(byte cluster, byte cmd, byte cmdVersion, byte jobNo, byte len, byte[] inByte)
    {
      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      if (cluster == 1 && cmd == 0)
      {
        pldCtrl.aes = 0;                      //flag for aes128 encryption
      }
      else
      {
        pldCtrl.aes = 1;
      }

      pldCtrl.ack = (1 << 1) | 0x01;
      this.commHandler.frameParam.dst = 0xff;
      this.commHandler.frameParam.src = 0x00;
      this.commHandler.frameParam.cluster = cluster;
      this.commHandler.frameParam.cmd = cmd;
      this.commHandler.frameParam.cmdVersion = cmdVersion;
      this.commHandler.frameParam.jobNo = jobNo;
      this.commHandler.frameParam.pldCtrl = pldCtrl;
      this.commHandler.frameParam.len = len;
      this.commHandler.frameParam.inByte = inByte;
      this.commHandler.SendUsbData();

    }

    /// <summary>
    /// Diagnosis cluster (0xF0) command 0xFF with an empty payload. HandleClusterDiagnosis handles
    /// the 0xFF reply and waits for the reboot with fwUpdateTimer.
    /// </summary>
    private void Reboot()
    {
      ControlStruct_t pldCtrl;
      pldCtrl.aes = 1;              //flag for aes
      pldCtrl.ack = 0;
      pldCtrl.protocolVersion = 1;    //2 for CC20

      this.DataOut(0xff, 0x00, 0xF0, 0xFF, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
    }

    //Cluster 1
    private void HandleClusterGeneral(byte[] inBytes)
    {
      // Header layout used by every handler. Byte 4 is the job number, the low two bits of byte 5
      // are the message type (1 Done or data, 2 NACK), byte 6 is the source cluster, byte 7 the
      // command and byte 8 the command version. Bytes 9..10 carry the counter, and the payload
      // starts at byte 12.
      byte cmd = inBytes[7];
      byte dirMsgType = (byte)(inBytes[5] & 0x03);
      byte src = inBytes[6];
      byte cmdVersion = inBytes[8];
      byte jobNo = inBytes[4];

      switch (cmd)
      {
        case 0x00: //Associate
          {
            if (dirMsgType == 0x2)                               //NACK command
            {
              // A NACK whose first payload byte is 114 makes the tool retry with the next command
              // version. Any other NACK ends the attempt with a status message.
              if (inBytes[12] == 114)
              {
                this.associateCmdVersion++;
                this.SendAssociateRequest(associateCmdVersion);
                this.AssoPage();
                this.statusLabel.Text = "Associating";
              }
              else
              {
                this.statusLabel.Text = "NACK received. Please reconnect device!";
              }
            }
            else
            {
              // Replies shorter than 56 bytes end the attempt: the user is told the firmware does
              // not match, and the start page is shown.
              if (inBytes.Length < 56)  //minimum message length
              {
                this.ShowMsgBox("Associating", "Device FW does not match");
                this.StartPage();
                break;
              }

              // Byte 11 is compared with the frame length minus 14 (2+7+3+2). When they are equal
              // the frame has no RSSI byte; otherwise the comm handler is told to expect one. For
              // example, a 70-byte frame with 56 in byte 11 sets the RSSI size to 0.
              if (inBytes.Length - 2 - 7 - 3 - 2 == inBytes[11])
              {
                this.commHandler.SetRssiSize(0);
              }
              else
              {
                this.commHandler.SetRssiSize(1);
              }

              // The eight serial bytes at 12..19 are stored in reverse order. Byte 19 becomes
              // index 0, and bytes 17 and 16 become indexes 2 and 3, the two characters checked
              // throughout this class.
              this.devSnMsb[0] = inBytes[19];
              this.devSnMsb[1] = inBytes[18];
              this.devSnMsb[2] = inBytes[17];
              this.devSnMsb[3] = inBytes[16];
              this.devSnMsb[4] = inBytes[15];
              this.devSnMsb[5] = inBytes[14];
              this.devSnMsb[6] = inBytes[13];
              this.devSnMsb[7] = inBytes[12];

              if (!this.devSnMsb.SequenceEqual(this.devSnPrevious))
              {
                this.devSnMsb.CopyTo(devSnPrevious, 0);
                this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateApp;
                this.bundleUpdateOn = false;
              }


              this.sendDoneMsg = false;
              // The Done acknowledgement for devices '7','4' and '7','5' is sent before the shared
              // secret is computed.
              if (this.devSnMsb[2] == (byte)'7')
              {
                if (this.devSnMsb[3] == (byte)'4' || this.devSnMsb[3] == (byte)'5')
                {
                  this.sendDoneMsg = true;
                  this.SendDoneMsg(src, cmd, cmdVersion, jobNo, 0, inBytes);
                }
              }


              // The device public point follows the serial: x at bytes 20..43 and y at 44..67.
              for (byte i = 0; i < 24; i++)
              {
                this.Qdev.x[i] = inBytes[20 + i];
              }
              for (byte i = 0; i < 24; i++)
              {
                this.Qdev.y[i] = inBytes[44 + i];
              }

              // The shared-secret routine works on unmanaged buffers. The private key and the
              // 48-byte output are copied into HGlobal memory, the session info is taken from the
              // output buffer, and both buffers are freed as soon as SetSessionInfos returns.
              IntPtr secretForC = Marshal.AllocHGlobal(secret.Length);
              Marshal.Copy(secret, 0, secretForC, secret.Length);
              IntPtr sharedForC = Marshal.AllocHGlobal(shared.Length);
              Marshal.Copy(shared, 0, sharedForC, shared.Length);

              Ecdh.Ecc_shared_secret(sharedForC, ref this.Qdev, secretForC);
              this.commHandler.SetSessionInfos(sharedForC);
              Marshal.FreeHGlobal(secretForC);
              Marshal.FreeHGlobal(sharedForC);

              // Association ends by proposing a counter: the counter just received plus a new
              // random one go to the connect command. The connect reply finishes the session
              // setup.
              this.SendSyncTxCounter(this.recievedTxCnt);
              this.statusLabel.Text = "Associated";
            }
            break;
          }

        case 0x03: //connect
          {
            if (dirMsgType == 0x1)                              //Done command
            {
              // A connect Done is accepted only when the header counter at bytes 9..10 equals the
              // counter echoed at 12..13, for example 0x34,0x12 in both places. The comm counter
              // is then set, and diagnosis mode is entered to read the device information.
              if (inBytes[10] == inBytes[13] &&
                  inBytes[9] == inBytes[12])
              {
                if (this.sendDoneMsg)
                {
                  //cc20 implicitly increments session counter after connect done
                  this.recievedTxCnt++;
                }
                this.commHandler.SetCounter(this.recievedTxCnt);
                this.EnterDiagnosisMode();
                this.statusLabel.Text = "Connected with " + Encoding.UTF8.GetString(this.devSnMsb);
              }
              else
              {
                this.ShowMsgBox("Association", "Wrong TX counter!");
                this.statusLabel.Text = "Error occurred! Please reconnect device!";
              }
            }
            else
            {
              // Any connect reply other than Done falls back to setting an initial counter with
              // command 0x15.
              this.SendSetInitTxCounter();
            }
            break;
          }

        case 0x15: //SetInitTxCounter
          {
            if (dirMsgType == 0x1)                              //Done command
            {
              // After the initial counter is set, the flow goes on exactly as after a connect
              // Done.
              this.EnterDiagnosisMode();
              this.statusLabel.Text = "Connected with " + Encoding.UTF8.GetString(this.devSnMsb);
            }
            else
            {
              this.ShowMsgBox("Association", "Sync TX counter failed!");
              this.statusLabel.Text = "Error occurred! Please reconnect device!";
            }
            break;
          }
      }
    }
    //Cluster 240
    private void HandleClusterDiagnosis(byte[] inBytes)
    {
      byte cmd = inBytes[7];
      byte dirMsgType = (byte)(inBytes[5] & 0x03);

      switch (cmd)
      {
        case 0x00: //Reboot
          {
            // Entering diagnosis is the step that follows each workflow, and the flags choose what
            // happens. A finished firmware transfer drops the firmware buffer and reboots. IP
            // settings or a written bundle version also reboot. Otherwise the device information
            // is read.
            if (this.fwUpdateOn)
            {
              this.fwUpdateOn = false;
              Array.Resize(ref this.newFwHex, 0);
              this.Reboot();
            }
            else if(this.ipSettingOn ||
                    this.rebootAfterBundleVersion)
            {
              this.Reboot();
            }
            else
            {
              this.GetInfo();
            }
            break;
          }

        case 0x01: //Get latest ParaRes and InstallNr
          {
            // Leaving diagnosis lands here. A pending bundle-version step enters the BIB to write
            // the tag. A pending BT step shows the update page, which enters FW update again and
            // so continues the bundle.
            if(this.bundleUpdateProgress == BundleUpdate_Progress_t.bundleUpdateBundleVersion)
            {
              this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateEnd;
              this.bundleVersionUpdateOn = true;
              this.EnterBib();
            }
            else if (this.bundleUpdateProgress == BundleUpdate_Progress_t.bundleUpdateBt)
            {
              this.FwUpdatePage();
            }
            else if (this.devSnMsb[2] == (byte)'6' ||
                     this.devSnMsb[2] == (byte)'8')
            {
              this.FwUpdatePage();
              if (lbl_installationNoLabel.InvokeRequired)
              {
                lbl_installationNoLabel.Invoke(new Action(() => lbl_installationNoLabel.Visible = false));
              }
              else
              {
                lbl_installationNoLabel.Visible = false;
              }

              if (lbl_installationNoValue.InvokeRequired)
              {
                lbl_installationNoValue.Invoke(new Action(() => lbl_installationNoValue.Visible = false));
              }
              else
              {
                lbl_installationNoValue.Visible = false;
              }
            }
            else
            {
              if (lbl_installationNoLabel.InvokeRequired)
              {
                lbl_installationNoLabel.Invoke(new Action(() => lbl_installationNoLabel.Visible = true));
              }
              else
              {
                lbl_installationNoLabel.Visible = true;
              }
              if (lbl_installationNoValue.InvokeRequired)
              {
                lbl_installationNoValue.Invoke(new Action(() => lbl_installationNoValue.Visible = true));
              }
              else
              {
                lbl_installationNoValue.Visible = true;
              }

              // Devices '7','4' and '7','5' read the installation number from the device file
              // system. All other devices read it from the BIB.
              if (this.devSnMsb[2] == (byte)'7')
              {
                if (this.devSnMsb[3] == (byte)'4' || this.devSnMsb[3] == (byte)'5')
                {
                  this.EnterFss();
                  // The progress is set after EnterFss is sent. The prepare reply then calls
                  // FsReadStart, which chooses the first read step itself.
                  this.fsReadProgress = FsRead_Progress_t.fsReadInstallNo;
                  break;
                }
              }
              this.EnterBib();
              // Set after EnterBib is sent. The BIB replies check it only when they arrive, which
              // is after this line.
              this.bibReadProgress = BibRead_Progress_t.bibReadInstallNo;
            }
            break;
          }

        case 0x02: //Get device info
          {
            // Device-info payload: FW version at 12..27, HW version at 28..43, shadow size at
            // 44..47, battery level at 48, BIB version at 49..64 and bootloader version at 65..80.
            // Each version is 16 text bytes.
            this.curFwVersion = new byte[16];
            Array.Copy(inBytes, 12, this.curFwVersion, 0, 16);
            this.curHwVersion = new byte[16];
            Array.Copy(inBytes, 28, this.curHwVersion, 0, 16);
            // Shadow size is little-endian. For example, 0x00,0x00,0x04,0x00 at bytes 44..47 give
            // 0x00040000, which is 262144.
            this.curShadowSize = inBytes[47];
            this.curShadowSize = this.curShadowSize * 256 + inBytes[46];
            this.curShadowSize = this.curShadowSize * 256 + inBytes[45];
            this.curShadowSize = this.curShadowSize * 256 + inBytes[44];
            this.curBatteryLevel = inBytes[48];
            this.curBibVersion = new byte[16];
            Array.Copy(inBytes, 49, this.curBibVersion, 0, 16);
            this.curBootloaderVersion = new byte[16];
            Array.Copy(inBytes, 65, this.curBootloaderVersion, 0, 16);


            if (lbl_curFwVersionLabel.InvokeRequired)
            {
              lbl_curFwVersionLabel.Invoke(new Action(() => lbl_curFwVersionLabel.Text = "FW version:"));
            }
            else
            {
              lbl_curFwVersionLabel.Text = "FW version:";
            }
            if (lbl_curFwVersionValue.InvokeRequired)
            {
              lbl_curFwVersionValue.Invoke(new Action(() => lbl_curFwVersionValue.Text = Encoding.UTF8.GetString(this.curFwVersion)));
            }

            if (lbl_curHwVersionValue.InvokeRequired)
            {
              lbl_curHwVersionValue.Invoke(new Action(() => lbl_curHwVersionValue.Text = Encoding.UTF8.GetString(this.curHwVersion)));
            }
            // Devices '6' and '8' skip the bundle, BT and WLAN queries and leave diagnosis now.
            // All other devices chain bundle version, then BT version, then WLAN version, then
            // leave.
            if (this.devSnMsb[2] == (byte)'6' ||
                this.devSnMsb[2] == (byte)'8')
            {
              this.LeaveDiagnosisMode();
            }
            else
            {
              this.GetBundleVersion();
            }
            break;
          }
        case 0x03:    //Get bundle version
          {
            // Starts as 16 zero bytes. This is the value CheckImgFile_F2 compares against when the
            // device has no bundle version.
            this.curBundleVersion = new byte[16];
            if (dirMsgType == 0x1)                               //data command
            {
              byte[] arr = new byte[16];
              //ignore bundle version if not available
              if (!inBytes.Mid(12, 16).SequenceEqual(arr))
                if (Encoding.UTF8.GetString(inBytes.Mid(12, 5)) != "00.00")
                {
                  // When a bundle version is present, it replaces the FW version in the label and
                  // its caption.
                  Array.Copy(inBytes, 12, this.curBundleVersion, 0, 16);


                  if (lbl_curFwVersionLabel.InvokeRequired)
                  {
                    lbl_curFwVersionLabel.Invoke(new Action(() => lbl_curFwVersionLabel.Text = "Bundle version:"));
                  }
                  else
                  {
                    lbl_curFwVersionLabel.Text = "Bundle version:";
                  }
                  if (lbl_curFwVersionValue.InvokeRequired)
                  {
                    lbl_curFwVersionValue.Invoke(new Action(() => lbl_curFwVersionValue.Text = Encoding.UTF8.GetString(this.curBundleVersion)));
                  }
                  else
                  {
                    lbl_curFwVersionValue.Text = Encoding.UTF8.GetString(this.curBundleVersion);
                  }
                }
            }
            // The BT query follows whether or not a bundle version came back.
            this.GetBTVersion();
            break;
          }
        case 0x04:    //Get BT version
          {
            // Stays 16 zero bytes when the device answers without data. Because it is not null, BT
            // images pass the device check in CheckImgFile_F1_3.
            this.curBTVersion = new byte[16];
            if (dirMsgType == 0x1)                               //data command
            {
              Array.Copy(inBytes, 12, this.curBTVersion, 0, 16);
            }
            this.GetWLANVersion();
            break;
          }
        case 0x05:    //Get WLAN version
          {
            // Same rule as the BT version. After this reply, diagnosis is left, and that reply
            // starts the installation-number read or shows the update page.
            this.curWLANVersion = new byte[16];
            if (dirMsgType == 0x1)                               //data command
            {
              Array.Copy(inBytes, 12, this.curWLANVersion, 0, 16);
            }
            this.LeaveDiagnosisMode();
            break;
          }

        case 0xff: //reboot done
          {
            // After an IP setting change, the session ends and the user must reconnect.
            if (this.ipSettingOn)
            {
              this.ipSettingOn = false;
              this.ShowMsgBox("IP setting", "Device will reboot, please connect again");
              this.ClosePort();
              this.statusLabel.Text = "IP setting succeeded!";
            }
            else
            {
              // Otherwise the updating page is shown while the device reboots. The wait is 60 s
              // for '7','5' devices, 6 s after a bundle version write and 12 s otherwise, and then
              // FwUpdateTimerTimeout reopens the port.
              this.FwUpdatingPage();
              if (devSnMsb[2] == (byte)'7' && devSnMsb[3] == (byte)'5')
              {
                this.fwUpdateTimer.Interval = 60000;
              }
              else if (this.rebootAfterBundleVersion)
              {
                this.rebootAfterBundleVersion = false;
                this.fwUpdateTimer.Interval = 6000;
              }
              else
              {
                this.fwUpdateTimer.Interval = 12000;
              }
              this.fwUpdateTimer.Start();
              this.statusLabel.Text = "Rebooting";
            }
            break;
          }
      }
    }

    //Cluster 241
    private void HandleClusterFwUpdate(byte[] inBytes)
    {
      byte cmd = inBytes[7];
      byte dirMsgType = (byte)(inBytes[5] & 0x03);
      // Byte 11 and the first payload byte at 12 report the device's result for data commands.
      // accReq 2 with byte 12 equal to zero means byte 13 holds an error code.
      byte accReq = inBytes[11];

      // A NACK to any FW update command ends the workflow with a message, and no further request
      // is sent.
      if(dirMsgType == 0x2)
      {
        this.ShowMsgBox("FW Update", "Error occurred! Please reconnect device!");
        this.statusLabel.Text = "Error occurred! Please reconnect device!";
      }
      else
      {
        switch (cmd)
        {
          case 0x00: //initiate FW update ()
            {
              // This is the reply to entering FW update. After a confirmed transfer the tool
              // leaves update mode with result 1. In a bundle it either reports that the bundle is
              // complete or starts the next part. Otherwise nothing is sent, and the page waits
              // for the user to pick a file and press Update.
              if (this.fwUpdateOn)
              {
              
              this.LeaveFWUpdate(1);
            }
            else if (this.bundleUpdateOn)
            {
              if (this.bundleUpdateProgress == BundleUpdate_Progress_t.bundleUpdateEnd)
              {
                if (this.lbl_curFwVersionValue.InvokeRequired)
                {
                  this.lbl_curFwVersionValue.Invoke(new Action(() => this.lbl_curFwVersionValue.Text = this.newBundleVersionString));
                }
                else
                {
                  this.lbl_curFwVersionValue.Text = this.newBundleVersionString;
                }
                if (this.lbl_updateStep.InvokeRequired)
                {
                  this.lbl_updateStep.Invoke(new Action(() => this.lbl_updateStep.Text = "Update"));
                }
                else
                {
                  this.lbl_updateStep.Text = "Update";
                }
                // The bundle state is reset here, so a new bundle starts again with the app part.
                this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateApp;
                this.bundleUpdateOn = false;
                this.ShowMsgBox("FW Update", "Bundle update is finished!");
                this.statusLabel.Text = "Bundle update is finished!";
              }
              else
              {
                this.StartUpdate();
              }
            }
            break;
            }

          case 0x01: //Update BIB mode enter command
            {
              // This is the reply to LeaveFWUpdate. With a BIB part pending, the BIB cluster comes
              // next. After a confirmed transfer, diagnosis is entered, and that reply sends the
              // reboot.
              if (this.bibUpdateOn)
              {
                this.EnterBib();
                this.statusLabel.Text = "BIB Update transferring";
              }
              else if (this.fwUpdateOn)
              {
                this.EnterDiagnosisMode();
              }
              break;
            }

          case 0x02: //transfer FW data
            {
              // Each chunk reply asks TransferFwData for the next chunk. Once the whole image has
              // been sent, TransferFwData sends the CRC check frame instead.
              if (accReq == 1 && inBytes[12] != 0)
              {
                this.ShowMsgBox("FW Update", "Error occurred! Please reconnect device!");
                this.statusLabel.Text = "Error occurred! Please reconnect device!";
              }
              else
              {
                this.TransferFwData();
                this.statusLabel.Text = "FW Update transferring";
              }
              break;
            }

          case 0x03: //check FW CRC
            {

              // The device returns its CRC little-endian at bytes 12..13, so 0xCD,0xAB gives
              // 0xABCD. A match leaves update mode with 1 and marks the transfer done. A mismatch
              // leaves with 0 and stops.
              if ((ushort)(inBytes[13] * 256 + inBytes[12]) == this.newFwCrc)
              {
                this.LeaveFWUpdate(1);
                this.fwUpdateOn = true;
                this.statusLabel.Text = "FW Update transferred";
              }
              else
              {
                this.LeaveFWUpdate(0);
                this.ShowMsgBox("FW Update", "Wrong CRC!");
                this.statusLabel.Text = "FW Update Wrong CRC";
              }
              break;
            }
          // The set-parameter reply and each block reply ask for the next encrypted block. Error
          // codes 1 and 2 in byte 13 are reported as an invalid image, and any other code as a
          // general error.
          case 0x04: //set parameter for encrypted FW data
          case 0x05: //first block of encrypted FW data
          case 0x06: //next block of encrypted FW data
          case 0x08: //first block of encrypted BT FW data
            {
              if (dirMsgType == 0x2)                               //NACK command
              {
                this.ShowMsgBox("FW Update", "Error occurred! Please reconnect device!");
                this.statusLabel.Text = "Error occurred! Please reconnect device!";
              }
              else if (accReq == 2 && inBytes[12] == 0)          //ErrorDescCnt = 0
              {
                if (inBytes[13] == (byte)fwUpdateError_t.FwUpdateErrorInvalidBlockSize ||
                    inBytes[13] == (byte)fwUpdateError_t.FwUpdateErrorInvalidAddress)
                {
                  this.ShowMsgBox("FW Update", "Invalid image file!");
                  this.statusLabel.Text = "Invalid image file!";
                }
                else
                {
                  this.ShowMsgBox("FW Update", "Error occurred! Please reconnect device!");
                  this.statusLabel.Text = "Error occurred! Please reconnect device!";
                }
              }
              else
              {
                this.TransferFwDataEncrytped();
                this.statusLabel.Text = "FW Update transferring";
              }
              break;
            }
          case 0x07: //end of encrypted FW data transfer, CRC checked
            {
              if (dirMsgType == 0x2)                               //NACK command
              {
                this.ShowMsgBox("FW Update", "Error occurred! Please reconnect device!");
                this.statusLabel.Text = "Error occurred! Please reconnect device!";
              }
              else if (accReq == 2 && inBytes[12] == 0)          //ErrorDescCnt = 0
              {
                this.ShowMsgBox("FW Update", "Error occurred! Please reconnect device!");
                this.statusLabel.Text = "Error occurred! Please reconnect device!";
              }
              else
              {
                // With a BIB part pending, the tool leaves update mode with 0, and the BIB
                // transfer runs first. Its leave reply re-enters FW update, and the enter reply
                // then leaves with 1. fwUpdateOn is set in both cases, so the later steps lead to
                // the reboot.
                if (this.bibUpdateOn)
                {
                  this.LeaveFWUpdate(0);
                }
                else
                {
                  this.LeaveFWUpdate(1);
                }

                this.fwUpdateOn = true;
                this.statusLabel.Text = "FW CRC checked";
              }
              break;
            }
          case 0x09: //update BT FW (after fw download)
            {
              if (dirMsgType == 0x2 || (accReq == 2 && inBytes[12] == 0))
              {
                this.ShowMsgBox("FW Update", "Error occurred! Please reconnect device!");
                this.statusLabel.Text = "Error occurred! Please reconnect device!";
              }
              else
              {
                // After a BT image, the device is told to start the update with command 0x0A
                // instead of going through the leave and reboot steps.
                this.FwUpdateStartUpdateBT();
              }
              break;
            }


          case 0x0A: //Start firmware update
            {
              // The device flashes on its own now. The tool waits 65 s before reopening the port.
              this.fwUpdateTimer.Interval = 65000;
              this.fwUpdateTimer.Start();
              this.statusLabel.Text = "Updating";
              this.FwUpdatingPage();
              break;
            }
        }
      }
    }
    //Cluster 247
    private void HandleClusterFss(byte[] inBytes)
    {
      byte cmd = inBytes[7];
      byte dirMsgType = (byte)(inBytes[5] & 0x03);

      // Byte 12 of a file-system reply is the file-exists flag for reads and the success flag for
      // writes.
      byte fileExists = inBytes[12];

      if (dirMsgType == 0x2)
      { 
      //error in response message
        this.ShowMsgBox("FW Update", "Error occurred! Please try again!");
        this.statusLabel.Text = "Error occurred! Please try again!";
        // After an error, the file session is left and FW update is entered again after 5 ms. A
        // failed read also ends the read sequence.
        if(cmd == 0x02)
        {
          this.fsReadProgress = FsRead_Progress_t.fsReadEnd;
        }
        this.LeaveFss();
        System.Threading.Thread.Sleep(5);
        this.EnterFWUpdate();
      }
      else
      {
        switch (cmd)
        {
          case 0x00: //Prepare fss
            {
              // The prepare reply starts either the network-setting writes or the read sequence,
              // depending on whether Apply was pressed.
              if (this.ipSettingOn)
              {
                this.FsWriteIpSetting(true);
              }
              else
              {
                this.FsReadStart();
              }
              break;
            }

          case 0x01: //Leave fss
            {
              // After the IP writes, diagnosis is entered, and its reply reboots the device. After
              // reads, the update page is shown.
              if (this.ipSettingOn)
              {
                this.EnterDiagnosisMode();
              }
              else
              {
                this.FwUpdatePage();
              }
              break;
            }

          case 0x02: //Read netConfig.bin, netIPv4IP.bin. netIPv4Netmask.bin, netIPv4Gateway.bin and InstallationNr.bin
            {
              // Read replies carry the data length at byte 18 and the data from byte 19. A missing
              // netConfig.bin counts as DHCP, so the address files are skipped and only the
              // installation number is read.
              if (this.fsReadProgress == FsRead_Progress_t.fsReadNetConfig)
              {
                if (fileExists == 0)
                {
                  this.fixIpEnalbed = 0;
                }
                else
                {
                  this.fixIpEnalbed = inBytes[19];
                }
                if (this.fixIpEnalbed == 0)
                {
                  this.fsReadProgress = FsRead_Progress_t.fsReadInstallNo;
                }
                else
                {
                  this.fsReadProgress = FsRead_Progress_t.fsReadIpAdr;
                }
              }
              else if (this.fsReadProgress == FsRead_Progress_t.fsReadIpAdr)
              {
                if (fileExists == 0)
                {
                  // A missing file leaves the matching buffer all zero. The IP setting page then
                  // shows it as empty text.
                  Array.Clear(ipAdr,0, ipAdr.Length);
                }
                else
                {
                  // Copies as many bytes as byte 18 gives, for example 13 for a 13-character
                  // address, into the 16-byte buffer.
                  Array.Copy(inBytes, 19, this.ipAdr, 0, inBytes[18]);
                }
                this.fsReadProgress = FsRead_Progress_t.fsReadSubnetMask;
              }
              else if (this.fsReadProgress == FsRead_Progress_t.fsReadSubnetMask)
              {
                if (fileExists == 0)
                {
                  Array.Clear(subnetMask, 0, subnetMask.Length);
                }
                else
                {
                  Array.Copy(inBytes, 19, this.subnetMask, 0, inBytes[18]);
                }
                this.fsReadProgress = FsRead_Progress_t.fsReadGateway;
              }
              else if (this.fsReadProgress == FsRead_Progress_t.fsReadGateway)
              {
                if (fileExists == 0)
                {
                  Array.Clear(gateway, 0, gateway.Length);
                }
                else
                {
                  Array.Copy(inBytes, 19, this.gateway, 0, inBytes[18]);
                }
                this.fsReadProgress = FsRead_Progress_t.fsReadInstallNo;
              }
              else if (this.fsReadProgress == FsRead_Progress_t.fsReadInstallNo)
              {
                // A missing installation number file clears the label. Otherwise the label shows
                // the file's bytes as UTF-8 text.
                if (fileExists == 0)
                {
                  if(lbl_installationNoValue.InvokeRequired)
                  {
                    lbl_installationNoValue.Invoke(new Action(() => lbl_installationNoValue.Text = ""));
                  }
                  else
                  {
                    lbl_installationNoValue.Text = "";
                  }

                  }
                  else
                  {
                    if (lbl_installationNoValue.InvokeRequired)
                    {
                      lbl_installationNoValue.Invoke(new Action(() => lbl_installationNoValue.Text = Encoding.UTF8.GetString(inBytes.Mid(19, inBytes[18]))));
                    }
                    else
                    {
                      lbl_installationNoValue.Text = Encoding.UTF8.GetString(inBytes.Mid(19, inBytes[18]));
                    }

                  }
                this.fsReadProgress = FsRead_Progress_t.fsReadEnd;
              }
              // The step just stored decides the next action: read the next file, or leave the
              // file session when the sequence has ended.
              if (this.fsReadProgress == FsRead_Progress_t.fsReadEnd)
              {
                this.LeaveFss();
              }
              else
              {
                this.FsReadFile();
              }
              break;
            }

          case 0x03: //Write netConfig.bin, netIPv4IP.bin. netIPv4Netmask.bin, netIPv4Gateway.bin
            {
              // A write reply with byte 12 equal to zero ends the write sequence and clears
              // ipSettingOn. Otherwise the next file is written, and the session is left after
              // netConfig.bin.
              if (fileExists == 0)
              {
                this.fsWriteProgress = FsWrite_Progress_t.fsWriteEnd;
                this.ipSettingOn = false;
              }
              else
              {
                if (this.fsWriteProgress == FsWrite_Progress_t.fsWriteIpAdr)
                {
                  this.fsWriteProgress = FsWrite_Progress_t.fsWriteSubnetMask;
                  this.FsWriteIpSetting(false);
                }
                else if (this.fsWriteProgress == FsWrite_Progress_t.fsWriteSubnetMask)
                {
                  this.fsWriteProgress = FsWrite_Progress_t.fsWriteGateway;
                  this.FsWriteIpSetting(false);
                }
                else if (this.fsWriteProgress == FsWrite_Progress_t.fsWriteGateway)
                {
                  this.fsWriteProgress = FsWrite_Progress_t.fsWriteNetConfig;
                  this.FsWriteIpSetting(false);
                }
                else if (this.fsWriteProgress == FsWrite_Progress_t.fsWriteNetConfig)
                {
                  this.fsWriteProgress = FsWrite_Progress_t.fsWriteEnd;
                  this.LeaveFss();
                }
              }
              break;
            }
        }
      }
    }
    //Cluster 242
    private void HandleClusterBib(byte[] inBytes)
    {
      byte cmd = inBytes[7];
      byte dirMsgType = (byte)(inBytes[5] & 0x03);

      // On any BIB error the BIB session is left and FW update is entered again after 5 ms, so the
      // device does not stay in BIB mode.
      if (dirMsgType == 0x2)
      {
        //error in response message
        this.ShowMsgBox("FW Update", "Error occurred! Please try again!");
        this.statusLabel.Text = "Error occurred! Please try again!";
        this.LeaveBib();
        System.Threading.Thread.Sleep(5);
        this.EnterFWUpdate();
      }
      else
      {
        switch (cmd)
        {
          case 0x00: //set BIB access parameter success
            {
              // This is the reply to entering the BIB. Updates and the bundle version write first
              // switch to the factory access level. The installation-number read starts right
              // away.
              if (this.bibUpdateOn || this.bundleVersionUpdateOn)
              {
                this.BibSetAccessLevel(Bib_AccessLevel_t.bal_factorySetup);
              }
              else if (this.bibReadProgress == BibRead_Progress_t.bibReadInstallNo)
              {
                this.BibReadInstallationNo();
              }

              break;
            }

          case 0x01: //reset BIB access parameter success
            {
              // This is the reply to leaving the BIB. A BIB update ends by entering FW update
              // again, and that reply leaves update mode with success. The installation-number
              // read ends by showing the update page. In a bundle, diagnosis is entered so the
              // device reboots.
              if (this.bibUpdateOn)
              {
                this.bibUpdateOn = false;
                this.EnterFWUpdate();
              }
              else if (this.bibReadProgress == BibRead_Progress_t.bibReadInstallNo)
              {
                this.FwUpdatePage();
                this.bibReadProgress = BibRead_Progress_t.bibReadEnd;
              }
              else if (this.bundleUpdateOn)
              {
                this.EnterDiagnosisMode();
              }

              break;
            }

          case 0x02: //start BIB update
            {
              // This is the reply to setting an access level. It starts the BIB record transfer or
              // the bundle version write. In a bundle, after the level is set back to normal, the
              // BIB session is left.
              if (this.bibUpdateOn)
              {
                this.BibUpdateSetParameter();
              }
              else if (this.bundleVersionUpdateOn)
              {
                this.BibUpdateBundleVersion();
              }
              else if (this.bundleUpdateOn)
              {
                this.LeaveBib();
              }
              break;
            }

          case 0x08: //Transfering BIB update ()
            {
              // Each record reply asks TransferBibUpdate for the next record. Once all records are
              // sent, TransferBibUpdate sends the end frame, which is answered with 0x07.
              this.TransferBibUpdate();
              break;
            }

          case 0x09: //Transfering BIB update last datablock()
            {
              this.TransferBibUpdate();
              break;
            }

          case 0x07: //BIB update finished
            {
              this.LeaveBib();
              break;
            }

          case 0x03: //Read BIB parameter (access level and write/read counter successfully read)
            {
              if (this.bibReadProgress == BibRead_Progress_t.bibReadInstallNo)
              {
                if (this.lbl_installationNoValue.InvokeRequired)
                {
                  // The installation number is taken as 16 bytes of text starting at byte 15.
                  this.lbl_installationNoValue.Invoke(new Action(() => this.lbl_installationNoValue.Text = Encoding.UTF8.GetString(inBytes.Mid(15, 16))));
                }
                else
                {
                  this.lbl_installationNoValue.Text = Encoding.UTF8.GetString(inBytes.Mid(15, 16));
                }
                this.LeaveBib();
              }
              break;
            }
          case 0x04: //Bib write of bundle version finished
            {
              // Once the bundle version is written, the tool marks a reboot, ends the bundle steps
              // and sets the access level back to normal operation. That reply then leaves the
              // BIB.
              if (this.bundleVersionUpdateOn)
              {
                this.bundleVersionUpdateOn = false;
                this.rebootAfterBundleVersion = true;
                this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateEnd;
                this.BibSetAccessLevel(Bib_AccessLevel_t.bal_userNormalOperation);
              }
              break;
            }
        }
      }
    }

    private void ParseRxData(byte[] inBytes)
    {
      byte cmd = inBytes[7];
      byte src = inBytes[6];
      byte dirMsgType = (byte)(inBytes[5] & 0x03);
      byte jobNo = inBytes[4];
      byte cmdVersion = inBytes[8];

      this.restartTimer.Stop();
      this.retries = 0;

      // The header counter is little-endian: byte 10 is the high byte and byte 9 the low byte.
      this.recievedTxCnt = inBytes[10];
      this.recievedTxCnt = (ushort)(this.recievedTxCnt * 256 + inBytes[9]);

      // Cluster 1 commands 0, 3 and 0x15 set the counter, so they skip this check. Every other
      // frame must carry a counter from the current value up to three above it; a current value of
      // 100 accepts 100 to 103. A frame outside that range is dropped without dispatch or
      // increment.
      if (src != 1 || (cmd != 0x00 && cmd != 0x03 && cmd != 0x15))
      {
        if (this.commHandler.GetCounter() <= this.recievedTxCnt &&
        this.recievedTxCnt <= this.commHandler.GetCounter() + 3)
        {
          this.commHandler.SetCounter(this.recievedTxCnt);
          //increment in CommHandler at end of this function
        }
        else
        {
          //wrongTxCounterError
          this.statusLabel.Text = "Error occurred! Please reconnect device!";
          return;
        }
      }

      // For devices that need acknowledgements, the Done goes out before the reply is handled. The
      // 5 ms pause separates it from the request the handler sends next.
      if (this.sendDoneMsg)
      {
        if (dirMsgType == 0x01 || dirMsgType == 0x02)
        {
          this.SendDoneMsg(src, cmd, cmdVersion, jobNo, 0, inBytes);
          System.Threading.Thread.Sleep(5);
        }
      }
      // Dispatch is by source cluster. Frames from any other cluster are not handled but still
      // raise the counter.
      if (src == 0x1)
      {//General
        this.HandleClusterGeneral(inBytes);
      }
      else if (src == 0xF0)
      {//Diagnosis
        this.HandleClusterDiagnosis(inBytes);
      }
      else if (src == 0xF1)
      {//FW Update
        this.HandleClusterFwUpdate(inBytes);
      }
      else if (src == 0xF2)
      {//BIB Update
        this.HandleClusterBib(inBytes);
      }
      else if (src == 0xF7)
      {
        this.HandleClusterFss(inBytes);
      }
      // The counter rises once per accepted frame, after the handler has run. This includes the
      // association frames that skipped the check.
      this.commHandler.IncrementCounter();
    }

    private byte getImgFormat(String fileName)
    {
      // 0xFF is returned when the file name has no ".img" after its first character, and
      // OpenUpdateFile rejects that value.
      byte format = 0xFF;
      if (fileName.IndexOf(".img") > 0)    //is file an image?
      {
        // The whole file is read just to take byte 8, which follows the 8-byte magic.
        byte[] fileContent = File.ReadAllBytes(fileName);
        format = fileContent[8];
      }
      return format;
    }

    private void OpenUpdateFileDialog()
    {

      updateFileName = "";
      OpenFileDialog fileDialog = new OpenFileDialog();
      fileDialog.Title = "Open file";
      // The "*.img*" pattern also accepts extensions that begin with ".img".
      fileDialog.Filter = "Image Files|*.img*";
      if (fileDialog.ShowDialog() == DialogResult.OK)
      {
        updateFileName = fileDialog.FileName.ToString();

      }
      if(updateFileName.Length>0)
      {
        if (updateFileName.Length > 32)
        {
          // Long paths show only their last 32 characters in the label.
          lbl_fileLabel.Text = updateFileName.Right(32);
        }
        else
        {
          lbl_fileLabel.Text = updateFileName;
        }
        // Choosing a file resets every bundle flag and checks the file right away, so the version
        // label and status show the result before Update is pressed.
        this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateApp;
        this.bundleUpdateOn = false;
        this.bundleVersionUpdateOn = false;
        this.rebootAfterBundleVersion = false;
        this.OpenUpdateFile();
      }
      else
      {
        if (lbl_fileLabel.InvokeRequired)
        {
          lbl_fileLabel.Invoke(new Action(() => lbl_fileLabel.Text = "Please select a file"));
        }
        else
        {
          lbl_fileLabel.Text = "Please select a file";
        }
        this.ShowMsgBox("Open file", "Please select a file");
        this.statusLabel.Text = "Please select a file";
      }
    }


    /// <summary>
    /// Returns 1 when the image is valid and the shared image fields are loaded, and -1 otherwise,
    /// after showing a message. Format 0 is accepted only on older firmware of '6' and '8','2'
    /// devices and never on '7','4' or '7','5'. Formats 1 and 3 need the newer firmware. A current
    /// FW version starting with '5' skips these version gates. This method also runs again when
    /// Update is pressed.
    /// </summary>
    private int OpenUpdateFile()
    {
      String currentFw = Encoding.UTF8.GetString(curFwVersion);
      if (this.updateFileName.Length==0)
      {
        this.ShowMsgBox("Open file", "Please select a file");
        this.statusLabel.Text = "Please select a file";
        return -1;
      }
      else
      {
        this.imgFormat = getImgFormat(this.updateFileName);
        if (this.imgFormat == 0)            //for F0
        {
          if (currentFw[0] != '5')
          {
            if (this.devSnMsb[2] == (byte)'6')
            {
              // For example, current "02.05" gives "2.05" after the first character. That sorts at
              // or above "1.99", so a '6' device must use format 1.
              if (currentFw.Mid(1).CompareTo("1.99") >= 0)
              {
                this.ShowMsgBox("Update", "Please use image file format 1");
                this.statusLabel.Text = "Please use image file format 1";
                return -1;
              }
            }
            else if (this.devSnMsb[2] == (byte)'8' && this.devSnMsb[3] == (byte)'2')
            {


              // Devices '8','2' use the same rule with the threshold "0.99".
              if (currentFw.Mid(1).CompareTo("0.99") >= 0)
              {
                this.ShowMsgBox("Update", "Please use image file format 1");
                this.statusLabel.Text = "Please use image file format 1";
                return -1;
              }
            }
            else if (this.devSnMsb[2] == (byte)'7')
            {
              if (this.devSnMsb[3] == (byte)'4' || this.devSnMsb[3] == (byte)'5')
              {
                this.ShowMsgBox("Update", "Update image does not match device!\nPlease use image 2");
                this.statusLabel.Text = "Update image does not match device";
                return -1;
              }
            }
          }
          return this.CheckImgFile_F0(this.updateFileName);
        }
        else if (this.imgFormat == 1 || this.imgFormat == 3)       //for F1
        {
          this.showBundleVersion = false;
          if (this.devSnMsb[2] == (byte)'7')
          {
            if (this.devSnMsb[3] == (byte)'4' || this.devSnMsb[3] == (byte)'5')
            {
              this.ShowMsgBox("Update", "Update image does not match device!\nPlease use image 2");
              this.statusLabel.Text = "Update image does not match device";
              return -1;
            }
          }
          if (currentFw[0] != '5')
          {
            if (this.devSnMsb[2] == (byte)'6')
            {
              if (currentFw.Mid(1).CompareTo("1.99") < 0)
              {
                this.ShowMsgBox("Update", "Please use image file format 0");
                this.statusLabel.Text = "Please use image file format 0";
                return -1;
              }
            }
            else if (this.devSnMsb[2] == (byte)'8' && this.devSnMsb[3] == (byte)'2')
            {
              if (currentFw.Mid(1).CompareTo("0.99") < 0)
              {
                this.ShowMsgBox("Update", "Please use image file format 0");
                this.statusLabel.Text = "Please use image file format 0";
                return -1;
              }
            }
          }

          // When the name has no ".img", imgF1 stays null, and CheckImgFile_F1_3 returns -1
          // without a message.
          byte[] imgF1 = null;
          if (this.updateFileName.IndexOf(".img") > 0)     //is file an image?
          {
            imgF1 = File.ReadAllBytes(this.updateFileName);
          }
          return this.CheckImgFile_F1_3(imgF1);
        }
        else
        {
          if (this.imgFormat == 2)       //for F2
          {
            // Bundle checks keep the bundle version in the new-version label.
            this.showBundleVersion = true;
            return this.CheckImgFile_F2(this.updateFileName);
          }
        }

        // Any other format byte, including 0xFF for a name without ".img", ends here.
        return -1;
      }
    }

    /// <summary>
    /// The file consists of a 16-byte header with the magic and a device id at byte 9, a 36-byte
    /// trailer, 16 bytes of version text, a 4-byte encrypted size and then AES blocks of
    /// plainFwBlockSize bytes. The final 32 bytes are a SHA-256 over everything before them.
    /// Returns 1 when the decrypted firmware matches its CRC, and -1 otherwise.
    /// </summary>
    private int CheckImgFile_F0(String fileName)
    {


      byte[] imageContent;
      byte[] header = new byte[16];
      byte headerSum = 0;
      byte[] trailer = new byte[36];
      byte trailerSum = 0;
      byte[] versionAdrConfig = new byte[16];
      Crc crc = new Crc();
      if (fileName.IndexOf(".img") > 0)     //is file an image?
      {
        imageContent = File.ReadAllBytes(fileName);
        if (imageContent.Length != 0)
        {
          byte[] fileCrc = new byte[32];

          // The final 32 bytes must equal the SHA-256 of the rest of the file. They are cut off
          // before the hash is computed.
          Array.Copy(imageContent, imageContent.Length - 32, fileCrc, 0, 32);
          Array.Resize(ref imageContent, imageContent.Length - 32);
          SHA256 sha256 = System.Security.Cryptography.SHA256.Create();
          byte[] fileHash = sha256.ComputeHash(imageContent);

          if (fileCrc.SequenceEqual(fileHash))
          {
            byte[] magic = new byte[8];
            byte[] expectedMagic = { 0x41, 0x42, 0x55, 0x53, 0x46, 0x57, 0x55, 0x50 };  //"ABUSFWUP"
            Array.Copy(imageContent, magic, 8);

            if (magic.SequenceEqual(expectedMagic))
            {
              // The header is removed by shifting the array left and shrinking it. Each later step
              // consumes the front of imageContent in the same way.
              Array.Copy(imageContent, header, 16);
              Array.Copy(imageContent, 16, imageContent, 0, imageContent.Length - 16);
              Array.Resize(ref imageContent, imageContent.Length - 16);


              Array.Copy(imageContent, trailer, 36);
              Array.Copy(imageContent, 36, imageContent, 0, imageContent.Length - 36);
              Array.Resize(ref imageContent, imageContent.Length - 36);
              // Header byte 9 must fit the device: '2' for '8','2' serials, 0x01 for '6' serials
              // and '0' for '8','0' serials.
              byte deviceId = header[9];
              if ((this.devSnMsb[2] == (byte)'8' && this.devSnMsb[3] == (byte)'2' && deviceId == (byte)'2') ||
                  (this.devSnMsb[2] == (byte)'6' && deviceId == 0x01)||
                  (this.devSnMsb[2] == (byte)'8' && this.devSnMsb[3] == (byte)'0' && deviceId == (byte)'0'))
              {

                Array.Copy(imageContent, versionAdrConfig, 16);

                // Set directly: this path runs from the Update click or the file dialog on the UI
                // thread.
                lbl_newFwVersionValue.Text = Encoding.UTF8.GetString(versionAdrConfig);

                // The AES key is the first 16 bytes of the SHA-256 of the 16 version bytes, and
                // the IV is the last 16 bytes.
                byte[] hash = sha256.ComputeHash(versionAdrConfig);
                byte[] aesKey = new byte[16];
                byte[] aesIv = new byte[16];

                Array.Copy(hash, 0, aesKey, 0, 16);
                Array.Copy(hash, 16, aesIv, 0, 16);

                // The encrypted size is little-endian at bytes 16..19, right after the version
                // text. The block size is little-endian in trailer bytes 33..34. Both fields are
                // then removed, 20 bytes in all.
                UInt32 encryptedFwSize = imageContent[19];
                encryptedFwSize = encryptedFwSize * 256 + imageContent[18];
                encryptedFwSize = encryptedFwSize * 256 + imageContent[17];
                encryptedFwSize = encryptedFwSize * 256 + imageContent[16];
                UInt16 plainFwBlockSize = trailer[34];
                plainFwBlockSize = (UInt16)(plainFwBlockSize * 256 + trailer[33]);

                Array.Copy(imageContent, 20, imageContent, 0, imageContent.Length - 20);
                Array.Resize(ref imageContent, imageContent.Length - 20);


                byte[] verAdrConfig = new byte[plainFwBlockSize];
                Array.Copy(imageContent, verAdrConfig, plainFwBlockSize);
                verAdrConfig = AesFwUpdater.Decrypt_Aes(verAdrConfig, aesKey, aesIv);

                // The first decrypted block holds the firmware size, little-endian at 32..35, and
                // the CRC at 36..37.
                newFwSize = verAdrConfig[35];
                newFwSize = newFwSize * 256 + verAdrConfig[34];
                newFwSize = newFwSize * 256 + verAdrConfig[33];
                newFwSize = newFwSize * 256 + verAdrConfig[32];
                newFwCrc = verAdrConfig[37];
                newFwCrc = (ushort)(newFwCrc * 256 + verAdrConfig[36]);

                // newFwHex is first sized to the encrypted size as working room, and the end of
                // this method shrinks it to the firmware size.
                Array.Resize(ref newFwHex, (int)encryptedFwSize);

                Array.Copy(imageContent, plainFwBlockSize, imageContent, 0, imageContent.Length - plainFwBlockSize);
                Array.Resize(ref imageContent, imageContent.Length - plainFwBlockSize);

                // The second block starts with the 4-byte little-endian flash address, and the
                // rest of it is firmware. Each later block adds plainFwBlockSize minus 4 bytes.
                // With 256-byte blocks the data lands at 0, 252, 504 and so on.
                Array.Copy(imageContent, verAdrConfig, plainFwBlockSize);
                verAdrConfig = AesFwUpdater.Decrypt_Aes(verAdrConfig, aesKey, aesIv);

                this.newFWAdr = verAdrConfig[3];
                this.newFWAdr = this.newFWAdr * 256 + verAdrConfig[2];
                this.newFWAdr = this.newFWAdr * 256 + verAdrConfig[1];
                this.newFWAdr = this.newFWAdr * 256 + verAdrConfig[0];

                Array.Copy(verAdrConfig, 4, newFwHex, 0, (verAdrConfig.Length - 4));

                Array.Copy(imageContent, plainFwBlockSize, imageContent, 0, imageContent.Length - plainFwBlockSize);
                Array.Resize(ref imageContent, imageContent.Length - plainFwBlockSize);

                // encryptedFwSize is reused from here on as the write offset into newFwHex.
                encryptedFwSize = (uint)(plainFwBlockSize - 4);
                while (imageContent.Length != 0)
                {
                  Array.Copy(imageContent, verAdrConfig, plainFwBlockSize);
                  verAdrConfig = AesFwUpdater.Decrypt_Aes(verAdrConfig, aesKey, aesIv);

                  Array.Copy(verAdrConfig, 4, newFwHex, (int)encryptedFwSize, (verAdrConfig.Length - 4));
                  encryptedFwSize += (uint)(plainFwBlockSize - 4);

                  Array.Copy(imageContent, plainFwBlockSize, imageContent, 0, imageContent.Length - plainFwBlockSize);
                  Array.Resize(ref imageContent, imageContent.Length - plainFwBlockSize);
                }
                Array.Resize(ref newFwHex, (int)newFwSize);

                unsafe
                {

                  // The CRC routine takes an unmanaged pointer, so the firmware is copied into
                  // HGlobal memory, which is freed right after the CRC is computed.
                  IntPtr forC = Marshal.AllocHGlobal(newFwHex.Length);
                  Marshal.Copy(newFwHex, 0, forC, newFwHex.Length);

                  UInt16 crcCalc = (UInt16)crc.Get_crc((void*)forC, newFwHex.Length);
                  Marshal.FreeHGlobal(forC);
                  if (crcCalc == this.newFwCrc)
                  {
                    this.statusLabel.Text = "Update image valid";
                    return 1;
                  }
                  else
                  {
                    this.ShowMsgBox("Update", "Component image CRC error!");
                    this.statusLabel.Text = "Component image CRC error";
                  }
                }
              }
              else
              {
                this.ShowMsgBox("Update", "Update image does not match device!");
                this.statusLabel.Text = "Update image does not match device";
              }
            }
            else
            {
                this.ShowMsgBox("Update", "Image file not valid!");
                this.statusLabel.Text = "Image file not valid";
            }
          }
        else
        {
          // When the hash does not match, byte sums modulo 256 choose the message. A nonzero sum
          // of the first 16 bytes reports a bad update header. A zero sum with a nonzero sum of
          // the first 36 bytes reports a bad component header. Both sums zero report an invalid
          // file.
          Array.Copy(imageContent, versionAdrConfig, 16);
          for (byte i = 0; i < 16; i++)
          {
            headerSum += versionAdrConfig[i];
          }

          if (headerSum == 0)
          {
            Array.Copy(imageContent, trailer, 36);
            for (byte i = 0; i < 36; i++)
            {
              trailerSum += trailer[i];
            }
            if (trailerSum == 0)
            {
              this.ShowMsgBox("Update", "Image file not valid!");
              this.statusLabel.Text = "Image file not valid";
            }
            else
            {

              this.ShowMsgBox("Update", "Component image header not valid!");
              this.statusLabel.Text = "Component image header not valid";
            }
          }
          else
          {

            this.ShowMsgBox("Update", "Update image header not valid!");
            this.statusLabel.Text = "Update image header not valid";
          }
        }
        }
      }
      return -1;
    }

    /// <summary>
    /// Byte 31 holds the part count. A table of 5-byte entries starts at 32: a 4-byte little-endian
    /// length and a 1-byte app id. The parts follow the table back to back. With 2 parts the data
    /// starts at 42, part 0 at 42 and part 1 at 42 plus the length of part 0. Ids 0x46..0x48 fill
    /// newAppHex and 0xFE fills newBtHex. Other ids are skipped, and a later part of the same kind
    /// replaces an earlier one.
    /// </summary>
    private void SeparateFile_F2(byte[] imgF2)
    {
      byte state = imgF2[31];
      int len=0;
      int sum=0;

      sum = 32 + (state * 5);
      for(byte i=0; i<state; ++i)
      {
        // On the first pass len is 0, so sum stays at the end of the table. Each later pass moves
        // sum past the previous part.
        sum = sum + len; //len is len of prev part
        len = imgF2[32 + (i * 5) + 3];
        len = len * 256 + imgF2[32 + (i * 5) + 2];
        len = len * 256 + imgF2[32 + (i * 5) + 1];
        len = len * 256 + imgF2[32 + (i * 5) + 0];
        byte AppId = imgF2[32 + (i * 5) + 4];
        if (AppId == 0x46 || AppId == 0x47 || AppId == 0x48)    //46.. 'F' Main_APP       47 .. 'G' User_APP          48 .. 'H' DTLS_APP
        {
          this.newAppHex = imgF2.Mid(sum, len);
        }
        else if (AppId == 0xFE)   //FE .. BT FW
        {
          this.newBtHex = imgF2.Mid(sum, len);
        }
      }
    }

    private unsafe int CheckImgFile_F2(String fileName)
    {
      Crc crc = new Crc();

      if (fileName.IndexOf(".img") > 0)     //is file an image?
      {
        this.newFwHex = File.ReadAllBytes(fileName);
        if (this.newFwHex.Length != 0)
        {
          // The last two bytes are a little-endian CRC over everything before them. For example, a
          // file ending in 0x12,0x34 carries 0x3412.
          UInt16 fileCrc = (UInt16)(newFwHex[newFwHex.Length - 1] * 256 + newFwHex[newFwHex.Length - 2]);
          UInt16 crcCalculated;

          IntPtr forC = Marshal.AllocHGlobal(newFwHex.Length);
          Marshal.Copy(newFwHex, 0, forC, newFwHex.Length - 2);
          crcCalculated = (UInt16)crc.Get_crc((void*)forC, newFwHex.Length - 2);
          Marshal.FreeHGlobal(forC);
          if (fileCrc == crcCalculated)
          {

            // newFwCrc is computed over the whole file, including its two CRC bytes. This is the
            // value the CRC-check reply is compared with after a transfer by TransferFwData.
            forC = Marshal.AllocHGlobal(newFwHex.Length);
            Marshal.Copy(newFwHex, 0, forC, newFwHex.Length);
            this.newFwCrc = (UInt16)crc.Get_crc((void*)forC, newFwHex.Length);
            Marshal.FreeHGlobal(forC);

            byte[] magic = new byte[8];
            byte[] expectedMagic = { 0x41, 0x42, 0x55, 0x53, 0x46, 0x57, 0x55, 0x50 };  //"ABUSFWUP"
            Array.Copy(this.newFwHex, magic, 8);

            if (magic.SequenceEqual(expectedMagic))
            {
              byte deviceId1 = this.newFwHex[25];
              byte deviceId2 = this.newFwHex[25];
              // The two serial digits are read as a number and compared with a letter code. For
              // example, '7','4' gives 74, which is 'J', and '7','5' gives 75, which is 'K'. Ids
              // 0..4 at byte 25 map to 'J', 'K', 'F', 'G' and 'H'. 'F' images are also accepted by
              // 76 ('L') and 77 ('M').
              byte fwDeviceId = (byte)((this.devSnMsb[2] - '0') * 10 + this.devSnMsb[3] - '0');
              if (deviceId1 == 0x00)		      //cc2640r2
              {
                deviceId2 = (byte)'J';
              }
              else if (deviceId1 == 0x01)		      //cc2640r2
              {
                deviceId2 = (byte)'K';
              }
              else if (deviceId1 == 0x02)		      //linux
              {
                deviceId2 = (byte)'F';
              }
              else if (deviceId1 == 0x03)		      //linux
              {
                deviceId2 = (byte)'G';
              }
              else if (deviceId1 == 0x04)		      //linux
              {
                deviceId2 = (byte)'H';
              }
              if (fwDeviceId == deviceId2 ||
                  (deviceId2 == (byte)'F' && (fwDeviceId == (byte)'L' || fwDeviceId == (byte)'M')))		//linux
              {
                // The current and new bundle versions are compared after their first character,
                // and only when both start with '7' or '9' or neither does. For example, "72.10"
                // against "72.09" compares "2.10" with "2.09" and passes. A file that sorts lower
                // is refused.
                String currentFw = Encoding.UTF8.GetString(curBundleVersion);
                newFwVersionString = Encoding.UTF8.GetString(this.newFwHex.Mid(9, 16));
                newBundleVersionString = Encoding.UTF8.GetString(this.newFwHex.Mid(9, 16));
                lbl_newFwVersionValue.Text = newBundleVersionString;
                if ((currentFw[0] == '7' || currentFw[0] == '9') &&
                    (newBundleVersionString[0] == '7' || newBundleVersionString[0] == '9'))
                {
                  if (newBundleVersionString.Mid(1).CompareTo(currentFw.Mid(1)) < 0)
                  {
                    this.ShowMsgBox("Update", "Please use the latest version!");
                    this.statusLabel.Text = "Please use the latest version";
                    return -1;
                  }
                }
                else if (currentFw[0] != '7' && currentFw[0] != '9' &&
                         newBundleVersionString[0] != '7' && newBundleVersionString[0] != '9')
                {
                  if (newBundleVersionString.Mid(1).CompareTo(currentFw.Mid(1)) < 0)
                  {
                    this.ShowMsgBox("Update", "Please use the latest version!");
                    this.statusLabel.Text = "Please use the latest version";
                    return -1;
                  }
                }


                // Ids 2..4 are bundles with separate parts. Each part is checked by
                // CheckImgFile_F1_3, which overwrites the shared image fields, so StartUpdate runs
                // that check again for the part it sends. Ids 0 and 1 return with the whole file
                // in newFwHex for TransferFwData.
                if (deviceId1 >= 2 && deviceId1 <= 4)
                {
                  this.newAppHex = null;
                  this.newBtHex = null;
                  SeparateFile_F2(this.newFwHex);


                  this.bundleBtAvailable = false;
                  this.bundleFwAmount = 0;
                  int ret;
                  if (this.newAppHex != null)
                  {
                    ret = this.CheckImgFile_F1_3(this.newAppHex);
                    if (ret == -1)
                    {
                      this.statusLabel.Text = "New FW is invalid";
                      return -1;
                    }
                    else if (ret == 1)
                    {
                      this.bundleFwAmount++;
                    }
                  }
                  // A BT part that returns 0, because its version is the same or BT is reported
                  // broken, is left out of the count. The bundle then skips the BT step.
                  if (this.newBtHex != null)
                  {
                    
                    ret = this.CheckImgFile_F1_3(this.newBtHex);
                    if (ret == -1)
                    {
                      bundleBtAvailable = false;
                      this.statusLabel.Text = "New FW is invalid";
                      return -1;
                    }
                    else if (ret == 0)
                    {
                      this.bundleBtAvailable = false;
                    }
                    else if (ret == 1)
                    {
                      this.bundleBtAvailable = true;
                      this.bundleFwAmount++;
                    }
                  }
                }
                this.statusLabel.Text = "Update image valid";
                return 1;
              }
              else
              {
                this.ShowMsgBox("Update", "New FW does not match device!");
                this.statusLabel.Text = "New FW does not match device";
              }
            }
            else
            {
                this.ShowMsgBox("Update", "Image file not valid!");
                this.statusLabel.Text = "Image file not valid";
            }
          }
          else
          {
            this.ShowMsgBox("Update", "Image file not valid!");
            this.statusLabel.Text = "Image file not valid";
          }
        }
      }
      return -1;
    }


    /// <summary>
    /// Returns 1 when the image is usable and loads newFwHex, blockSize, newFwSize and any BIB
    /// part. Returns 0 when a BT or WLAN image brings nothing new. Returns -1 on any error. It
    /// resets the three availability flags on entry, so each call reflects only the image given. It
    /// reads the current version fields from the device-info replies.
    /// </summary>
    private unsafe int CheckImgFile_F1_3(byte[] encryptedFwHex)
    {

      Crc crc = new Crc();

      bootloaderUpdateAvailable = false;
      btUpdateAvailable = false;
      wlanUpdateAvailable = false;
      if (encryptedFwHex != null)
      {
        if (encryptedFwHex.Length != 0)
        {
          // Same trailer rule as F2: a little-endian CRC in the last two bytes, computed over the
          // rest and then cut off.
          UInt16 fileCrc = (UInt16)(encryptedFwHex[encryptedFwHex.Length - 1] * 256 + encryptedFwHex[encryptedFwHex.Length - 2]);
          UInt16 crcCalculated;

          IntPtr forC = Marshal.AllocHGlobal(encryptedFwHex.Length);
          Marshal.Copy(encryptedFwHex, 0, forC, encryptedFwHex.Length - 2);
          crcCalculated = (UInt16)crc.Get_crc((void*)forC, encryptedFwHex.Length - 2);
          Marshal.FreeHGlobal(forC);
          if (fileCrc == crcCalculated)
          {
            Array.Resize(ref encryptedFwHex, encryptedFwHex.Length - 2);

            byte[] magic = new byte[8];
            byte[] expectedMagic = { 0x41, 0x42, 0x55, 0x53, 0x46, 0x57, 0x55, 0x50 };  //"ABUSFWUP"
            Array.Copy(encryptedFwHex, magic, 8);
            if (magic.SequenceEqual(expectedMagic))
            {
              // After the magic comes the format byte, which must be 1 or 3, and then the device
              // id. The device id and the four bytes after it are removed together.
              encryptedFwHex = encryptedFwHex.Remove(0, 8);
              if (encryptedFwHex[0] == 1 || encryptedFwHex[0] == 3)
              {
                encryptedFwHex = encryptedFwHex.Remove(0, 1);

                byte deviceId = encryptedFwHex[0];
                // Accepted ids are 0x3c (60) for '6' devices, 0x50 (80) for '8','4', 0x46 (70) for
                // '7','6' and '7','7', and otherwise the two serial digits read as a number. 0xfe
                // and 0xfd also pass once the BT or WLAN version has been read.
                byte fwDeviceId = (byte)((this.devSnMsb[2] - '0') * 10 + (this.devSnMsb[3] - '0'));
                if ((this.devSnMsb[2] == (byte)'6' && deviceId == 0x3c) ||
                  (this.devSnMsb[2] == (byte)'8' && this.devSnMsb[3] == (byte)'4' && deviceId == 0x50) ||
                  (this.devSnMsb[2] == (byte)'7' && (this.devSnMsb[3] == (byte)'6' || this.devSnMsb[3] == (byte)'7') && deviceId == 0x46) ||
                  (fwDeviceId == deviceId) ||
                  (deviceId == 0xfe && this.curBTVersion != null) ||
                  (deviceId == 0xfd && this.curWLANVersion != null))
                {
                  encryptedFwHex = encryptedFwHex.Remove(0, 5);

                  String currentFw = Encoding.UTF8.GetString(this.curFwVersion);
                  String currentHwVersion = Encoding.UTF8.GetString(this.curHwVersion);
                  String currentBibVersion = Encoding.UTF8.GetString(this.curBibVersion);
                  // Four 16-byte text fields follow: the plain version, the minimum FW, the
                  // minimum HW and the minimum BIB version. All comparisons below are string
                  // comparisons.
                  String newPlainFwVersion = Encoding.UTF8.GetString(encryptedFwHex.Mid(0, 16));
                  String newMinFw = Encoding.UTF8.GetString(encryptedFwHex.Mid(16, 16));
                  String newMinHw = Encoding.UTF8.GetString(encryptedFwHex.Mid(32, 16));
                  String newMinBib = Encoding.UTF8.GetString(encryptedFwHex.Mid(48, 16));
                  encryptedFwHex = encryptedFwHex.Remove(0, 64);
                  // The device HW version text must not sort below the image's minimum HW version.
                  if (currentHwVersion.CompareTo(newMinHw) < 0)
                  {
                    this.ShowMsgBox("Update", "HW version is not compatible!");
                    this.statusLabel.Text = "HW version is not compatible";
                    return -1;
                  }
                  // The block size is little-endian. For example, 0xED,0x00 gives 237, the largest
                  // size accepted.
                  blockSize = (UInt16)(encryptedFwHex[1] * 256 + encryptedFwHex[0]);
                  encryptedFwHex = encryptedFwHex.Remove(0, 2);

                  if (blockSize > 237)
                  {
                    this.ShowMsgBox("Update", "Invalid block size!");
                    this.statusLabel.Text = "Invalid block size";
                    return -1;
                  }
                  newFwVersionString = Encoding.UTF8.GetString(encryptedFwHex.Mid(0, 16));
                  encryptedFwHex = encryptedFwHex.Remove(0, 16);
                  if (!this.showBundleVersion)
                  {
                    if (lbl_newFwVersionValue.InvokeRequired)
                    {
                      lbl_newFwVersionValue.Invoke(new Action(() => lbl_newFwVersionValue.Text = this.newFwVersionString));
                    }
                    else
                    {
                      lbl_newFwVersionValue.Text = this.newFwVersionString;
                    }
                  }
                  // A bootloader image must not sort below its plain version, the current FW must
                  // have reached that plain version, and the image must not be older than the
                  // current bootloader.
                  if (deviceId == 0xff)
                  {//bootloader update
                    String currentBootloaderVersion = Encoding.UTF8.GetString(this.curBootloaderVersion);
                    if (newFwVersionString.CompareTo(newPlainFwVersion) < 0)
                    {
                      this.ShowMsgBox("Update", "New FW is not compatible!");
                      this.statusLabel.Text = "New FW is not compatible";
                      return -1;
                    }
                    else if (currentFw.CompareTo(newPlainFwVersion) < 0)
                    {
                      this.ShowMsgBox("Update", "Please update the FW to " + newPlainFwVersion);
                      this.statusLabel.Text = "Please update the FW to " + newPlainFwVersion;
                      return -1;
                    }
                    else if (newFwVersionString.CompareTo(currentBootloaderVersion) < 0)
                    {
                      this.ShowMsgBox("Update", "Please use the latest version!");
                      this.statusLabel.Text = "Please use the latest version!";
                      return -1;
                    }
                    else
                    {
                      bootloaderUpdateAvailable = true;
                    }
                  }
                  else if (deviceId == 0xfe)
                  {//bt update
                    String currentBtVersion = Encoding.UTF8.GetString(this.curBTVersion);
                    // A BT version text containing "F.F.F-FFF" returns 0, so a bundle skips the BT
                    // part instead of failing.
                    if (currentBtVersion.Contains("F.F.F-FFF"))     //BT does not work and will not be updated
                    {
                      this.ShowMsgBox("Update", "Bluetooth does not work properly \nand will not be udpated!");
                      this.statusLabel.Text = "Bluetooth will not be updated!";
                      return 0;
                    }
                    else if (newFwVersionString.CompareTo(newPlainFwVersion) < 0)
                    {
                      this.ShowMsgBox("Update", "New FW is not compatible!");
                      this.statusLabel.Text = "New FW is not compatible";
                      return -1;
                    }
                    else if (currentBtVersion.CompareTo(newPlainFwVersion) < 0)
                    {
                      this.ShowMsgBox("Update", "Please update the FW to " + newPlainFwVersion);
                      this.statusLabel.Text = "Please update the FW to " + newPlainFwVersion;
                      return -1;
                    }
                    else if (newFwVersionString.CompareTo(currentBtVersion) < 0)
                    {
                      this.ShowMsgBox("Update", "Please use the latest version!");
                      this.statusLabel.Text = "Please use the latest version!";

                      return -1;
                    }
                    else if (newFwVersionString.CompareTo(currentBtVersion) == 0)
                    {
                      return 0;
                    }
                    else
                    {
                      btUpdateAvailable = true;
                    }
                  }
                  else if (deviceId == 0xfd)
                  {//wlan update
                    String currentWlanVersion = Encoding.UTF8.GetString(this.curWLANVersion);
                    if (newFwVersionString.CompareTo(newPlainFwVersion) < 0)
                    {
                      this.ShowMsgBox("Update", "New FW is not compatible!");
                      this.statusLabel.Text = "New FW is not compatible";
                      return -1;
                    }
                    else if (currentWlanVersion.CompareTo(newPlainFwVersion) < 0)
                    {
                      this.ShowMsgBox("Update", "Please update the FW to " + newPlainFwVersion);
                      this.statusLabel.Text = "Please update the FW to " + newPlainFwVersion;
                      return -1;
                    }
                    else if (newFwVersionString.CompareTo(currentWlanVersion) < 0)
                    {
                      this.ShowMsgBox("Update", "Please use the latest version!");
                      this.statusLabel.Text = "Please use the latest version!";
                      return -1;
                    }
                    else if (newFwVersionString.CompareTo(currentWlanVersion) == 0)
                    {
                      return 0;
                    }
                    else
                    {
                      wlanUpdateAvailable = true;
                    }
                  }
                  else
                  {
                    // Application images with a version starting with '5' are refused. The
                    // remaining checks compare versions after their first character and split by
                    // whether the current and new versions start with '7' or '9'.
                    if (newFwVersionString[0] == '5')
                    { //plain version
                      this.ShowMsgBox("Update", "Please use the serial version!");
                      this.statusLabel.Text = "Please use the serial version";
                      return -1;
                    }
                    else 
                    {
                      if ((currentFw[0] == '7' || currentFw[0] == '9'))
                      {//class 3 device 
                        if (newFwVersionString[0] == '7' || newFwVersionString[0] == '9')
                        {//new file contains class3 version
                          if(newFwVersionString.Mid(1).CompareTo(newMinFw.Mid(1)) < 0)
                          {
                            this.ShowMsgBox("Update", "New FW is not compatible!");
                            this.statusLabel.Text = "New FW is not compatible";
                            return -1;
                          }
                          else if (currentFw.Mid(1).CompareTo(newMinFw.Mid(1)) < 0)
                          {
                            this.ShowMsgBox("Update", "Please update the FW to " + newMinFw);
                            this.statusLabel.Text = "Please update the FW to " + newMinFw;
                            return -1;
                          }
                          else if (newFwVersionString.Mid(1).CompareTo(currentFw.Mid(1)) < 0)
                          {
                            this.ShowMsgBox("Update", "Please use the latest version!");
                            this.statusLabel.Text = "Please use the latest version";
                            return -1;
                          }
                        }
                        else if ((newFwVersionString[0] != '5') &&
                                 (newFwVersionString[0] != '7') &&
                                 (newFwVersionString[0] != '9'))
                        {//new file contains no class3 version
                          if (newFwVersionString.Mid(1).CompareTo(newPlainFwVersion.Mid(1)) < 0)
                          {
                            this.ShowMsgBox("Update", "New FW is not compatible!");
                            this.statusLabel.Text = "New FW is not compatible";
                            return -1;
                          }
                          else if (currentFw.Mid(1).CompareTo(newMinFw.Mid(1)) < 0)
                          {
                            this.ShowMsgBox("Update", "Please update the FW to " + newMinFw);
                            this.statusLabel.Text = "Please update the FW to " + newMinFw;
                            return -1;
                          }
                        }
                      }
                      else if ((newFwVersionString[0] == '7' || newFwVersionString[0] == '9'))
                      {//new file contains class3 version and current fw no class3 version
                        if (newFwVersionString.Mid(1).CompareTo(newMinFw.Mid(1)) < 0)
                        {
                          this.ShowMsgBox("Update", "New FW is not compatible!");
                          this.statusLabel.Text = "New FW is not compatible";
                          return -1;
                        }
                        else if (currentFw.Mid(1).CompareTo(newPlainFwVersion.Mid(1)) < 0)
                        {
                          this.ShowMsgBox("Update", "Please update the FW to " + newPlainFwVersion);
                          this.statusLabel.Text = "Please update the FW to " + newPlainFwVersion;
                          return -1;
                        }
                      }
                      else
                      {//no class3 version
                        if (newFwVersionString.Mid(1).CompareTo(newPlainFwVersion.Mid(1)) < 0)
                        {
                          this.ShowMsgBox("Update", "New FW is not compatible!");
                          this.statusLabel.Text = "New FW is not compatible";
                          return -1;
                        }
                        else if (currentFw.Mid(1).CompareTo(newPlainFwVersion.Mid(1)) < 0)
                        {
                          this.ShowMsgBox("Update", "Please update the FW to " + newPlainFwVersion);
                          this.statusLabel.Text = "Please update the FW to " + newPlainFwVersion;
                          return -1;
                        }
                        else if (newFwVersionString.Mid(1).CompareTo(currentFw.Mid(1)) < 0)
                        {
                          this.ShowMsgBox("Update", "Please use the latest version!");
                          this.statusLabel.Text = "Please use the latest version";
                          return -1;
                        }
                      }

                    }
                  }

                  // A 4-byte little-endian firmware size comes next, then the firmware itself,
                  // which becomes newFwHex.
                  newFwSize = encryptedFwHex[3];
                  newFwSize = newFwSize * 256 + encryptedFwHex[2];
                  newFwSize = newFwSize * 256 + encryptedFwHex[1];
                  newFwSize = newFwSize * 256 + encryptedFwHex[0];
                  encryptedFwHex = encryptedFwHex.Remove(0, 4);
                  newFwHex = encryptedFwHex.Mid(0, (int)newFwSize);
                  encryptedFwHex = encryptedFwHex.Remove(0, (int)newFwSize);

                  newBibSize = 0;
                  newBibVersionString = null;
                  // More than 16 remaining bytes mean a BIB part follows. Its version must not
                  // sort below the minimum BIB version. It is loaded when the device BIB version
                  // sorts at or below it, so equal versions are sent again.
                  if (encryptedFwHex.Length > 16)
                  {
                    newBibVersionString = Encoding.UTF8.GetString(encryptedFwHex.Mid(0, 16));
                    encryptedFwHex = encryptedFwHex.Remove(0, 16);
                    if (newBibVersionString.CompareTo(newMinBib) < 0)
                    {
                      this.ShowMsgBox("Update", "Please use the latest version!");
                      this.statusLabel.Text = "Please use the latest version";
                      return -1;
                    }
                    if (currentBibVersion.CompareTo(newBibVersionString) <= 0)
                    {
                      // The BIB part length is little-endian, the same layout as the firmware
                      // size.
                      this.newBibSize = encryptedFwHex[3];
                      this.newBibSize = this.newBibSize * 256 + encryptedFwHex[2];
                      this.newBibSize = this.newBibSize * 256 + encryptedFwHex[1];
                      this.newBibSize = this.newBibSize * 256 + encryptedFwHex[0];
                      encryptedFwHex = encryptedFwHex.Remove(0, 4);
                      this.newBibUpdate = encryptedFwHex.Mid(0, (int)this.newBibSize);
                    }
                  }
                  this.statusLabel.Text = "Update image valid";
                  return 1;
                }
                else
                {
                  this.ShowMsgBox("Update", "New FW does not match device!");
                  this.statusLabel.Text = "New FW does not match device";
                }
              }
              else
              {
                  this.ShowMsgBox("Update", "Image file format not valid!");
                  this.statusLabel.Text = "Image file format not valid";
              }
            }
          }
          else
          {
            this.ShowMsgBox("Update", "Image file not valid!");
            this.statusLabel.Text = "Image file not valid";
          }
        }
      }
      return -1;
    }
    /// <summary>
    /// Diagnosis command 0x02. Its reply fills the current version fields and starts the version
    /// chain.
    /// </summary>
    private void GetInfo()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      this.DataOut(0xff, 0x00, 0xF0, 0x02, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
    }

    /// <summary>
    /// Diagnosis command 0x03. The reply to this query triggers the BT version query.
    /// </summary>
    private void GetBundleVersion()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      DataOut(0xff, 0x00, 0xF0, 0x03, 0x01, ++jobCnt, pldCtrl, 0, ref outFrame);
    }
    /// <summary>
    /// Diagnosis command 0x04. The reply to this query triggers the WLAN version query.
    /// </summary>
    private void GetBTVersion()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      DataOut(0xff, 0x00, 0xF0, 0x04, 0x01, ++jobCnt, pldCtrl, 0, ref outFrame);
    }
    /// <summary>
    /// Diagnosis command 0x05. The reply to this query leaves diagnosis.
    /// </summary>
    private void GetWLANVersion()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      DataOut(0xff, 0x00, 0xF0, 0x05, 0x01, ++jobCnt, pldCtrl, 0, ref outFrame);
    }

    /// <summary>
    /// In a bundle it first picks the part to send. It moves bundleUpdateProgress on and runs
    /// CheckImgFile_F1_3 on that part, which reloads newFwHex, blockSize and the version fields.
    /// Then it starts the transfer. Bundles and formats 1 and 3 announce encrypted blocks, and
    /// formats 0 and 2 outside a bundle are sent in chunks.
    /// </summary>
    private void StartUpdate()
    {

      if (this.bundleUpdateOn)
      {
        if (this.bundleUpdateProgress == BundleUpdate_Progress_t.bundleUpdateApp)
        {
          if (this.lbl_updateStep.InvokeRequired)
          {
            // The app part is always step 1. The next step is BT when a BT part is available,
            // otherwise the bundle version write.
            lbl_updateStep.Invoke(new Action(() => lbl_updateStep.Text = "Update step: 1/" + Convert.ToString(this.bundleFwAmount)));
          }
          else
          {
            lbl_updateStep.Text = "Update step: 1/" + Convert.ToString(this.bundleFwAmount);
          }

          if (this.bundleBtAvailable)
          {
            this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateBt;
          }
          else
          {
            this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateBundleVersion;
          }
          this.CheckImgFile_F1_3(this.newAppHex);
        }
        else
        {
          if (this.bundleUpdateProgress == BundleUpdate_Progress_t.bundleUpdateBt)
          {
            if (this.lbl_updateStep.InvokeRequired)
            {
              lbl_updateStep.Invoke(new Action(() => lbl_updateStep.Text = "Update step: 2/" + Convert.ToString(this.bundleFwAmount)));
            }
            else
            {
              lbl_updateStep.Text = "Update step: 2/" + Convert.ToString(this.bundleFwAmount);
            }
            this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateBundleVersion;
            this.CheckImgFile_F1_3(this.newBtHex);
          }
        }
      }

      // An empty image here stops the update with a message.
      if (newFwHex == null || this.newFwHex.Length == 0)
      {
        this.ShowMsgBox("Update", "Cannot open file!");
      }
      else
      {
        // The progress bar, transfer flags and offset are reset before the first frame is sent.
        this.progressBar_fwUpdate.Value = 0;
        this.fwUpdateOn = false;
        this.updateOffset = 0;
        this.bibUpdateOn = false;
        if (this.bundleUpdateOn)
        {
          this.FwUpdateEncrytpedSetParameter();
          
        }
        else
        {
          if ((this.imgFormat == 0) || (this.imgFormat == 2))    //F0 is always plain FW
          {
            this.TransferFwData();
          }
          else
          {
            if ((this.imgFormat == 1) || (this.imgFormat == 3))  //F1 is encrypted FW
            {
              this.FwUpdateEncrytpedSetParameter();
            }
            else
            {
              this.ShowMsgBox("Update", "Invalid image format!");
              this.statusLabel.Text = "Invalid image format";
            }
          }
        }
      }
    }

    /// <summary>
    /// Sends the next chunk of up to 232 firmware bytes, each preceded by its 4-byte little-endian
    /// flash address. When everything has been sent, it sends the CRC and size frame. A 500-byte
    /// image goes out as 232 bytes at offset 0, 232 at 232 and 36 at 464. The reply to the last
    /// chunk then sends the check frame. The first call needs updateOffset at 0.
    /// </summary>
    private void TransferFwData()
    {

      uint size = (UInt32)this.newFwHex.Length;

      UInt16 transferLength = 232; //+4 Bytes for address
      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;


      if (size - this.updateOffset > transferLength)
      {
        this.outFrame = new byte[transferLength + 4];
        Array.Copy(this.newFwHex, this.updateOffset, this.outFrame, 4, transferLength);
        // The address is newFWAdr plus the offset, little-endian. For example, 0x1000 plus 232 is
        // 0x10E8, sent as E8 10 00 00.
        this.outFrame[0] = (byte)((this.newFWAdr + this.updateOffset) & 0xFF);
        this.outFrame[1] = (byte)(((this.newFWAdr + this.updateOffset) >> 8) & 0xFF);
        this.outFrame[2] = (byte)(((this.newFWAdr + this.updateOffset) >> 16) & 0xFF);
        this.outFrame[3] = (byte)(((this.newFWAdr + this.updateOffset) >> 24) & 0xFF);
        this.DataOut(0xff, 0x00, 0xF1, 0x02, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
        this.updateOffset += transferLength;

        if(this.progressBar_fwUpdate.InvokeRequired)
        {
          this.progressBar_fwUpdate.Invoke(new Action(() => this.progressBar_fwUpdate.Value = (int)(100 * this.updateOffset / size)));
        }
        else
        {
          // Progress in percent. For a 500-byte image, 232 bytes sent gives 100*232/500, which is
          // 46.
          this.progressBar_fwUpdate.Value = (int)(100 * this.updateOffset / size);
        }
      }
      else
      {
        if (size == this.updateOffset)
        {
          this.updateOffset = 0;
          this.outFrame = new byte[6];
          // The check frame holds the CRC in 2 little-endian bytes and the firmware size in 4
          // little-endian bytes. The device answers with command 0x03.
          this.outFrame[0] = (byte)(this.newFwCrc & 0xFF);
          this.outFrame[1] = (byte)((this.newFwCrc >> 8) & 0xFF);
          this.outFrame[2] = (byte)(((this.newFwSize) >> 0) & 0xFF);
          this.outFrame[3] = (byte)(((this.newFwSize) >> 8) & 0xFF);
          this.outFrame[4] = (byte)(((this.newFwSize) >> 16) & 0xFF);
          this.outFrame[5] = (byte)(((this.newFwSize) >> 24) & 0xFF);
          this.DataOut(0xff, 0x00, 0xF1, 0x03, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
        }
        else
        {
          this.outFrame = new byte[this.newFwHex.Length - this.updateOffset + 4];
          Array.Copy(this.newFwHex, this.updateOffset, this.outFrame, 4, (this.newFwHex.Length - this.updateOffset));
          this.outFrame[0] = (byte)((this.newFWAdr + this.updateOffset) & 0xFF);
          this.outFrame[1] = (byte)(((this.newFWAdr + this.updateOffset) >> 8) & 0xFF);
          this.outFrame[2] = (byte)(((this.newFWAdr + this.updateOffset) >> 16) & 0xFF);
          this.outFrame[3] = (byte)(((this.newFWAdr + this.updateOffset) >> 24) & 0xFF);
          this.DataOut(0xff, 0x00, 0xF1, 0x02, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
          // The offset jumps to the end, so the reply to this last chunk sends the check frame.
          this.updateOffset = size;
          if (this.progressBar_fwUpdate.InvokeRequired)
          {
            this.progressBar_fwUpdate.Invoke(new Action(() => this.progressBar_fwUpdate.Value = (int)(100 * this.updateOffset / size)));
          }
          else
          {
            this.progressBar_fwUpdate.Value = (int)(100 * this.updateOffset / size);
          }
        }
      }
    }

    /// <summary>
    /// Announces the encrypted transfer: the block size in 2 little-endian bytes followed by 16
    /// bytes of the version text. The reply, command 0x04, asks for the first block, and resetting
    /// updateOffset makes that block start at byte 0.
    /// </summary>
    private void FwUpdateEncrytpedSetParameter()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      this.progressBar_fwUpdate.Value = 0;
      this.fwUpdateOn = false;
      this.updateOffset = 0;

      this.outFrame = new byte[18];
      this.outFrame[0] = (byte)(this.blockSize & 0xFF);
      this.outFrame[1] = (byte)((this.blockSize >> 8) & 0xFF);
      Array.Copy(Encoding.UTF8.GetBytes(this.newFwVersionString), 0, this.outFrame, 2, 16);
      this.DataOut(0xff, 0x00, 0xF1, 0x04, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
    }

    /// <summary>
    /// Sends one block of blockSize bytes per reply. The first block uses command 0x08 for BT
    /// images or 0x05 otherwise, the following blocks 0x06, and the end frame 0x09 for BT or 0x07
    /// otherwise. With 1000 bytes in blocks of 200, five blocks go out, and the next reply finds
    /// the offset at 1000 and sends the end frame.
    /// </summary>
    private void TransferFwDataEncrytped()
    {
      UInt32 size = (UInt32)this.newFwHex.Length;

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      if (this.updateOffset == 0)
      {
        this.outFrame = this.newFwHex.Mid((int)this.updateOffset, this.blockSize);
        this.updateOffset += this.blockSize;
        if(this.btUpdateAvailable)
        {
          this.DataOut(0xff, 0x00, 0xF1, 0x08, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
        }
        else
        {
          // Whether a BIB transfer follows is decided at the first block, from the BIB version
          // field loaded with the image.
          this.bibUpdateOn = this.newBibVersionString != null;
          this.DataOut(0xff, 0x00, 0xF1, 0x05, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
        }

        if (this.progressBar_fwUpdate.InvokeRequired)
        {
          this.progressBar_fwUpdate.Invoke(new Action(() => this.progressBar_fwUpdate.Value = (int)(100 * this.updateOffset / size)));
        }
        else
        {
          // For example, 200 of 1000 bytes gives 20 percent.
          this.progressBar_fwUpdate.Value = (int)(100 * this.updateOffset / size);
        }
      }
      else
      {
        if (size == this.updateOffset)
        {
          // The offset is cleared before the end frame, so a later transfer starts at 0.
          this.updateOffset = 0;
        if(this.btUpdateAvailable)
        {
          this.DataOut(0xff, 0x00, 0xF1, 0x09, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
        }
        else
        {
          this.DataOut(0xff, 0x00, 0xF1, 0x07, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
        }
      }
      else
      {
        this.outFrame = this.newFwHex.Mid((int)this.updateOffset, this.blockSize);
        this.updateOffset += this.blockSize;

        this.DataOut(0xff, 0x00, 0xF1, 0x06, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);

        if (this.progressBar_fwUpdate.InvokeRequired)
        {
          this.progressBar_fwUpdate.Invoke(new Action(() => this.progressBar_fwUpdate.Value = (int)(100 * this.updateOffset / size)));
        }
        else
        {
          this.progressBar_fwUpdate.Value = (int)(100 * this.updateOffset / size);
        }
      }
    }
    }

    /// <summary>
    /// Command 0x0A with no payload. Its reply shows the updating page and starts the 65 s wait.
    /// </summary>
    private void FwUpdateStartUpdateBT()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;
      this.DataOut(0xff, 0x00, 0xF1, 0x0A, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
    }

    /// <summary>
    /// BIB command 0x02. Its reply starts the BIB record transfer, writes the bundle version or
    /// leaves the BIB, depending on the flags.
    /// </summary>
    private void BibSetAccessLevel(Bib_AccessLevel_t accLvl)
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;
      this.outFrame = new byte[1];
      this.outFrame[0] = (byte)accLvl;
      this.DataOut(0xff, 0x00, 0xF2, 0x02, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
    }
    /// <summary>
    /// Starts the BIB record transfer by sending 16 bytes of the BIB version text with command
    /// 0x08, and resets the record offset so the first record is taken from byte 0.
    /// </summary>
    private void BibUpdateSetParameter()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      this.bibUpdateOffset = 0;
      this.outFrame = new byte[16];
      Array.Copy(Encoding.UTF8.GetBytes(this.newBibVersionString), this.outFrame, 16);
      DataOut(0xff, 0x00, 0xF2, 0x08, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
    }

    /// <summary>
    /// Writes tag 0x0205 as 0x05 0x02, then the length byte 0x10 (16), then the bundle version text
    /// padded or cut to 16 bytes, 19 bytes in all. The same 16 bytes become the current bundle
    /// version.
    /// </summary>
    private void BibUpdateBundleVersion()
    {

      this.outFrame = new byte[3];
      this.curBundleVersion = Encoding.UTF8.GetBytes(this.newBundleVersionString);
      Array.Resize(ref this.curBundleVersion, 16);
      this.outFrame[0] = 0x05;
      this.outFrame[1] = 0x02;
      this.outFrame[2] = 0x10;
      this.outFrame = this.outFrame.Append<byte>(this.curBundleVersion);

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;
      DataOut(0xff, 0x00, 0xF2, 0x04, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);

    }
    /// <summary>
    /// Each record carries its payload length little-endian at record bytes 2..5, and the whole
    /// record is payload length plus 6 bytes. For example, a payload of 10 gives a 16-byte record,
    /// and the next record starts 16 bytes later. After the last record, the end frame carries the
    /// BIB version again with command 0x07.
    /// </summary>
    private void TransferBibUpdate()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      UInt32 payloadlength;
      if (this.bibUpdateOffset < this.newBibSize)
      {
        payloadlength = this.newBibUpdate[this.bibUpdateOffset + 5];
        payloadlength = payloadlength * 256 + this.newBibUpdate[this.bibUpdateOffset + 4];
        payloadlength = payloadlength * 256 + this.newBibUpdate[this.bibUpdateOffset + 3];
        payloadlength = payloadlength * 256 + this.newBibUpdate[this.bibUpdateOffset + 2];

        this.outFrame = this.newBibUpdate.Mid((int)this.bibUpdateOffset, (int)payloadlength + 6);
        this.bibUpdateOffset += (UInt32)(payloadlength + 6);

        this.DataOut(0xff, 0x00, 0xF2, 0x09, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
      }
      else
      {

        this.outFrame = new byte[16];
        Array.Copy(Encoding.UTF8.GetBytes(this.newBibVersionString), this.outFrame, 16);
        DataOut(0xff, 0x00, 0xF2, 0x07, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
      }
    }

    /// <summary>
    /// BIB read command 0x03 for tag 0x0707. The reply carries the installation number text.
    /// </summary>
    private void BibReadInstallationNo()
    {

      this.outFrame = new byte[2];
      this.outFrame[0] = 0x07;
      this.outFrame[1] = 0x07;
      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;
      this.DataOut(0xff, 0x00, 0xF2, 0x03, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
    }

    /// <summary>
    /// Only '7','4' devices read the network files first. All other devices read only the
    /// installation number.
    /// </summary>
    private void FsReadStart()
    {

      //envoke reading of file
      if (this.devSnMsb[2] == (byte)'7' && this.devSnMsb[3] == (byte)'4')
      {
        this.fsReadProgress = FsRead_Progress_t.fsReadNetConfig;
      }
      else
      {
        this.fsReadProgress = FsRead_Progress_t.fsReadInstallNo;
      }
      this.FsReadFile();
    }

    /// <summary>
    /// The request is 67 bytes: the directory name in the first 32 bytes, the file name in the next
    /// 32, both zero padded, then 200 as 0xC8,0x00 and a zero byte. The reply is handled by the
    /// read branch of HandleClusterFss.
    /// </summary>
    private void FsReadFile()
    {
      this.outFrame = new byte[512/8+3];
      this.outFrame[512/8] =  (200 >> 0) & 0xFF;
      this.outFrame[512/8+1] = (200 >> 8) & 0xFF;
      this.outFrame[512/8+2] = 0;

      if (this.fsReadProgress == FsRead_Progress_t.fsReadNetConfig)
      {
        Array.Copy(Encoding.UTF8.GetBytes("DeviceConfigDir"), 0, this.outFrame, 0,Encoding.UTF8.GetBytes("DeviceConfigDir").Length);
        Array.Copy(Encoding.UTF8.GetBytes("netConfig.bin"), 0, this.outFrame, 32, Encoding.UTF8.GetBytes("netConfig.bin").Length);
      }
      else if (this.fsReadProgress == FsRead_Progress_t.fsReadIpAdr)
      {
        Array.Copy(Encoding.UTF8.GetBytes("DeviceConfigDir"), 0, this.outFrame, 0, Encoding.UTF8.GetBytes("DeviceConfigDir").Length);
        Array.Copy(Encoding.UTF8.GetBytes("netIPv4IP.bin"), 0, this.outFrame, 32, Encoding.UTF8.GetBytes("netIPv4IP.bin").Length);
      }
      else if (this.fsReadProgress == FsRead_Progress_t.fsReadSubnetMask)
      {
        Array.Copy(Encoding.UTF8.GetBytes("DeviceConfigDir"), 0, this.outFrame, 0, Encoding.UTF8.GetBytes("DeviceConfigDir").Length);
        Array.Copy(Encoding.UTF8.GetBytes("netIPv4Netmask.bin"), 0, this.outFrame, 32, Encoding.UTF8.GetBytes("netIPv4Netmask.bin").Length);
      }
      else if (this.fsReadProgress == FsRead_Progress_t.fsReadGateway)
      {
        Array.Copy(Encoding.UTF8.GetBytes("DeviceConfigDir"), 0, this.outFrame, 0, Encoding.UTF8.GetBytes("DeviceConfigDir").Length);
        Array.Copy(Encoding.UTF8.GetBytes("netIPv4Gateway.bin"), 0, this.outFrame, 32, Encoding.UTF8.GetBytes("netIPv4Gateway.bin").Length);
      }
      else if (this.fsReadProgress == FsRead_Progress_t.fsReadInstallNo)
      {
        Array.Copy(Encoding.UTF8.GetBytes("DeviceInfoDir"), 0, this.outFrame, 0, Encoding.UTF8.GetBytes("DeviceInfoDir").Length);
        Array.Copy(Encoding.UTF8.GetBytes("InstallationNr.bin"), 0, this.outFrame, 32, Encoding.UTF8.GetBytes("InstallationNr.bin").Length);
      }
      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      this.DataOut(0xff, 0x00, 0xF7, 0x02, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
    }

    private void FsWriteIpSetting(bool initTransfer)
    {

      // Each write frame has the same 64 name bytes, then 0x00,0x01,0x00,0x00 and a length byte of
      // 16 for addresses or 1 for netConfig.bin. The data is appended after a resize, so an
      // address frame is 69+16 = 85 bytes.
      this.outFrame = new byte[512 / 8 + 5];
      if (initTransfer)
      {
        // The first write starts with the address files only when a static address is chosen. With
        // DHCP, only netConfig.bin is written.
        if (this.fixIpEnalbed != 0)
        {
          this.fsWriteProgress = FsWrite_Progress_t.fsWriteIpAdr;
        }
        else
        {
          this.fsWriteProgress = FsWrite_Progress_t.fsWriteNetConfig;
        }
      }
      if(this.fsWriteProgress == FsWrite_Progress_t.fsWriteIpAdr)
      {
        Array.Copy(Encoding.UTF8.GetBytes("DeviceConfigDir"), 0, this.outFrame, 0, Encoding.UTF8.GetBytes("DeviceConfigDir").Length);
        Array.Copy(Encoding.UTF8.GetBytes("netIPv4IP.bin"), 0, this.outFrame, 32, Encoding.UTF8.GetBytes("netIPv4IP.bin").Length);
        this.outFrame[512/8] = 0x00;
        this.outFrame[512/8+1] = 0x01;
        this.outFrame[512/8+2] = 0x00;
        this.outFrame[512/8+3] = 0x00;
        this.outFrame[512/8+4] = 0x10;
        Array.Resize(ref this.outFrame, (512 / 8 + 5)+this.outFrame[512 / 8 + 4]);
        Array.Copy(ipAdr, 0, this.outFrame, 512 / 8 + 5, this.outFrame[512 / 8 + 4]);
      }
      else if(this.fsWriteProgress == FsWrite_Progress_t.fsWriteSubnetMask)
      {
        Array.Copy(Encoding.UTF8.GetBytes("DeviceConfigDir"), 0, this.outFrame, 0, Encoding.UTF8.GetBytes("DeviceConfigDir").Length);
        Array.Copy(Encoding.UTF8.GetBytes("netIPv4Netmask.bin"), 0, this.outFrame, 32, Encoding.UTF8.GetBytes("netIPv4Netmask.bin").Length);
        this.outFrame[512/8] = 0x00;
        this.outFrame[512/8+1] = 0x01;
        this.outFrame[512/8+2] = 0x00;
        this.outFrame[512/8+3] = 0x00;
        this.outFrame[512/8+4] = 0x10;
        Array.Resize(ref this.outFrame, (512 / 8 + 5) + this.outFrame[512 / 8 + 4]);
        Array.Copy(subnetMask, 0, this.outFrame, 512 / 8 + 5, this.outFrame[512 / 8 + 4]);
      }
      else if (this.fsWriteProgress == FsWrite_Progress_t.fsWriteGateway)
      {
        Array.Copy(Encoding.UTF8.GetBytes("DeviceConfigDir"), 0, this.outFrame, 0, Encoding.UTF8.GetBytes("DeviceConfigDir").Length);
        Array.Copy(Encoding.UTF8.GetBytes("netIPv4Gateway.bin"), 0, this.outFrame, 32, Encoding.UTF8.GetBytes("netIPv4Gateway.bin").Length);
        this.outFrame[512/8] = 0x00;
        this.outFrame[512/8+1] = 0x01;
        this.outFrame[512/8+2] = 0x00;
        this.outFrame[512/8+3] = 0x00;
        this.outFrame[512/8+4] = 0x10;
        Array.Resize(ref this.outFrame, (512 / 8 + 5) + this.outFrame[512 / 8 + 4]);
        Array.Copy(gateway, 0, this.outFrame, 512 / 8 + 5, this.outFrame[512 / 8 + 4]);
      }
      else if (this.fsWriteProgress == FsWrite_Progress_t.fsWriteNetConfig)
      {
        Array.Copy(Encoding.UTF8.GetBytes("DeviceConfigDir"), 0, this.outFrame, 0, Encoding.UTF8.GetBytes("DeviceConfigDir").Length);
        Array.Copy(Encoding.UTF8.GetBytes("netConfig.bin"), 0, this.outFrame, 32, Encoding.UTF8.GetBytes("netConfig.bin").Length);
        this.outFrame[512/8] = 0x00;
        this.outFrame[512/8+1] = 0x01;
        this.outFrame[512/8+2] = 0x00;
        this.outFrame[512/8+3] = 0x00;
        this.outFrame[512/8+4] = 0x01;
        Array.Resize(ref this.outFrame, (512 / 8 + 5) + this.outFrame[512 / 8 + 4]);
        this.outFrame[512 / 8 + 5] = this.fixIpEnalbed;
      }

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      this.DataOut(0xff, 0x00, 0xF7, 0x03, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
    }

    private void About()
    {
      MessageBox.Show("Access Component Updater from FENBENEX Security Center\nVersion: 02.02", "About Access Component Updater", MessageBoxButtons.OK);
    }
    /// <summary>
    /// Connect request with 4 bytes: the counter just received, then the new random counter, both
    /// little-endian. Its Done reply confirms that both counters match.
    /// </summary>
    private void SendSyncTxCounter(UInt16 oldTxCnt)
    {

      this.newTxCnt = this.commHandler.GenerateRandom();
      this.outFrame = new byte[4];
      this.outFrame[0] = (byte)(oldTxCnt & 0xFF);
      this.outFrame[1] = (byte)(oldTxCnt >> 8);
      this.outFrame[2] = (byte)(this.newTxCnt & 0xFF);
      this.outFrame[3] = (byte)(this.newTxCnt >> 8);

      ControlStruct_t pldCtrl;
      pldCtrl.aes = 1;                //flag for aes
      pldCtrl.ack = 0;
      pldCtrl.protocolVersion = 1;    //2 for CC20

      this.DataOut(0xff, 0x00, 0x01, 0x03, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
    }

    /// <summary>
    /// The new counter goes to the device with command 0x15. The comm counter is set two below it,
    /// so a random value of 1000 leaves 998, and a value of 1 wraps to 65535.
    /// </summary>
    private void SendSetInitTxCounter()
    {

      this.newTxCnt = this.commHandler.GenerateRandom();
      this.commHandler.SetCounter((UInt16)(this.newTxCnt - 2)); //session counter needs to be incremented to newTxCnt before the next command (before done)
      this.outFrame = new byte[2];
      this.outFrame[0] = (byte)(this.newTxCnt & 0xFF);
      this.outFrame[1] = (byte)(this.newTxCnt >> 8);
      ControlStruct_t pldCtrl;
      pldCtrl.aes = 1;                //flag for aes
      pldCtrl.ack = 0;
      pldCtrl.protocolVersion = 1;    //2 for CC20

      this.DataOut(0xff, 0x00, 0x01, 0x15, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
    }

    /// <summary>
    /// Enters the FW update cluster (0xF1, command 0). Its reply continues a transfer, a bundle
    /// step or nothing, depending on the flags.
    /// </summary>
    private void EnterFWUpdate()
    {
      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;
      this.DataOut(0xff, 0x00, 0xF1, 0x00, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
    }

    /// <summary>
    /// Enters the BIB cluster (0xF2, command 0). The reply starts an update, a bundle version write
    /// or the installation-number read.
    /// </summary>
    private void EnterBib()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;
      this.DataOut(0xff, 0x00, 0xF2, 0x00, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
    }

    /// <summary>
    /// Enters diagnosis (0xF0, command 0). The reply reads device information or reboots, depending
    /// on the workflow flags.
    /// </summary>
    private void EnterDiagnosisMode()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      this.DataOut(0xff, 0x00, 0xF0, 0x00, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
    }

    /// <summary>
    /// Prepares the file-system cluster (0xF7, command 0). The reply starts network-setting writes
    /// or file reads.
    /// </summary>
    private void EnterFss()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;

      this.DataOut(0xff, 0x00, 0xF7, 0x00, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
    }

    /// <summary>
    /// Leaves the BIB (0xF2, command 0x01). The reply ends the BIB update, the installation-number
    /// read or a bundle step.
    /// </summary>
    private void LeaveBib()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;
      this.DataOut(0xff, 0x00, 0xF2, 0x01, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
    }

    /// <summary>
    /// Leaves diagnosis (0xF0, command 0x01). The reply chooses between the bundle steps, the
    /// installation-number read and the update page.
    /// </summary>
    private void LeaveDiagnosisMode()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;
      this.DataOut(0xff, 0x00, 0xF0, 0x01, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
    }

    /// <summary>
    /// Sends 9 bytes with the result flag first and zeros after it. The resize keeps the array
    /// whatever its length was, so the zero fill clears any earlier content. The reply, command
    /// 0x01, continues to the BIB or to diagnosis.
    /// </summary>
    private void LeaveFWUpdate(byte fwValid)
    {
      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;
      Array.Resize(ref this.outFrame, 9);
      this.outFrame.Fill<byte>(0);
      this.outFrame[0] = fwValid;
      this.DataOut(0xff, 0x00, 0xF1, 0x01, 0x01, ++this.jobCnt, pldCtrl, (byte)this.outFrame.Length, ref this.outFrame);
    }

    /// <summary>
    /// Leaves the file-system cluster (0xF7, command 0x01). The reply enters diagnosis after IP
    /// writes and shows the update page after reads.
    /// </summary>
    private void LeaveFss()
    {

      ControlStruct_t pldCtrl;

      pldCtrl.protocolVersion = 1;              //2 for CC20
      pldCtrl.aes = 1;                            //flag for aes encryption
      pldCtrl.ack = 0;
      this.DataOut(0xff, 0x00, 0xF7, 0x01, 0x01, ++this.jobCnt, pldCtrl, 0, ref this.outFrame);
    }

    /// <summary>
    /// Also hides the FW update and network buttons, which only fit an associated device.
    /// </summary>
    private void StartPage()
    {
      this.ChangeStackPage(StackPage_t.pageStart);
      this.statusLabel.Text = "Disconnected";
      btn_nwkSetting.Visible = false;
      btn_update.Visible = false;
    }

    private void AssoPage()
    {
      this.ChangeStackPage(StackPage_t.pageAssociate);
    }

    /// <summary>
    /// '7','4' devices get no file selection or update controls, and the network setting button is
    /// shown instead. For every other device, showing this page also enters FW update mode on the
    /// device. This is how the bundle continues after a reboot.
    /// </summary>
    private void FwUpdatePage()
    {
      this.ChangeStackPage(StackPage_t.pageFWUpdate);
      // A previous '7','4' session may have left the "not supported" text, so it is cleared before
      // the device check.
      if (lbl_fileLabel.Text == "FW update on this device is not supported")
      {
        if (lbl_fileLabel.InvokeRequired)
        {
          lbl_fileLabel.Invoke(new Action(() => lbl_fileLabel.Text = ""));
        }
        else
        {
          lbl_fileLabel.Text = "";
        }
      }
      if (this.devSnMsb[2] == (byte)'7' && this.devSnMsb[3] == (byte)'4')
      {
        if (lbl_fileLabel.InvokeRequired)
        {
          lbl_fileLabel.Invoke(new Action(() => lbl_fileLabel.Text = "FW update on this device is not supported"));
        }
        else
        {
          lbl_fileLabel.Text = "FW update on this device is not supported";
        }
        if (lbl_updateStep.InvokeRequired)
        {
          lbl_updateStep.Invoke(new Action(() => lbl_updateStep.Visible = false));
        }
        else
        {
          lbl_updateStep.Visible = false;
        }
        if (btn_fileSelect.InvokeRequired)
        {
          btn_fileSelect.Invoke(new Action(() => btn_fileSelect.Visible = false));
        }
        else
        {
          btn_fileSelect.Visible = false;
        }
        if (btn_startUpdate.InvokeRequired)
        {
          btn_startUpdate.Invoke(new Action(() => btn_startUpdate.Visible = false));
        }
        else
        {
          btn_startUpdate.Visible = false;
        }
        if (progressBar_fwUpdate.InvokeRequired)
        {
          progressBar_fwUpdate.Invoke(new Action(() => progressBar_fwUpdate.Visible = false));
        }
        else
        {
          progressBar_fwUpdate.Visible = false;
        }
        btn_nwkSetting.Visible = true;
        btn_update.Visible = false;
      }
      else
      {
        btn_update.Visible = false;
        btn_nwkSetting.Visible = false;
        if (lbl_updateStep.InvokeRequired)
        {
          lbl_updateStep.Invoke(new Action(() => lbl_updateStep.Visible = true));
        }
        else
        {
          lbl_updateStep.Visible = true;
        }
        this.EnterFWUpdate();
        if (btn_fileSelect.InvokeRequired)
        {
          btn_fileSelect.Invoke(new Action(() => btn_fileSelect.Visible = true));
        }
        else
        {
          btn_fileSelect.Visible = true;
        }
        if (btn_startUpdate.InvokeRequired)
        {
          btn_startUpdate.Invoke(new Action(() => btn_startUpdate.Visible = true));
        }
        else
        {
          btn_startUpdate.Visible = true;
        }
        if (progressBar_fwUpdate.InvokeRequired)
        {
          progressBar_fwUpdate.Invoke(new Action(() => progressBar_fwUpdate.Visible = true));
        }
        else
        {
          progressBar_fwUpdate.Visible = true;
        }
        if (progressBar_fwUpdate.InvokeRequired)
        {
          progressBar_fwUpdate.Invoke(new Action(() => progressBar_fwUpdate.Value = 0));
        }
        else
        {
          progressBar_fwUpdate.Value = 0;
        }
      }
    }

    private void FwUpdatingPage()
    {
      this.ChangeStackPage(StackPage_t.pageFWUpdating);
    }

    /// <summary>
    /// Shows the network page with the values read from the device. Static-address fields appear
    /// only when fixIpEnalbed is nonzero, and the buffers are decoded as UTF-8 text, zero padding
    /// included.
    /// </summary>
    private void IpSettingPage()
    {
      this.ChangeStackPage(StackPage_t.pageIpSetting);
      this.btn_nwkSetting.Visible = false;
      this.btn_update.Visible = true;

      if (this.fixIpEnalbed == 0)
      {
        this.radioButton_dhcp.Checked = true;
        this.lbl_ipAdr.Visible = false;
        this.lbl_subnetmask.Visible = false;
        this.lbl_gateway.Visible = false;
        this.textBox_ipAdr.Visible = false;
        this.textBox_subnetmask.Visible = false;
        this.textBox_gateway.Visible = false;
      }
      else
      {
        this.radioButton_fixIp.Checked = true;
        this.lbl_ipAdr.Visible = true;
        this.lbl_subnetmask.Visible = true;
        this.lbl_gateway.Visible = true;
        this.textBox_ipAdr.Visible = true;
        this.textBox_subnetmask.Visible = true;
        this.textBox_gateway.Visible = true;
        this.textBox_ipAdr.Text = Encoding.UTF8.GetString(ipAdr);
        this.textBox_subnetmask.Text = Encoding.UTF8.GetString(subnetMask);
        this.textBox_gateway.Text = Encoding.UTF8.GetString(gateway);
      }
    }

    /// <summary>
    /// Connect button: opens the selected port and starts the association.
    /// </summary>
    private void Btn_Connect_Click(object sender, EventArgs e)
    {
      try
      {
        this.OpenPort();
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }

    /// <summary>
    /// Disconnect button: ClosePort first leaves FW update mode when it is active.
    /// </summary>
    private void Btn_Disconnect_Click(object sender, EventArgs e)
    {
      try
      {
        this.ClosePort();
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }

    /// <summary>
    /// The FW update toolbar button shows the update page again. For most devices this also
    /// re-enters FW update mode.
    /// </summary>
    private void btn_update_Click(object sender, EventArgs e)
    {
      try
      {
        this.FwUpdatePage();
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }

    /// <summary>
    /// Shows the network page with the values read during the last file-system read.
    /// </summary>
    private void btn_nwkSetting_Click(object sender, EventArgs e)
    {
      try
      {
        this.IpSettingPage();
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }

    private void Btn_About_Click(object sender, EventArgs e)
    {
      try
      {
        this.About();
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }

    private void Btn_fileSelectButton_Click(object sender, EventArgs e)
    {
      try
      {
        this.OpenUpdateFileDialog();
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }

    /// <summary>
    /// Resets the bundle state and checks the file again, so the shared image fields match the file
    /// on disk. A format 2 file becomes a multi-step bundle except on '7','4' and '7','5' devices,
    /// where it goes out in plain chunks.
    /// </summary>
    private void Btn_startUpdateButton_Click(object sender, EventArgs e)
    {
      try
      {
        this.bundleUpdateProgress = BundleUpdate_Progress_t.bundleUpdateApp;
        this.bundleUpdateOn = false;
        this.bundleVersionUpdateOn = false;
        this.rebootAfterBundleVersion = false;
        if (this.OpenUpdateFile() == 1)
        {
          if (this.imgFormat == 2)
          {
            if (this.devSnMsb[2] != (byte)'7' ||
                (this.devSnMsb[3] != (byte)'4' &&
                 this.devSnMsb[3] != (byte)'5'))
            {
              this.bundleUpdateOn = true;
            }
          }
          this.StartUpdate();
        }
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }

    private void radioButton_dhcp_CheckedChanged(object sender, EventArgs e)
    {
      try
      {
        if (this.radioButton_dhcp.Checked)
        {
          this.lbl_ipAdr.Visible = false;
          this.lbl_subnetmask.Visible = false;
          this.lbl_gateway.Visible = false;
          this.textBox_ipAdr.Visible = false;
          this.textBox_subnetmask.Visible = false;
          this.textBox_gateway.Visible = false;
        }
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }

    private void radioButton_fixIp_CheckedChanged(object sender, EventArgs e)
    {

      try
      {
        if (this.radioButton_fixIp.Checked)
        {
          this.lbl_ipAdr.Visible = true;
          this.lbl_subnetmask.Visible = true;
          this.lbl_gateway.Visible = true;
          this.textBox_ipAdr.Visible = true;
          this.textBox_subnetmask.Visible = true;
          this.textBox_gateway.Visible = true;
        }
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }

    /// <summary>
    /// Takes the radio button and the three text boxes. The text is encoded as UTF-8 and padded or
    /// cut to 16 bytes, so a 13-character address gains 3 zero bytes. Then the file session is
    /// prepared, and its reply starts the writes.
    /// </summary>
    private void button_applyNwkSetting_Click(object sender, EventArgs e)
    {
      try
      {
        if (this.radioButton_fixIp.Checked)
        {
          this.fixIpEnalbed = 1;
        }
        else
        {
          this.fixIpEnalbed = 0;
        }
        ipAdr = Encoding.UTF8.GetBytes(this.textBox_ipAdr.Text);
        subnetMask = Encoding.UTF8.GetBytes(this.textBox_subnetmask.Text);
        gateway = Encoding.UTF8.GetBytes(this.textBox_gateway.Text);

        Array.Resize(ref ipAdr, 16);
        Array.Resize(ref subnetMask, 16);
        Array.Resize(ref gateway, 16);
        this.ipSettingOn = true;
        this.EnterFss();
      }

      catch (Exception ex)
      {
        MessageBox.Show("Error: " + ex.Message.ToString(),
            "ERROR",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1);
      }
    }



    #region Windows Form Designer generated code
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
      this.toolStrip = new System.Windows.Forms.ToolStrip();
      this.btn_Connect = new System.Windows.Forms.ToolStripButton();
      this.btn_Disconnect = new System.Windows.Forms.ToolStripButton();
      this.btn_update = new System.Windows.Forms.ToolStripButton();
      this.btn_nwkSetting = new System.Windows.Forms.ToolStripButton();
      this.btn_About = new System.Windows.Forms.ToolStripButton();
      this.statusStrip = new System.Windows.Forms.StatusStrip();
      this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
      this.pan_StartPage = new System.Windows.Forms.Panel();
      this.grb_SelectUSB = new System.Windows.Forms.GroupBox();
      this.lbl_ProductID = new System.Windows.Forms.Label();
      this.lbl_VendorID = new System.Windows.Forms.Label();
      this.lbl_Manufacturer = new System.Windows.Forms.Label();
      this.lbl_Description = new System.Windows.Forms.Label();
      this.cbo_serialPortListBox = new System.Windows.Forms.ComboBox();
      this.lbl_CommunicationConfiguration = new System.Windows.Forms.Label();
      this.pan_AssociatePage = new System.Windows.Forms.Panel();
      this.lab_PleaseWait = new System.Windows.Forms.Label();
      this.lab_ASSOCIATION = new System.Windows.Forms.Label();
      this.pan_FWUpdatePage = new System.Windows.Forms.Panel();
      this.lbl_updateStep = new System.Windows.Forms.Label();
      this.lbl_installationNoValue = new System.Windows.Forms.Label();
      this.lbl_installationNoLabel = new System.Windows.Forms.Label();
      this.lbl_curHwVersionValue = new System.Windows.Forms.Label();
      this.lbl_curHwVersionLabel = new System.Windows.Forms.Label();
      this.lbl_newFwVersionValue = new System.Windows.Forms.Label();
      this.lbl_curFwVersionValue = new System.Windows.Forms.Label();
      this.lbl_newFwVersionLabel = new System.Windows.Forms.Label();
      this.lbl_curFwVersionLabel = new System.Windows.Forms.Label();
      this.progressBar_fwUpdate = new System.Windows.Forms.ProgressBar();
      this.btn_startUpdate = new System.Windows.Forms.Button();
      this.btn_fileSelect = new System.Windows.Forms.Button();
      this.lbl_fileLabel = new System.Windows.Forms.Label();
      this.lbl_FWUpdate = new System.Windows.Forms.Label();
      this.pan_FWUpdatingPage = new System.Windows.Forms.Panel();
      this.lbl_Updating = new System.Windows.Forms.Label();
      this.lbl_FWUpdating = new System.Windows.Forms.Label();
      this.pan_IpSettingPage = new System.Windows.Forms.Panel();
      this.btn_applyNwkSetting = new System.Windows.Forms.Button();
      this.radioButton_fixIp = new System.Windows.Forms.RadioButton();
      this.radioButton_dhcp = new System.Windows.Forms.RadioButton();
      this.textBox_subnetmask = new System.Windows.Forms.TextBox();
      this.textBox_gateway = new System.Windows.Forms.TextBox();
      this.lbl_gateway = new System.Windows.Forms.Label();
      this.lbl_subnetmask = new System.Windows.Forms.Label();
      this.textBox_ipAdr = new System.Windows.Forms.TextBox();
      this.lbl_ipAdr = new System.Windows.Forms.Label();
      this.lbl_nwkSetting = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.toolStrip.SuspendLayout();
      this.statusStrip.SuspendLayout();
      this.pan_StartPage.SuspendLayout();
      this.grb_SelectUSB.SuspendLayout();
      this.pan_AssociatePage.SuspendLayout();
      this.pan_FWUpdatePage.SuspendLayout();
      this.pan_FWUpdatingPage.SuspendLayout();
      this.pan_IpSettingPage.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // toolStrip
      // 
      this.toolStrip.ImageScalingSize = new System.Drawing.Size(28, 28);
      this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btn_Connect,
            this.btn_Disconnect,
            this.btn_update,
            this.btn_nwkSetting,
            this.btn_About});
      this.toolStrip.Location = new System.Drawing.Point(0, 0);
      this.toolStrip.Name = "toolStrip";
      this.toolStrip.Size = new System.Drawing.Size(1734, 35);
      this.toolStrip.TabIndex = 0;
      this.toolStrip.Text = "toolStrip";
      // 
      // btn_Connect
      // 
      this.btn_Connect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btn_Connect.Image = global::FWUpdater.Properties.Resources.connect;
      this.btn_Connect.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btn_Connect.Name = "btn_Connect";
      this.btn_Connect.Size = new System.Drawing.Size(32, 32);
      this.btn_Connect.Text = "Connect";
      this.btn_Connect.Click += new System.EventHandler(this.Btn_Connect_Click);
      // 
      // btn_Disconnect
      // 
      this.btn_Disconnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btn_Disconnect.Image = global::FWUpdater.Properties.Resources.disconnect;
      this.btn_Disconnect.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btn_Disconnect.Name = "btn_Disconnect";
      this.btn_Disconnect.Size = new System.Drawing.Size(32, 32);
      this.btn_Disconnect.Text = "Disconnect";
      this.btn_Disconnect.Click += new System.EventHandler(this.Btn_Disconnect_Click);
      // 
      // btn_update
      // 
      this.btn_update.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btn_update.Image = global::FWUpdater.Properties.Resources.refresh;
      this.btn_update.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btn_update.Name = "btn_update";
      this.btn_update.Size = new System.Drawing.Size(32, 32);
      this.btn_update.Text = "FW update";
      this.btn_update.Click += new System.EventHandler(this.btn_update_Click);
      // 
      // btn_nwkSetting
      // 
      this.btn_nwkSetting.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btn_nwkSetting.Image = global::FWUpdater.Properties.Resources.system_network;
      this.btn_nwkSetting.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btn_nwkSetting.Name = "btn_nwkSetting";
      this.btn_nwkSetting.Size = new System.Drawing.Size(32, 32);
      this.btn_nwkSetting.Text = "Network setting";
      this.btn_nwkSetting.Click += new System.EventHandler(this.btn_nwkSetting_Click);
      // 
      // btn_About
      // 
      this.btn_About.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btn_About.Image = global::FWUpdater.Properties.Resources.about;
      this.btn_About.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btn_About.Name = "btn_About";
      this.btn_About.Size = new System.Drawing.Size(32, 32);
      this.btn_About.Text = "About";
      this.btn_About.Click += new System.EventHandler(this.Btn_About_Click);
      // 
      // statusStrip
      // 
      this.statusStrip.ImageScalingSize = new System.Drawing.Size(28, 28);
      this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
      this.statusStrip.Location = new System.Drawing.Point(0, 343);
      this.statusStrip.Name = "statusStrip";
      this.statusStrip.Padding = new System.Windows.Forms.Padding(1, 0, 8, 0);
      this.statusStrip.Size = new System.Drawing.Size(1734, 22);
      this.statusStrip.TabIndex = 1;
      this.statusStrip.Text = "statusStrip";
      // 
      // statusLabel
      // 
      this.statusLabel.Name = "statusLabel";
      this.statusLabel.Size = new System.Drawing.Size(0, 17);
      // 
      // pan_StartPage
      // 
      this.pan_StartPage.Controls.Add(this.grb_SelectUSB);
      this.pan_StartPage.Controls.Add(this.lbl_CommunicationConfiguration);
      this.pan_StartPage.Location = new System.Drawing.Point(7, 44);
      this.pan_StartPage.Margin = new System.Windows.Forms.Padding(2);
      this.pan_StartPage.Name = "pan_StartPage";
      this.pan_StartPage.Size = new System.Drawing.Size(364, 245);
      this.pan_StartPage.TabIndex = 3;
      // 
      // grb_SelectUSB
      // 
      this.grb_SelectUSB.Controls.Add(this.lbl_ProductID);
      this.grb_SelectUSB.Controls.Add(this.lbl_VendorID);
      this.grb_SelectUSB.Controls.Add(this.lbl_Manufacturer);
      this.grb_SelectUSB.Controls.Add(this.lbl_Description);
      this.grb_SelectUSB.Controls.Add(this.cbo_serialPortListBox);
      this.grb_SelectUSB.Location = new System.Drawing.Point(7, 39);
      this.grb_SelectUSB.Margin = new System.Windows.Forms.Padding(2);
      this.grb_SelectUSB.Name = "grb_SelectUSB";
      this.grb_SelectUSB.Padding = new System.Windows.Forms.Padding(2);
      this.grb_SelectUSB.Size = new System.Drawing.Size(338, 193);
      this.grb_SelectUSB.TabIndex = 1;
      this.grb_SelectUSB.TabStop = false;
      this.grb_SelectUSB.Text = "Select USB";
      // 
      // lbl_ProductID
      // 
      this.lbl_ProductID.AutoSize = true;
      this.lbl_ProductID.Location = new System.Drawing.Point(3, 145);
      this.lbl_ProductID.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_ProductID.Name = "lbl_ProductID";
      this.lbl_ProductID.Size = new System.Drawing.Size(61, 13);
      this.lbl_ProductID.TabIndex = 4;
      this.lbl_ProductID.Text = "Product ID:";
      // 
      // lbl_VendorID
      // 
      this.lbl_VendorID.AutoSize = true;
      this.lbl_VendorID.Location = new System.Drawing.Point(3, 115);
      this.lbl_VendorID.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_VendorID.Name = "lbl_VendorID";
      this.lbl_VendorID.Size = new System.Drawing.Size(58, 13);
      this.lbl_VendorID.TabIndex = 3;
      this.lbl_VendorID.Text = "Vendor ID:";
      // 
      // lbl_Manufacturer
      // 
      this.lbl_Manufacturer.AutoSize = true;
      this.lbl_Manufacturer.Location = new System.Drawing.Point(3, 83);
      this.lbl_Manufacturer.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_Manufacturer.Name = "lbl_Manufacturer";
      this.lbl_Manufacturer.Size = new System.Drawing.Size(73, 13);
      this.lbl_Manufacturer.TabIndex = 2;
      this.lbl_Manufacturer.Text = "Manufacturer:";
      // 
      // lbl_Description
      // 
      this.lbl_Description.AutoSize = true;
      this.lbl_Description.Location = new System.Drawing.Point(3, 54);
      this.lbl_Description.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_Description.Name = "lbl_Description";
      this.lbl_Description.Size = new System.Drawing.Size(63, 13);
      this.lbl_Description.TabIndex = 1;
      this.lbl_Description.Text = "Description:";
      // 
      // cbo_serialPortListBox
      // 
      this.cbo_serialPortListBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbo_serialPortListBox.FormattingEnabled = true;
      this.cbo_serialPortListBox.Location = new System.Drawing.Point(6, 21);
      this.cbo_serialPortListBox.Margin = new System.Windows.Forms.Padding(2);
      this.cbo_serialPortListBox.Name = "cbo_serialPortListBox";
      this.cbo_serialPortListBox.Size = new System.Drawing.Size(319, 21);
      this.cbo_serialPortListBox.TabIndex = 0;
      this.cbo_serialPortListBox.SelectedIndexChanged += new System.EventHandler(this.Cbo_serialPortListBox_SelectedIndexChanged);
      // 
      // lbl_CommunicationConfiguration
      // 
      this.lbl_CommunicationConfiguration.AutoSize = true;
      this.lbl_CommunicationConfiguration.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
      this.lbl_CommunicationConfiguration.Location = new System.Drawing.Point(2, 8);
      this.lbl_CommunicationConfiguration.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_CommunicationConfiguration.Name = "lbl_CommunicationConfiguration";
      this.lbl_CommunicationConfiguration.Size = new System.Drawing.Size(255, 24);
      this.lbl_CommunicationConfiguration.TabIndex = 0;
      this.lbl_CommunicationConfiguration.Text = "Communication configuration";
      // 
      // pan_AssociatePage
      // 
      this.pan_AssociatePage.Controls.Add(this.lab_PleaseWait);
      this.pan_AssociatePage.Controls.Add(this.lab_ASSOCIATION);
      this.pan_AssociatePage.Location = new System.Drawing.Point(387, 44);
      this.pan_AssociatePage.Margin = new System.Windows.Forms.Padding(2);
      this.pan_AssociatePage.Name = "pan_AssociatePage";
      this.pan_AssociatePage.Size = new System.Drawing.Size(333, 245);
      this.pan_AssociatePage.TabIndex = 4;
      // 
      // lab_PleaseWait
      // 
      this.lab_PleaseWait.AutoSize = true;
      this.lab_PleaseWait.Location = new System.Drawing.Point(9, 99);
      this.lab_PleaseWait.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lab_PleaseWait.Name = "lab_PleaseWait";
      this.lab_PleaseWait.Size = new System.Drawing.Size(180, 13);
      this.lab_PleaseWait.TabIndex = 2;
      this.lab_PleaseWait.Text = "Association is ongoing, please wait...";
      // 
      // lab_ASSOCIATION
      // 
      this.lab_ASSOCIATION.AutoSize = true;
      this.lab_ASSOCIATION.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
      this.lab_ASSOCIATION.Location = new System.Drawing.Point(7, 8);
      this.lab_ASSOCIATION.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lab_ASSOCIATION.Name = "lab_ASSOCIATION";
      this.lab_ASSOCIATION.Size = new System.Drawing.Size(137, 24);
      this.lab_ASSOCIATION.TabIndex = 1;
      this.lab_ASSOCIATION.Text = "ASSOCIATION";
      // 
      // pan_FWUpdatePage
      // 
      this.pan_FWUpdatePage.Controls.Add(this.lbl_updateStep);
      this.pan_FWUpdatePage.Controls.Add(this.lbl_installationNoValue);
      this.pan_FWUpdatePage.Controls.Add(this.lbl_installationNoLabel);
      this.pan_FWUpdatePage.Controls.Add(this.lbl_curHwVersionValue);
      this.pan_FWUpdatePage.Controls.Add(this.lbl_curHwVersionLabel);
      this.pan_FWUpdatePage.Controls.Add(this.lbl_newFwVersionValue);
      this.pan_FWUpdatePage.Controls.Add(this.lbl_curFwVersionValue);
      this.pan_FWUpdatePage.Controls.Add(this.lbl_newFwVersionLabel);
      this.pan_FWUpdatePage.Controls.Add(this.lbl_curFwVersionLabel);
      this.pan_FWUpdatePage.Controls.Add(this.progressBar_fwUpdate);
      this.pan_FWUpdatePage.Controls.Add(this.btn_startUpdate);
      this.pan_FWUpdatePage.Controls.Add(this.btn_fileSelect);
      this.pan_FWUpdatePage.Controls.Add(this.lbl_fileLabel);
      this.pan_FWUpdatePage.Controls.Add(this.lbl_FWUpdate);
      this.pan_FWUpdatePage.Location = new System.Drawing.Point(734, 44);
      this.pan_FWUpdatePage.Margin = new System.Windows.Forms.Padding(2);
      this.pan_FWUpdatePage.Name = "pan_FWUpdatePage";
      this.pan_FWUpdatePage.Size = new System.Drawing.Size(316, 245);
      this.pan_FWUpdatePage.TabIndex = 6;
      // 
      // lbl_updateStep
      // 
      this.lbl_updateStep.AutoSize = true;
      this.lbl_updateStep.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lbl_updateStep.Location = new System.Drawing.Point(15, 172);
      this.lbl_updateStep.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_updateStep.Name = "lbl_updateStep";
      this.lbl_updateStep.Size = new System.Drawing.Size(48, 13);
      this.lbl_updateStep.TabIndex = 36;
      this.lbl_updateStep.Text = "Update";
      // 
      // lbl_installationNoValue
      // 
      this.lbl_installationNoValue.AutoSize = true;
      this.lbl_installationNoValue.Location = new System.Drawing.Point(250, 47);
      this.lbl_installationNoValue.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_installationNoValue.Name = "lbl_installationNoValue";
      this.lbl_installationNoValue.Size = new System.Drawing.Size(48, 13);
      this.lbl_installationNoValue.TabIndex = 19;
      this.lbl_installationNoValue.Text = "XX-1234";
      // 
      // lbl_installationNoLabel
      // 
      this.lbl_installationNoLabel.AutoSize = true;
      this.lbl_installationNoLabel.Location = new System.Drawing.Point(174, 47);
      this.lbl_installationNoLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_installationNoLabel.Name = "lbl_installationNoLabel";
      this.lbl_installationNoLabel.Size = new System.Drawing.Size(75, 13);
      this.lbl_installationNoLabel.TabIndex = 18;
      this.lbl_installationNoLabel.Text = "Installation no:";
      // 
      // lbl_curHwVersionValue
      // 
      this.lbl_curHwVersionValue.AutoSize = true;
      this.lbl_curHwVersionValue.Location = new System.Drawing.Point(96, 47);
      this.lbl_curHwVersionValue.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_curHwVersionValue.Name = "lbl_curHwVersionValue";
      this.lbl_curHwVersionValue.Size = new System.Drawing.Size(60, 13);
      this.lbl_curHwVersionValue.TabIndex = 13;
      this.lbl_curHwVersionValue.Text = "04.02.01.D";
      // 
      // lbl_curHwVersionLabel
      // 
      this.lbl_curHwVersionLabel.AutoSize = true;
      this.lbl_curHwVersionLabel.Location = new System.Drawing.Point(15, 47);
      this.lbl_curHwVersionLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_curHwVersionLabel.Name = "lbl_curHwVersionLabel";
      this.lbl_curHwVersionLabel.Size = new System.Drawing.Size(67, 13);
      this.lbl_curHwVersionLabel.TabIndex = 12;
      this.lbl_curHwVersionLabel.Text = "HW Version:";
      // 
      // lbl_newFwVersionValue
      // 
      this.lbl_newFwVersionValue.AutoSize = true;
      this.lbl_newFwVersionValue.Location = new System.Drawing.Point(96, 97);
      this.lbl_newFwVersionValue.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_newFwVersionValue.Name = "lbl_newFwVersionValue";
      this.lbl_newFwVersionValue.Size = new System.Drawing.Size(34, 13);
      this.lbl_newFwVersionValue.TabIndex = 11;
      this.lbl_newFwVersionValue.Text = "01.01";
      // 
      // lbl_curFwVersionValue
      // 
      this.lbl_curFwVersionValue.AutoSize = true;
      this.lbl_curFwVersionValue.Location = new System.Drawing.Point(96, 72);
      this.lbl_curFwVersionValue.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_curFwVersionValue.Name = "lbl_curFwVersionValue";
      this.lbl_curFwVersionValue.Size = new System.Drawing.Size(34, 13);
      this.lbl_curFwVersionValue.TabIndex = 10;
      this.lbl_curFwVersionValue.Text = "01.00";
      // 
      // lbl_newFwVersionLabel
      // 
      this.lbl_newFwVersionLabel.AutoSize = true;
      this.lbl_newFwVersionLabel.Location = new System.Drawing.Point(15, 97);
      this.lbl_newFwVersionLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_newFwVersionLabel.Name = "lbl_newFwVersionLabel";
      this.lbl_newFwVersionLabel.Size = new System.Drawing.Size(73, 13);
      this.lbl_newFwVersionLabel.TabIndex = 9;
      this.lbl_newFwVersionLabel.Text = "New Version: ";
      // 
      // lbl_curFwVersionLabel
      // 
      this.lbl_curFwVersionLabel.AutoSize = true;
      this.lbl_curFwVersionLabel.Location = new System.Drawing.Point(15, 72);
      this.lbl_curFwVersionLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_curFwVersionLabel.Name = "lbl_curFwVersionLabel";
      this.lbl_curFwVersionLabel.Size = new System.Drawing.Size(65, 13);
      this.lbl_curFwVersionLabel.TabIndex = 8;
      this.lbl_curFwVersionLabel.Text = "FW Version:";
      // 
      // progressBar_fwUpdate
      // 
      this.progressBar_fwUpdate.Location = new System.Drawing.Point(18, 191);
      this.progressBar_fwUpdate.Margin = new System.Windows.Forms.Padding(2);
      this.progressBar_fwUpdate.Name = "progressBar_fwUpdate";
      this.progressBar_fwUpdate.Size = new System.Drawing.Size(286, 24);
      this.progressBar_fwUpdate.TabIndex = 7;
      // 
      // btn_startUpdate
      // 
      this.btn_startUpdate.Location = new System.Drawing.Point(241, 154);
      this.btn_startUpdate.Margin = new System.Windows.Forms.Padding(2);
      this.btn_startUpdate.Name = "btn_startUpdate";
      this.btn_startUpdate.Size = new System.Drawing.Size(64, 27);
      this.btn_startUpdate.TabIndex = 6;
      this.btn_startUpdate.Text = "Update";
      this.btn_startUpdate.UseVisualStyleBackColor = true;
      this.btn_startUpdate.Click += new System.EventHandler(this.Btn_startUpdateButton_Click);
      // 
      // btn_fileSelect
      // 
      this.btn_fileSelect.Location = new System.Drawing.Point(241, 119);
      this.btn_fileSelect.Margin = new System.Windows.Forms.Padding(2);
      this.btn_fileSelect.Name = "btn_fileSelect";
      this.btn_fileSelect.Size = new System.Drawing.Size(64, 27);
      this.btn_fileSelect.TabIndex = 5;
      this.btn_fileSelect.Text = "...";
      this.btn_fileSelect.UseVisualStyleBackColor = true;
      this.btn_fileSelect.Click += new System.EventHandler(this.Btn_fileSelectButton_Click);
      // 
      // lbl_fileLabel
      // 
      this.lbl_fileLabel.AutoSize = true;
      this.lbl_fileLabel.Location = new System.Drawing.Point(15, 122);
      this.lbl_fileLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_fileLabel.Name = "lbl_fileLabel";
      this.lbl_fileLabel.Size = new System.Drawing.Size(95, 13);
      this.lbl_fileLabel.TabIndex = 4;
      this.lbl_fileLabel.Text = "Please select a file";
      // 
      // lbl_FWUpdate
      // 
      this.lbl_FWUpdate.AutoSize = true;
      this.lbl_FWUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
      this.lbl_FWUpdate.Location = new System.Drawing.Point(2, 8);
      this.lbl_FWUpdate.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_FWUpdate.Name = "lbl_FWUpdate";
      this.lbl_FWUpdate.Size = new System.Drawing.Size(105, 24);
      this.lbl_FWUpdate.TabIndex = 3;
      this.lbl_FWUpdate.Text = "FW Update";
      // 
      // pan_FWUpdatingPage
      // 
      this.pan_FWUpdatingPage.Controls.Add(this.lbl_Updating);
      this.pan_FWUpdatingPage.Controls.Add(this.lbl_FWUpdating);
      this.pan_FWUpdatingPage.Location = new System.Drawing.Point(1064, 44);
      this.pan_FWUpdatingPage.Margin = new System.Windows.Forms.Padding(2);
      this.pan_FWUpdatingPage.Name = "pan_FWUpdatingPage";
      this.pan_FWUpdatingPage.Size = new System.Drawing.Size(316, 245);
      this.pan_FWUpdatingPage.TabIndex = 8;
      // 
      // lbl_Updating
      // 
      this.lbl_Updating.AutoSize = true;
      this.lbl_Updating.Location = new System.Drawing.Point(15, 103);
      this.lbl_Updating.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_Updating.Name = "lbl_Updating";
      this.lbl_Updating.Size = new System.Drawing.Size(169, 13);
      this.lbl_Updating.TabIndex = 4;
      this.lbl_Updating.Text = "Updating is ongoing, please wait...";
      // 
      // lbl_FWUpdating
      // 
      this.lbl_FWUpdating.AutoSize = true;
      this.lbl_FWUpdating.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
      this.lbl_FWUpdating.Location = new System.Drawing.Point(2, 8);
      this.lbl_FWUpdating.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_FWUpdating.Name = "lbl_FWUpdating";
      this.lbl_FWUpdating.Size = new System.Drawing.Size(120, 24);
      this.lbl_FWUpdating.TabIndex = 3;
      this.lbl_FWUpdating.Text = "FW Updating";
      // 
      // pan_IpSettingPage
      // 
      this.pan_IpSettingPage.Controls.Add(this.btn_applyNwkSetting);
      this.pan_IpSettingPage.Controls.Add(this.radioButton_fixIp);
      this.pan_IpSettingPage.Controls.Add(this.radioButton_dhcp);
      this.pan_IpSettingPage.Controls.Add(this.textBox_subnetmask);
      this.pan_IpSettingPage.Controls.Add(this.textBox_gateway);
      this.pan_IpSettingPage.Controls.Add(this.lbl_gateway);
      this.pan_IpSettingPage.Controls.Add(this.lbl_subnetmask);
      this.pan_IpSettingPage.Controls.Add(this.textBox_ipAdr);
      this.pan_IpSettingPage.Controls.Add(this.lbl_ipAdr);
      this.pan_IpSettingPage.Controls.Add(this.lbl_nwkSetting);
      this.pan_IpSettingPage.Location = new System.Drawing.Point(1393, 44);
      this.pan_IpSettingPage.Margin = new System.Windows.Forms.Padding(2);
      this.pan_IpSettingPage.Name = "pan_IpSettingPage";
      this.pan_IpSettingPage.Size = new System.Drawing.Size(316, 245);
      this.pan_IpSettingPage.TabIndex = 9;
      // 
      // btn_applyNwkSetting
      // 
      this.btn_applyNwkSetting.Location = new System.Drawing.Point(249, 205);
      this.btn_applyNwkSetting.Margin = new System.Windows.Forms.Padding(2);
      this.btn_applyNwkSetting.Name = "btn_applyNwkSetting";
      this.btn_applyNwkSetting.Size = new System.Drawing.Size(64, 27);
      this.btn_applyNwkSetting.TabIndex = 62;
      this.btn_applyNwkSetting.Text = "Apply";
      this.btn_applyNwkSetting.UseVisualStyleBackColor = true;
      this.btn_applyNwkSetting.Click += new System.EventHandler(this.button_applyNwkSetting_Click);
      // 
      // radioButton_fixIp
      // 
      this.radioButton_fixIp.AutoSize = true;
      this.radioButton_fixIp.Location = new System.Drawing.Point(21, 74);
      this.radioButton_fixIp.Name = "radioButton_fixIp";
      this.radioButton_fixIp.Size = new System.Drawing.Size(91, 17);
      this.radioButton_fixIp.TabIndex = 61;
      this.radioButton_fixIp.TabStop = true;
      this.radioButton_fixIp.Text = "Fix IP address";
      this.radioButton_fixIp.UseVisualStyleBackColor = true;
      this.radioButton_fixIp.CheckedChanged += new System.EventHandler(this.radioButton_fixIp_CheckedChanged);
      // 
      // radioButton_dhcp
      // 
      this.radioButton_dhcp.AutoSize = true;
      this.radioButton_dhcp.Location = new System.Drawing.Point(21, 47);
      this.radioButton_dhcp.Name = "radioButton_dhcp";
      this.radioButton_dhcp.Size = new System.Drawing.Size(55, 17);
      this.radioButton_dhcp.TabIndex = 60;
      this.radioButton_dhcp.TabStop = true;
      this.radioButton_dhcp.Text = "DHCP";
      this.radioButton_dhcp.UseVisualStyleBackColor = true;
      this.radioButton_dhcp.CheckedChanged += new System.EventHandler(this.radioButton_dhcp_CheckedChanged);
      // 
      // textBox_subnetmask
      // 
      this.textBox_subnetmask.BackColor = System.Drawing.SystemColors.Control;
      this.textBox_subnetmask.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.textBox_subnetmask.Location = new System.Drawing.Point(118, 144);
      this.textBox_subnetmask.MaxLength = 15;
      this.textBox_subnetmask.Name = "textBox_subnetmask";
      this.textBox_subnetmask.Size = new System.Drawing.Size(86, 20);
      this.textBox_subnetmask.TabIndex = 59;
      this.textBox_subnetmask.Text = "255.255.255.0";
      // 
      // textBox_gateway
      // 
      this.textBox_gateway.BackColor = System.Drawing.SystemColors.Control;
      this.textBox_gateway.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.textBox_gateway.Location = new System.Drawing.Point(118, 176);
      this.textBox_gateway.MaxLength = 15;
      this.textBox_gateway.Name = "textBox_gateway";
      this.textBox_gateway.Size = new System.Drawing.Size(86, 20);
      this.textBox_gateway.TabIndex = 58;
      this.textBox_gateway.Text = "192.168.178.1";
      // 
      // lbl_gateway
      // 
      this.lbl_gateway.AutoSize = true;
      this.lbl_gateway.Location = new System.Drawing.Point(21, 177);
      this.lbl_gateway.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_gateway.Name = "lbl_gateway";
      this.lbl_gateway.Size = new System.Drawing.Size(49, 13);
      this.lbl_gateway.TabIndex = 57;
      this.lbl_gateway.Text = "Gateway";
      // 
      // lbl_subnetmask
      // 
      this.lbl_subnetmask.AutoSize = true;
      this.lbl_subnetmask.Location = new System.Drawing.Point(18, 146);
      this.lbl_subnetmask.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_subnetmask.Name = "lbl_subnetmask";
      this.lbl_subnetmask.Size = new System.Drawing.Size(66, 13);
      this.lbl_subnetmask.TabIndex = 56;
      this.lbl_subnetmask.Text = "Subnetmask";
      // 
      // textBox_ipAdr
      // 
      this.textBox_ipAdr.BackColor = System.Drawing.SystemColors.Control;
      this.textBox_ipAdr.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.textBox_ipAdr.Location = new System.Drawing.Point(118, 109);
      this.textBox_ipAdr.MaxLength = 15;
      this.textBox_ipAdr.Name = "textBox_ipAdr";
      this.textBox_ipAdr.Size = new System.Drawing.Size(86, 20);
      this.textBox_ipAdr.TabIndex = 55;
      this.textBox_ipAdr.Text = "192.168.178.2";
      // 
      // lbl_ipAdr
      // 
      this.lbl_ipAdr.AutoSize = true;
      this.lbl_ipAdr.Location = new System.Drawing.Point(18, 114);
      this.lbl_ipAdr.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_ipAdr.Name = "lbl_ipAdr";
      this.lbl_ipAdr.Size = new System.Drawing.Size(73, 13);
      this.lbl_ipAdr.TabIndex = 4;
      this.lbl_ipAdr.Text = "Fix IP address";
      // 
      // lbl_nwkSetting
      // 
      this.lbl_nwkSetting.AutoSize = true;
      this.lbl_nwkSetting.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
      this.lbl_nwkSetting.Location = new System.Drawing.Point(2, 8);
      this.lbl_nwkSetting.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.lbl_nwkSetting.Name = "lbl_nwkSetting";
      this.lbl_nwkSetting.Size = new System.Drawing.Size(141, 24);
      this.lbl_nwkSetting.TabIndex = 3;
      this.lbl_nwkSetting.Text = "Network Setting";
      // 
      // pictureBox1
      // 
      this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.Location = new System.Drawing.Point(126, 274);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(119, 44);
      this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
      this.pictureBox1.TabIndex = 19;
      this.pictureBox1.TabStop = false;
      // 
      // MainWindow
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1734, 365);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.pan_IpSettingPage);
      this.Controls.Add(this.pan_FWUpdatingPage);
      this.Controls.Add(this.pan_FWUpdatePage);
      this.Controls.Add(this.pan_AssociatePage);
      this.Controls.Add(this.pan_StartPage);
      this.Controls.Add(this.statusStrip);
      this.Controls.Add(this.toolStrip);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Margin = new System.Windows.Forms.Padding(2);
      this.MaximizeBox = false;
      this.Name = "MainWindow";
      this.Text = "Access Component Updater";
      this.toolStrip.ResumeLayout(false);
      this.toolStrip.PerformLayout();
      this.statusStrip.ResumeLayout(false);
      this.statusStrip.PerformLayout();
      this.pan_StartPage.ResumeLayout(false);
      this.pan_StartPage.PerformLayout();
      this.grb_SelectUSB.ResumeLayout(false);
      this.grb_SelectUSB.PerformLayout();
      this.pan_AssociatePage.ResumeLayout(false);
      this.pan_AssociatePage.PerformLayout();
      this.pan_FWUpdatePage.ResumeLayout(false);
      this.pan_FWUpdatePage.PerformLayout();
      this.pan_FWUpdatingPage.ResumeLayout(false);
      this.pan_FWUpdatingPage.PerformLayout();
      this.pan_IpSettingPage.ResumeLayout(false);
      this.pan_IpSettingPage.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolStrip toolStrip;
    private System.Windows.Forms.ToolStripButton btn_Connect;
    private System.Windows.Forms.StatusStrip statusStrip;
    private System.Windows.Forms.ToolStripStatusLabel statusLabel;
    private System.Windows.Forms.ToolStripButton btn_Disconnect;
    private System.Windows.Forms.ToolStripButton btn_About;
    private System.Windows.Forms.Panel pan_StartPage;
    private System.Windows.Forms.GroupBox grb_SelectUSB;
    private System.Windows.Forms.Label lbl_ProductID;
    private System.Windows.Forms.Label lbl_VendorID;
    private System.Windows.Forms.Label lbl_Manufacturer;
    private System.Windows.Forms.Label lbl_Description;
    private System.Windows.Forms.ComboBox cbo_serialPortListBox;
    private System.Windows.Forms.Label lbl_CommunicationConfiguration;
    private System.Windows.Forms.Panel pan_AssociatePage;
    private System.Windows.Forms.Label lab_PleaseWait;
    private System.Windows.Forms.Label lab_ASSOCIATION;
    private System.Windows.Forms.Panel pan_FWUpdatePage;
    private System.Windows.Forms.ProgressBar progressBar_fwUpdate;
    private System.Windows.Forms.Button btn_startUpdate;
    private System.Windows.Forms.Button btn_fileSelect;
    private System.Windows.Forms.Label lbl_fileLabel;
    private System.Windows.Forms.Label lbl_FWUpdate;
    private System.Windows.Forms.Panel pan_FWUpdatingPage;
    private System.Windows.Forms.Label lbl_Updating;
    private System.Windows.Forms.Label lbl_FWUpdating;
    private System.Windows.Forms.Label lbl_newFwVersionLabel;
    private System.Windows.Forms.Label lbl_curFwVersionLabel;
    private System.Windows.Forms.Label lbl_curFwVersionValue;
    private System.Windows.Forms.Label lbl_newFwVersionValue;
    private System.Windows.Forms.Label lbl_curHwVersionValue;
    private System.Windows.Forms.Label lbl_curHwVersionLabel;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.ToolStripButton btn_nwkSetting;
    private System.Windows.Forms.Label lbl_installationNoValue;
    private System.Windows.Forms.Label lbl_installationNoLabel;
    private System.Windows.Forms.Panel pan_IpSettingPage;
    private System.Windows.Forms.Label lbl_nwkSetting;
    private System.Windows.Forms.Button btn_applyNwkSetting;
    private System.Windows.Forms.RadioButton radioButton_fixIp;
    private System.Windows.Forms.RadioButton radioButton_dhcp;
    private System.Windows.Forms.TextBox textBox_subnetmask;
    private System.Windows.Forms.TextBox textBox_gateway;
    private System.Windows.Forms.Label lbl_gateway;
    private System.Windows.Forms.Label lbl_subnetmask;
    private System.Windows.Forms.TextBox textBox_ipAdr;
    private System.Windows.Forms.Label lbl_ipAdr;
    private System.Windows.Forms.ToolStripButton btn_update;
    private System.Windows.Forms.Label lbl_updateStep;
  }
}
