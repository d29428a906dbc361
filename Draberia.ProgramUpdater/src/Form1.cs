/*
 * Part of the updater's main form that finds devices on the network, fills the device list and
 * starts program downloads to them. Discovery walks an SBC list, fetching each SBC's device file
 * by TFTP and merging those files into one. RefreshDevice then reads base.xml into the list, sets
 * static ARP entries and routes, and starts a TFTP read of each child device's configuration. A
 * download runs a device's instruction file one step at a time. SCP callbacks marshal to the UI
 * thread, draw progress and chain on to the next instruction. The queue index, the
 * remove-when-failed list and the stored child descriptions are shared by these paths.
 */
namespace Draberia.ProgramUpdater
{
	using System;
	using System.Diagnostics;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	using System.Threading;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Xml;
	using System.Data;

	using TFTPClient;
	using Win32;
	using Draberia;
	using Tamir.SharpSsh;
	using Draberia.Diagnostics;
	using System.Xml.XPath;

	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Runs when receiving completes after a refresh. It shows a balloon over the refresh
		/// button and then unsubscribes itself, so it fires once for each subscription made in
		/// ReadNextSBCDevice.
		/// </summary>
		private void OnRefreshReceivingCompleted(object sender, EventArgs e)
		{
			if (mTotalDevicesFound > 0)
			{
				// The button's bounds are relative to the tool strip, so they are converted to
				// screen and then to form client coordinates before the balloon is shown on the
				// form.
				ToolStripItem refreshButton = toolStrip.Items["refreshToolButton"];
				Point pt = new Point(refreshButton.Bounds.Left, refreshButton.Bounds.Top);
				
				pt = toolStrip.PointToScreen(pt);
				pt = this.PointToClient(pt);

				// Argument 0 is the found count plus one, and the plural suffix follows the
				// expected count; for example, 2 found and 4 expected gives "Found 3 of 4
				// devices".
				balloonToolTip.Show(string.Format("Found {0} of {2} device{1}", (mTotalDevicesFound + 1), mTotalExpectedDevices == 1 ? "" : "s", mTotalExpectedDevices), this, pt.X, pt.Y);
				// The timer is set to the tooltip's own pop delay, so OnToolTipHideTick removes
				// the balloon once that delay has passed.
				balloonToolTipTimer.Interval = balloonToolTip.AutoPopDelay;
				balloonToolTipTimer.Start();
				searchBox.Enabled = true;
			}

			ReceivingCompleted -= new EventHandler<EventArgs>(OnRefreshReceivingCompleted);
		}

		/// <summary>
		/// Hides the balloon and stops the timer, so each Start of the timer produces a single
		/// hide.
		/// </summary>
		private void OnToolTipHideTick(object sender, EventArgs e)
		{
			balloonToolTip.Hide(this);
			balloonToolTipTimer.Stop();
		}

