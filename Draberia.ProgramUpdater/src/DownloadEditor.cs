using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace Draberia.ProgramUpdater
{
    /// <summary>
    /// Edits the Instruction rows of a download script (Type, Source, Destination, Process,
    /// Timeout) in place. Source is picked from the files of the version folder in Path, named
    /// relative to it with '/' as the script does. OK commits any open edit and closes with
    /// DialogResult.OK; the caller writes the file.
    /// </summary>
    public partial class DownloadEditor : Form
    {
        private DownloadSet mDownloadSet;
        private string mPath = string.Empty;

        public DownloadEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The script being edited; set before the dialog is shown.
        /// </summary>
        public DownloadSet DownloadSet
        {
            get { return mDownloadSet; }
            set { mDownloadSet = value; }
        }

        /// <summary>
        /// The version folder whose files are offered as Source.
        /// </summary>
        public string Path
        {
            get { return mPath; }
            set { mPath = value; }
        }

        private void DownloadEditor_Load(object sender, EventArgs e)
        {
            List<string> sources = new List<string>();

            if (Directory.Exists(mPath))
            {
                AddFiles(new DirectoryInfo(mPath), "", sources);
            }
            sources.Sort(StringComparer.OrdinalIgnoreCase);

            // Sources the script already names but the folder lacks stay selectable, so every
            // row still shows its value.
            foreach (DownloadSet.InstructionRow instruction in mDownloadSet.Instruction.Rows)
            {
                object source = instruction["Source"];
                if (source is string && !sources.Contains((string)source))
                {
                    sources.Add((string)source);
                }
            }
            this.sourceColumn.Items.AddRange(sources.ToArray());

            mDownloadSet.Instruction.TableNewRow += Instruction_TableNewRow;
            // The grid is bound only once the binding source has its table, so its columns
            // find the table's fields by DataPropertyName.
            this.instructionBindingSource.DataSource = mDownloadSet.Instruction;
            this.instructionGrid.DataSource = this.instructionBindingSource;
        }

        /// <summary>
        /// Adds each file under directory as prefix + name, going down into subfolders.
        /// </summary>
        private static void AddFiles(DirectoryInfo directory, string prefix, List<string> sources)
        {
            foreach (FileInfo file in directory.GetFiles())
            {
                sources.Add(prefix + file.Name);
            }
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                AddFiles(subDirectory, prefix + subDirectory.Name + "/", sources);
            }
        }

        /// <summary>
        /// A row the user adds joins the script's Instructions element, as the existing rows do,
        /// so it is written nested in the same place.
        /// </summary>
        private void Instruction_TableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            if (mDownloadSet.Instructions.Rows.Count > 0)
            {
                DownloadSet.InstructionsRow instructions = (DownloadSet.InstructionsRow)mDownloadSet.Instructions.Rows[0];
                ((DownloadSet.InstructionRow)e.Row).Instructions_Id = instructions.Instructions_Id;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // A cell still being edited is committed to its row before the caller writes the set.
            this.instructionGrid.EndEdit();
            this.instructionBindingSource.EndEdit();
            this.DialogResult = DialogResult.OK;
        }

        private void DownloadEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            mDownloadSet.Instruction.TableNewRow -= Instruction_TableNewRow;
        }
    }
}
