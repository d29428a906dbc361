namespace Draberia.ProgramUpdater
{
    partial class ApplicationForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label hardwareLabel;
        private System.Windows.Forms.ListBox hardwareList;
        private System.Windows.Forms.Label deviceLabel;
        private System.Windows.Forms.ListBox deviceList;
        private System.Windows.Forms.Label applicationLabel;
        private System.Windows.Forms.ListBox applicationList;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.ListBox versionList;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.hardwareLabel = new System.Windows.Forms.Label();
            this.hardwareList = new System.Windows.Forms.ListBox();
            this.deviceLabel = new System.Windows.Forms.Label();
            this.deviceList = new System.Windows.Forms.ListBox();
            this.applicationLabel = new System.Windows.Forms.Label();
            this.applicationList = new System.Windows.Forms.ListBox();
            this.versionLabel = new System.Windows.Forms.Label();
            this.versionList = new System.Windows.Forms.ListBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // hardwareLabel
            // 
            this.hardwareLabel.Location = new System.Drawing.Point(12, 9);
            this.hardwareLabel.Name = "hardwareLabel";
            this.hardwareLabel.Size = new System.Drawing.Size(150, 18);
            this.hardwareLabel.TabIndex = 0;
            this.hardwareLabel.Text = "Hardware";
            // 
            // hardwareList
            // 
            this.hardwareList.IntegralHeight = false;
            this.hardwareList.Location = new System.Drawing.Point(12, 30);
            this.hardwareList.Name = "hardwareList";
            this.hardwareList.Size = new System.Drawing.Size(150, 220);
            this.hardwareList.TabIndex = 1;
            this.hardwareList.SelectedIndexChanged += new System.EventHandler(this.hardwareList_SelectedIndexChanged);
            // 
            // deviceLabel
            // 
            this.deviceLabel.Location = new System.Drawing.Point(168, 9);
            this.deviceLabel.Name = "deviceLabel";
            this.deviceLabel.Size = new System.Drawing.Size(150, 18);
            this.deviceLabel.TabIndex = 2;
            this.deviceLabel.Text = "Device Type";
            // 
            // deviceList
            // 
            this.deviceList.IntegralHeight = false;
            this.deviceList.Location = new System.Drawing.Point(168, 30);
            this.deviceList.Name = "deviceList";
            this.deviceList.Size = new System.Drawing.Size(150, 220);
            this.deviceList.TabIndex = 3;
            this.deviceList.SelectedIndexChanged += new System.EventHandler(this.deviceList_SelectedIndexChanged);
            // 
            // applicationLabel
            // 
            this.applicationLabel.Location = new System.Drawing.Point(324, 9);
            this.applicationLabel.Name = "applicationLabel";
            this.applicationLabel.Size = new System.Drawing.Size(150, 18);
            this.applicationLabel.TabIndex = 4;
            this.applicationLabel.Text = "Application";
            // 
            // applicationList
            // 
            this.applicationList.IntegralHeight = false;
            this.applicationList.Location = new System.Drawing.Point(324, 30);
            this.applicationList.Name = "applicationList";
            this.applicationList.Size = new System.Drawing.Size(150, 220);
            this.applicationList.TabIndex = 5;
            this.applicationList.SelectedIndexChanged += new System.EventHandler(this.applicationList_SelectedIndexChanged);
            // 
            // versionLabel
            // 
            this.versionLabel.Location = new System.Drawing.Point(480, 9);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(150, 18);
            this.versionLabel.TabIndex = 6;
            this.versionLabel.Text = "Version";
            // 
            // versionList
            // 
            this.versionList.IntegralHeight = false;
            this.versionList.Location = new System.Drawing.Point(480, 30);
            this.versionList.Name = "versionList";
            this.versionList.Size = new System.Drawing.Size(150, 220);
            this.versionList.TabIndex = 7;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(474, 262);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 8;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(555, 262);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 25);
            this.cancelButton.TabIndex = 9;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // ApplicationForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(642, 299);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.versionList);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.applicationList);
            this.Controls.Add(this.applicationLabel);
            this.Controls.Add(this.deviceList);
            this.Controls.Add(this.deviceLabel);
            this.Controls.Add(this.hardwareList);
            this.Controls.Add(this.hardwareLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApplicationForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Application";
            this.Load += new System.EventHandler(this.ApplicationForm_Load);
            this.ResumeLayout(false);
        }
    }
}