		/// <summary>
		/// Starts an asynchronous TFTP read of fileName from the device at address into
		/// tempDir\address.xml. RefreshDevice later recovers the address from that file name, and
		/// the registered handlers deal with the result.
		/// </summary>
		private void ReadDevice(ListViewItem node, string address, string fileName)
		{
			/*
			 * Handshake should be handled by a stack of connections and read/writes. However because this is
			 * Tftp there's no evidence of a handshake, so we take the easy route.
			 */

			string tempFileName = string.Format("{0}\\{1}.xml", tempDir, address);

			// Column 5 is the status column throughout this form.
			node.SubItems[5].Text = "Reading...";

			ReceiveFile receivefile = new ReceiveFile(node);
			receivefile.Address = address;
			receivefile.Port = Client.DefaultPort;
			receivefile.AltPort = Client.AlternateDefaultPort;
			receivefile.Complete += new EventHandler<ReceiveFileCompleteEventArgs>(OnReceiveFileComplete);
			receivefile.Error += new EventHandler<ReceiveFileErrorEventArgs>(OnReceiveFileError);
			receivefile.Message += new EventHandler<MessageEventArgs>(OnReceiveMessage);

			receivefile.RetryCount = mRetry;
			receivefile.DefaultRetries = mRetry;
			receivefile.ConnectTimeout = mTimeout;
			receivefile.BlockTimeout = mTimeout;

			// A failed start disposes the receiver at once, so no handlers remain attached to it.
			// Only a successful start updates the buttons.
			if (receivefile.Start(tempFileName, fileName) == TFTPClient.Result.Success)
			{
				ReceivingStartedUpdateButtons();
			}
			else
			{
				receivefile.Dispose();
			}

			// Blocks the calling thread for the hold-off time after every read attempt, which
			// spaces out the reads started in RefreshDevice's loop.
			Thread.Sleep(mHoldOffTime);
		}
		/// <summary>
		/// Prepares static ARP state for one SBC and then fetches its device file by TFTP. The SBC
		/// list travels in the receiver's Tag, so the SBC completion and error handlers can
		/// continue the walk.
		/// </summary>
		private void ReadFromSBC(ListViewItem node, SBCListEntry device, string fileName, SBCList sbcList)
		{
			string address = device.name;
			bool sendToNewMAC = device.useNewMAC;
			node.SubItems[5].Text = "Reading...";

			//add temporary route
			string[] addressFields = address.Split(new char[] { '.' });
			IPAddress newAddress = IPAddress.Parse(String.Format("{0}.{1}.{2}.{3}", addressFields[0], addressFields[1], addressFields[2], "254"));
			IPHelper.CreateIPNetEntry(newAddress, ConsoleInformation.ConvertIPToPhysical(newAddress, 0), IPNetRowType.Static);

			//set source address
			IPAddress srcIpAdd = mConsoleInformation.IPAddress;
			// Announces the console's own IP and adapter MAC to the .254 address before any TFTP
			// traffic is sent to the SBC.
			PhysicalAddress srcPhyAdd = IPHelper.GetPhysicalAddress(Adapter);
			SetArpMessage srcArpMsg = new SetArpMessage(srcIpAdd, srcPhyAdd);
			srcArpMsg.SendMessage(newAddress);

			//log in
			IPAddress targetIpAdd = IPAddress.Parse(address);
			if (sendToNewMAC == true)
			{
				//Create route using SBC subnet
				IPHelper.CreateIPNetEntry(targetIpAdd, ConsoleInformation.ConvertIPToPhysical(targetIpAdd, Convert.ToByte(addressFields[1])), IPNetRowType.Static);
			}
			else
			{
				IPHelper.CreateIPNetEntry(targetIpAdd, ConsoleInformation.ConvertIPToPhysical(targetIpAdd, 0), IPNetRowType.Static);
			}

			string tempFileName = GetSBCDevicesFileName(address);
			ReceiveFile receivefile = new ReceiveFile(node);
			receivefile.Tag = sbcList;

			receivefile.Address = address;
			receivefile.Port = Client.DefaultPort;
			receivefile.AltPort = Client.AlternateDefaultPort;
			receivefile.Complete += new EventHandler<ReceiveFileCompleteEventArgs>(OnReceiveFileFromSBCComplete);
			receivefile.Error += new EventHandler<ReceiveFileErrorEventArgs>(OnReceiveFileFromSBCError);
			receivefile.Message += new EventHandler<MessageEventArgs>(OnReceiveMessage);
			// Unlike ReadDevice, a single try is allowed and no timeouts are set here.
			receivefile.DefaultRetries = 1;
			receivefile.RetryCount = 1;

			if (receivefile.Start(tempFileName, fileName) == TFTPClient.Result.Success)
			{
				ReceivingStartedUpdateButtons();
			}
			else
			{
				receivefile.Dispose();
			}
		}

		/// <summary>
		/// For a router or expansion card whose flag for old MAC login is set, the MAC string is
		/// cut to its first 15 characters and "00" is appended. A 17-character string keeps its
		/// length and loses only its last two characters. The string must hold at least 15
		/// characters, or Substring throws.
		/// </summary>
		private string CheckForOLD_MAC(string IPaddress, string MAC_string)
		{
			IPAddress IP = IPAddress.Parse(IPaddress);
			byte[] nums = IP.GetAddressBytes();
			// The third octet of the IP identifies the switch-fabric slot that is compared with
			// the enum values.
			byte subnet = nums[2];

			if ((mOldMAC_Router1 && subnet == (byte)SwitchFabricDevices.PriRouter) || (mOldMAC_Router2 && subnet == (byte)SwitchFabricDevices.SecRouter) ||
				(mOldMAC_Expansion1 && subnet == (byte)SwitchFabricDevices.PriExp) || (mOldMAC_Expansion2 && subnet == (byte)SwitchFabricDevices.SecExp))

			{
				//we are Sending to this one on the new MAC so may need to use Old MAC log-in
				return MAC_string.Substring(0, 15) + "00";
			}
			else
			{
				return MAC_string; //no change
			}
		}

