namespace Draberia.ProgramUpdater
{
    partial class DefaultGateway
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label currentGatewayLabel;
        private System.Windows.Forms.TextBox currentGatewayTextBox;
        private System.Windows.Forms.Label proposedGatewayLabel;
        private System.Windows.Forms.TextBox proposedGatewayTextBox;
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
            this.currentGatewayLabel = new System.Windows.Forms.Label();
            this.currentGatewayTextBox = new System.Windows.Forms.TextBox();
            this.proposedGatewayLabel = new System.Windows.Forms.Label();
            this.proposedGatewayTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // currentGatewayLabel
            // 
            this.currentGatewayLabel.Location = new System.Drawing.Point(12, 15);
            this.currentGatewayLabel.Name = "currentGatewayLabel";
            this.currentGatewayLabel.Size = new System.Drawing.Size(110, 20);
            this.currentGatewayLabel.TabIndex = 0;
            this.currentGatewayLabel.Text = "Current Gateway";
            // 
            // currentGatewayTextBox
            // 
            this.currentGatewayTextBox.Location = new System.Drawing.Point(128, 12);
            this.currentGatewayTextBox.Name = "currentGatewayTextBox";
            this.currentGatewayTextBox.ReadOnly = true;
            this.currentGatewayTextBox.Size = new System.Drawing.Size(140, 20);
            this.currentGatewayTextBox.TabIndex = 1;
            this.currentGatewayTextBox.TabStop = false;
            // 
            // proposedGatewayLabel
            // 
            this.proposedGatewayLabel.Location = new System.Drawing.Point(12, 44);
            this.proposedGatewayLabel.Name = "proposedGatewayLabel";
            this.proposedGatewayLabel.Size = new System.Drawing.Size(110, 20);
            this.proposedGatewayLabel.TabIndex = 2;
            this.proposedGatewayLabel.Text = "New Gateway";
            // 
            // proposedGatewayTextBox
            // 
            this.proposedGatewayTextBox.Location = new System.Drawing.Point(128, 41);
            this.proposedGatewayTextBox.Name = "proposedGatewayTextBox";
            this.proposedGatewayTextBox.Size = new System.Drawing.Size(140, 20);
            this.proposedGatewayTextBox.TabIndex = 3;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.okButton.Location = new System.Drawing.Point(112, 76);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(193, 76);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 25);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // DefaultGateway
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(280, 113);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.proposedGatewayTextBox);
            this.Controls.Add(this.proposedGatewayLabel);
            this.Controls.Add(this.currentGatewayTextBox);
            this.Controls.Add(this.currentGatewayLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DefaultGateway";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Default Gateway";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
