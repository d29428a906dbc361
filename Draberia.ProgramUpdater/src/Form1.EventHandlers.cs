 /*
  * Event handlers for the main form, which lists each device followed by its application rows and
  * drives file transfers to and from them. Toolbar and menu clicks reload the view, open dialogs,
  * or mark applications for update against builds found in the update directory.
  * mSelectedDeviceItem is set when the context menu opens and is then read by the menu click
  * handlers, while browseButton.Tag holds the list index of the row the browse button sits on.
  * Transfer callbacks arrive from ReceiveFile and SendFile objects and are re-run on the UI
  * thread; they then write status text into column 5, size the owner-drawn progress bar, and
  * either continue a script through StartInstruction or end it through DownloadComplete.
  */
 using System;
 using System.Collections.Generic;
 using System.ComponentModel;
 using System.Drawing;
 using System.Windows.Forms;
 using System.Diagnostics;
 using System.IO;
 using System.IO.Compression;
 using System.Net;
 using Draberia.Diagnostics;
 using Draberia.ProgramUpdater.Diagnostics;
 using TFTPClient;
 using System.Timers;
 using System.Net.NetworkInformation;
 using System.Linq;
 using System.Threading;
 using System.Xml.Serialization;


 namespace Draberia.ProgramUpdater
 {
     public partial class Form1 : Form
     {
        /// <summary>
        /// Walks deviceList in order, relying on each device item (Tag DevicesSetDeviceRowPair)
        /// being followed by that device's application items (Tag ApplicationRow). For each device
        /// it asks the update directory for the application names matching the first hardware row's
        /// version and the device type. It marks existing application rows whose directory build is
        /// selectable under SelectionMode. Names the device does not have yet are collected and
        /// added as new rows in a second pass.
        /// </summary>
        private void AutoSelect(AutoSelectMode SelectionMode)
        {
            // When the update directory is missing, nothing in the list is changed and only a
            // message box is shown.
            if (Directory.Exists(CodeLocation.Instance.UpdateDir) == true)
            {
                DiscoverApplicationVersions lDiscoverApplicationVersions = new DiscoverApplicationVersions();
                lDiscoverApplicationVersions.Discover(CodeLocation.Instance.UpdateDir);

                // Maps a device item to the directory applications it lacks. The new rows are
                // inserted after the enumeration, because inserting into deviceList.Items inside
                // the foreach would change the collection being enumerated.
                Dictionary<ListViewItem, List<string>> lItems = new Dictionary<ListViewItem, List<string>>();

                // True while lAllApplications holds the directory list for the device currently
                // being walked; application rows are only examined while it is set.
                bool lbFoundApplications = false;

                ListViewItem lDeviceItem = null;
                List<string> lAllApplications = null;
                DevicesSet.DeviceRow lDeviceRow = null;
                DevicesSet.HardwareRow lHardwareRow = null;
                foreach (ListViewItem lItem in deviceList.Items)
                {
                    // A new device item, or an item with no Tag, closes the previous device's
                    // block of application rows, so that device's leftover names are stored before
                    // the state is reset.
                    if ((lItem.Tag is DevicesSetDeviceRowPair) || (lItem.Tag == null))
                    {
                        if (lbFoundApplications == true)
                        {
                            if (lDeviceItem != null)
                            {
                                if (lAllApplications.Count > 0)
                                {
                                    // Copies the leftover names so the second pass can consume the
                                    // list with RemoveAt without touching the list returned by
                                    // GetApplications.
                                    List<string> lList = new List<string>();
                                    lList.AddRange(lAllApplications);
                                    lItems.Add(lDeviceItem, lList);
                                }
                            }
                            lDeviceItem = null;
                            lbFoundApplications = false;
                        }
                    }

                    if (lItem.Tag is DevicesSetDeviceRowPair)
                    {
                        DevicesSetDeviceRowPair lPair = lItem.Tag as DevicesSetDeviceRowPair;
                        lDeviceRow = lPair.DeviceRow;
                        // Uses only the first hardware row; a device row with no hardware rows
                        // throws here.
                        lHardwareRow = lDeviceRow.GetHardwareRows()[0];

                        // A null result means the directory has nothing for this hardware version
                        // and type. The flag then stays false, and the application rows under this
                        // device are skipped.
                        lAllApplications = lDiscoverApplicationVersions.GetApplications(lHardwareRow.Version, lDeviceRow.Type);
                        lDeviceItem = lItem;

                        if (lAllApplications != null)
                        {
                            lbFoundApplications = true;
                        }
                    }
                    else if (lItem.Tag is DevicesSet.ApplicationRow)
                    {
                        if (lbFoundApplications == true)
                        {

                            DevicesSet.ApplicationRow lApp = lItem.Tag as DevicesSet.ApplicationRow;

                            // A null or empty result means the directory has no build of this
                            // application, so its row is left unchanged.
                            string newVersion = lDiscoverApplicationVersions.FindApplicationVersion(lHardwareRow.Version, lDeviceRow.Type, lApp.Name);

							if ((newVersion != String.Empty) && (newVersion != null))
                            {
                                // Removing each installed name leaves in lAllApplications only the
                                // applications the device does not have.
                                if (lAllApplications.Contains(lApp.Name))
                                {
                                    lAllApplications.Remove(lApp.Name);
                                }

								// A positive CompareTo means the directory build is newer.
								ComparableVersion lDirectoryVersion = new ComparableVersion();
                                ComparableVersion lInstalledVersion = new ComparableVersion();
                                lDirectoryVersion.Value = newVersion;
                                lInstalledVersion.Value = lApp.Version;

                                // SelectNewerThanCurrent takes the directory build only when it
                                // compares above the installed one. For example, if installed "A"
                                // and directory "B" give a positive CompareTo, NewVersion becomes
                                // "B" and column 4 shows "*B" in red. Otherwise the row is
                                // untouched.
                                if (AutoSelectMode.SelectNewerThanCurrent == SelectionMode)
                                {
                                    if (lDirectoryVersion.CompareTo(lInstalledVersion) > 0)
                                    {

                                        lApp.NewVersion = newVersion;
                                        if (lApp.NewVersion != lApp.Version)
                                        {
                                            lItem.SubItems[4].BackColor = Color.Red;
                                            lItem.SubItems[4].Text = "*" + lApp.NewVersion;
                                            // The per-subitem red background only shows when the
                                            // item style is not applied to all subitems.
                                            lItem.UseItemStyleForSubItems = false;
                                        }
                                    }
                                }
                                else if ((AutoSelectMode.SelectLatestFromDir == SelectionMode) && (lApp.Version != newVersion) && (lApp.NewVersion != newVersion))
                                {
                                    // SelectLatestFromDir takes the directory build whatever the
                                    // comparison says, so it can also select an older build. It is
                                    // skipped when that build is already installed or already
                                    // selected.
                                    lApp.NewVersion = newVersion;
                                    if (lApp.NewVersion != lApp.Version)
                                    {
                                        lItem.SubItems[4].BackColor = Color.Red;
                                        lItem.SubItems[4].Text = "*" + lApp.NewVersion;
                                        lItem.UseItemStyleForSubItems = false;
                                    }
                                }
                            }
                        }
                    }

                }

                // The last device has no later device item to close its block, so its leftovers
                // are stored here. Unlike the flush inside the loop, an empty list is also stored.
                if (lbFoundApplications == true && lDeviceItem != null)
                {
                    List<string> lList = new List<string>();
                    lList.AddRange(lAllApplications);
                    lItems.Add(lDeviceItem, lList);
                    lDeviceItem = null;
                    lbFoundApplications = false;
                }

                // Second pass: each leftover name becomes a new ApplicationRow in the device's
                // DevicesSet and a new list item under the device.
                foreach (KeyValuePair<ListViewItem, List<string>> lPair in lItems)
                {
                    ListViewItem lSelectedViewItem = lPair.Key;

                    List<string> lApps = lPair.Value;
                    DevicesSet lDevicesSet = (lSelectedViewItem.Tag as DevicesSetDeviceRowPair).DevicesSet;
                    DevicesSet.DeviceRow lSelectedDeviceRow = (lSelectedViewItem.Tag as DevicesSetDeviceRowPair).DeviceRow;

                    DevicesSet.HardwareRow lSelectedHardwareRow = lSelectedDeviceRow.GetHardwareRows()[0];
                    DevicesSet.ApplicationDataTable lApplications = lDevicesSet.Application;
                    DevicesSet.ApplicationsDataTable lApplicationRows = lDevicesSet.Applications;
                    DevicesSet.ApplicationsRow lApplicationsRow = null;

                    // New application rows need a parent Applications row, so one is created and
                    // linked by Device_Id when the device has none.
                    if (lSelectedDeviceRow.GetApplicationsRows().Length == 0)
                    {
                        lApplicationsRow = lApplicationRows.NewApplicationsRow();
                        lApplicationsRow.Device_Id = lSelectedDeviceRow.Device_Id;

                        lApplicationRows.AddApplicationsRow(lApplicationsRow);
                    }
                    else
                    {
                        lApplicationsRow = lSelectedDeviceRow.GetApplicationsRows()[0];
                    }

                    // Consumes the list from the front and inserts each item at the device index +
                    // 1. Later names therefore land above earlier ones. For example, leftovers [A,
                    // B] give the order device, B, A, followed by the existing application rows.
                    while (lApps.Count > 0)
                    {
                        string lAppName = lApps[0];
                        string newVersion = lDiscoverApplicationVersions.FindApplicationVersion(lSelectedHardwareRow.Version, lSelectedDeviceRow.Type, lAppName);
                        DevicesSet.ApplicationRow app = lApplications.NewApplicationRow();
                        app.Applications_Id = lApplicationsRow.Applications_Id;
                        app.Name = lAppName;
                        // An empty Version marks the application as not installed, with NewVersion
                        // holding the directory build to load.
                        app.Version = "";
                        app.NewVersion = newVersion;
                        lApplications.AddApplicationRow(app);

                        ListViewItem lNewView = new ListViewItem();
                        lNewView.Font = lSelectedViewItem.Font;
                        lNewView.Tag = app;

                        // AddColumns must give the item at least five subitems, because indexes 3
                        // and 4 are written below.
                        AddColumns(lNewView);

                        ColourApplicationRow(lNewView);

                        lNewView.UseItemStyleForSubItems = false;
                            
                        lNewView.SubItems[3].Text = app.Name;
                        lNewView.SubItems[4].BackColor = Color.Red;
                        lNewView.SubItems[4].Text = "*" + app.NewVersion;

                        deviceList.Items.Insert(lSelectedViewItem.Index + 1, lNewView);
                        lApps.RemoveAt(0);

                    }
                }
            }
            else
            {
                // The dialog only reports the missing directory; the caller has to choose another
                // one elsewhere.
                MessageBox.Show(String.Format("Directory {0} not found.\nPlease select a different one.", CodeLocation.Instance.UpdateDir));
            }
        }

        private void SelectLatestToolStripButtonClick(object sender, EventArgs e)
        {
            // Clears mAllowReprogram, whereas the other selection, refresh and multi-device
            // handlers set it to true before they run.
            mAllowReprogram = false;
            AutoSelect(AutoSelectMode.SelectNewerThanCurrent);
        }

        private void selectdifferentToolStripButton_Click(object sender, EventArgs e)
        {
            mAllowReprogram = true;
            AutoSelect(AutoSelectMode.SelectLatestFromDir);
        }

        private void ExitToolStripMenuItemClick(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void RefreshButtonClick(object sender, EventArgs e)
        {
            mAllowReprogram = true;
            ReloadMainView();
        }

        private void updateConsoleToolStripButton_Click(object sender, EventArgs e)
        {
            // Together with the handler below, this forms a radio pair: clicking the
            // already-checked mode does nothing and avoids a reload.
            if (!updateConsoleToolStripButton.Checked)
            {
                updateConsoleToolStripButton.Checked = true;
                updateHydraNetworkToolStripButton.Checked = false;
                ReloadMainView();
            }
        }

        private void updateHydraNetworkToolStripButton_Click(object sender, EventArgs e)
        {
            if (!updateHydraNetworkToolStripButton.Checked)
            {
                updateHydraNetworkToolStripButton.Checked = true;
                updateConsoleToolStripButton.Checked = false;
                ReloadMainView();
            }

        }


        /// <summary>
        /// Shows browseButton over the hovered row for application rows that are not read-only, or
        /// for any application row while Shift is held. The row index is stored in browseButton.Tag
        /// for the click handler and for DeviceListDrawSubItem.
        /// </summary>
        void DeviceListItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e)
        {
             DevicesSet.ApplicationRow lRow = e.Item.Tag as DevicesSet.ApplicationRow;
            if ((lRow != null) && ((lRow.ReadOnly == false) || ((ModifierKeys & Keys.Shift) == Keys.Shift)))
            {
                Rectangle lRec = deviceList.ClientRectangle;
                // The button is 30 pixels wide and as tall as the hovered row, at its right edge. Its
                // position is converted from list coordinates to form coordinates, because the
                // button is a child of the form and not of the list.
                Rectangle lBounds = new Rectangle(lRec.Right - 30, e.Item.Bounds.Top, 30, e.Item.Bounds.Height);

                lBounds = deviceList.RectangleToScreen(lBounds);
                lBounds = this.RectangleToClient(lBounds);

                browseButton.Bounds = lBounds;
                browseButton.Tag = e.Item.Index;
                browseButton.Visible = true;
            }
            else
            {
                // Clearing the Tag stops DeviceListDrawSubItem from showing the button again for
                // the old row.
                browseButton.Visible = false;
                browseButton.Tag = null;
            }
        }

        void BrowseButtonClick(object sender, EventArgs e)
        {
            // The Visible check keeps the int cast away from the null Tag that the hover handler
            // leaves when it hides the button.
            if (browseButton.Visible == true)
            {
                int index = (int)browseButton.Tag;
                SelectFileVersion(index);
            }
        }

        void ApplyClick(object sender, EventArgs e)
        {
            UpdateDevices();
        }

        void AddApplicationToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (mSelectedDeviceItem != null)
            {
                AddApplication();
            }
        }

        void RebootToolStripMenuItemClick(object sender, EventArgs e)
        {
            // The context menu enables reboot only for device items and items with no Tag, and the
            // no-Tag case does nothing here.
            if (mSelectedDeviceItem.Tag != null)
            {
                String[] ipaddress = mConsoleInformation.IPAddressString.Split(new char[] { '.' });
                IPAddress target = IPAddress.Parse(String.Format("{0}.{1}.{2}.254", ipaddress[0], ipaddress[1], ipaddress[2]));
                Win32.IPHelper.CreateIPNetEntry(target, ConsoleInformation.ConvertIPToPhysical(target, 0), Win32.IPNetRowType.Static);

                IPAddress utilityIP = mConsoleInformation.IPAddress;
                PhysicalAddress utilityMac = Win32.IPHelper.GetPhysicalAddress(this.Adapter);


                SetArpMessage msg = new SetArpMessage(utilityIP, utilityMac);
                msg.SendMessage(target);

                msg = new SetArpMessage(utilityIP, utilityMac);
                DevicesSet.DeviceRow lDevice = (mSelectedDeviceItem.Tag as DevicesSetDeviceRowPair).DeviceRow;
                msg.SendMessage(IPAddress.Parse(lDevice.Address));

                // Requires the device to have at least one Applications row holding at least one
                // Application row, because index 0 throws otherwise.
                RemoveApplicationsAndReboot(mSelectedDeviceItem, lDevice.GetApplicationsRows()[0].GetApplicationRows()[0]);
            }
        }

        /// <summary>
        /// Resolves the list item under the cursor into mSelectedDeviceItem, which the menu click
        /// handlers read afterwards.
        /// </summary>
        void ApplicationContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Point p = Cursor.Position;
            p = deviceList.PointToClient(p);
            mSelectedDeviceItem = deviceList.GetItemAt(p.X, p.Y);

            // All four items start disabled, so a click on empty space leaves the whole menu
            // disabled.
            addApplicationContextMenuItem.Enabled = rebootContextMenuItem.Enabled = refreshContextMenuItem.Enabled = updateApplicationContextMenuItem.Enabled = false;

            if (mSelectedDeviceItem == null)
            {
                return;
            }

            if (mSelectedDeviceItem.Tag is DevicesSetDeviceRowPair)
            {
                DevicesSetDeviceRowPair lPair = mSelectedDeviceItem.Tag as DevicesSetDeviceRowPair;
                DevicesSet.DeviceRow lDeviceRow = lPair.DeviceRow;
                this.mCurrentSwitchAddress = lDeviceRow.Address;
                // Device addresses containing ".254" also get the route-info item.
                if (mCurrentSwitchAddress.Contains(".254"))
                {
                    this.showRouteInfoToolStripMenuItem.Visible = true;
                }
                if ("IO Box NIOS" == lDeviceRow.Name)
                {
                    this.puttyToolStripMenuItem.Visible = true;
                }
                else
                {
                    this.puttyToolStripMenuItem.Visible = false;
                }
                addApplicationContextMenuItem.Enabled = true;
                rebootContextMenuItem.Enabled = true;
                // Refresh is only offered while no sends are running and no reads are outstanding.
                if (mSendingCount == 0 && mOutstandingReadCount < 1)
                {
                    rebootContextMenuItem.Enabled = refreshContextMenuItem.Enabled = true;
                }
            }
            if (mSelectedDeviceItem.Tag is DevicesSet.ApplicationRow)
            {
                DevicesSet.ApplicationRow app = mSelectedDeviceItem.Tag as DevicesSet.ApplicationRow;
                // The same read-only/Shift rule as the hover handler decides whether an
                // application row can be updated.
                if ((app.ReadOnly == false) || ((ModifierKeys & Keys.Shift) == Keys.Shift))
                {
                    updateApplicationContextMenuItem.Enabled = true;
                }
            }

            // Items with no Tag allow refresh and reboot under the same idle condition as device
            // items.
            if (mSelectedDeviceItem.Tag == null)
            {
                if (mSendingCount == 0 && mOutstandingReadCount < 1)
                {
                    rebootContextMenuItem.Enabled = refreshContextMenuItem.Enabled = true;
                }
            }
        }

        void MultipleDevicesButtonClick(object sender, EventArgs e)
        {
            mAllowReprogram = true;
            UpdateMultipleDevices();
        }

        /// <summary>
        /// Column 5 takes up whatever width the other columns leave. For example, a client width of
        /// 800 with columns summing to 700 grows column 5 by 100, and columns summing to 850 shrink
        /// it by 50.
        /// </summary>
        void Form1ClientSizeChanged(object sender, EventArgs e)
        {
            int delta = deviceList.ClientSize.Width;
            foreach (ColumnHeader header in deviceList.Columns)
            {
                delta -= header.Width;
            }

            deviceList.Columns[5].Width += delta;

            if (browseButton.Visible == true)
            {
                Rectangle lRec = deviceList.RectangleToScreen(deviceList.ClientRectangle);
                lRec = this.RectangleToClient(lRec);

                Rectangle lButton = browseButton.Bounds;
                // Moves a visible browse button sideways so its right edge stays on the list's
                // right edge in form coordinates; its vertical position is kept.
                lButton.Offset(lRec.Right - browseButton.Bounds.Right, 0);
                browseButton.Bounds = lButton;
            }
        }

        void RefreshMenuItemClick(object sender, EventArgs e)
        {
            // Removes the device's application rows before rereading, so the list is rebuilt from
            // the new file.
            RemoveApplications(mSelectedDeviceItem);
            int itemCount = 0;

            if (mSelectedDeviceItem.Tag != null)
            {
                // The range of rows checked for the browse button is as long as the device row's
                // ItemArray; with a null Tag the range is empty.
                itemCount = (mSelectedDeviceItem.Tag as DevicesSetDeviceRowPair).DeviceRow.ItemArray.Length;
            }
            if (browseButton.Visible == true && Convert.ToInt32(browseButton.Tag) > mSelectedDeviceItem.Index && Convert.ToInt32(browseButton.Tag) <= mSelectedDeviceItem.Index + itemCount)
            {
                browseButton.Visible = false;
            }
            // Subitem 2 must hold an IP address, because IPAddress.Parse throws otherwise. Routers
            // in network mode are read with configWithChildren.xml, and everything else with
            // config.xml.
            if (updateHydraNetworkToolStripButton.Checked == true && IsTargetRouter(IPAddress.Parse(mSelectedDeviceItem.SubItems[2].Text)) == true)
            {
                ReadDevice(mSelectedDeviceItem, mSelectedDeviceItem.SubItems[2].Text, "configWithChildren.xml");
            }
            else
            {
                ReadDevice(mSelectedDeviceItem, mSelectedDeviceItem.SubItems[2].Text, "config.xml");
            }

        }

        void UpdateApplicationMenuItemClick(object sender, EventArgs e)
        {
            SelectFileVersion(mSelectedDeviceItem.Index);
        }

        void ignoreUpdateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ListViewItem.ListViewSubItem item = mSelectedDeviceItem.SubItems[4];
            DevicesSet.ApplicationRow lApplication = mSelectedDeviceItem.Tag as DevicesSet.ApplicationRow;
            // For an application row, clearing NewVersion drops it from the update and column 4
            // shows "Skip".
            if (lApplication != null)
            {
                lApplication.NewVersion = "";
                item.BackColor = SystemColors.Window;
                item.Text = "Skip";
            }
            else
            {
                DevicesSetDeviceRowPair lPair = mSelectedDeviceItem.Tag as DevicesSetDeviceRowPair;
                if (lPair != null)
                {
                    DevicesSet lDevicesSet = lPair.DevicesSet;
                    if (lDevicesSet != null)
                    {
                        int lIndex = mSelectedDeviceItem.Index;
                        // Pairs every ApplicationRow of the device's DevicesSet with the next list
                        // item after the device. This relies on the rows appearing directly below
                        // the device in the same order.
                        foreach (DevicesSet.ApplicationRow app in lDevicesSet.Application)
                        {
                            ListViewItem lViewItem = deviceList.Items[++lIndex];
                            item = lViewItem.SubItems[4];
                            app.NewVersion = "";
                            item.BackColor = SystemColors.Window;
                            item.Text = "Skip";
                        }
                    }
                }
            }
        }

        private void systemViewToolStripButtonClick(object sender, EventArgs e)
        {
            CreateSystemView();
        }

        void Form1Shown(object sender, EventArgs e)
        {
            // Lets pending paint messages run so the form is drawn before the slower reload
            // starts.
            Application.DoEvents();
            ReloadMainView();
        }

        void EditDownloadScriptToolStripMenuItemClick(object sender, EventArgs e)
        {
            EditDownloadScript();
        }

        void AboutToolStripMenuItemClick(object sender, EventArgs e)
        {
            using (AboutBox about = new AboutBox())
            {
                about.ShowDialog();
            }
        }

        private void diagnosticsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Passes the current retry, timeout and hold-off values in. After the modal dialog
            // closes they are copied back whatever the dialog result is.
            DiagnosticsForm diagForm = new DiagnosticsForm(this);
            diagForm.Retry = mRetry;
            diagForm.Timeout = mTimeout;
            diagForm.TftpHoldOff = mHoldOffTime;
            diagForm.ShowDialog();

            mRetry = diagForm.Retry;
            mTimeout = diagForm.Timeout;
            mHoldOffTime = diagForm.TftpHoldOff;
            diagForm.Dispose();
        }

        /// <summary>
        /// Every subitem is drawn by default. In column 5 a Tag holding a visible ProgressInfo
        /// replaces the text with a progress bar, and the browse button is kept on the row stored
        /// in its Tag.
        /// </summary>
        private void DeviceListDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
            if (e.ColumnIndex == 5)
            {
                if (e.SubItem.Tag != null)
                {
                    ProgressInfo info = e.SubItem.Tag as ProgressInfo;
                    if (info.Visible == true)
                    {
                        e.DrawDefault = false;
                        // Draws the item.
                        if (ProgressBarRenderer.IsSupported)
                        {
                            ProgressBarRenderer.DrawHorizontalBar(e.Graphics, e.Bounds);
                        }
                        else
                        {
                            using (Brush bgBrush = new SolidBrush(SystemColors.ControlLight))
                            {
                                e.Graphics.FillRectangle(bgBrush, e.Bounds);
                            }
                        }


                        Rectangle progressBarRect = e.SubItem.Bounds;
                        // Shrinks the rectangle by 3 pixels on each side; OnSendBlockComplete
                        // subtracts the same 6 pixels when it scales ProgressWidth.
                        progressBarRect.Inflate(-3, -3);

                        //Adjust its width  
                        progressBarRect.Width = info.ProgressWidth;

                        if (ProgressBarRenderer.IsSupported)
                        {
                            ProgressBarRenderer.DrawHorizontalChunks(e.Graphics, progressBarRect);
                        }
                        else
                        {
                            //And finally draw it.  
                            using (Brush barBrush = new SolidBrush(SystemColors.ControlDark))
                            {
                                e.Graphics.FillRectangle(barBrush, progressBarRect);
                            }
                        }
                    }
                }

                if (browseButton.Tag != null)
                {
                    int index = Convert.ToInt32(browseButton.Tag);
                    // When the browse button's row is repainted, the button is shown again and
                    // moved to that row's right edge with its size kept. Once the row scrolls
                    // above the top visible item, the button is hidden.
                    if (index == e.ItemIndex)
                    {
                        if (browseButton.Visible == false)
                        {
                            browseButton.Visible = true;
                        }

                        Rectangle lRec = e.Item.Bounds;
                        Rectangle lBounds = new Rectangle(lRec.Right - browseButton.Bounds.Width, e.Item.Bounds.Top, browseButton.Bounds.Width, browseButton.Bounds.Height);
                        lBounds = deviceList.RectangleToScreen(lBounds);
                        lBounds = this.RectangleToClient(lBounds);
                        browseButton.Bounds = lBounds;

                    }
                    else if ((browseButton.Visible == true) && (deviceList.TopItem.Index > index))
                    {
                        browseButton.Visible = false;
                    }
                }

            }
        }

        /// <summary>
        /// Reports a failed config read in column 5. Devices listed in mRemoveWhenFailedList are
        /// dropped from the list and from the expected count instead of being coloured as failed.
        /// </summary>
        private void OnReceiveFileError(object sender, ReceiveFileErrorEventArgs e)
        {
            if (sender != null)
            {
                if (this.InvokeRequired)
                {
                    //We're not in the UI thread, so we need to call Invoke
                    this.Invoke(new EventHandler<ReceiveFileErrorEventArgs>(OnReceiveFileError), new object[] { sender, e });
                    // Invoke waits until the UI-thread call has run, and the return keeps the
                    // worker thread from touching controls itself.
                    return;
                }

                try
                {
                    ReceivingCompletedUpdateButtons();
                    ReceiveFile lReceiveFile = sender as ReceiveFile;
                    ListViewItem lViewItem = lReceiveFile.Context as ListViewItem;
                    lViewItem.SubItems[5].Text = e.Message;

                    if (mRemoveWhenFailedList.Contains(lReceiveFile.Address))
                    {
                        deviceList.Items.Remove(lViewItem);
                        mTotalExpectedDevices--;
                    }
                    else
                    {
                        ColourFailedDeviceRow(lViewItem);
                    }
                }
                catch (Exception lException)
                {
                    // Errors from a single item are only traced, so one bad row does not stop the
                    // remaining callbacks.
                    Trace.WriteLine(String.Format("OnReceiveFileError Exception: {0}", lException.Message));
                }
            }
        }

        private void OnReceiveFileComplete(object sender, ReceiveFileCompleteEventArgs e)
        {
            if (sender != null)
            {
                if (this.InvokeRequired)
                {
                    //We're not in the UI thread, so we need to call Invoke
                    this.Invoke(new EventHandler<ReceiveFileCompleteEventArgs>(OnReceiveFileComplete), new object[] { sender, e });
                    return;
                }

                try
                {
                    // Counts a found device before RefreshDevice rebuilds its rows from the
                    // received file.
                    mTotalDevicesFound++;
                    ReceivingCompletedUpdateButtons();

                    ReceiveFile lFile = sender as ReceiveFile;
                    ListViewItem lViewItem = lFile.Context as ListViewItem;

                    RefreshDevice(e.FileName, lViewItem);
                }
                catch (Exception lException)
                {
                    Trace.WriteLine(String.Format("OnReceiveFileComplete Exception: {0}", lException.Message));
                }
            }

        }

        private void OnReceiveMessage(object sender, MessageEventArgs e)
        {
            if (this.InvokeRequired)
            {
                //We're not in the UI thread, so we need to call Invoke
                this.Invoke(new EventHandler<MessageEventArgs>(OnReceiveMessage), new object[] { sender, e });
                return;
            }
            try
            {
                ReceiveFile lFile = sender as ReceiveFile;
                ListViewItem lViewItem = lFile.Context as ListViewItem;

                // Progress and status text from a read go to column 5 of the item carried in the
                // transfer's Context.
                lViewItem.SubItems[5].Text = e.Message;
            }
            catch (Exception lException)
            {
                Trace.WriteLine(String.Format("OnReceiveMessage Exception: {0}", lException.Message));
            }
        }

        /// <summary>
        /// Reads configs from an SBC list one device at a time. A failure with useNewMAC set
        /// retries the same device without it, so a device fails twice before the list moves on.
        /// </summary>
        private void OnReceiveFileFromSBCError(object sender, ReceiveFileErrorEventArgs e)
        {
            if (sender != null)
            {
                if (this.InvokeRequired)
                {
                    //We're not in the UI thread, so we need to call Invoke
                    this.Invoke(new EventHandler<ReceiveFileErrorEventArgs>(OnReceiveFileFromSBCError), new object[] { sender, e });
                    return;
                }

                try
                {
                    ReceivingCompletedUpdateButtons();
                    ReceiveFile lFile = sender as ReceiveFile;
                    SBCList lSBCList = lFile.Tag as SBCList;
                    ListViewItem lViewItem = lFile.Context as ListViewItem;
                    // Tag and Context are taken out before the transfer is disposed, and the next
                    // read then starts with a new transfer.
                    lFile.Dispose();
                    lFile = null;

                    if (lSBCList.CurrentDevice.useNewMAC == true)
                    {
                        lSBCList.CurrentDevice.useNewMAC = false;
                    }
                    else
                    {
                        lSBCList.NextDevice();
                    }

                    ReadNextSBCDevice(lSBCList, lViewItem);
                }
                catch (Exception lException)
                {
                    Trace.WriteLine(String.Format("OnReceiveFileFromSBCError Exception: {0}", lException.Message));
                }
            }
        }

        private void OnReceiveFileFromSBCComplete(object sender, ReceiveFileCompleteEventArgs e)
        {
            if (sender != null)
            {
                if (this.InvokeRequired)
                {
                    //We're not in the UI thread, so we need to call Invoke
                    this.Invoke(new EventHandler<ReceiveFileCompleteEventArgs>(OnReceiveFileFromSBCComplete), new object[] { sender, e });
                    return;
                }

                try
                {
                    ReceivingCompletedUpdateButtons();
                    ReceiveFile lFile = sender as ReceiveFile;
                    SBCList lSBCList = lFile.Tag as SBCList;
                    ListViewItem lViewItem = lFile.Context as ListViewItem;
                    lFile.Dispose();
                    lFile = null;

                    // A successful read always moves to the next device.
                    lSBCList.NextDevice();
                    ReadNextSBCDevice(lSBCList, lViewItem);
                }
                catch (Exception lException)
                {
                    Trace.WriteLine(String.Format("OnReceiveFileFromSBCComplete Exception: {0}", lException.Message));
                }
            }
        }

		private void OnReceiveLogFileError(object sender, ReceiveFileErrorEventArgs e)
 		{
			if(sender != null)
 			{
				if (this.InvokeRequired)
 				{
					//We're not in the UI thread, so we need to call Invoke
					this.Invoke(new EventHandler<ReceiveFileErrorEventArgs>(OnReceiveLogFileError), new object[] { sender, e });
 					return;
 				}

 				try
 				{
 					// A failed log fetch hides the progress bar and ends the download as a
 					// failure.
 					DownloadingCompleteUpdateButtons();
 					ReceiveFile lFile = sender as ReceiveFile;
 					DownloadingInfo lInfo = lFile.Tag as DownloadingInfo;
 					lInfo.progress.Visible = false;
 					ListViewItem lViewItem = lInfo.progress.Tag as ListViewItem;
 					lViewItem.SubItems[5].Text = e.Message;
 					// Invalidating column 5 makes the owner draw run again, which drops the bar
 					// now that progress is hidden.
 					deviceList.Invalidate(lViewItem.SubItems[5].Bounds);
					lFile.Dispose();
 					lFile = null;

					DownloadComplete(lViewItem, false, true);
 				}
 				catch (Exception lException)
 				{
 					Trace.WriteLine(String.Format("OnReceiveLogFileError Exception: {0}", lException.Message));
 				}
 			}
 		}

		private void OnReceiveLogFileComplete(object sender, ReceiveFileCompleteEventArgs e)
 		{
			if(sender != null)
 			{
				if (this.InvokeRequired)
 				{
					//We're not in the UI thread, so we need to call Invoke
					this.Invoke(new EventHandler<ReceiveFileCompleteEventArgs>(OnReceiveLogFileComplete), new object[] { sender, e });
 					return;
 				}

 				try
 				{
					ReceiveFile lFile = sender as ReceiveFile;
					DownloadingInfo lInfo = lFile.Tag as DownloadingInfo;
					if (lInfo != null)
					{
						// A missing file leaves lOk true. An .err file counts as success only when
						// empty, and any other file is recorded against its application row in
						// mLogFilesReceived.
						FileInfo lDownloadedFile = new FileInfo(lFile.FileName);
						bool lOk = true;
						if (lDownloadedFile.Exists)
						{
							if (lDownloadedFile.Extension == ".err")
							{
								lOk = (lDownloadedFile.Length == 0);
							}
							else
							{
								mLogFilesReceived.Add(new KeyValuePair<DevicesSet.ApplicationRow, string>(lInfo.applicationRow, lFile.FileName));
 							}
 						}

 						ListViewItem lViewItem = lInfo.progress.Tag as ListViewItem;

 						lInfo.progress.Visible = false;
 						deviceList.Invalidate(lViewItem.SubItems[5].Bounds);
						lFile.Dispose();
 						lFile = null;

						// If the script is complete, the download ends with the .err result. If
						// not, a clean fetch starts the next instruction. For example, an empty
						// app.err continues the script, while a 12-byte one stops it with "Error
						// log not empty".
						if (lInfo.Complete == true)
						{
							lViewItem.SubItems[5].Text = "Downloaded";
							DownloadComplete(lViewItem, lOk, true);
						}
						else if (lOk)
						{
							StartInstruction(lInfo);
 						}
						else
						{
							// An error file with text ends the script here, as a failed download.
							lViewItem.SubItems[5].Text = "Error log not empty";
							DownloadComplete(lViewItem, false, true);
						}
 					}
 				}
 				catch (Exception lException)
 				{
 					Trace.WriteLine(String.Format("OnReceiveLogFileComplete Exception: {0}", lException.Message));
 				}
 			}
		}

        private void OnSendError(object sender, SendFileErrorEventArgs e)
        {
            if (sender != null)
            {
                if (this.InvokeRequired)
                {
                    //We're not in the UI thread, so we need to call Invoke
                    this.Invoke(new EventHandler<SendFileErrorEventArgs>(OnSendError), new object[] { sender, e });
                    return;
                }

                try
                {
                    // The send is removed from outstandingSends and disposed before
                    // DownloadComplete reports the failure.
                    DownloadingCompleteUpdateButtons();
                    SendFile lFile = sender as SendFile;

                    DownloadingInfo lInfo = lFile.Tag as DownloadingInfo;
                    ProgressInfo lProgress = lInfo.progress;
                    lProgress.Visible = false;
                    ListViewItem lViewItem = lProgress.Tag as ListViewItem;
                    deviceList.Invalidate(lViewItem.SubItems[5].Bounds);
                    lViewItem.SubItems[5].Text = e.Message;
                    outstandingSends.Remove(lFile);
                    lFile.Dispose();
                    lFile = null;
					DownloadComplete(lViewItem, false, false);
                }
                catch (Exception lException)
                {
                    Trace.WriteLine(String.Format("OnSendError Exception: {0}", lException.Message));
                }
            }
        }

        private void OnSendComplete(object sender, EventArgs e)
        {
            if (sender != null)
            {
                if (this.InvokeRequired)
                {
                    //We're not in the UI thread, so we need to call Invoke
                    this.Invoke(new EventHandler<EventArgs>(OnSendComplete), new object[] { sender, e });
                    return;
                }

                SendFile lFile = sender as SendFile;
                DownloadingInfo lInfo = lFile.Tag as DownloadingInfo;

                try
                {
                    // Only sends that carry DownloadingInfo are handled. A finished script is
                    // marked "Downloaded" and mSetTimeout goes back to 0, while an unfinished one
                    // starts its next instruction.
                    if (lInfo != null)
                    {
                        ProgressInfo lProgress = lInfo.progress;
                        lProgress.Visible = false;
                        ListViewItem lViewItem = lProgress.Tag as ListViewItem;
                        deviceList.Invalidate(lViewItem.SubItems[5].Bounds);
                        outstandingSends.Remove(lFile);

                        if (lInfo.Complete == true)
                        {
                            lViewItem.SubItems[5].Text = "Downloaded";
                            DownloadComplete(lViewItem, true, true);
                            mSetTimeout = 0;
                        }
                        else
                        {
                            StartInstruction(lInfo);
                        }
                        // The finished transfer is disposed after StartInstruction has used lInfo.
                        lFile.Dispose();
                        lFile = null;

                    }
                }
                catch (Exception lException)
                {
                    Trace.WriteLine(String.Format("OnSendComplete Exception: {0}", lException.Message));
                }
            }
        }

        /// <summary>
        /// Adds each block's bytes to the progress value and scales it to a bar width, repainting
        /// only when the bar has grown enough to show another chunk.
        /// </summary>
        private void OnSendBlockComplete(object sender, BlockCompleteEventArgs e)
        {
            if (sender != null)
            {
                if (this.InvokeRequired)
                {
                    //We're not in the UI thread, so we need to call Invoke
                    this.Invoke(new EventHandler<BlockCompleteEventArgs>(OnSendBlockComplete), new object[] { sender, e });
                    return;
                }

                try
                {
                    SendFile lFile = sender as SendFile;
                    DownloadingInfo lInfo = lFile.Tag as DownloadingInfo;

                    if (lInfo != null)
                    {
                        ProgressInfo lProgress = lInfo.progress;

                        // A Maximum of 0 skips all progress work, which also keeps the division
                        // below from dividing by zero.
                        if (lProgress.Maximum > 0)
                        {
                            bool lPreviousVisible = lProgress.Visible;
                            lProgress.Visible = true;
                            decimal lValue = lProgress.Value;
                            // A block that would go past Maximum is not added, and only a debug
                            // line is written.
                            if (lValue + e.BytesThisBlock <= lProgress.Maximum)
                            {
                                lProgress.Value += e.BytesThisBlock;
                            }
                            else
                            {
                                TelnetDebugServer.Instance.WriteLine("Out Of Range\n\r");
                            }

                            ListViewItem lViewItem = lProgress.Tag as ListViewItem;

                            // The width is a fraction of the column width less the 6-pixel inset.
                            // For example, Value 5000 of Maximum 20000 in a 206-pixel column gives
                            // 0.25 × 200 = 50 pixels.
                            int width = Convert.ToInt32(Math.Round(lProgress.Value / lProgress.Maximum * Convert.ToDecimal(lViewItem.SubItems[5].Bounds.Width - 6)));
                            int progressWidth;
                            int spaceWidth;
                            if (ProgressBarRenderer.IsSupported)
                            {
                                progressWidth = ProgressBarRenderer.ChunkThickness;
                                spaceWidth = ProgressBarRenderer.ChunkSpaceThickness;
                            }
                            else
                            {
                                progressWidth = 10;
                                spaceWidth = 5;
                            }

                            // The first block only invalidates the row so the bar appears, and
                            // ProgressWidth is not updated on that pass.
                            if (lPreviousVisible == false)
                            {
                                deviceList.Invalidate(lViewItem.Bounds);
                            }
                            else if ((lProgress.Value == lProgress.Maximum) || ((width - lProgress.ProgressWidth) >= (progressWidth + (spaceWidth * 2))))
                            {
                                lProgress.ProgressWidth = width;
                                deviceList.Invalidate(lViewItem.Bounds);
                            }
                        }
                    }
                }
                catch (Exception lException)
                {
                    Trace.WriteLine(String.Format("OnSendBlockComplete Exception: {0}", lException.Message));
                }

            }
        }

        private void OnSendMessage(object sender, MessageEventArgs e)
        {
            if (sender != null)
            {
                if (this.InvokeRequired)
                {
                    //We're not in the UI thread, so we need to call Invoke
                    this.Invoke(new EventHandler<MessageEventArgs>(OnSendMessage), new object[] { sender, e });
                    return;
                }

                try
                {
                    SendFile lFile = sender as SendFile;
                    DownloadingInfo lInfo = lFile.Tag as DownloadingInfo;
                    // Uses the item stored in DownloadingInfo, hides its progress bar, and shows
                    // the message in its place.
                    ListViewItem lViewItem = lInfo.listViewItem;
                    lInfo.progress.Visible = false;
                    deviceList.Invalidate(lViewItem.SubItems[5].Bounds);
                    lViewItem.SubItems[5].Text = e.Message;
                }
                catch (Exception lException)
                {
                    Trace.WriteLine(String.Format("OnSendMessage Exception: {0}", lException.Message));
                }
            }
        }
    }
}