		/// <summary>
		/// While entries remain, this reads the current SBC's device file from one directory up.
		/// Once the list is exhausted, it merges every downloaded file into the combined SBC
		/// devices file and refreshes the list from base.xml.
		/// </summary>
		private void ReadNextSBCDevice(SBCList sbcList, ListViewItem listViewItem)
		{
			if (sbcList.IsLast == false)
			{
				listViewItem.SubItems[2].Text = sbcList.CurrentDevice.name;
				ReadFromSBC(listViewItem, sbcList.CurrentDevice, "../" + SBCDevicesFileName, sbcList);
			}
			else
			{
				listViewItem.SubItems[5].Text = "Wait...";
				deviceList.Refresh();

				using (SBCDevicesSet sbcDevices = new SBCDevicesSet())
				{
					// Every merged Device row is attached to this single Devices parent row, which
					// is created if the set has none.
					SBCDevicesSet.DevicesRow device = null;

					if (sbcDevices.Devices.Count == 0)
					{
						device = sbcDevices.Devices.NewDevicesRow();
						sbcDevices.Devices.AddDevicesRow(device);
					}
					else
					{
						device = (SBCDevicesSet.DevicesRow)sbcDevices.Devices.Rows[0];
					}

					// The merge walks the list again from its start, reading each SBC's downloaded
					// file if it exists.
					sbcList.ResetIndex();

					// read in devices from the listed SBC devices
					while (sbcList.IsLast == false)
					{
						string fileName = GetSBCDevicesFileName(sbcList.CurrentDevice.name);

						if (File.Exists(fileName) == true)
						{
							using (SBCDevicesSet devices = new SBCDevicesSet())
							{
								devices.ReadXml(fileName);

								foreach (SBCDevicesSet.DeviceRow SBC_deviceRow in devices.Device.Rows)
								{
									bool isRouterOrExp = IsRouterOrExpansionCard(IPAddress.Parse(SBC_deviceRow.IpAddress));
									// Routers and expansion cards are always merged. Other devices
									// are merged only while the console update button is checked.
									if (updateConsoleToolStripButton.Checked || isRouterOrExp)
									{
										// modified for multiple SBCDevices.xml files
										SBCDevicesSet.DeviceRow deviceRow = (SBCDevicesSet.DeviceRow)sbcDevices.Device.Rows.Find(SBC_deviceRow.IpAddress);

										// Rows are looked up by IP address, so the first file that
										// lists an address wins and later duplicates are skipped.
										if (deviceRow == null)
										{
											bool bAdd = true;
											deviceRow = sbcDevices.Device.NewDeviceRow();
											deviceRow.Devices_Id = device.Devices_Id;
											deviceRow.IpAddress = SBC_deviceRow.IpAddress;

											if (isRouterOrExp)
											{
												//only modify MAC for routers/exp cards
												deviceRow.MacAddress = CheckForOLD_MAC(SBC_deviceRow.IpAddress, SBC_deviceRow.MacAddress);
											}
											else
											{
												//do not add these devices from subnet 254 (MAC sub-bytes byte3 check to make sure it is the right SBC
												if (IsTargetSBC(IPAddress.Parse(SBC_deviceRow.IpAddress)))
												{
													//if it is the SBC that is currently being used then we need to read it and ALLOW overwrite of same device
													if (sbcList.CurrentDevice.name != SBC_deviceRow.IpAddress)
													{
														// A target-SBC address is dropped unless it is the
														// SBC whose file is being read, so each SBC
														// contributes only its own entry.
														bAdd = false;
													}
												}
												deviceRow.MacAddress = SBC_deviceRow.MacAddress;
											}

											if (bAdd)
											{
												sbcDevices.Device.AddDeviceRow(deviceRow);
											}
										}
									}
								}
							}
							// Accepting changes after each file commits the added rows before the
							// next file's lookups.
							sbcDevices.AcceptChanges();
						}

						sbcList.NextDevice();
					}

					// An empty name gives the combined file name, which RefreshDevice also passes
					// to ArpTable.
					sbcDevices.WriteXml(GetSBCDevicesFileName(""));
				}

				ReceivingCompleted += new EventHandler<EventArgs>(OnRefreshReceivingCompleted);
				// Subscribing before the refresh ensures the balloon handler sees the reads that
				// RefreshDevice starts.
				mTotalExpectedDevices = RefreshDevice("base.xml", listViewItem);

				// No devices in base.xml clears the list and leaves a single red "No devices" row.
				if (mTotalExpectedDevices == 0)
				{
					deviceList.Items.Clear();
					ListViewItem blankDevice = deviceList.Items.Add("No devices");
					blankDevice.BackColor = Color.Red;
					blankDevice.ForeColor = Color.White;
					AddColumns(blankDevice);
				}
			}
		}

		/// <summary>
		/// A ListViewItem already holds one subitem for its text, so after this call it has one
		/// more subitem than there are columns. This is what makes indexes such as SubItems[5]
		/// valid.
		/// </summary>
		private void AddColumns(ListViewItem item)
		{
			for (int columnCount = 0; columnCount < deviceList.Columns.Count; columnCount++)
			{
				item.SubItems.Add(" ");
			}
		}

