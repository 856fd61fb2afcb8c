using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace MPI
{
    /// <summary>
    /// Info-Fenster (Menü Hilfe -> Info): Programmname und Version
    /// </summary>
    internal class AboutBox1 : Form
    {
        private Label labelProductName;
        private Label labelVersion;
        private Label labelCopyright;
        private Button okButton;

        public AboutBox1()
        {
            // Creates the labels, so it must run before they are filled below.
            InitializeComponent();
            this.Text = String.Format("Info {0}", AssemblyTitle);
            this.labelProductName.Text = AssemblyProduct;
            this.labelVersion.Text = String.Format("Version {0}", AssemblyVersion);
            this.labelCopyright.Text = AssemblyCopyright;
        }

        /// <summary>
        /// Lays out the dialog by hand. The OK button is both accept and cancel button, so Enter
        /// and Escape both close it with OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelProductName = new Label();
            this.labelVersion = new Label();
            this.labelCopyright = new Label();
            this.okButton = new Button();
            this.SuspendLayout();

            this.labelProductName.AutoSize = true;
            this.labelProductName.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.labelProductName.Location = new Point(16, 16);
            this.labelProductName.Name = "labelProductName";

            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new Point(16, 48);
            this.labelVersion.Name = "labelVersion";

            this.labelCopyright.AutoSize = true;
            this.labelCopyright.Location = new Point(16, 72);
            this.labelCopyright.Name = "labelCopyright";

            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(232, 104);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(80, 26);
            this.okButton.Text = "&OK";

            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.ClientSize = new Size(328, 144);
            this.Controls.Add(this.labelProductName);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelCopyright);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox1";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Assemblyattributaccessoren
        public string AssemblyTitle
        {
            get
            {
                // Takes the first title attribute. If the attribute is missing or empty, the
                // assembly file name without extension is used instead.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // A missing or empty product name falls back to AssemblyTitle, so the label is
                // never left blank because of that attribute.
                if (attributes.Length == 0 || ((AssemblyProductAttribute)attributes[0]).Product == "")
                {
                    return AssemblyTitle;
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }
        #endregion
    }
}
