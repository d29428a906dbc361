/*
 * Runs per-device updates from the device list view. StartSendInstruction and
 * StartReceiveInstruction each run one instruction of a DownloadingInfo script, sending files or
 * commands through a SendFile/ReceiveFile client, or through a pooled Scp connection on its own
 * thread for entries listed in mSendBySSH. DownloadComplete handles a finished item: it lowers the
 * device's DownloadsInProgress, starts the device's next application, and when none remain either
 * reboots the device or marks it Complete and moves along mDownloadDeviceList through
 * StartNextDeviceDownload. Paired Started/Complete counter methods disable and re-enable the
 * toolbar, so each counted start needs exactly one matching completion. The remaining methods
 * build application rows from ApplicationForm choices, generate and edit download scripts from
 * directory trees, write a system summary and filter the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Xml.Schema;
using Draberia.Collections;
using TFTPClient;
using Tamir.SharpSsh;

namespace Draberia.ProgramUpdater
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Starts the instruction at downloadingInfo.instructionNumber and returns whether it
		/// began; the outcome arrives later through the SendFile events or the Scp thread's
		/// ThreadEnd callback. On a SendFile start instructionNumber is left one past the
		/// instruction, on the SSH path it is left pointing at it, and on failure it is put back to
		/// its entry value.
		/// </summary>
		private bool StartSendInstruction(DownloadingInfo downloadingInfo)
		{
			bool success = false;
			bool bySSH = false;
			SendFile sendFile = new SendFile();
			// IPAddress.Parse throws FormatException if the stored address is not a valid IP
			// literal, before any sender is configured.
			IPAddress target = IPAddress.Parse(downloadingInfo.Address);
			DownloadSet.InstructionRow instruction = downloadingInfo.GetInstructionRow(downloadingInfo.instructionNumber);

			// A TIMEOUT instruction only changes the per-block timeout used by later sends; it
			// moves to the next instruction straight away and returns that instruction's result.
			if ("TIMEOUT" == instruction.Type.ToUpper())
			{
				// The value is stored on the form and is not reset here, so it also governs later
				// sends, including those for other devices, until another TIMEOUT row changes it.
				mSetTimeout = instruction.Timeout;
				Trace.WriteLine(string.Format("Encountered Timeout Command Timeout now {0}ms", this.mSetTimeout));
				downloadingInfo.instructionNumber++;
				// Consecutive TIMEOUT rows each add one level of recursion before a real
				// instruction is reached.
				return this.StartSendInstruction(downloadingInfo);
			}
			else
			{
				//All these targets FAIL if they recieve packet sizes larger than 512
				if (this.IsTargetSwitch(target) ||
					this.IsTargetPanelNIOS(target) ||
					this.IsTargetRCLSwitch(target) ||
					this.IsTargetDSP(target))
				{
					sendFile.MaxPayloadSize = 512;
				}

				// Both the default and alternate ports are given to the sender.
				sendFile.Port = Client.DefaultPort;
				sendFile.AltPort = Client.AlternateDefaultPort;
				sendFile.Address = downloadingInfo.Address;
				// Tag carries the DownloadingInfo to the event handlers subscribed below.
				sendFile.Tag = downloadingInfo;
				sendFile.Message += this.OnSendMessage;
				sendFile.BlockComplete += OnSendBlockComplete;
				sendFile.Error += this.OnSendError;
				sendFile.Complete += this.OnSendComplete;

				// Zero means no TIMEOUT row has been met, so the sender keeps its own default
				// block timeout.
				if (this.mSetTimeout != 0)
				{
					sendFile.BlockTimeout = mSetTimeout;
				}

				Trace.WriteLine(string.Format("StartSendInstruction Downloading ({0} of {1})", downloadingInfo.instructionNumber, downloadingInfo.Count));

				// The sender is registered before Start and taken off the list again below if the
				// instruction does not start.
				outstandingSends.Add(sendFile);
				downloadingInfo.instructionNumber++;

				// Command instructions pass a null local file and put the command in the remote
				// name; for example, KILL with Process "app" sends "kill_app".
				switch (instruction.Type.ToUpper())
				{
					case "KILL":
						success = sendFile.Start(null, string.Format("kill_{0}", instruction.Process)) == Result.Success;
						break;
					case "TRANSMIT":
						// The first Information row's RemoteBasePath prefixes each destination:
						// "opt/bin" becomes "opt/bin/", while an empty base leaves the destination
						// as written.
						string bootpDestination = downloadingInfo.downloadSet.Information[0].RemoteBasePath;
						if (bootpDestination.Length > 0)
						{
							bootpDestination += '/';
						}
						// instructionNumber was already advanced, so the count shown is one more
						// than its value on entry.
						downloadingInfo.listViewItem.SubItems[5].Text = string.Format("Downloading ({0} of {1})", downloadingInfo.instructionNumber, downloadingInfo.Count);
						// SSH is chosen when either the source file or the application name is
						// listed in mSendBySSH, unless the No SSH menu item is checked.
						if (mSendBySSH.Contains(instruction.Source) || mSendBySSH.Contains(downloadingInfo.applicationRow.Name))
						{
							if (!(noSSHToolStripMenuItem.Checked))
							{
								//remove the count for bootp, we are using SSH
								downloadingInfo.instructionNumber--;
								bool bNewConnection;
								// Connections are pooled per address, so handlers are attached
								// only when a new connection is made; this keeps a reused
								// connection from getting duplicate subscriptions.
								Scp sshClient = mSSHClient.GetSSHConnection(downloadingInfo.Address, out bNewConnection);
								if (bNewConnection)
								{
									sshClient.OnTransferProgress += OnTransferProgress;
									sshClient.OnTransferIoException += ScpIoError;
								}
								sshClient.Tag = sshClient;
								sshClient.DownLoadInfo = downloadingInfo;
								sshClient.Source = downloadingInfo.directoryPath + instruction.Source;
								sshClient.Destination = bootpDestination + instruction.Destination;
								if ("JDeskPanel" == downloadingInfo.applicationRow.Name)
								{
									// For this one application, relative "../" segments in the
									// destination are replaced by an absolute home directory path.
									sshClient.Destination = sshClient.Destination.Replace("../", "/home/montana/");
								}
								Scp.ThreadEndDelegate threadEnd = new Scp.ThreadEndDelegate(ThreadEnd);
								// The copy runs on its own named thread, and ThreadEnd is passed
								// as the thread argument to report the end of the transfer.
								Thread thread = new Thread(new ParameterizedThreadStart(sshClient.TheadProc));
								thread.Name = instruction.Source;
								thread.Start(threadEnd);

								bySSH = true;
								success = true;
								// The TFTP sender built above is not used on this path, so it is
								// forgotten and disposed before leaving the switch.
								outstandingSends.Remove(sendFile);
								sendFile.Dispose();
								break;
							}
						}
						if (!(noSSHToolStripMenuItem.Checked))
						{
							mSendBySSH.Remove(instruction.Source);
							mSendBySSH.Remove(downloadingInfo.applicationRow.Name);
						}
						
						// Sends directoryPath + Source from the local machine to base +
						// Destination on the device.
						success = sendFile.Start(string.Format("{0}{1}", downloadingInfo.directoryPath, instruction.Source), string.Format("{0}{1}", bootpDestination, instruction.Destination)) == Result.Success;
						break;
					case "REBOOT":
						// With the ignore-SBC-reboot option checked, the reboot is skipped for SBC
						// targets; success stays false, so the caller sees the instruction as not
						// started.
						if (ignoreSBCRebootToolStripMenuItem.Checked && IsTargetSBC(IPAddress.Parse(downloadingInfo.Address)))
						{
							Console.WriteLine("SKIPPING SBC REBOOT");
							break;
						}
						//distinquish between this and one generated by being logged on, Magic :-(
						Thread.Sleep(250);
						// Drops the pooled SSH connection for this address before the reconfigure
						// command is sent, so later SSH work does not reuse a connection made
						// before the reboot.
						this.mSSHClient.CloseSSHConnection(downloadingInfo.Address);
						success = sendFile.Start(null, "reconfigure") == Result.Success;
						break;
					case "EXECUTE":
						success = sendFile.Start(null, string.Format("execute_{0}", instruction.Destination)) == Result.Success;
						break;
					default:
						break;
				}
			}
			if (success)
			{
				if (!bySSH)
				{
					outstandingSends.Add(sendFile);
				}
			}
			else
			{
				this.outstandingSends.Remove(sendFile);
				downloadingInfo.instructionNumber--;
			}

			return success;
		}

		private bool StartReceiveInstruction(DownloadingInfo downloadingInfo)
		{
			bool success = false;

			ReceiveFile receiveFile = new ReceiveFile();
			receiveFile.Port = Client.DefaultPort;
			receiveFile.AltPort = Client.AlternateDefaultPort;
			receiveFile.Address = downloadingInfo.Address;
			receiveFile.Message += this.OnReceiveMessage;
			receiveFile.Tag = downloadingInfo;

			receiveFile.Error += OnReceiveLogFileError;
			receiveFile.Complete += OnReceiveLogFileComplete;

			// Only one retry is allowed, so an unreachable device fails quickly.
			receiveFile.DefaultRetries = 1;
			receiveFile.RetryCount = 1;

			DownloadSet.InstructionRow instruction = downloadingInfo.GetInstructionRow(downloadingInfo.instructionNumber);

			string localFile = string.Format("{0}\\{1}", tempDir, downloadingInfo.Address);
			string bootpSource = downloadingInfo.downloadSet.Information[0].RemoteBasePath;
			if (bootpSource.Length > 0)
			{
				bootpSource += '/';
			}
			success = receiveFile.Start(string.Format("{0}.{1}", localFile, instruction.Destination), string.Format("{0}{1}", bootpSource, instruction.Source)) == Result.Success;
			if (success)
			{
				downloadingInfo.instructionNumber++;
			}
			else
			{
				receiveFile.Dispose();
			}
			return success;
		}

		void DownloadComplete(ListViewItem item, bool success, bool HaltDownloadOnError)
		{
			// Clears the ProgressInfo that RebootDevice or the download start attached to the
			// status column.
			item.SubItems[5].Tag = null;
			
			DevicesSet.ApplicationRow applicationRow = item.Tag as DevicesSet.ApplicationRow;
			// An item with no ApplicationRow tag is the device line used for a reboot, so a
			// successful finish here means the reboot was sent, and RebootDevice's count is taken off.
			if (success && null == applicationRow)
			{
				(item.Tag as DevicesSetDeviceRowPair).DeviceRow.DownloadsInProgress--;
				this.DownloadingCompleteUpdateButtons();
				RemoveApplications(item);
				item.SubItems[5].Text = "Rebooted";
				return;
			}
			if (null != applicationRow)
			{
				DevicesSet.DeviceRow device = applicationRow.ApplicationsRow.DeviceRow;
				// The device's counter is lowered for every finished item. The success branch
				// below runs only when the counter reaches zero; otherwise control falls through
				// to the failure and continuation path at the end.
				if (0 == --device.DownloadsInProgress)
				{
					if (success)
					{
						bool resume = false;
						// A device being downloaded in parallel gives up one slot here; the slot
						// is taken back below if another of its applications starts.
						if (applicationRow.ApplicationsRow.DeviceRow.Name.Equals(mCurrentParallelDeviceName))
						{
							mTotalParallelDownloads--;
							resume = true;
						}
						KeyValuePair<ListViewItem, ApplicationCollection> map = FindDownloadingDevice(item);
						// A default pair means the item is no longer in mDownloadDeviceList, so
						// nothing more is scheduled.
						if (map.Equals(default(KeyValuePair<ListViewItem, ApplicationCollection>)))
						{
							return;
						}
						// The device's pending collection shrinks by the finished item; an empty
						// collection means every application on the device is done.
						map.Value.Remove(item);
						if (map.Value.Count == 0)
						{
							this.mTotalSuccessfulDownloadingDevices++;
							if (applicationRow.ApplicationsRow.DeviceRow.NeedsRebooting)
							{
								// The reboot is queued as a new instruction script; when it
								// finishes it returns here with the device row itself and is
								// handled by the early reboot branch.
								RebootDevice(map.Key, applicationRow);
							}
							else
							{
								RemoveApplications(item);
								map.Key.SubItems[5].Text = "Complete";
							}
							StartNextDeviceDownload();
						}
						else if (map.Value != null)
						{
							// The next application is always the first remaining one in the
							// device's collection.
							if (StartSingleDownloadItem(map.Value[0]))
							{
								if (resume)
								{
									mTotalParallelDownloads++;
								}
							}
						}
						DownloadingCompleteUpdateButtons();
						return;
					}
				}
			}
			// Reached on failure, or while other items for the device are still in progress; a
			// parallel device gives back its slot.
			if (applicationRow != null && applicationRow.ApplicationsRow.DeviceRow.Name.Equals(mCurrentParallelDeviceName))
			{
				mTotalParallelDownloads--;
			}
			
			// When not halting on errors, the queue moves on to the next device; otherwise only
			// the sending counter and buttons are updated.
			if (!HaltDownloadOnError)
			{
				this.StartNextDeviceDownload();
			}
			else
			{
				DownloadingCompleteUpdateButtons();
			}
		}

		/// <summary>
		/// Moves one step along mDownloadDeviceList. For example, with the current index at 2 and
		/// four entries, entry 3 is examined. An entry for the parallel device starts at once and
		/// takes a slot. Any other device starts only once no parallel downloads remain; otherwise
		/// the index is left unchanged so a later call can retry.
		/// </summary>
		private void StartNextDeviceDownload()
		{
			int nextIndex = mDownloadDeviceListCurrIndex + 1;
			if (nextIndex < mDownloadDeviceList.Count)
			{
				KeyValuePair<ListViewItem, ApplicationCollection> nextDevice = mDownloadDeviceList[nextIndex];
				if (nextDevice.Value != null)
				{
					// The device is identified from the ApplicationRow tag of the entry's first
					// item.
					DevicesSet.ApplicationRow row = nextDevice.Value[0].Tag as DevicesSet.ApplicationRow;
					if (row.ApplicationsRow.DeviceRow.Name.Equals(mCurrentParallelDeviceName))
					{
						mDownloadDeviceListCurrIndex = nextIndex;
						if (StartSingleDownloadItem(nextDevice.Value[0]))
						{
							mTotalParallelDownloads++;
						}
					}
					else if (mTotalParallelDownloads == 0)
					{
						mDownloadDeviceListCurrIndex = nextIndex;
						StartDownloadItem(nextDevice.Value[0]);
					}
				}
			}
		}

		/// <summary>
		/// Linear search for the device entry whose collection holds the item; returns the default
		/// pair, with a null key and a null value, when none does.
		/// </summary>
		private KeyValuePair<ListViewItem, ApplicationCollection> FindDownloadingDevice(ListViewItem listViewItem)
		{
			KeyValuePair<ListViewItem, ApplicationCollection> retVal = default(KeyValuePair<ListViewItem, ApplicationCollection>);
			foreach (KeyValuePair<ListViewItem,ApplicationCollection> item in mDownloadDeviceList)
			{
				if (item.Value.Contains(listViewItem))
				{
					retVal = item;
					break;
				}
			}
			return retVal;
		}

		private void RemoveApplicationsAndReboot(ListViewItem listViewItem, DevicesSet.ApplicationRow row)
		{
			RemoveApplications(listViewItem);
			RebootDevice(listViewItem, row);
		}

		/// <summary>
		/// Builds a one-instruction REBOOT script in a new DownloadSet, with an empty directory
		/// path, and starts it for the row's device. The sending counter and DownloadsInProgress
		/// are raised only if the start succeeds, which matches the decrements in
		/// DownloadComplete's reboot branch.
		/// </summary>
		private void RebootDevice(ListViewItem listViewItem, DevicesSet.ApplicationRow row)
		{
			DownloadSet downloadSet = new DownloadSet();
			
			DownloadSet.InstructionsRow instructions = downloadSet.Instructions.NewInstructionsRow();
			downloadSet.Instructions.AddInstructionsRow(instructions);

			DownloadSet.InstructionRow instruction = downloadSet.Instruction.NewInstructionRow();
			instruction.Instructions_Id = instructions.Instructions_Id;
			instruction.Type = "REBOOT";
			downloadSet.Instruction.AddInstructionRow(instruction);

			ProgressInfo progressInfo = new ProgressInfo();
			// The status column's Tag and the ProgressInfo point at each other so progress updates
			// can find the row.
			listViewItem.SubItems[5].Tag = progressInfo;
			progressInfo.Tag = listViewItem;

			DownloadingInfo downloadingInfo = new DownloadingInfo(String.Empty, progressInfo, row, downloadSet, listViewItem);

			downloadingInfo.Address = row.ApplicationsRow.DeviceRow.Address;
			if (StartInstruction(downloadingInfo))
			{
				DownloadingStartedUpdateButtons();
				row.ApplicationsRow.DeviceRow.DownloadsInProgress += 1;
			}
		}

		/// <summary>
		/// Walks upward from the item to the nearest row with text, which is the device header, and
		/// disposes that header's DevicesSet. It then deletes the untitled application rows that
		/// follow. For example, with rows [DevA, "", "", DevB] and a call on index 2, the walk
		/// stops at 0 and RemoveAt(1) runs twice.
		/// </summary>
		private void RemoveApplications(ListViewItem listViewItem)
		{
			int index = listViewItem.Index;

			while (index >= 0 && string.IsNullOrEmpty(deviceList.Items[index].Text))
			{
				index--;
			}
			listViewItem = deviceList.Items[index];

			DevicesSetDeviceRowPair pair = deviceList.Items[index].Tag as DevicesSetDeviceRowPair;

			if (pair != null)
			{
				pair.DevicesSet.Dispose();
				pair = null;
			}
			index++;
			while (index < deviceList.Items.Count && string.IsNullOrEmpty(deviceList.Items[index].Text))
			{
				deviceList.Items.RemoveAt(index);
			}
		}

		/// <summary>
		/// Makes one pass over the list, tracking the current device header and whether its
		/// hardware and device type match the dialog and whether it already has the chosen
		/// application. Matching applications get the new version marked in red. Matching devices
		/// without the application are collected when the next header or untagged row starts, and
		/// each is then given a new application row inserted just under its header.
		/// </summary>
		private void UpdateMultipleDevices()
		{
			using (ApplicationForm applicationForm = new ApplicationForm())
			{
				applicationForm.Mode = ApplicationForm.DisplayMode.Hardware;
				applicationForm.Path = CodeLocation.Instance.UpdateDir;

				if (applicationForm.ShowDialog() == DialogResult.OK)
				{
					List<ListViewItem> updatedDevicesList = new List<ListViewItem>();
					bool isSelectedHardware = false;
					bool appFound = false;
					ListViewItem deviceItem = null;

					foreach (ListViewItem item in deviceList.Items)
					{
						if (item.Tag is DevicesSetDeviceRowPair || null == item.Tag)
						{
							if (isSelectedHardware && !appFound)
							{
								if (null != deviceItem)
								{
									updatedDevicesList.Add(deviceItem);
									deviceItem = null;
									isSelectedHardware = false;
									appFound = false;
								}
							}
						}
						if (item.Tag is DevicesSetDeviceRowPair)
						{
							DevicesSet.DeviceRow device = (item.Tag as DevicesSetDeviceRowPair).DeviceRow;
							// Only the first hardware row of a device is compared.
							DevicesSet.HardwareRow hardware = device.GetHardwareRows()[0];
							isSelectedHardware = hardware.Version == applicationForm.HardwareSelection && device.Type == applicationForm.DeviceSelection;
							appFound = false;
							deviceItem = item;
						}
						else if (item.Tag is DevicesSet.ApplicationRow)
						{
							if (isSelectedHardware)
							{
								DevicesSet.ApplicationRow application = item.Tag as DevicesSet.ApplicationRow;
								if (application.Name == applicationForm.ApplicationSelection)
								{
									application.NewVersion = applicationForm.VersionSelection;
									item.SubItems[4].BackColor = Color.Red;
									item.SubItems[4].Text = "*" + application.NewVersion;
									item.UseItemStyleForSubItems = false;
									appFound = true;
								}
							}
						}
					}
					// The last device in the list has no following header, so it is checked here.
					if (isSelectedHardware && !appFound)
					{
						if (null != deviceItem)
						{
							updatedDevicesList.Add(deviceItem);
							deviceItem = null;
						}
						isSelectedHardware = false;
						appFound = false;
					}
					foreach (ListViewItem item in updatedDevicesList)
					{
						DevicesSet devicesSet = (item.Tag as DevicesSetDeviceRowPair).DevicesSet;
						DevicesSet.DeviceRow deviceRow = (item.Tag as DevicesSetDeviceRowPair).DeviceRow;
						DevicesSet.ApplicationsDataTable applicationsDataTable = devicesSet.Applications;
						DevicesSet.ApplicationsRow applicationsRow = null;

						// A device with no Applications row gets one first, so the new application
						// has a parent to link to.
						if (deviceRow.GetApplicationsRows().Length == 0)
						{
							applicationsRow = applicationsDataTable.NewApplicationsRow();
							applicationsRow.Device_Id = deviceRow.Device_Id;
							applicationsDataTable.AddApplicationsRow(applicationsRow);
						}
						else
						{
							applicationsRow = deviceRow.GetApplicationsRows()[0];
						}

						DevicesSet.ApplicationDataTable applicationDataTable = devicesSet.Application;
						DevicesSet.ApplicationRow application = applicationDataTable.NewApplicationRow();

						application.Applications_Id = applicationsRow.Applications_Id;
						application.Name = applicationForm.ApplicationSelection;
						application.Version = "";
						application.NewVersion = applicationForm.VersionSelection;
						applicationDataTable.AddApplicationRow(application);

						ListViewItem lvitem = new ListViewItem();
						lvitem.Tag = application;
						AddColumns(lvitem);

						lvitem.SubItems[3].Text = application.Name;
						lvitem.SubItems[4].BackColor = Color.Red;
						lvitem.SubItems[4].Text = "*" + application.NewVersion;
						deviceList.Items.Insert(item.Index + 1, lvitem);
						ColourApplicationRow(lvitem);
					}
				}
			}
		}

		/// <summary>
		/// Adds the dialog's chosen application to the selected device's DevicesSet and inserts a
		/// red-marked row directly under the device header.
		/// </summary>
		private void AddApplication()
		{
			DevicesSet devicesSet = (mSelectedDeviceItem.Tag as DevicesSetDeviceRowPair).DevicesSet;
			DevicesSet.DeviceRow deviceRow = (mSelectedDeviceItem.Tag as DevicesSetDeviceRowPair).DeviceRow;

			using (ApplicationForm applicationForm = new ApplicationForm())
			{
				applicationForm.Mode = ApplicationForm.DisplayMode.Application;
				applicationForm.Path = string.Format("{0}/{1}/{2}", CodeLocation.Instance.UpdateDir, deviceRow.GetHardwareRows()[0].Version, deviceRow.Type);

				if (applicationForm.ShowDialog() == DialogResult.OK)
				{
					DataView view = new DataView(devicesSet.Application);
					// Single quotes are doubled for the RowFilter expression, so "a'b" becomes
					// 'a''b'; a null selection is filtered as an empty name.
					view.RowFilter = "Name = '" + (applicationForm.ApplicationSelection ?? string.Empty).Replace("'", "''") + "'";
					// The filter covers every application row in this DevicesSet with the chosen
					// name, and a match blocks the add.
					if (view.Count > 0)
					{
						MessageBox.Show("This application for the selected hardware and device has already been added ", "Application Already Exists");
						return;
					}
					else
					{
						DevicesSet.ApplicationsRow[] applicationsRows = deviceRow.GetApplicationsRows();
						DevicesSet.ApplicationsRow applicationsRow = null;
						if (applicationsRows.Length == 0)
						{
							DevicesSet.ApplicationsDataTable applicationsDataTable = devicesSet.Applications;
							applicationsRow = applicationsDataTable.NewApplicationsRow();
							applicationsRow.Device_Id = deviceRow.Device_Id;
							applicationsRow.DeviceRow = deviceRow;
							applicationsDataTable.AddApplicationsRow(applicationsRow);
							applicationsDataTable.AcceptChanges();
						}
						else
						{
							applicationsRow = applicationsRows[0];
						}

						DevicesSet.ApplicationDataTable applicationDataTable = devicesSet.Application;
						DevicesSet.ApplicationRow applicationRow = applicationDataTable.NewApplicationRow();
						applicationRow.Applications_Id = applicationsRow.Applications_Id;
						applicationRow.Name = applicationForm.ApplicationSelection;
						applicationRow.Version = "";
						applicationRow.NewVersion = applicationForm.VersionSelection;
						applicationDataTable.AddApplicationRow(applicationRow);
						applicationDataTable.AcceptChanges();

						deviceRow.Table.WriteXml("t.xml");

						ListViewItem item = new ListViewItem();
						item.Tag = applicationRow;
						AddColumns(item);
						ColourApplicationRow(item);
						item.SubItems[3].Text = applicationRow.Name;
						item.SubItems[4].BackColor = Color.Red;
						item.SubItems[4].Text = "*" + applicationRow.NewVersion;

						deviceList.Items.Insert(mSelectedDeviceItem.Index + 1, item);
					}
				}
			}
		}

		/// <summary>
		/// Writes a text summary to tempDir\sysview.txt with one line per device header, one
		/// indented line per application showing its installed Version, and an "Unknown" line for
		/// rows with any other tag. The file is then opened in Notepad.
		/// </summary>
		private void CreateSystemView()
		{
			Cursor.Current = Cursors.WaitCursor;
			string sysview = string.Format("{0}\\sysview.txt", tempDir);

			using (StreamWriter sw = File.CreateText(sysview))
			{
				sw.WriteLine(string.Format("System View \t{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()));

				foreach (ListViewItem item in deviceList.Items)
				{
					if (item.Tag is DevicesSetDeviceRowPair)
					{
						DevicesSet.DeviceRow device = (item.Tag as DevicesSetDeviceRowPair).DeviceRow;

						string description = device.Description;
						// For devices on a different subnet, a stored child description replaces
						// the row's own description when one is known for the address.
						if (this.DifferentSubNet(IPAddress.Parse(device.Address)))
						{
							if (mChildDescriptions.ContainsKey(device.Address))
							{
								description = mChildDescriptions[device.Address];
							}
						}
						sw.WriteLine("");
						sw.WriteLine(string.Format("Hardware: {0}  Device: {1}  Address: {2}  Description: {3}", device.GetHardwareRows()[0].Version, device.Name, device.Address, description));
					}
					else if (item.Tag is DevicesSet.ApplicationRow)
					{
						DevicesSet.ApplicationRow application = item.Tag as DevicesSet.ApplicationRow;

						sw.WriteLine(string.Format("  Application: {0}  Version: {1}", application.Name, application.Version));
					}
					else
					{
						sw.WriteLine("");
						sw.WriteLine(string.Format("Hardware: Unknown  Address: {0}", item.SubItems[2].Text));
						sw.WriteLine("");
					}
				}
			}
			Process.Start("notepad", "\"" + sysview + "\"");
			Cursor.Current = Cursors.Default;
		}

		public static string GetRedirectPath(string SearchPath)
		{
			FileInfo Redirect = new FileInfo(Path.GetFullPath(Path.Combine(SearchPath, "Redirect.txt")));
			if (Redirect.Exists)
			{
				using (StreamReader ReadFile = Redirect.OpenText())
				{
					string RedirectLine = ReadFile.ReadLine();
					DirectoryInfo RedirectedPath = new DirectoryInfo(Path.GetFullPath(Path.Combine(SearchPath, RedirectLine)));
					if (RedirectedPath.Exists)
					{
						SearchPath = RedirectedPath.FullName;
					}
				}
			}
			return SearchPath;
		}

		/// <summary>
		/// The script path is UpdateDir\hardware\device\application, followed through any redirect,
		/// with the version folder appended. An existing instructions file is loaded, or a default
		/// script is generated when it yields no instructions, and the result is saved only if the
		/// editor returns OK.
		/// </summary>
		private static void EditDownloadScript()
		{
			using (ApplicationForm applicationForm = new ApplicationForm())
			{
				applicationForm.Mode = ApplicationForm.DisplayMode.Hardware;
				applicationForm.Path = CodeLocation.Instance.UpdateDir;
				if (applicationForm.ShowDialog() == DialogResult.OK)
				{
					string path = string.Format("{0}\\{1}\\{2}\\{3}", CodeLocation.Instance.UpdateDir,
												applicationForm.HardwareSelection,
												applicationForm.DeviceSelection,
												applicationForm.ApplicationSelection);

					if (applicationForm.VersionSelection.Equals(string.Empty))
					{
						MessageBox.Show("No Version selected");
						return;
					}

					path = GetRedirectPath(path);
					path = Path.Combine(path, applicationForm.VersionSelection);

					string instructionPath = string.Format("{0}\\{1}", path, downloadInstructionsFileName);
					using (DownloadSet downloadSet = new DownloadSet())
					{
						if(File.Exists(instructionPath))
							downloadSet.ReadXml(instructionPath);
						
						if (downloadSet.Instruction.Count == 0)
							CreateDownloadScript(path, downloadSet);

						using (DownloadEditor downloadEditor = new DownloadEditor())
						{
							downloadEditor.DownloadSet = downloadSet;
							downloadEditor.Path = path;
							if (downloadEditor.ShowDialog() == DialogResult.OK)
							{
								downloadSet.WriteXml(instructionPath);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The generated script holds one Instructions row, a TRANSMIT for every file under path
		/// (found recursively), and a final REBOOT.
		/// </summary>
		private static void CreateDownloadScript(string path, DownloadSet downloadSet)
		{
			DownloadSet.InstructionsRow instructions = downloadSet.Instructions.NewInstructionsRow();
			downloadSet.Instructions.AddInstructionsRow(instructions);
			
			RecurseDirectoryForDownloadScript(path, "", downloadSet, instructions);

			DownloadSet.InstructionRow instruction = downloadSet.Instruction.NewInstructionRow();
			instruction.Instructions_Id = instructions.Instructions_Id;
			instruction.Type = "REBOOT";
			downloadSet.Instruction.AddInstructionRow(instruction);
		}
		
		/// <summary>
		/// path is relative to rootPath and uses '/' separators, so root/bin/a.out gives Source and
		/// Destination "bin/a.out". At each level, files are added before subfolders are visited.
		/// The instructions file is skipped at every level, matched case-insensitively by name.
		/// </summary>
		private static void RecurseDirectoryForDownloadScript(string rootPath, string path, DownloadSet downloadSet, DownloadSet.InstructionsRow instructions)
		{
			string downloadPath;
			if (!string.IsNullOrEmpty(path))
				downloadPath = string.Format("{0}/", path);
			else
				downloadPath = path;

			DirectoryInfo directory = new DirectoryInfo(string.Format("{0}/{1}", rootPath, path));

			foreach(FileInfo file in directory.GetFiles())
			{
				if (file.Name.ToUpper() != downloadInstructionsFileName.ToUpper())
				{
					DownloadSet.InstructionRow instruction = 
						downloadSet.Instruction.NewInstructionRow();
					instruction.Instructions_Id = instructions.Instructions_Id;
					instruction.Type = "TRANSMIT";
					instruction.Source = string.Format("{0}{1}", downloadPath, file.Name);
					instruction.Destination = string.Format("{0}{1}", downloadPath, file.Name);
					downloadSet.Instruction.AddInstructionRow(instruction);
				}
			}
			foreach(DirectoryInfo dir in directory.GetDirectories())
			{
				if (!string.IsNullOrEmpty(path))
					downloadPath = string.Format("{0}/{1}", path, dir.Name);
				else
					downloadPath = dir.Name;

				RecurseDirectoryForDownloadScript(rootPath, downloadPath, downloadSet, instructions);
			}
		}

		/// <summary>
		/// Turning off UseItemStyleForSubItems makes each sub-item use its own colours, so the
		/// item's style is copied onto every sub-item; device rows are bold on light cyan.
		/// </summary>
		private static void ColourDeviceRow(ListViewItem listViewItem)
		{
			listViewItem.BackColor = Color.LightCyan;
			listViewItem.ForeColor = Color.Black;
			listViewItem.UseItemStyleForSubItems = false;
			listViewItem.Font = new Font(listViewItem.Font, FontStyle.Bold);
			foreach (ListViewItem.ListViewSubItem subItem in listViewItem.SubItems)
			{
				subItem.ForeColor = listViewItem.ForeColor;
				subItem.BackColor = listViewItem.BackColor;
				subItem.Font = listViewItem.Font;
			}
		}
		/// <summary>
		/// Failed devices are shown in italic salmon text.
		/// </summary>
		private static void ColourFailedDeviceRow(ListViewItem listViewItem)
		{
			listViewItem.BackColor = Color.Transparent;
			listViewItem.ForeColor = Color.LightSalmon;
			listViewItem.UseItemStyleForSubItems = false;
			listViewItem.Font = new Font(listViewItem.Font, FontStyle.Italic);
			foreach (ListViewItem.ListViewSubItem subItem in listViewItem.SubItems)
			{
				subItem.ForeColor = listViewItem.ForeColor;
				subItem.BackColor = listViewItem.BackColor;
				subItem.Font = listViewItem.Font;
			}
		}

		/// <summary>
		/// Read-only applications are drawn in grey text; editable ones in bold blue.
		/// </summary>
		private static void ColourApplicationRow(ListViewItem listViewItem)
		{
			DevicesSet.ApplicationRow application = listViewItem.Tag as DevicesSet.ApplicationRow;
			if (application.ReadOnly)
			{
				listViewItem.BackColor = Color.Transparent;
				listViewItem.ForeColor = SystemColors.GrayText;
			}
			else
			{
				listViewItem.BackColor = Color.Transparent;
				listViewItem.ForeColor = Color.DodgerBlue;
				listViewItem.Font = new Font(listViewItem.Font, FontStyle.Bold);
			}
			listViewItem.UseItemStyleForSubItems = false;
			foreach (ListViewItem.ListViewSubItem subItem in listViewItem.SubItems)
			{
				subItem.ForeColor = listViewItem.ForeColor;
				subItem.BackColor = listViewItem.BackColor;
				subItem.Font = listViewItem.Font;
			}
		}

		private static string GetSBCDevicesFileName(string address)
		{
			return string.Format("{0}\\SBCDevices{1}.xml", tempDir, address);
		}

		private void UpdateDownloadCounts()
		{
			// R is the number of outstanding reads and D the number of outstanding sends.
			this.monitorStatusLabel.Text = string.Format("R: {0} D: {1}", this.mOutstandingReadCount, this.mSendingCount);
		}

		/// <summary>
		/// The controls are re-enabled and ReceivingCompleted raised only when the last outstanding read finishes.
		/// </summary>
		private void ReceivingCompletedUpdateButtons()
		{
			if (--this.mOutstandingReadCount == 0)
			{
				this.EnableToolStripButtons(true);
				this.statusLabel.Text = "Ready";

				if (ReceivingCompleted != null)
				{	
					ReceivingCompleted(this,EventArgs.Empty);
				}
			}
			this.UpdateDownloadCounts();
		}

		private void ReceivingStartedUpdateButtons()
		{
			// Postfix increment compares the old value, so only the first outstanding read
			// disables the toolbar.
			if (this.mOutstandingReadCount++ == 0)
			{
				this.EnableToolStripButtons(false);
				this.statusLabel.Text = "Communicating...";
			}
			this.UpdateDownloadCounts();
		}

		private void DownloadingCompleteUpdateButtons()
		{
			// Only the last outstanding send re-enables the toolbar and raises
			// DownloadingCompleted.
			if (--this.mSendingCount == 0)
			{
				this.EnableToolStripButtons(true);
				this.statusLabel.Text = "Ready";

				if (DownloadingCompleted != null)
				{
					DownloadingCompleted(this, EventArgs.Empty);
				}
			}
			this.UpdateDownloadCounts();
		}

		private void DownloadingStartedUpdateButtons()
		{
			// Only the first outstanding send disables the toolbar.
			if (this.mSendingCount++ == 0)
			{
				this.EnableToolStripButtons(false);
				this.statusLabel.Text = "Communicating...";
			}
			this.UpdateDownloadCounts();
		}

		private void Form1Load(object sender, EventArgs e)
		{
			System.Diagnostics.DebugConsole.Instance.Init(true, true);
			// Each command-line argument, including the program path that GetCommandLineArgs
			// returns first, is echoed to the telnet debug server; "-debug" or "--debug" also
			// shows the debug console.
			foreach (string arg in Environment.GetCommandLineArgs())
			{
				TelnetDebugServer.Instance.WriteLine(arg);
				if ("-debug" == arg || "--debug" == arg)
				{
					System.Diagnostics.DebugConsole.Instance.Show(true);
					TelnetDebugServer.Instance.WriteLine("Launching with Debug Enabled");
				}
			}

		}

		/// <summary>
		/// Keeps a device header or untagged row only if its text or its column 2 starts with the
		/// search text, compared in upper case; for example, "10.1" keeps a device whose address
		/// begins 10.1. Rows are collected first and removed afterwards, because removing from
		/// Items during the foreach would break the enumeration.
		/// </summary>
		private void SearchBoxSearchPressed(object sender, EventArgs e)
		{
			mFilterText = this.searchBox.SearchText.ToUpper();
			List<ListViewItem> itemsToScrap = new List<ListViewItem>();

			foreach (ListViewItem item in deviceList.Items)
			{
				if (item.Tag is DevicesSetDeviceRowPair || null == item.Tag)
				{
					if (!item.Text.ToUpper().StartsWith(mFilterText) && !item.SubItems[2].Text.ToUpper().StartsWith(mFilterText))
					{
						itemsToScrap.Add(item);
					}
				}
			}
			foreach (ListViewItem item in itemsToScrap)
			{
				// The header's application rows and DevicesSet go first; the header row is then
				// removed.
				RemoveApplications(item);
				deviceList.Items.Remove(item);
			}
		}
	}
}