		/// <summary>
		/// Loads a devices file into the list under parentNode and returns the number of devices
		/// and shown children. A missing or zero-length file returns 0 without changing anything.
		/// Any exception is caught and its message is written into the parent's status column.
		/// </summary>
		private int RefreshDevice(string fileName, ListViewItem parentNode)
		{
			int count = 0;

			if (File.Exists(fileName) == false)
			{
				return 0;
			}

			FileInfo fi = new FileInfo(fileName);

			if (fi.Length == 0)
			{
				return 0;
			}

			try
			{
				this.Cursor = Cursors.WaitCursor;
				DevicesSet devices = new DevicesSet();
				devices.ReadXml(fileName);

				foreach (DataRow GeodeIgnoreRow in devices.GeodeIgnore.Rows)
				{
					// Ignore entries are appended on every call and are never cleared here, so
					// they build up across refreshes.
					mGeodeIgnoreList.Add(GeodeIgnoreRow[0].ToString());
				}

				// Parallel-update limits and the SSH send list are rebuilt only from base.xml.
				if (fileName.Equals("base.xml"))
				{
					mAllowParallelUpdatesList.Clear();
					ushort allowParallelValue;
					foreach (DataRow row in devices.AllowParallelUpdates.Rows)
					{
						allowParallelValue = Convert.ToUInt16(row[1]);
						// Limits are capped at 15 parallel downloads, so a stored 20 becomes 15. A
						// repeated device name makes Add throw, which the outer catch reports.
						if (allowParallelValue > 15)
						{
							allowParallelValue = 15;
						}
						mAllowParallelUpdatesList.Add(row[0].ToString(), allowParallelValue);
					}

					mSendBySSH.Clear();
					foreach (DataRow row in devices.SendBySSH.Rows)
					{
						mSendBySSH.Add(row[0].ToString());
					}
				}

				// clear the mac address table
				// this removes all previous arp entries from the table
				using (ArpTable apt = new ArpTable(GetSBCDevicesFileName(string.Empty)))
				{
					// Removes the console's own address and the next address up from the ARP
					// table; for example, .10 also removes .11. A byte of 255 wraps to 0.
					apt.DeleteAddress(mConsoleInformation.IPAddress.ToString());

					// Dest SBC own MAC address.
					byte[] number = mConsoleInformation.IPAddress.GetAddressBytes();
					number[3]++;

					apt.DeleteAddress(new IPAddress(number).ToString());

					// A snapshot of the ARP table is used below to decide which children still
					// need a static entry.
					NetRow[] rows = IPHelper.GetIPNetTable(true);

					foreach (DevicesSet.DeviceRow deviceRow in devices.Device.Rows)
					{
						count++;

						// Children are merged only for base.xml, and the ARP snapshot is taken
						// again after MergeChildRows runs.
						int childrenCount = deviceRow.GetChildrenRows().Length;

						// if there are any children re-read the arp file 
						// from the previous file processing
						if (childrenCount > 0)
						{
							if (fileName.Equals("base.xml"))
							{
								this.MergeChildRows(devices, apt, deviceRow);
								rows = IPHelper.GetIPNetTable(true);
							}
						}


						//bugfix for local arp file not being consistant
						if (deviceRow.Address.StartsWith("127."))
						{
							// A loopback address in the file stands for the console itself, so it
							// is replaced with the console's IP.
							deviceRow.Address = mConsoleInformation.IPAddress.ToString();
						}

						// The same parentNode is reused for every Device row, so its Tag and texts
						// end up describing the last row. The first Hardware row supplies the
						// shown version and must exist.
						parentNode.Tag = new DevicesSetDeviceRowPair(devices, deviceRow);
						DevicesSet.HardwareRow[] hardwareRows = deviceRow.GetHardwareRows();
						parentNode.Text = hardwareRows[0].Version;
						parentNode.SubItems[1].Text = deviceRow.Type;
						parentNode.SubItems[3].Text = deviceRow.Name;

						if (fileName.StartsWith(tempDir))
						{
							int last = fileName.LastIndexOf(".xml") - tempDir.Length - 1;
							deviceRow.Address = fileName.Substring(tempDir.Length + 1, last);
						}

						parentNode.SubItems[2].Text = deviceRow.Address;

						if (DifferentSubNet(IPAddress.Parse(deviceRow.Address)))
						{
							// For an off-subnet device, the description stored when its route was
							// added is preferred over the file's description.
							if (mChildDescriptions.ContainsKey(deviceRow.Address))
							{
								parentNode.SubItems[5].Text = mChildDescriptions[deviceRow.Address];
							}
							else
							{
								parentNode.SubItems[5].Text = deviceRow.Description;
							}
						}
						else
						{
							parentNode.SubItems[5].Text = deviceRow.Description;
						}

						// The address one below the device's own address is queued for removal on
						// failure when the upper-cased hardware version is in the ignore list. A
						// last octet of 0 wraps to 255.
						byte[] addressBytes = IPAddress.Parse(parentNode.SubItems[2].Text).GetAddressBytes();
						
						addressBytes[3]--;

						string addressBelow = new IPAddress(addressBytes).ToString();
						if (mGeodeIgnoreList.Contains(parentNode.Text.ToUpper()))
						{
							mRemoveWhenFailedList.Add(addressBelow);
						}
						parentNode.ImageIndex = imageList.Images.IndexOfKey(deviceRow.Type);
						// If no image is keyed by the type, the type is set as the image key
						// instead.
						if (parentNode.ImageIndex == -1)
						{
							parentNode.ImageKey = deviceRow.Type;
						}

						ColourDeviceRow(parentNode);

						RefreshApplications(parentNode, deviceRow);

						deviceRow.GetChildrenRows();
						foreach (DevicesSet.ChildrenRow childrenRow in deviceRow.GetChildrenRows())
						{
							// The view spans every row of the Child table. When the Hydra network
							// button is checked it is sorted by distance; otherwise it is sorted
							// by the zero-padded address that MergeChildRows writes, so string
							// order matches numeric order.
							DataView dv = devices.Child.DefaultView;
							if (updateHydraNetworkToolStripButton.Checked)
							{
								//use the Geode magic distance!
								devices.Child.DefaultView.Sort = "Distance ASC";
								devices.Child.DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
							}
							else
							{
								//Sort them via address!
								devices.Child.DefaultView.Sort = "AddressForSorting ASC";
								devices.Child.DefaultView.ApplyDefaultSort = true;
								devices.Child.DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
							}

							foreach (DataRowView r in dv)
							{
								// Writes the sorted order with each child's distance to the
								// console.
								Console.WriteLine("Device " + r["Description"].ToString() + " Distance " + r["Distance"].ToString());
							}

							for (int i = 0; i < dv.Count; i++)
							{
								DevicesSet.ChildRow childRow = (DevicesSet.ChildRow)dv[i].Row;
								if (string.IsNullOrEmpty(childRow.Name))
								{
									childRow.Name = "Unknown";
								}

								// Children on the console's subnet are always shown. Off-subnet
								// children are shown only in Hydra network mode and only under a
								// target router.
								bool IncludeWhenScanning = (DifferentSubNet(IPAddress.Parse(childRow.Address)) == false);

								//but if Hydra term button pressed then this is what we want to SEE
								if ((IncludeWhenScanning == true) ||
									(updateHydraNetworkToolStripButton.Checked == true && IsTargetRouter(IPAddress.Parse(deviceRow.Address)) == true))
								{

									//we are now going to show the devices on the network
									//we return this path (child) eg: 111.212.1.1/111.212.1.2 as the tool tip for deciding wether the device
									//is on the same main subnet. This can then be broken to see if it is on a different subnet
									//that was reached via a gateway.
									parentNode.ToolTipText = childRow.Address;

									ListViewItem node = new ListViewItem(childRow.Name);
									node.ToolTipText = childRow.Address;

									deviceList.Items.Add(node);
									AddColumns(node);

									if (IncludeWhenScanning == false)
									{
										// An off-subnet child is reached through a route via its
										// gateway. Its description is stored for later refreshes
										// and takes precedence there.
										AddRoute(IPAddress.Parse(childRow.Address), IPAddress.Parse(childRow.Gateway));
										//reuse the description as the gateway
										mChildDescriptions[childRow.Address] = childRow.Description;
									}
									node.SubItems[5].Text = "Communicating";
									node.SubItems[2].Text = childRow.Address;
									node.ImageIndex = imageList.Images.IndexOfKey(childRow.Type);

									// if not found show unknown image
									if (node.ImageIndex == -1)
									{
										node.ImageIndex = imageList.Images.IndexOfKey("Unknown");
									}

									// Each shown child adds one to the returned count, alongside
									// one for each Device row.
									count++;

									// create an arp entry on children as we will now be talking to other devices
									IPAddress dstIpAdd = IPAddress.Parse(childRow.Address);
									if (IPHelper.ArpEntryExists(rows, dstIpAdd) == false)
									{
										//There is not ac current entry for this device!
										PhysicalAddress physicalAddress = new PhysicalAddress(new byte[] { 0x00, 0x0D, 0x07, 0xFF, 0x00, 0x00 });
										string[] bytes = childRow.Address.Split(new char[] { '.' });
										byte[] nums = physicalAddress.GetAddressBytes();
										nums[4] = byte.Parse(bytes[2]);
										nums[5] = byte.Parse(bytes[3]);
										physicalAddress = new PhysicalAddress(nums);
										try
										{
											IPHelper.CreateIPNetEntry(dstIpAdd, physicalAddress, IPNetRowType.Static);
										}
										catch (System.ComponentModel.Win32Exception ex)
										{
											// A failed entry is logged, and the read below is
											// still started.
											Trace.WriteLine(string.Format("Can't create Arp entry for: {0}{1}{2}", dstIpAdd, Environment.NewLine, ex.Message));
										}

										
									}

									//set source address (for multiple Hydra subnets)

									if ((updateHydraNetworkToolStripButton.Checked == true && IsTargetRouter(IPAddress.Parse(childRow.Address)) == false) ||
										updateHydraNetworkToolStripButton.Checked == false)
									{

										//need to set source adddres when not refreshing all router entries
										if (IsTargetSwitch(IPAddress.Parse(childRow.Address)) == true)
										{
											IPAddress srcIpAdd = mConsoleInformation.IPAddress;
											PhysicalAddress srcPhyAdd = IPHelper.GetPhysicalAddress(Adapter);
											SetArpMessage srcArpMsg = new SetArpMessage(srcIpAdd, srcPhyAdd);
											srcArpMsg.SendMessage(IPAddress.Parse(childRow.Address));
										}

										ReadDevice(node, childRow.Address, "config.xml");
									}
									else
									{
										ReadDevice(node, childRow.Address, "configWithChildren.xml");
									}
								}
							}
						}
					}

					//FIX for close Hydra Term button bug
					int refWidth = deviceList.ClientSize.Width;
					// The list must hold at least one item, or Items[0] throws and the catch
					// reports it. When column 5 does not reach the list's right edge, the leftover
					// client width, which may be negative, is added to column 5 so the columns
					// fill the list.
					if (deviceList.Items[0].SubItems.Count > 5)
					{
						if (deviceList.Items[0].SubItems[5].Bounds.Right != deviceList.Bounds.Right)
						{
							foreach (ColumnHeader ch in deviceList.Columns)
							{
								refWidth -= ch.Width;
							}
							deviceList.Columns[5].Width += refWidth;
						}
					}
					//FIX END
				}
			}
			catch (Exception e)
			{
				parentNode.SubItems[5].Text = e.Message;
				Trace.WriteLine(e.Message);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}

			return count;
		}

