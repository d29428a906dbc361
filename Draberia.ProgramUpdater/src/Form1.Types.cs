/*
 * Holds nested helper types for Form1's update workflow. DownloadingInfo prepares one
 * application's download set before sending. Its constructor strips a reboot instruction, then
 * checks that every TRANSMIT source file exists under the update directory and adds up their
 * sizes, marking itself aborted if nothing can be sent. ProgressInfo, the collection aliases and
 * the row pair carry state for list and progress display. SBCList is a forward-only cursor over
 * SBC entries, each with its own MAC choice, and the enums fix numeric codes for selection modes
 * and switch-fabric devices.
 */
namespace Draberia.ProgramUpdater
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Windows.Forms;
  using TFTPClient;

  using Draberia;
  using Draberia.ProgramUpdater.Properties;


  public partial class Form1 : Form
  {
    public enum AutoSelectMode
    {
      SelectNewerThanCurrent    = 0,
      SelectLatestFromDir       = 1
    }

    /// <summary>
    /// Plain progress state. A new instance starts visible with zero maximum, value and width, and
    /// no tag.
    /// </summary>
    private class ProgressInfo
    {
      public bool    Visible;
      public decimal Maximum;
      public decimal Value;
      public object  Tag;

      public int ProgressWidth;

      public ProgressInfo()
      {
        this.Visible       = true;
        this.Maximum       = 0M;
        this.Value         = 0M;
        this.Tag           = null;
        this.ProgressWidth = 0;
      }
    }
    private class ApplicationCollection : List<ListViewItem>
    {
    }

    /// <summary>
    /// Maps a device's list item to the list items of its applications.
    /// </summary>
    private class DeviceDictionary : Dictionary<ListViewItem, ApplicationCollection>
    {
    }

    /// <summary>
    /// Keeps a device row together with the DevicesSet it came from, so both can travel as one
    /// object. Both are set once by the constructor.
    /// </summary>
    private class DevicesSetDeviceRowPair
    {
      private DevicesSet          devicesSet;
      private DevicesSet.DeviceRow deviceRow;

      public DevicesSetDeviceRowPair(DevicesSet devicesSet, DevicesSet.DeviceRow deviceRow)
      {
        this.devicesSet = devicesSet;
        this.deviceRow  = deviceRow;
      }

      public DevicesSet DevicesSet
      {
        get
        {
          return this.devicesSet;
        }
      }

      public DevicesSet.DeviceRow DeviceRow
      {
        get
        {
          return this.deviceRow;
        }
      }
    }

    private class DownloadingInfo
    {
      public ProgressInfo             progress;
      public DevicesSet.ApplicationRow applicationRow;
      public DownloadSet              downloadSet;
      /// <summary>
      /// Index of the next instruction to process. Complete compares it with the instruction row
      /// count, so it must advance once per instruction.
      /// </summary>
      public int                      instructionNumber;
      public string                   directoryPath;
      public ListViewItem             listViewItem;

      // DSP address
      public string Address;

      /// <summary>
      /// Taken from the first Instructions entry's rows, after any reboot row has been removed. It
      /// is zero when the download is aborted.
      /// </summary>
      private int itemCount;

      public bool mAborted;

      public DownloadingInfo
      (
        string directoryPath,
        ProgressInfo progress,
        DevicesSet.ApplicationRow applicationRow,
        DownloadSet downloadSet,
        ListViewItem listViewItem
      )
      {
        this.progress       = progress;
        this.applicationRow = applicationRow;
        this.downloadSet    = downloadSet;
        this.directoryPath  = directoryPath;
        this.listViewItem   = listViewItem;

        mAborted            = false;

        // A "reboot" string in the DS file would result in a (possibly unexpected) reboot.
        // SBCs need the new software applied after a controlled reboot, so the request
        // is removed here and the device is flagged as needing a reboot instead.
        if (downloadSet.Instruction.Rows.Count > 1)
        {
          foreach (DownloadSet.InstructionRow dsRow in downloadSet.Instruction.Rows)
          {
            if (dsRow.Type.ToUpper() == "REBOOT")
            { // Remove reboot requests from DS
              dsRow.Delete();
              applicationRow.ApplicationsRow.DeviceRow.NeedsRebooting = true;
              break;
            }
          }
        }

        // Aborts when no rows are left or a TRANSMIT file is missing. Either way Count stays zero.
        if (downloadSet.Instruction.Rows.Count > 0 && CalculateTotalDownloadSize())
        {
          this.itemCount = this.downloadSet.Instructions[0].GetInstructionRows().Length;
        }
        else
        {
          itemCount = 0;
          mAborted = true;
        }
      }
      
      /// <summary>
      /// Builds the folder UpdateDir/hardwareVersion/deviceType/appName/, passes it through
      /// GetRedirectPath, and appends \NewVersion\. Each TRANSMIT source (case-insensitive) is
      /// looked up under that folder and its length is added. For example, files of 1000 and 2500
      /// bytes give 3500. The first missing file shows a message box, resets the total to 0 and
      /// stops the scan. The path and total are logged in every case.
      /// </summary>
      private bool CalculateTotalDownloadSize()
      {
        totalDownloadSize = 0;

        bool allFilesPresent = true;
        string networkPath   = CodeLocation.Instance.UpdateDir;
        // The hardware version comes from the device's first hardware row, so the device needs at
        // least one hardware row.
        string filePath      = string.Format
        (
          "{0}/{1}/{2}/{3}/", 
          networkPath,
          this.applicationRow.ApplicationsRow.DeviceRow.GetHardwareRows()[0].Version,
          this.applicationRow.ApplicationsRow.DeviceRow.Type,
          this.applicationRow.Name
        );

        filePath             = Form1.GetRedirectPath(filePath);
        filePath             = string.Concat(filePath, '\\', this.applicationRow.NewVersion, '\\');

        FileInfo fileInfo;
        string message;

        foreach (DownloadSet.InstructionRow instructionRow in downloadSet.Instruction.Rows)
        {
          if (String.Compare(instructionRow.Type, "TRANSMIT", true) == 0)
          {
            fileInfo = new FileInfo(string.Format("{0}{1}", filePath, instructionRow.Source));
            if (fileInfo.Exists) 
            {
              totalDownloadSize += (int)fileInfo.Length;
            }
            else
            {
              message = string.Format("File {0}{1} not found Aborting Download Set", filePath, instructionRow.Source);
              MessageBox.Show(message);
              totalDownloadSize = 0;
              allFilesPresent = false;
              break;
            }

          }
        }

        message = string.Format("Path {0} TotalDownloadSize {1}", filePath, totalDownloadSize);
        TelnetDebugServer.Instance.WriteLine(message);
        return allFilesPresent;
      }

      public DownloadSet.InstructionRow GetInstructionRow(int number)
      {
        // An out-of-range number is only written to the console. The indexing below runs
        // regardless.
        if (number >= (this.downloadSet.Instructions[0].GetInstructionRows().Length))
        {
          Console.WriteLine("GetInstructionRow ERROR {0}", number);
        }
        return this.downloadSet.Instructions[0].GetInstructionRows()[number];
      }

      public bool Complete
      {
        get
        {
          // True once instructionNumber equals the instruction row count. For example, with 4 rows
          // it becomes true when instructionNumber reaches 4.
          return (this.downloadSet.Instructions[0].GetInstructionRows().Length == this.instructionNumber);
        }
      }

      /// <summary>
      /// Set from outside. Together with TotalDownloadSize it gives the byte progress of the set.
      /// </summary>
      public decimal TotalSent { get; set; } // In Bytes

      private Int32 totalDownloadSize; // In Bytes
      public int TotalDownloadSize
      {
        get
        {
          return (this.totalDownloadSize);
        }
      }

      public Int32 Count
      {
        get
        {
          return this.itemCount;
        }
      }

      public bool Aborted
      {
        get
        {
          return mAborted;
        }
      }
    }

    // Structure to store details and name of SBCs we wish to MAC address switch
    class SBCListEntry
    {
      public SBCListEntry(string device, bool useNew = false) 
      {  
        name       = device;
        useNewMAC  = useNew;
      }

      public string name { get; set; }
      public bool useNewMAC { get; set; }
    }

    /// <summary>
    /// Walks the devices in insertion order. Call ResetIndex, then read CurrentDevice and call
    /// NextDevice until IsLast is true.
    /// </summary>
    class SBCList
    {
      private List<SBCListEntry> deviceList;
      private int currentDeviceIndex;

      public SBCList()
      {
        deviceList = new List<SBCListEntry>();
      }

      public void Add(string sbcAddress, bool useNew = false)
      {
        SBCListEntry sbc = new SBCListEntry(sbcAddress, useNew);
        deviceList.Add(sbc);
      }

      public SBCListEntry CurrentDevice
      {
        get {  return deviceList[currentDeviceIndex]; }
      }

      public bool IsLast
      {
        // True only after NextDevice has moved past the final entry. With 3 entries, that happens
        // when the index reaches 3. CurrentDevice is valid only while this is false, and an empty
        // list is already last at index 0.
        get {  return currentDeviceIndex == deviceList.Count; }
      }

      public void NextDevice()
      {
        ++currentDeviceIndex;
      }

      public void ResetIndex()
      {
        currentDeviceIndex = 0;
      }
    }

    /// <summary>
    /// PriSBC starts at 1, and the following names take 2 through 8. POE0 restarts at 128, so POE11
    /// is 139, PriSurfaceSwitch is 140 and Surface2_SecSurfaceSwitch is 147.
    /// </summary>
    private enum SwitchFabricDevices
    {
      Special = 0, // special purpose, does not follow the set convention
      PriSBC = 1,
      SecSBC,
      PriDSP,
      SecDSP,
      PriRouter,
      SecRouter,
      PriExp,
      SecExp,
      POE0 = 128,
      POE1,
      POE2,
      POE3,
      POE4,
      POE5,
      POE6,
      POE7,
      POE8,
      POE9,
      POE10,
      POE11,
      PriSurfaceSwitch,
      SecSurfaceSwitch,
      PriRackPSU,
      SecRackPSU,
      PriSBCDMD,
      SecSBCDMD,
      Surface2_PriSurfaceSwitch,
      Surface2_SecSurfaceSwitch
    };
  }
}
