namespace Draberia.ProgramUpdater.Diagnostics
{
    public partial class DiagnosticsForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.setArpButton = new System.Windows.Forms.Button();
            this.ipAddressTextBox = new System.Windows.Forms.TextBox();
            this.macAddressTextBox = new System.Windows.Forms.MaskedTextBox();
            this.targetIpAddressTextBox = new System.Windows.Forms.TextBox();
            this.goButton = new System.Windows.Forms.Button();
            this.pbDspGoOverrideOn = new System.Windows.Forms.Button();
            this.pbDspGoOverrideOff = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.button1 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.retry = new System.Windows.Forms.NumericUpDown();
            this.connecttimeout = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tftpholdoff = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.OldMACBox = new System.Windows.Forms.GroupBox();
            this.ClearAllButton = new System.Windows.Forms.Button();
            this.SetAllButton = new System.Windows.Forms.Button();
            this.Expansion2_OldMAC = new System.Windows.Forms.CheckBox();
            this.Expansion1_OldMAC = new System.Windows.Forms.CheckBox();
            this.Router2_OldMAC = new System.Windows.Forms.CheckBox();
            this.Router1_OldMAC = new System.Windows.Forms.CheckBox();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Button closeButton = new System.Windows.Forms.Button();
            System.Windows.Forms.GroupBox groupBox1 = new System.Windows.Forms.GroupBox();
            groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.retry)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.connecttimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tftpholdoff)).BeginInit();
            this.OldMACBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(88, 24);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(38, 13);
            label1.TabIndex = 3;
            label1.Text = "Target";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(103, 50);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(23, 13);
            label2.TabIndex = 3;
            label2.Text = "Arp";
            // 
            // closeButton
            // 
            closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            closeButton.Location = new System.Drawing.Point(291, 428);
            closeButton.Name = "closeButton";
            closeButton.Size = new System.Drawing.Size(75, 23);
            closeButton.TabIndex = 2;
            closeButton.Text = "Close";
            closeButton.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(this.setArpButton);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(this.ipAddressTextBox);
            groupBox1.Controls.Add(this.macAddressTextBox);
            groupBox1.Controls.Add(this.targetIpAddressTextBox);
            groupBox1.Location = new System.Drawing.Point(12, 41);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(351, 81);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            // 
            // setArpButton
            // 
            this.setArpButton.Location = new System.Drawing.Point(6, 19);
            this.setArpButton.Name = "setArpButton";
            this.setArpButton.Size = new System.Drawing.Size(75, 23);
            this.setArpButton.TabIndex = 0;
            this.setArpButton.Text = "Set ARP";
            this.setArpButton.UseVisualStyleBackColor = true;
            this.setArpButton.Click += new System.EventHandler(this.SetArpButtonClick);
            // 
            // ipAddressTextBox
            // 
            this.ipAddressTextBox.Location = new System.Drawing.Point(132, 47);
            this.ipAddressTextBox.Name = "ipAddressTextBox";
            this.ipAddressTextBox.Size = new System.Drawing.Size(100, 20);
            this.ipAddressTextBox.TabIndex = 2;
            this.ipAddressTextBox.Text = "192.168.0.1";
            this.ipAddressTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.IPAddressTextBoxValidating);
            // 
            // macAddressTextBox
            // 
            this.macAddressTextBox.AsciiOnly = true;
            this.macAddressTextBox.BeepOnError = true;
            this.macAddressTextBox.Location = new System.Drawing.Point(238, 47);
            this.macAddressTextBox.Mask = "AA:AA:AA:AA:AA:AA";
            this.macAddressTextBox.Name = "macAddressTextBox";
            this.macAddressTextBox.Size = new System.Drawing.Size(100, 20);
            this.macAddressTextBox.TabIndex = 3;
            this.macAddressTextBox.Text = "000000000000";
            // 
            // targetIpAddressTextBox
            // 
            this.targetIpAddressTextBox.Location = new System.Drawing.Point(132, 21);
            this.targetIpAddressTextBox.Name = "targetIpAddressTextBox";
            this.targetIpAddressTextBox.Size = new System.Drawing.Size(100, 20);
            this.targetIpAddressTextBox.TabIndex = 1;
            this.targetIpAddressTextBox.Text = "192.168.0.1";
            // 
            // goButton
            // 
            this.goButton.Location = new System.Drawing.Point(18, 12);
            this.goButton.Name = "goButton";
            this.goButton.Size = new System.Drawing.Size(75, 23);
            this.goButton.TabIndex = 0;
            this.goButton.Text = "GO !";
            this.goButton.UseVisualStyleBackColor = true;
            this.goButton.Click += new System.EventHandler(this.GoButtonClick);
            // 
            // pbDspGoOverrideOn
            // 
            this.pbDspGoOverrideOn.Location = new System.Drawing.Point(6, 29);
            this.pbDspGoOverrideOn.Name = "pbDspGoOverrideOn";
            this.pbDspGoOverrideOn.Size = new System.Drawing.Size(116, 28);
            this.pbDspGoOverrideOn.TabIndex = 3;
            this.pbDspGoOverrideOn.Text = "Dsp Go Override On";
            this.pbDspGoOverrideOn.UseVisualStyleBackColor = true;
            this.pbDspGoOverrideOn.Click += new System.EventHandler(this.pbDspGoOverrideOn_Click);
            // 
            // pbDspGoOverrideOff
            // 
            this.pbDspGoOverrideOff.Location = new System.Drawing.Point(132, 29);
            this.pbDspGoOverrideOff.Name = "pbDspGoOverrideOff";
            this.pbDspGoOverrideOff.Size = new System.Drawing.Size(116, 28);
            this.pbDspGoOverrideOff.TabIndex = 4;
            this.pbDspGoOverrideOff.Text = "Dsp Go Override Off";
            this.pbDspGoOverrideOff.UseVisualStyleBackColor = true;
            this.pbDspGoOverrideOff.Click += new System.EventHandler(this.pbDspGoOverrideOff_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.pbDspGoOverrideOff);
            this.groupBox2.Controls.Add(this.pbDspGoOverrideOn);
            this.groupBox2.Location = new System.Drawing.Point(12, 136);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(350, 77);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Dsp Go Message Override Options";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(144, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "PANEL GO !";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(19, 351);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(137, 20);
            this.textBox1.TabIndex = 7;
            // 
            // retry
            // 
            this.retry.Location = new System.Drawing.Point(19, 377);
            this.retry.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.retry.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.retry.Name = "retry";
            this.retry.Size = new System.Drawing.Size(37, 20);
            this.retry.TabIndex = 8;
            this.retry.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // connecttimeout
            // 
            this.connecttimeout.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.connecttimeout.Location = new System.Drawing.Point(19, 403);
            this.connecttimeout.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.connecttimeout.Minimum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.connecttimeout.Name = "connecttimeout";
            this.connecttimeout.Size = new System.Drawing.Size(59, 20);
            this.connecttimeout.TabIndex = 9;
            this.connecttimeout.Value = new decimal(new int[] {
            4000,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(62, 379);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(32, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Retry";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(84, 405);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(45, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Timeout";
            // 
            // tftpholdoff
            // 
            this.tftpholdoff.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.tftpholdoff.Location = new System.Drawing.Point(19, 431);
            this.tftpholdoff.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.tftpholdoff.Minimum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.tftpholdoff.Name = "tftpholdoff";
            this.tftpholdoff.Size = new System.Drawing.Size(59, 20);
            this.tftpholdoff.TabIndex = 12;
            this.tftpholdoff.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(84, 433);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(139, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "Time between tftp connects";
            // 
            // OldMACBox
            // 
            this.OldMACBox.Controls.Add(this.ClearAllButton);
            this.OldMACBox.Controls.Add(this.SetAllButton);
            this.OldMACBox.Controls.Add(this.Expansion2_OldMAC);
            this.OldMACBox.Controls.Add(this.Expansion1_OldMAC);
            this.OldMACBox.Controls.Add(this.Router2_OldMAC);
            this.OldMACBox.Controls.Add(this.Router1_OldMAC);
            this.OldMACBox.Location = new System.Drawing.Point(13, 234);
            this.OldMACBox.Name = "OldMACBox";
            this.OldMACBox.Size = new System.Drawing.Size(350, 92);
            this.OldMACBox.TabIndex = 14;
            this.OldMACBox.TabStop = false;
            this.OldMACBox.Text = "Use Old MAC for Routers";
            this.OldMACBox.Visible = false;
            // 
            // ClearAllButton
            // 
            this.ClearAllButton.Location = new System.Drawing.Point(253, 52);
            this.ClearAllButton.Name = "ClearAllButton";
            this.ClearAllButton.Size = new System.Drawing.Size(75, 23);
            this.ClearAllButton.TabIndex = 5;
            this.ClearAllButton.Text = "Clear All";
            this.ClearAllButton.UseVisualStyleBackColor = true;
            this.ClearAllButton.Click += new System.EventHandler(this.ClearAllButton_Click);
            // 
            // SetAllButton
            // 
            this.SetAllButton.Location = new System.Drawing.Point(253, 23);
            this.SetAllButton.Name = "SetAllButton";
            this.SetAllButton.Size = new System.Drawing.Size(75, 23);
            this.SetAllButton.TabIndex = 4;
            this.SetAllButton.Text = "Set All";
            this.SetAllButton.UseVisualStyleBackColor = true;
            this.SetAllButton.Click += new System.EventHandler(this.SetAllButton_Click);
            // 
            // Expansion2_OldMAC
            // 
            this.Expansion2_OldMAC.AutoSize = true;
            this.Expansion2_OldMAC.Location = new System.Drawing.Point(132, 50);
            this.Expansion2_OldMAC.Name = "Expansion2_OldMAC";
            this.Expansion2_OldMAC.Size = new System.Drawing.Size(84, 17);
            this.Expansion2_OldMAC.TabIndex = 3;
            this.Expansion2_OldMAC.Text = "Expansion 2";
            this.Expansion2_OldMAC.UseVisualStyleBackColor = true;
            this.Expansion2_OldMAC.Click += new System.EventHandler(this.Expansion2_OldMAC_Click);
            // 
            // Expansion1_OldMAC
            // 
            this.Expansion1_OldMAC.AutoSize = true;
            this.Expansion1_OldMAC.Location = new System.Drawing.Point(132, 27);
            this.Expansion1_OldMAC.Name = "Expansion1_OldMAC";
            this.Expansion1_OldMAC.Size = new System.Drawing.Size(84, 17);
            this.Expansion1_OldMAC.TabIndex = 2;
            this.Expansion1_OldMAC.Text = "Expansion 1";
            this.Expansion1_OldMAC.UseVisualStyleBackColor = true;
            this.Expansion1_OldMAC.Click += new System.EventHandler(this.Expansion1_OldMAC_Click);
            // 
            // Router2_OldMAC
            // 
            this.Router2_OldMAC.AutoSize = true;
            this.Router2_OldMAC.Location = new System.Drawing.Point(6, 50);
            this.Router2_OldMAC.Name = "Router2_OldMAC";
            this.Router2_OldMAC.Size = new System.Drawing.Size(67, 17);
            this.Router2_OldMAC.TabIndex = 1;
            this.Router2_OldMAC.Text = "Router 2";
            this.Router2_OldMAC.UseVisualStyleBackColor = true;
            this.Router2_OldMAC.Click += new System.EventHandler(this.Router2_OldMAC_Click);
            // 
            // Router1_OldMAC
            // 
            this.Router1_OldMAC.AutoSize = true;
            this.Router1_OldMAC.Location = new System.Drawing.Point(6, 27);
            this.Router1_OldMAC.Name = "Router1_OldMAC";
            this.Router1_OldMAC.Size = new System.Drawing.Size(67, 17);
            this.Router1_OldMAC.TabIndex = 0;
            this.Router1_OldMAC.Text = "Router 1";
            this.Router1_OldMAC.UseVisualStyleBackColor = true;
            this.Router1_OldMAC.Click += new System.EventHandler(this.Router1_OldMAC_Click);
            // 
            // DiagnosticsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = closeButton;
            this.ClientSize = new System.Drawing.Size(383, 483);
            this.Controls.Add(this.OldMACBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tftpholdoff);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.connecttimeout);
            this.Controls.Add(this.retry);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(closeButton);
            this.Controls.Add(this.goButton);
            this.Controls.Add(groupBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DiagnosticsForm";
            this.ShowInTaskbar = false;
            this.Text = "DiagnosticsForm";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.retry)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.connecttimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tftpholdoff)).EndInit();
            this.OldMACBox.ResumeLayout(false);
            this.OldMACBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button goButton;
        private System.Windows.Forms.Button setArpButton;
        private System.Windows.Forms.TextBox ipAddressTextBox;
        private System.Windows.Forms.MaskedTextBox macAddressTextBox;
        private System.Windows.Forms.TextBox targetIpAddressTextBox;
        private System.Windows.Forms.Button pbDspGoOverrideOn;
        private System.Windows.Forms.Button pbDspGoOverrideOff;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.NumericUpDown retry;
        private System.Windows.Forms.NumericUpDown connecttimeout;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown tftpholdoff;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox OldMACBox;
        private System.Windows.Forms.CheckBox Expansion2_OldMAC;
        private System.Windows.Forms.CheckBox Expansion1_OldMAC;
        private System.Windows.Forms.CheckBox Router2_OldMAC;
        private System.Windows.Forms.CheckBox Router1_OldMAC;
        private System.Windows.Forms.Button ClearAllButton;
        private System.Windows.Forms.Button SetAllButton;

    }
}