		/// <summary>
		/// Queues the address one below the node's own address for removal on failure, but only for
		/// the two hardware names checked here. Other names leave the list unchanged.
		/// </summary>
		private void AddToIgnoreFailedList(ListViewItem Node)
		{
			byte[] number = IPAddress.Parse(Node.SubItems[2].Text).GetAddressBytes();
			number[3]--;
			string strIpAddress = new IPAddress(number).ToString();

			if ("RT5707-R2" == Node.Text.ToUpper())
			{
				mRemoveWhenFailedList.Add(strIpAddress);
				return;
			}

			if ("IM5705-R1" == Node.Text.ToUpper())
			{

                mRemoveWhenFailedList.Add(new IPAddress(number).ToString());
				return;
			}
		}

		private void MergeChildRows(DevicesSet devices, ArpTable apt, DevicesSet.DeviceRow deviceRow)
		{
			DevicesSet.ChildrenRow childRow = deviceRow.GetChildrenRows()[0];
			apt.WriteArpFile(string.Format("{0}\\arps.bat", tempDir), devices.Child, childRow);

			// for second refresh
			foreach (DevicesSet.ChildRow child in childRow.GetChildRows())
			{
				IPAddress address = IPAddress.Parse(child.Address);
				byte[] number = address.GetAddressBytes();
				child.AddressForSorting = string.Format("{0:D3}.{1:D3}.{2:D3}.{3:D3}", number[0], number[1], number[2], number[3]);
			}
		}

