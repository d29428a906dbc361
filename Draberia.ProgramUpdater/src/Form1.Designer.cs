namespace Draberia.ProgramUpdater
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    ///     Class for the Form1
    /// </summary>
    public partial class Form1
    {
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            ListViewGroup listViewGroup1 = new ListViewGroup("ConfigPC", HorizontalAlignment.Left);
            ListViewGroup listViewGroup2 = new ListViewGroup("Switch", HorizontalAlignment.Left);
            ListViewGroup listViewGroup3 = new ListViewGroup("Wild Assign Panel", HorizontalAlignment.Left);
            ListViewGroup listViewGroup4 = new ListViewGroup("SBC", HorizontalAlignment.Left);
            ListViewGroup listViewGroup5 = new ListViewGroup("Unknown", HorizontalAlignment.Left);
            ListViewItem listViewItem1 = new ListViewItem(new ListViewItem.ListViewSubItem[] {
            new ListViewItem.ListViewSubItem(null, "ConfigPC"),
            new ListViewItem.ListViewSubItem(null, "sfd", Color.Silver, Color.Red, new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)))),
            new ListViewItem.ListViewSubItem(null, "lfksdk", SystemColors.WindowText, Color.FromArgb(255, 255, 192), new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0))))}, "ConfigPC");
            ListViewItem listViewItem2 = new ListViewItem("Switch", "Switch");
            ListViewItem listViewItem3 = new ListViewItem("PanelMain", "PanelMain");
            ListViewItem listViewItem4 = new ListViewItem(new ListViewItem.ListViewSubItem[] {
            new ListViewItem.ListViewSubItem(null, ""),
            new ListViewItem.ListViewSubItem(null, "Hardware", SystemColors.WindowText, SystemColors.Info, new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)))),
            new ListViewItem.ListViewSubItem(null, "203.0.113.1"),
            new ListViewItem.ListViewSubItem(null, ""),
            new ListViewItem.ListViewSubItem(null, "IC5701"),
            new ListViewItem.ListViewSubItem(null, "Details"),
            new ListViewItem.ListViewSubItem(null, "")}, 5);
            ListViewItem listViewItem5 = new ListViewItem(new[] {
            "",
            "Firmware",
            "",
            "",
            "1.0",
            "",
            ""}, 5);
            ListViewItem listViewItem6 = new ListViewItem("Geode", "Geode");
            ListViewItem listViewItem7 = new ListViewItem("SBC", "SBC");
            ListViewItem listViewItem8 = new ListViewItem("Unknown", "Unknown");
            this.toolTips = new ToolTip(this.components);
            this.applicationContextMenu = new ContextMenuStrip(this.components);
            this.addApplicationContextMenuItem = new ToolStripMenuItem();
            this.updateApplicationContextMenuItem = new ToolStripMenuItem();
            this.ignoreUpdateToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.refreshContextMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.rebootContextMenuItem = new ToolStripMenuItem();
            this.showRouteInfoToolStripMenuItem = new ToolStripMenuItem();
            this.puttyToolStripMenuItem = new ToolStripMenuItem();
            this.imageList = new ImageList(this.components);
            this.browseButton = new Button();
            this.menuStrip = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.openReleaseToolStripMenuItem = new ToolStripMenuItem();
            this.setPuttyLocationToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.toolsToolStripMenuItem = new ToolStripMenuItem();
            this.editDownloadScriptToolStripMenuItem = new ToolStripMenuItem();
            this.diagnosticsToolStripMenuItem = new ToolStripMenuItem();
            this.rebootDSPCardsToolStripMenuItem = new ToolStripMenuItem();
            this.editDefaultGatewayToolStripMenuItem = new ToolStripMenuItem();
            this.gatherLogsToolStripMenuItem = new ToolStripMenuItem();
            this.noSSHToolStripMenuItem = new ToolStripMenuItem();
            this.ignoreSBCRebootToolStripMenuItem = new ToolStripMenuItem();
            this.systemToolStripMenuItem = new ToolStripMenuItem();
            this.debugRoutersToolStripMenuItem = new ToolStripMenuItem();
            this.debugToolStripMenuItem1 = new ToolStripMenuItem();
            this.localDebugToolStripMenuItem = new ToolStripMenuItem();
            this.debugDSPsToolStripMenuItem1 = new ToolStripMenuItem();
            this.debugSBCsToolStripMenuItem1 = new ToolStripMenuItem();
            this.debugPanelsToolStripMenuItem1 = new ToolStripMenuItem();
            this.debugPanelGuardiansToolStripMenuItem = new ToolStripMenuItem();
            this.debugSwitchesToolStripMenuItem = new ToolStripMenuItem();
            this.useAdapterToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.statusStrip = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel();
            this.monitorStatusLabel = new ToolStripStatusLabel();
            this.balloonToolTip = new ToolTip(this.components);
            this.balloonToolTipTimer = new System.Windows.Forms.Timer(this.components);
            this.directoryStatusStrip = new StatusStrip();
            this.directoryStatusLabel = new ToolStripStatusLabel();
            this.currentCodeDirStatusLabel = new ToolStripStatusLabel();
            this.toolStripSeparator = new ToolStripSeparator();
            this.toolStrip = new ToolStrip();
            this.systemViewToolStripButton = new ToolStripButton();
            this.refreshToolButton = new ToolStripButton();
            this.applyToolButton = new ToolStripButton();
            this.multipleSelectToolStripButton = new ToolStripButton();
            this.selectLatestToolStripButton = new ToolStripButton();
            this.selectdifferentToolStripButton = new ToolStripButton();
            this.updateConsoleToolStripButton = new ToolStripButton();
            this.updateHydraNetworkToolStripButton = new ToolStripButton();
            this.searchBox = new SearchBox();
            this.deviceList = new ListView2();
            this.hardwareHeader = new ColumnHeader();
            this.typeHeader = new ColumnHeader();
            this.addressHeader = new ColumnHeader();
            this.nameHeader = new ColumnHeader();
            this.versionHeader = new ColumnHeader();
            this.detailsHeader = new ColumnHeader();
            this.applicationContextMenu.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.directoryStatusStrip.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // applicationContextMenu
            // 
            this.applicationContextMenu.Items.AddRange(new ToolStripItem[] {
            this.addApplicationContextMenuItem,
            this.updateApplicationContextMenuItem,
            this.ignoreUpdateToolStripMenuItem,
            this.toolStripSeparator4,
            this.refreshContextMenuItem,
            this.toolStripSeparator3,
            this.rebootContextMenuItem,
            this.showRouteInfoToolStripMenuItem,
            this.puttyToolStripMenuItem});
            this.applicationContextMenu.Name = "applicationContextMenu";
            this.applicationContextMenu.Size = new Size(175, 170);
            this.applicationContextMenu.Opening += this.ApplicationContextMenuOpening;
            // 
            // addApplicationContextMenuItem
            // 
            this.addApplicationContextMenuItem.Name = "addApplicationContextMenuItem";
            this.addApplicationContextMenuItem.Size = new Size(174, 22);
            this.addApplicationContextMenuItem.Text = "&Add application";
            this.addApplicationContextMenuItem.Click += this.AddApplicationToolStripMenuItemClick;
            // 
            // updateApplicationContextMenuItem
            // 
            this.updateApplicationContextMenuItem.Name = "updateApplicationContextMenuItem";
            this.updateApplicationContextMenuItem.Size = new Size(174, 22);
            this.updateApplicationContextMenuItem.Text = "Update application";
            this.updateApplicationContextMenuItem.Click += this.UpdateApplicationMenuItemClick;
            // 
            // ignoreUpdateToolStripMenuItem
            // 
            this.ignoreUpdateToolStripMenuItem.Name = "ignoreUpdateToolStripMenuItem";
            this.ignoreUpdateToolStripMenuItem.Size = new Size(174, 22);
            this.ignoreUpdateToolStripMenuItem.Text = "&Ignore Update";
            this.ignoreUpdateToolStripMenuItem.Click += this.ignoreUpdateToolStripMenuItem_Click;
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new Size(171, 6);
            // 
            // refreshContextMenuItem
            // 
            this.refreshContextMenuItem.Name = "refreshContextMenuItem";
            this.refreshContextMenuItem.Size = new Size(174, 22);
            this.refreshContextMenuItem.Text = "Refresh";
            this.refreshContextMenuItem.Click += this.RefreshMenuItemClick;
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.ForeColor = SystemColors.ActiveCaption;
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Padding = new Padding(0, 100, 0, 10);
            this.toolStripSeparator3.Size = new Size(171, 6);
            // 
            // rebootContextMenuItem
            // 
            this.rebootContextMenuItem.Name = "rebootContextMenuItem";
            this.rebootContextMenuItem.Size = new Size(174, 22);
            this.rebootContextMenuItem.Text = "&Reboot";
            this.rebootContextMenuItem.Click += this.RebootToolStripMenuItemClick;
            // 
            // showRouteInfoToolStripMenuItem
            // 
            this.showRouteInfoToolStripMenuItem.Name = "showRouteInfoToolStripMenuItem";
            this.showRouteInfoToolStripMenuItem.Size = new Size(174, 22);
            this.showRouteInfoToolStripMenuItem.Text = "Show Route Info";
            this.showRouteInfoToolStripMenuItem.Visible = false;
            this.showRouteInfoToolStripMenuItem.Click += this.showRouteInfoToolStripMenuItem_Click;
            // 
            // puttyToolStripMenuItem
            // 
            this.puttyToolStripMenuItem.Name = "puttyToolStripMenuItem";
            this.puttyToolStripMenuItem.Size = new Size(174, 22);
            this.puttyToolStripMenuItem.Text = "Putty";
            this.puttyToolStripMenuItem.Visible = false;
            this.puttyToolStripMenuItem.Click += this.puttyToolStripMenuItem_Click;
            // 
            // imageList
            // 
            this.imageList.ImageStream = (ImageListStreamer)resources.GetObject("imageList.ImageStream");
            this.imageList.TransparentColor = Color.Transparent;
            this.imageList.Images.SetKeyName(0, "ConfigPC");
            this.imageList.Images.SetKeyName(1, "NIOS");
            this.imageList.Images.SetKeyName(2, "Switch");
            this.imageList.Images.SetKeyName(3, "Geode");
            this.imageList.Images.SetKeyName(4, "SBC");
            this.imageList.Images.SetKeyName(5, "Unknown");
            // 
            // browseButton
            // 
            this.browseButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.browseButton.Location = new System.Drawing.Point(1201, 139);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new Size(31, 23);
            this.browseButton.TabIndex = 3;
            this.browseButton.Text = "...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Visible = false;
            this.browseButton.Click += this.BrowseButtonClick;
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new Size(1260, 24);
            this.menuStrip.TabIndex = 4;
            this.menuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.openReleaseToolStripMenuItem,
            this.setPuttyLocationToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // openReleaseToolStripMenuItem
            // 
            this.openReleaseToolStripMenuItem.Name = "openReleaseToolStripMenuItem";
            this.openReleaseToolStripMenuItem.Size = new Size(198, 22);
            this.openReleaseToolStripMenuItem.Text = "&Select Release Directory";
            this.openReleaseToolStripMenuItem.Click += this.openReleaseToolStripMenuItem_Click;
            // 
            // setPuttyLocationToolStripMenuItem
            // 
            this.setPuttyLocationToolStripMenuItem.Name = "setPuttyLocationToolStripMenuItem";
            this.setPuttyLocationToolStripMenuItem.Size = new Size(198, 22);
            this.setPuttyLocationToolStripMenuItem.Text = "Set &Putty Location";
            this.setPuttyLocationToolStripMenuItem.Click += this.setPuttyLocationToolStripMenuItem_Click;
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(198, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += this.ExitToolStripMenuItemClick;
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.editDownloadScriptToolStripMenuItem,
            this.diagnosticsToolStripMenuItem,
            this.rebootDSPCardsToolStripMenuItem,
            this.editDefaultGatewayToolStripMenuItem,
            this.gatherLogsToolStripMenuItem,
            this.noSSHToolStripMenuItem,
            this.ignoreSBCRebootToolStripMenuItem,
            this.systemToolStripMenuItem,
            this.useAdapterToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new Size(48, 20);
            this.toolsToolStripMenuItem.Text = "&Tools";
            // 
            // editDownloadScriptToolStripMenuItem
            // 
            this.editDownloadScriptToolStripMenuItem.Name = "editDownloadScriptToolStripMenuItem";
            this.editDownloadScriptToolStripMenuItem.Size = new Size(183, 22);
            this.editDownloadScriptToolStripMenuItem.Text = "Edit download script";
            this.editDownloadScriptToolStripMenuItem.Click += this.EditDownloadScriptToolStripMenuItemClick;
            // 
            // diagnosticsToolStripMenuItem
            // 
            this.diagnosticsToolStripMenuItem.Name = "diagnosticsToolStripMenuItem";
            this.diagnosticsToolStripMenuItem.Size = new Size(183, 22);
            this.diagnosticsToolStripMenuItem.Text = "Diagnostics";
            this.diagnosticsToolStripMenuItem.Click += this.diagnosticsToolStripMenuItem_Click;
            // 
            // rebootDSPCardsToolStripMenuItem
            // 
            this.rebootDSPCardsToolStripMenuItem.Name = "rebootDSPCardsToolStripMenuItem";
            this.rebootDSPCardsToolStripMenuItem.Size = new Size(183, 22);
            this.rebootDSPCardsToolStripMenuItem.Text = "Reboot DSP Cards";
            this.rebootDSPCardsToolStripMenuItem.Click += this.rebootDSPCardsToolStripMenuItem_Click;
            // 
            // editDefaultGatewayToolStripMenuItem
            // 
            this.editDefaultGatewayToolStripMenuItem.Name = "editDefaultGatewayToolStripMenuItem";
            this.editDefaultGatewayToolStripMenuItem.Size = new Size(183, 22);
            this.editDefaultGatewayToolStripMenuItem.Text = "Edit Default Gateway";
            this.editDefaultGatewayToolStripMenuItem.Click += this.editDefaultGatewayToolStripMenuItem_Click;
            // 
            // gatherLogsToolStripMenuItem
            // 
            this.gatherLogsToolStripMenuItem.Name = "gatherLogsToolStripMenuItem";
            this.gatherLogsToolStripMenuItem.Size = new Size(183, 22);
            this.gatherLogsToolStripMenuItem.Text = "Gather Logs";
            this.gatherLogsToolStripMenuItem.Click += this.gatherLogsToolStripMenuItem_Click;
            // 
            // noSSHToolStripMenuItem
            // 
            this.noSSHToolStripMenuItem.Checked = true;
            this.noSSHToolStripMenuItem.CheckOnClick = true;
            this.noSSHToolStripMenuItem.CheckState = CheckState.Checked;
            this.noSSHToolStripMenuItem.Name = "noSSHToolStripMenuItem";
            this.noSSHToolStripMenuItem.Size = new Size(183, 22);
            this.noSSHToolStripMenuItem.Text = "No SSH";
            // 
            // ignoreSBCRebootToolStripMenuItem
            // 
            this.ignoreSBCRebootToolStripMenuItem.CheckOnClick = true;
            this.ignoreSBCRebootToolStripMenuItem.Name = "ignoreSBCRebootToolStripMenuItem";
            this.ignoreSBCRebootToolStripMenuItem.Size = new Size(183, 22);
            this.ignoreSBCRebootToolStripMenuItem.Text = "Ignore SBC Reboot";
            // 
            // systemToolStripMenuItem
            // 
            this.systemToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.debugRoutersToolStripMenuItem,
            this.debugToolStripMenuItem1,
            this.localDebugToolStripMenuItem,
            this.debugDSPsToolStripMenuItem1,
            this.debugSBCsToolStripMenuItem1,
            this.debugPanelsToolStripMenuItem1,
            this.debugPanelGuardiansToolStripMenuItem,
            this.debugSwitchesToolStripMenuItem});
            this.systemToolStripMenuItem.Name = "systemToolStripMenuItem";
            this.systemToolStripMenuItem.Size = new Size(183, 22);
            this.systemToolStripMenuItem.Text = "System";
            // 
            // debugRoutersToolStripMenuItem
            // 
            this.debugRoutersToolStripMenuItem.Name = "debugRoutersToolStripMenuItem";
            this.debugRoutersToolStripMenuItem.Size = new Size(197, 22);
            this.debugRoutersToolStripMenuItem.Text = "Debug Routers";
            this.debugRoutersToolStripMenuItem.Click += this.debugRoutersToolStripMenuItem_Click;
            // 
            // debugToolStripMenuItem1
            // 
            this.debugToolStripMenuItem1.Name = "debugToolStripMenuItem1";
            this.debugToolStripMenuItem1.Size = new Size(197, 22);
            this.debugToolStripMenuItem1.Text = "Debug ";
            this.debugToolStripMenuItem1.Click += this.debugToolStripMenuItem1_Click;
            // 
            // localDebugToolStripMenuItem
            // 
            this.localDebugToolStripMenuItem.Name = "localDebugToolStripMenuItem";
            this.localDebugToolStripMenuItem.Size = new Size(197, 22);
            this.localDebugToolStripMenuItem.Text = "Local Debug";
            this.localDebugToolStripMenuItem.Click += this.localDebugToolStripMenuItem_Click;
            // 
            // debugDSPsToolStripMenuItem1
            // 
            this.debugDSPsToolStripMenuItem1.Name = "debugDSPsToolStripMenuItem1";
            this.debugDSPsToolStripMenuItem1.Size = new Size(197, 22);
            this.debugDSPsToolStripMenuItem1.Text = "Debug DSPs";
            this.debugDSPsToolStripMenuItem1.Click += this.debugDSPsToolStripMenuItem1_Click;
            // 
            // debugSBCsToolStripMenuItem1
            // 
            this.debugSBCsToolStripMenuItem1.Name = "debugSBCsToolStripMenuItem1";
            this.debugSBCsToolStripMenuItem1.Size = new Size(197, 22);
            this.debugSBCsToolStripMenuItem1.Text = "Debug SBCs";
            this.debugSBCsToolStripMenuItem1.Click += this.debugSBCsToolStripMenuItem1_Click;
            // 
            // debugPanelsToolStripMenuItem1
            // 
            this.debugPanelsToolStripMenuItem1.Name = "debugPanelsToolStripMenuItem1";
            this.debugPanelsToolStripMenuItem1.Size = new Size(197, 22);
            this.debugPanelsToolStripMenuItem1.Text = "Debug Panel NIOSs";
            this.debugPanelsToolStripMenuItem1.Click += this.debugPanelsToolStripMenuItem1_Click;
            // 
            // debugPanelGuardiansToolStripMenuItem
            // 
            this.debugPanelGuardiansToolStripMenuItem.Name = "debugPanelGuardiansToolStripMenuItem";
            this.debugPanelGuardiansToolStripMenuItem.Size = new Size(197, 22);
            this.debugPanelGuardiansToolStripMenuItem.Text = "Debug Panel Guardians";
            this.debugPanelGuardiansToolStripMenuItem.Click += this.debugPanelGuardiansToolStripMenuItem_Click;
            // 
            // debugSwitchesToolStripMenuItem
            // 
            this.debugSwitchesToolStripMenuItem.Name = "debugSwitchesToolStripMenuItem";
            this.debugSwitchesToolStripMenuItem.Size = new Size(197, 22);
            this.debugSwitchesToolStripMenuItem.Text = "Debug Switches";
            this.debugSwitchesToolStripMenuItem.Click += this.debugSwitchesToolStripMenuItem_Click;
            // 
            // useAdapterToolStripMenuItem
            // 
            this.useAdapterToolStripMenuItem.Name = "useAdapterToolStripMenuItem";
            this.useAdapterToolStripMenuItem.Size = new Size(183, 22);
            this.useAdapterToolStripMenuItem.Text = "Use Adapter";
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(116, 22);
            this.aboutToolStripMenuItem.Text = "&About...";
            this.aboutToolStripMenuItem.Click += this.AboutToolStripMenuItemClick;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new ToolStripItem[] {
            this.statusLabel, this.monitorStatusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 441);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new Size(1260, 22);
            this.statusStrip.TabIndex = 6;
            this.statusStrip.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(1232, 17);
            this.statusLabel.Spring = true;
            this.statusLabel.Text = "Ready...";
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // monitorStatusLabel
            // 
            this.monitorStatusLabel.Name = "monitorStatusLabel";
            this.monitorStatusLabel.Size = new Size(13, 17);
            this.monitorStatusLabel.Text = "..";
            // 
            // balloonToolTip
            // 
            this.balloonToolTip.IsBalloon = true;
            // 
            // balloonToolTipTimer
            // 
            this.balloonToolTipTimer.Interval = 5000;
            this.balloonToolTipTimer.Tick += this.OnToolTipHideTick;
            // 
            // directoryStatusStrip
            // 
            this.directoryStatusStrip.Items.AddRange(new ToolStripItem[] {
            this.directoryStatusLabel,
            this.currentCodeDirStatusLabel});
            this.directoryStatusStrip.Location = new System.Drawing.Point(0, 463);
            this.directoryStatusStrip.Name = "directoryStatusStrip";
            this.directoryStatusStrip.Size = new Size(1260, 22);
            this.directoryStatusStrip.TabIndex = 8;
            this.directoryStatusStrip.Text = "Using Release Directory.....Chips";
            // 
            // directoryStatusLabel
            // 
            this.directoryStatusLabel.Name = "directoryStatusLabel";
            this.directoryStatusLabel.Size = new Size(0, 17);
            // 
            // currentCodeDirStatusLabel
            // 
            this.currentCodeDirStatusLabel.BackColor = SystemColors.ControlText;
            this.currentCodeDirStatusLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.currentCodeDirStatusLabel.ForeColor = SystemColors.ActiveCaptionText;
            this.currentCodeDirStatusLabel.Name = "currentCodeDirStatusLabel";
            this.currentCodeDirStatusLabel.Size = new Size(1245, 17);
            this.currentCodeDirStatusLabel.Spring = true;
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new Size(6, 39);
            // 
            // toolStrip
            // 
            this.toolStrip.ImageScalingSize = new Size(32, 32);
            this.toolStrip.Items.AddRange(new ToolStripItem[] {
            this.systemViewToolStripButton,
            this.refreshToolButton,
            this.applyToolButton,
            this.multipleSelectToolStripButton,
            this.selectLatestToolStripButton,
            this.selectdifferentToolStripButton,
            this.toolStripSeparator,
            this.updateConsoleToolStripButton,
            this.updateHydraNetworkToolStripButton});
            this.toolStrip.Location = new System.Drawing.Point(0, 24);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new Size(1260, 39);
            this.toolStrip.TabIndex = 5;
            this.toolStrip.Text = "toolStrip1";
            // 
            // systemViewToolStripButton
            // 
            this.systemViewToolStripButton.Image = (Image)resources.GetObject("systemViewToolStripButton.Image");
            this.systemViewToolStripButton.ImageTransparentColor = Color.Magenta;
            this.systemViewToolStripButton.Name = "systemViewToolStripButton";
            this.systemViewToolStripButton.Size = new Size(108, 36);
            this.systemViewToolStripButton.Text = "System view";
            this.systemViewToolStripButton.Click += this.systemViewToolStripButtonClick;
            // 
            // refreshToolButton
            // 
            this.refreshToolButton.Image = (Image)resources.GetObject("refreshToolButton.Image");
            this.refreshToolButton.ImageTransparentColor = Color.Magenta;
            this.refreshToolButton.Name = "refreshToolButton";
            this.refreshToolButton.Size = new Size(82, 36);
            this.refreshToolButton.Text = "Refresh";
            this.refreshToolButton.ToolTipText = "Refresh";
            this.refreshToolButton.Click += this.RefreshButtonClick;
            // 
            // applyToolButton
            // 
            this.applyToolButton.Image = (Image)resources.GetObject("applyToolButton.Image");
            this.applyToolButton.ImageTransparentColor = Color.Magenta;
            this.applyToolButton.Name = "applyToolButton";
            this.applyToolButton.Size = new Size(97, 36);
            this.applyToolButton.Text = "Download";
            this.applyToolButton.ToolTipText = "Download";
            this.applyToolButton.Click += this.ApplyClick;
            // 
            // multipleSelectToolStripButton
            // 
            this.multipleSelectToolStripButton.Image = (Image)resources.GetObject("multipleSelectToolStripButton.Image");
            this.multipleSelectToolStripButton.ImageTransparentColor = Color.Magenta;
            this.multipleSelectToolStripButton.Name = "multipleSelectToolStripButton";
            this.multipleSelectToolStripButton.Size = new Size(121, 36);
            this.multipleSelectToolStripButton.Text = "Select multiple";
            this.multipleSelectToolStripButton.Click += this.MultipleDevicesButtonClick;
            // 
            // selectLatestToolStripButton
            // 
            this.selectLatestToolStripButton.Image = (Image)resources.GetObject("selectLatestToolStripButton.Image");
            this.selectLatestToolStripButton.ImageTransparentColor = Color.Magenta;
            this.selectLatestToolStripButton.Name = "selectLatestToolStripButton";
            this.selectLatestToolStripButton.Size = new Size(184, 36);
            this.selectLatestToolStripButton.Text = "Select Newer Than Current";
            this.selectLatestToolStripButton.Click += this.SelectLatestToolStripButtonClick;
            // 
            // selectdifferentToolStripButton
            // 
            this.selectdifferentToolStripButton.Image = (Image)resources.GetObject("selectdifferentToolStripButton.Image");
            this.selectdifferentToolStripButton.ImageTransparentColor = Color.Magenta;
            this.selectdifferentToolStripButton.Name = "selectdifferentToolStripButton";
            this.selectdifferentToolStripButton.Size = new Size(181, 36);
            this.selectdifferentToolStripButton.Text = "Select Latest From Version";
            this.selectdifferentToolStripButton.Click += this.selectdifferentToolStripButton_Click;
            // 
            // updateConsoleToolStripButton
            // 
            this.updateConsoleToolStripButton.Checked = true;
            this.updateConsoleToolStripButton.CheckState = CheckState.Checked;
            this.updateConsoleToolStripButton.Image = (Image)resources.GetObject("updateConsoleToolStripButton.Image");
            this.updateConsoleToolStripButton.ImageTransparentColor = Color.Magenta;
            this.updateConsoleToolStripButton.Name = "updateConsoleToolStripButton";
            this.updateConsoleToolStripButton.Size = new Size(127, 36);
            this.updateConsoleToolStripButton.Text = "Update Console";
            this.updateConsoleToolStripButton.Click += this.updateConsoleToolStripButton_Click;
            // 
            // updateHydraNetworkToolStripButton
            // 
            this.updateHydraNetworkToolStripButton.Image = (Image)resources.GetObject("updateHydraNetworkToolStripButton.Image");
            this.updateHydraNetworkToolStripButton.ImageTransparentColor = Color.Magenta;
            this.updateHydraNetworkToolStripButton.Name = "updateHydraNetworkToolStripButton";
            this.updateHydraNetworkToolStripButton.Size = new Size(164, 36);
            this.updateHydraNetworkToolStripButton.Text = "Update Hydra Network";
            this.updateHydraNetworkToolStripButton.Click += this.updateHydraNetworkToolStripButton_Click;
            // 
            // searchBox
            // 
            this.searchBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.searchBox.BackColor = SystemColors.Window;
            this.searchBox.BorderStyle = BorderStyle.FixedSingle;
            this.searchBox.Enabled = false;
            this.searchBox.Location = new System.Drawing.Point(1094, 30);
            this.searchBox.Name = "searchBox";
            this.searchBox.SearchText = "";
            this.searchBox.Size = new Size(154, 20);
            this.searchBox.TabIndex = 7;
            this.searchBox.SearchPressed += new System.EventHandler<System.EventArgs>(this.SearchBoxSearchPressed);
            // 
            // deviceList
            // 
            this.deviceList.Activation = ItemActivation.OneClick;
            this.deviceList.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.deviceList.BackColor = SystemColors.Window;
            this.deviceList.Columns.AddRange(new ColumnHeader[] {
            this.hardwareHeader,
            this.typeHeader,
            this.addressHeader,
            this.nameHeader,
            this.versionHeader,
            this.detailsHeader});
            this.deviceList.ContextMenuStrip = this.applicationContextMenu;
            this.deviceList.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.deviceList.FullRowSelect = true;
            listViewGroup1.Header = "ConfigPC";
            listViewGroup1.Name = "listViewGroup1";
            listViewGroup2.Header = "Switch";
            listViewGroup2.Name = "listViewGroup2";
            listViewGroup3.Header = "Wild Assign Panel";
            listViewGroup3.Name = "listViewGroup3";
            listViewGroup4.Header = "SBC";
            listViewGroup4.Name = "listViewGroup4";
            listViewGroup5.Header = "Unknown";
            listViewGroup5.Name = "listViewGroup5";
            this.deviceList.Groups.AddRange(new ListViewGroup[] {
            listViewGroup1,
            listViewGroup2,
            listViewGroup3,
            listViewGroup4,
            listViewGroup5});
            this.deviceList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.deviceList.HideSelection = false;
            listViewItem1.Checked = true;
            listViewItem1.IndentCount = 1;
            listViewItem1.StateImageIndex = 1;
            listViewItem2.IndentCount = 1;
            listViewItem2.StateImageIndex = 0;
            listViewItem3.Checked = true;
            listViewItem3.IndentCount = 1;
            listViewItem3.StateImageIndex = 1;
            listViewItem4.IndentCount = 2;
            listViewItem4.StateImageIndex = 0;
            listViewItem5.IndentCount = 2;
            listViewItem5.StateImageIndex = 0;
            listViewItem6.IndentCount = 1;
            listViewItem6.StateImageIndex = 0;
            listViewItem7.IndentCount = 1;
            listViewItem7.StateImageIndex = 0;
            listViewItem8.Checked = true;
            listViewItem8.IndentCount = 1;
            listViewItem8.StateImageIndex = 1;
            this.deviceList.Items.AddRange(new ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4,
            listViewItem5,
            listViewItem6,
            listViewItem7,
            listViewItem8});
            this.deviceList.Location = new System.Drawing.Point(0, 66);
            this.deviceList.MultiSelect = false;
            this.deviceList.Name = "deviceList";
            this.deviceList.OwnerDraw = true;
            this.deviceList.ShowGroups = false;
            this.deviceList.ShowItemToolTips = true;
            this.deviceList.Size = new Size(1260, 372);
            this.deviceList.SmallImageList = this.imageList;
            this.deviceList.TabIndex = 2;
            this.deviceList.UseCompatibleStateImageBehavior = false;
            this.deviceList.View = View.Details;
            this.deviceList.DrawSubItem += this.DeviceListDrawSubItem;
            this.deviceList.ItemMouseHover += this.DeviceListItemMouseHover;
            // 
            // hardwareHeader
            // 
            this.hardwareHeader.Text = "Hardware";
            this.hardwareHeader.Width = 139;
            // 
            // typeHeader
            // 
            this.typeHeader.Text = "Type";
            this.typeHeader.Width = 91;
            // 
            // addressHeader
            // 
            this.addressHeader.Text = "Address";
            this.addressHeader.Width = 134;
            // 
            // nameHeader
            // 
            this.nameHeader.Text = "Name";
            this.nameHeader.Width = 222;
            // 
            // versionHeader
            // 
            this.versionHeader.Text = "Version";
            this.versionHeader.Width = 120;
            // 
            // detailsHeader
            // 
            this.detailsHeader.Text = "Details";
            this.detailsHeader.Width = 550;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1260, 485);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.searchBox);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.deviceList);
            this.Controls.Add(this.directoryStatusStrip);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MainMenuStrip = this.menuStrip;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Program Updater - Draberia";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.Form1Load);
            this.Shown += this.Form1Shown;
            this.ClientSizeChanged += new System.EventHandler(this.Form1ClientSizeChanged);
            this.applicationContextMenu.ResumeLayout(false);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.directoryStatusStrip.ResumeLayout(false);
            this.directoryStatusStrip.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private ToolTip toolTips;
        private ContextMenuStrip applicationContextMenu;
        private ToolStripMenuItem addApplicationContextMenuItem;
        private ToolStripMenuItem updateApplicationContextMenuItem;
        private ToolStripMenuItem ignoreUpdateToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem refreshContextMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem rebootContextMenuItem;
        private ToolStripMenuItem showRouteInfoToolStripMenuItem;
        private ToolStripMenuItem puttyToolStripMenuItem;
        private ImageList imageList;
        private Button browseButton;
        private MenuStrip menuStrip;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openReleaseToolStripMenuItem;
        private ToolStripMenuItem setPuttyLocationToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem editDownloadScriptToolStripMenuItem;
        private ToolStripMenuItem diagnosticsToolStripMenuItem;
        private ToolStripMenuItem rebootDSPCardsToolStripMenuItem;
        private ToolStripMenuItem editDefaultGatewayToolStripMenuItem;
        private ToolStripMenuItem gatherLogsToolStripMenuItem;
        private ToolStripMenuItem noSSHToolStripMenuItem;
        private ToolStripMenuItem ignoreSBCRebootToolStripMenuItem;
        private ToolStripMenuItem systemToolStripMenuItem;
        private ToolStripMenuItem debugRoutersToolStripMenuItem;
        private ToolStripMenuItem debugToolStripMenuItem1;
        private ToolStripMenuItem localDebugToolStripMenuItem;
        private ToolStripMenuItem debugDSPsToolStripMenuItem1;
        private ToolStripMenuItem debugSBCsToolStripMenuItem1;
        private ToolStripMenuItem debugPanelsToolStripMenuItem1;
        private ToolStripMenuItem debugPanelGuardiansToolStripMenuItem;
        private ToolStripMenuItem debugSwitchesToolStripMenuItem;
        private ToolStripMenuItem useAdapterToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;
        private ToolStripStatusLabel monitorStatusLabel;
        private ToolTip balloonToolTip;
        private System.Windows.Forms.Timer balloonToolTipTimer;
        private StatusStrip directoryStatusStrip;
        private ToolStripStatusLabel directoryStatusLabel;
        private ToolStripStatusLabel currentCodeDirStatusLabel;
        private ToolStripSeparator toolStripSeparator;
        private ToolStrip toolStrip;
        private ToolStripButton systemViewToolStripButton;
        private ToolStripButton refreshToolButton;
        private ToolStripButton applyToolButton;
        private ToolStripButton multipleSelectToolStripButton;
        private ToolStripButton selectLatestToolStripButton;
        private ToolStripButton selectdifferentToolStripButton;
        private ToolStripButton updateConsoleToolStripButton;
        private ToolStripButton updateHydraNetworkToolStripButton;
        private SearchBox searchBox;
        private ListView2 deviceList;
        private ColumnHeader hardwareHeader;
        private ColumnHeader typeHeader;
        private ColumnHeader addressHeader;
        private ColumnHeader nameHeader;
        private ColumnHeader versionHeader;
        private ColumnHeader detailsHeader;
    }
}
