namespace Draberia.ProgramUpdater
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing;

    public class SearchBox : UserControl
    {
        #region Events

        /// <summary>
        /// Fires when the search button is clicked or Enter is pressed in the text box
        /// </summary>
        [Category("Action")]
        [Description("Fires when search button clicked")]
        public event EventHandler<EventArgs> SearchPressed;

        #endregion

        #region Public Properties

        /// <summary>
        /// The text typed into the search box
        /// </summary>
        [Description("Search Text Box")]
        public string SearchText
        {
            get { return this.searchTextBox.Text; }
            set
            {
                this.searchTextBox.Text = value;
            }
        }

        public new bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled =
                this.searchButton.Enabled =
                this.searchTextBox.Enabled = value;
                if (value == false)
                {
                    this.searchTextBox.BackColor = SystemColors.Window;
                }
                else //auto complete can only be set after the textbox has been enabled
                {
                    this.searchTextBox.AutoCompleteMode = AutoCompleteMode.Suggest;
                }
            }
        }

        public AutoCompleteStringCollection Suggestions
        {
            get { return this.searchTextBox.AutoCompleteCustomSource; }
        }
        #endregion

        #region Ctor

        public SearchBox()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.searchLabel = new Label();
            this.searchTextBox = new TextBox();
            this.searchButton = new Button();
            this.SuspendLayout();
            // 
            // searchLabel
            // 
            this.searchLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.searchLabel.BackColor = SystemColors.Window;
            this.searchLabel.Cursor = Cursors.IBeam;
            this.searchLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
            this.searchLabel.ForeColor = SystemColors.GrayText;
            this.searchLabel.Location = new Point(2, 3);
            this.searchLabel.Name = "searchLabel";
            this.searchLabel.Size = new Size(128, 13);
            this.searchLabel.TabIndex = 2;
            this.searchLabel.Text = "Filter";
            this.searchLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.searchLabel.Click += SearchLabelClick;
            // 
            // searchTextBox
            // 
            this.searchTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.searchTextBox.AutoCompleteCustomSource.AddRange(new string[] {
            "this",
            "is",
            "the",
            "test"});
            this.searchTextBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.searchTextBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.searchTextBox.BorderStyle = BorderStyle.None;
            this.searchTextBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.searchTextBox.Location = new Point(3, 3);
            this.searchTextBox.Multiline = true;
            this.searchTextBox.Name = "searchTextBox";
            this.searchTextBox.Size = new Size(128, 13);
            this.searchTextBox.TabIndex = 0;
            this.searchTextBox.KeyPress += SearchTextBoxKeyPress;
            // 
            // searchButton
            // 
            this.searchButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.searchButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.searchButton.BackgroundImageLayout = ImageLayout.None;
            this.searchButton.FlatAppearance.BorderSize = 0;
            this.searchButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(255, 192, 192);
            this.searchButton.FlatStyle = FlatStyle.Flat;
            this.searchButton.Image = Properties.Resources.Unknown;
            this.searchButton.Location = new Point(134, -2);
            this.searchButton.Margin = new Padding(0);
            this.searchButton.Name = "searchButton";
            this.searchButton.Size = new Size(17, 19);
            this.searchButton.TabIndex = 1;
            this.searchButton.UseVisualStyleBackColor = true;
            this.searchButton.Click += SearchButtonClick;
            // 
            // SearchBox
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.searchButton);
            this.Controls.Add(this.searchLabel);
            this.Controls.Add(this.searchTextBox);
            this.Name = "SearchBox";
            this.Size = new Size(154, 19);
            this.Leave += new EventHandler(this.SearchBoxLeave);
            this.Enter += new EventHandler(this.SearchBoxEnter);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion

        #region Eventhandlers

        /// <summary>
        /// Called when the search box is entered. Removes the ghosted text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SearchBoxEnter(object sender, EventArgs e)
        {
            this.searchLabel.Visible = false;
        }

        void SearchButtonClick(object sender, EventArgs e)
        {
            this.OnSearchPressed();
        }

        private void OnSearchPressed()
        {
            if (this.SearchPressed != null)
                this.SearchPressed(this, EventArgs.Empty);
        }

        void SearchBoxLeave(object sender, EventArgs e)
        {

        }

        void SearchTextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                this.OnSearchPressed();
                e.Handled = true;
            }
        }

        void SearchLabelClick(object sender, EventArgs e)
        {
            this.searchTextBox.Focus();
        }

        #endregion

        #region Private Fields
        private IContainer components;
        private TextBox searchTextBox;
        private Button searchButton;
        private Label searchLabel;

        #endregion
    }
}