		/// <summary>
		/// Replaces the application rows shown under a device. Application rows have empty Text,
		/// which StartSingleDownloadItem relies on to find their owning device row.
		/// </summary>
		private void RefreshApplications(ListViewItem parentNode, DevicesSet.DeviceRow deviceRow)
		{
			RemoveApplications(parentNode);

			foreach (DevicesSet.ApplicationsRow applicationsRow in deviceRow.GetApplicationsRows())
			{
				// Each Applications group starts inserting again just after the parent, so a later
				// group's rows appear above an earlier group's rows.
				int itemIndex = parentNode.Index;

				foreach (DevicesSet.ApplicationRow applicationRow in applicationsRow.GetApplicationRows())
				{
					ListViewItem item = deviceList.Items.Insert(++itemIndex, string.Empty);
					AddColumns(item);
					item.Tag = applicationRow;

					ColourApplicationRow(item);

					item.SubItems[3].Text = applicationRow.Name;
					item.SubItems[4].Text = applicationRow.Version.ToString();
				}
			}
		}

		/// <summary>
		/// Devices named in the parallel-update list start several queued downloads at once, up to
		/// their limit; all other devices start one.
		/// </summary>
		private void StartDownloadItem(ListViewItem applicationItem)
		{
			DevicesSet.ApplicationRow applicationRow = applicationItem.Tag as DevicesSet.ApplicationRow;
			if (mAllowParallelUpdatesList.ContainsKey(applicationRow.ApplicationsRow.DeviceRow.Name))
			{
				StartParallelDownloadItem(applicationItem, mAllowParallelUpdatesList[applicationRow.ApplicationsRow.DeviceRow.Name]);
			}
			else
			{
				StartSingleDownloadItem(applicationItem);
			}
		}

