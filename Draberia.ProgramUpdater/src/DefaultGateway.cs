using System.Windows.Forms;

namespace Draberia.ProgramUpdater
{
    /// <summary>
    /// Shows the adapter's current default gateway and takes the one to use instead. OK closes
    /// the dialog with DialogResult.Yes; the typed text is passed on unchecked.
    /// </summary>
    public partial class DefaultGateway : Form
    {
        public DefaultGateway()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The gateway in use, shown read-only.
        /// </summary>
        public string CurrentGateWay
        {
            set { this.currentGatewayTextBox.Text = value; }
        }

        /// <summary>
        /// The gateway the user typed, without surrounding blanks; not checked here, the caller parses it.
        /// </summary>
        public string ProposedGateway
        {
            get { return this.proposedGatewayTextBox.Text.Trim(); }
        }
    }
}
