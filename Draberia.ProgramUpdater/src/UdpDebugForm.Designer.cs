using System.Windows.Forms;

namespace Draberia.ProgramUpdater
{
    public partial class UdpDebugForm : Form
    {
        private System.ComponentModel.IContainer components;

        private TabControl tbControl;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem startCaptureToolStripMenuItem;
        private ToolStripMenuItem startCaptureBlindToolStripMenuItem;
        private ToolStripMenuItem stopCaptureToolStripMenuItem;
    }
}