		/// <summary>
		/// Starts the given item and then walks the queue from just after the current index. It
		/// starts the first application of each following entry for the same device name, stopping
		/// at MaxDownloads or at the first entry for another device. For example, with a limit of 3
		/// and entries 3 to 5 all for the same device, entries 3 and 4 start and the index ends at
		/// 4.
		/// </summary>
		private void StartParallelDownloadItem(ListViewItem firstApplicationItem, ushort MaxDownloads)
		{
			mTotalParallelDownloads = 0;

			if (StartSingleDownloadItem(firstApplicationItem))
			{
				mTotalParallelDownloads++;
			}

			DevicesSet.ApplicationRow applicationRow = firstApplicationItem.Tag as DevicesSet.ApplicationRow;
			mCurrentParallelDeviceName = applicationRow.ApplicationsRow.DeviceRow.Name;

			for (int i = mDownloadDeviceListCurrIndex + 1; i < mDownloadDeviceList.Count; i++)
			{
				if (mTotalParallelDownloads >= MaxDownloads)
				{
					break;
				}

				KeyValuePair<ListViewItem, ApplicationCollection> queuedDevice = mDownloadDeviceList[i];
				if (queuedDevice.Value != null)
				{
					applicationRow = queuedDevice.Value[0].Tag as DevicesSet.ApplicationRow;
					if (!applicationRow.ApplicationsRow.DeviceRow.Name.Equals(mCurrentParallelDeviceName))
					{
						break;
					}

					// Advancing the shared queue index keeps these entries from being started
					// again by whatever reads the queue next.
					mDownloadDeviceListCurrIndex = i;

					if (StartSingleDownloadItem(queuedDevice.Value[0]))
					{
						mTotalParallelDownloads++;
					}
				}
			}
		}

		/// <summary>
		/// Returns false when the instruction file failed to parse or the download info was
		/// aborted. In that case the row is shown as aborted and completed at once.
		/// </summary>
		private bool StartSingleDownloadItem(ListViewItem applicationItem)
		{
			bool started = true;
			int itemIndex = applicationItem.Index;

			// Walks up to the nearest row with text, which is the owning device row, and scrolls
			// it to the top of the list.
			for (; itemIndex >= 0 && string.IsNullOrEmpty(deviceList.Items[itemIndex].Text); --itemIndex)
			{
			}

			deviceList.TopItem = deviceList.Items[itemIndex];

			DevicesSet.ApplicationRow applicationRow = applicationItem.Tag as DevicesSet.ApplicationRow;
			Trace.WriteLine(string.Format("Device: {0}", applicationRow.Name));

			// Builds the folder as update dir, then hardware version, device type and application
			// name, applies any redirect, and finally appends the new version folder.
			string path = string.Format("{0}/{1}/{2}/{3}/",
				CodeLocation.Instance.UpdateDir,
				applicationRow.ApplicationsRow.DeviceRow.GetHardwareRows()[0].Version,
				applicationRow.ApplicationsRow.DeviceRow.Type,
				applicationRow.Name);

			path = GetRedirectPath(path);

			path = Path.Combine(path, applicationRow.NewVersion) + '\\';

			DownloadSet download = new DownloadSet();
			string setupFileName = path + downloadInstructionsFileName;
			bool filenameNotKnown = false;

			try
			{
				if (File.Exists(setupFileName) == true)
				{
					download.ReadXml(setupFileName);
				}
			}
			catch (XmlException)
			{
				string message = string.Format("Instruction File {0} Is Not Correctly Formatted", setupFileName);
				MessageBox.Show(message);
				filenameNotKnown = true;
			}

			// With no instruction file, one instruction is made for every file in the folder and
			// written back, so later runs read the saved file. A file that does not parse is kept.
			if (download.Instruction.Count == 0 && filenameNotKnown == false)
			{
				// if there are no download instructions create them for all files in the directory
				CreateDownloadScript(path, download);
				download.WriteXml(path + downloadInstructionsFileName);
			}

			// An Information row is added if the set has none, since the download code expects at
			// least one.
			if (download.Information.Count == 0)
			{
				DownloadSet.InformationRow info = download.Information.NewInformationRow();
				download.Information.AddInformationRow(info);
			}

			ProgressInfo progress = new ProgressInfo();
			ListViewItem.ListViewSubItem cell = applicationItem.SubItems[5];
			// The progress object sits in the status cell's Tag, and its own Tag points back to
			// the row, so the progress callbacks can find both.
			cell.Tag = progress;

			progress.Tag = applicationItem;
			DownloadingInfo downloadingInfo = new DownloadingInfo(path, progress, applicationRow, download, applicationItem);

			if ((downloadingInfo.Aborted == false) && (filenameNotKnown == false))
			{
				downloadingInfo.Address = applicationRow.ApplicationsRow.DeviceRow.Address;
				progress.Maximum = downloadingInfo.TotalDownloadSize;

				deviceList.Invalidate(cell.Bounds);

				// DownloadsInProgress is raised only when the first instruction actually starts.
				if (StartInstruction(downloadingInfo) == true)
				{
					DownloadingStartedUpdateButtons();
					applicationRow.ApplicationsRow.DeviceRow.DownloadsInProgress++;
				}
			}
			else
			{
				started = false;
				progress.Visible = false;
				deviceList.Invalidate(cell.Bounds);

				// Set to 1 so that DownloadComplete brings the count back to zero and the device
				// is not marked for reboot; the sending count is raised for the same reason.
				applicationRow.ApplicationsRow.DeviceRow.DownloadsInProgress = 1;
				applicationRow.ApplicationsRow.DeviceRow.NeedsRebooting = false;

				DownloadingStartedUpdateButtons();
				DownloadComplete(applicationItem, true, true);

				if (filenameNotKnown == false)
				{
					applicationItem.SubItems[0].Text = "ABORTED :- Incomplete Download Set";
				}
				else
				{
					applicationItem.SubItems[0].Text = "ABORTED :- XmlException";
				}
			}

			return started;
		}

