namespace Draberia.ProgramUpdater
{
    partial class DownloadEditor
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView instructionGrid;
        private System.Windows.Forms.BindingSource instructionBindingSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn typeColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn sourceColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn destinationColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn processColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn timeoutColumn;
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
            this.components = new System.ComponentModel.Container();
            this.instructionGrid = new System.Windows.Forms.DataGridView();
            this.instructionBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.typeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sourceColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.destinationColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.processColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.timeoutColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.instructionGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.instructionBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // instructionGrid
            // 
            this.instructionGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.instructionGrid.AutoGenerateColumns = false;
            this.instructionGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.instructionGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.typeColumn,
            this.sourceColumn,
            this.destinationColumn,
            this.processColumn,
            this.timeoutColumn});
            this.instructionGrid.Location = new System.Drawing.Point(12, 12);
            this.instructionGrid.Name = "instructionGrid";
            this.instructionGrid.Size = new System.Drawing.Size(760, 380);
            this.instructionGrid.TabIndex = 0;
            // 
            // typeColumn
            // 
            this.typeColumn.DataPropertyName = "Type";
            this.typeColumn.HeaderText = "Type";
            this.typeColumn.Name = "typeColumn";
            this.typeColumn.Width = 100;
            // 
            // sourceColumn
            // 
            this.sourceColumn.DataPropertyName = "Source";
            this.sourceColumn.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.sourceColumn.HeaderText = "Source";
            this.sourceColumn.Name = "sourceColumn";
            this.sourceColumn.Width = 240;
            // 
            // destinationColumn
            // 
            this.destinationColumn.DataPropertyName = "Destination";
            this.destinationColumn.HeaderText = "Destination";
            this.destinationColumn.Name = "destinationColumn";
            this.destinationColumn.Width = 220;
            // 
            // processColumn
            // 
            this.processColumn.DataPropertyName = "Process";
            this.processColumn.HeaderText = "Process";
            this.processColumn.Name = "processColumn";
            this.processColumn.Width = 100;
            // 
            // timeoutColumn
            // 
            this.timeoutColumn.DataPropertyName = "Timeout";
            this.timeoutColumn.HeaderText = "Timeout";
            this.timeoutColumn.Name = "timeoutColumn";
            this.timeoutColumn.Width = 60;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(616, 404);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(697, 404);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 25);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // DownloadEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(784, 441);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.instructionGrid);
            this.MinimizeBox = false;
            this.Name = "DownloadEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Download Script";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DownloadEditor_FormClosed);
            this.Load += new System.EventHandler(this.DownloadEditor_Load);
            ((System.ComponentModel.ISupportInitialize)(this.instructionGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.instructionBindingSource)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
