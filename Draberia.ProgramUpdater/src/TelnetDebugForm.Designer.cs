namespace Draberia.ProgramUpdater
{
    partial class TelnetDebugForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RichTextBox DebugOut;
        private System.Windows.Forms.Button pbClear;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TelnetDebugForm));
            this.DebugOut = new System.Windows.Forms.RichTextBox();
            this.pbClear = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // DebugOut
            // 
            this.DebugOut.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DebugOut.Location = new System.Drawing.Point(-3, -3);
            this.DebugOut.Name = "DebugOut";
            this.DebugOut.Size = new System.Drawing.Size(756, 495);
            this.DebugOut.TabIndex = 0;
            this.DebugOut.Text = "";
            this.DebugOut.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.DebugOut_KeyPress);
            // 
            // pbClear
            // 
            this.pbClear.Location = new System.Drawing.Point(12, 505);
            this.pbClear.Name = "pbClear";
            this.pbClear.Size = new System.Drawing.Size(89, 29);
            this.pbClear.TabIndex = 1;
            this.pbClear.Text = "Clear ";
            this.pbClear.UseVisualStyleBackColor = true;
            this.pbClear.Click += new System.EventHandler(this.pbClear_Click);
            // 
            // TelnetDebugForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::Draberia.ProgramUpdater.Properties.Resources.DRABERIA;
            this.ClientSize = new System.Drawing.Size(753, 546);
            this.Controls.Add(this.pbClear);
            this.Controls.Add(this.DebugOut);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TelnetDebugForm";
            this.Text = "Telnet ";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TelnetDebugForm_FormClosed);
            this.Load += new System.EventHandler(this.TelnetDebugForm_Load);
            this.Resize += new System.EventHandler(this.TelnetDebugForm_Resize);
            this.ResumeLayout(false);
        }
    }
}