		/// <summary>
		/// Runs the instruction at the current instruction number. A type of "RECEIVE LOG", in any
		/// letter case, is received; every other type is sent.
		/// </summary>
		private bool StartInstruction(DownloadingInfo downloadingInfo)
		{
			DownloadSet.InstructionRow instruction = downloadingInfo.GetInstructionRow(downloadingInfo.instructionNumber);

			if ("RECEIVE LOG" == instruction.Type.ToUpper())
			{
				return StartReceiveInstruction(downloadingInfo);
			}

			return StartSendInstruction(downloadingInfo);
		}

		/// <summary>
		/// Called from SCP transfer threads and re-invoked on the UI thread with the same
		/// arguments. Tag must be an Scp; any exception is traced rather than thrown.
		/// </summary>
		private void OnTransferProgress(Object Tag, string src, string dst, int transferredBytes, int totalBytes, string message)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new FileTransferEvent(OnTransferProgress), new object[] { Tag, src, dst, transferredBytes, totalBytes, message });
			}
			else
			{
				try
				{
					Scp scp = Tag as Scp;
					DownloadingInfo downloadingInfo = scp.DownLoadInfo as DownloadingInfo;

					if (downloadingInfo != null)
					{
						ProgressInfo progress = downloadingInfo.progress;
						if (progress.Maximum > 0)
						{
							bool visible = progress.Visible;
							progress.Visible = true;

							decimal OldProgress = progress.Value;
							// TotalSent always accumulates, but Value advances only while it stays
							// within Maximum.
							downloadingInfo.TotalSent += transferredBytes;

							// solved the problem of not showing complete progress bar for small files
							if (OldProgress + transferredBytes <= progress.Maximum)
							{
								progress.Value += transferredBytes;
							}

							ListViewItem lvi = (ListViewItem)(progress.Tag);
							// The bar width is the fraction sent times the cell width less 6,
							// rounded; 500 of 1000 bytes in a 106-pixel cell gives 50.
							int width = Convert.ToInt32(Math.Round(((progress.Value / progress.Maximum) * Convert.ToDecimal(lvi.SubItems[5].Bounds.Width - 6))));
							int thickness;
							int space;

							if (ProgressBarRenderer.IsSupported)
							{
								thickness = ProgressBarRenderer.ChunkThickness;
								space = ProgressBarRenderer.ChunkSpaceThickness;
							}
							else
							{
								thickness = 10;
								space = 5;
							}

							if (!visible)
							{
								deviceList.Invalidate(lvi.Bounds);
							}
							else
							{
								// Redraws only when the bar first appears, when it completes, or
								// when it has grown by at least one chunk plus two gaps (20 pixels
								// with the fallback sizes). This keeps invalidations few.
								if ((progress.Value == progress.Maximum) || (((width - progress.ProgressWidth) >= (thickness + (2 * space)))))
								{
									progress.ProgressWidth = width;

									deviceList.Invalidate(lvi.Bounds);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine(string.Format("OnTransferProgress Exception: {0}", e.Message));
				}
			}
		}

		/// <summary>
		/// Runs on the UI thread when an SCP transfer thread ends. It advances to the next
		/// instruction and either starts it or, once all are done, hides the progress bar and
		/// completes the row.
		/// </summary>
		protected void ThreadEnd(Object data)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Scp.ThreadEndDelegate(ThreadEnd), new object[] { data });
			}
			else
			{
				DownloadingInfo downloadingInfo = (DownloadingInfo)data;
				// After a failure ScpIoError has stepped back one, to -1 on the first instruction.
				DownloadSet.InstructionRow instruction = downloadingInfo.GetInstructionRow(Math.Max(0, downloadingInfo.instructionNumber));
				Console.WriteLine("SCP Thread ended for " + instruction.Destination);
				downloadingInfo.instructionNumber++;
				if (!downloadingInfo.Complete)
				{
					StartInstruction(downloadingInfo);
				}
				else
				{
					ProgressInfo progress = downloadingInfo.progress;
					progress.Visible = false;
					ListViewItem lvi = (ListViewItem)progress.Tag;
					deviceList.Invalidate(lvi.SubItems[5].Bounds);
					lvi.SubItems[5].Text = "SCP Download Complete";

					DownloadComplete(lvi, true, true);
				}
			}
		}

		/// <summary>
		/// Steps the instruction number back one and closes the SSH connection to the device, so
		/// the increment in ThreadEnd lands on the instruction that failed.
		/// </summary>
		protected void ScpIoError(Object Tag)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new IoExceptionEvent(ScpIoError), new object[] { Tag });
			}
			else
			{
				Scp scp = (Scp)Tag;
				DownloadingInfo di = (DownloadingInfo)scp.DownLoadInfo;
				di.instructionNumber--;

				mSSHClient.CloseSSHConnection(di.Address);
			}
		}
	}
}
