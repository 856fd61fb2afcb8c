/*
 * Shows a read-only text with program name and version, executable, command line, current
 * directory, work path, PCC file and log file, language, and OS and CLR versions. GetInfo builds
 * the text once in the constructor, so it is not refreshed while the window is open. The work
 * path, PCC file and log file are each printed as True or False, for whether they exist, followed
 * by the path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MPI
{
    /// <summary>
    /// /INFO: Programm-Informationen (Version, Kommandozeile, Arbeitsverzeichnis und Dateien)
    /// </summary>
    public class FormInfo : Form
    {
        #region Declaration
        private readonly TextBox textBoxInfo = new TextBox();
        private readonly Button buttonClose = new Button();
        #endregion

        #region Constructor
        public FormInfo()
        {
            Text = "Info";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(560, 320);

            textBoxInfo.Multiline = true;
            textBoxInfo.ReadOnly = true;
            textBoxInfo.ScrollBars = ScrollBars.Both;
            textBoxInfo.WordWrap = false;
            // A monospaced font keeps the padded labels of GetInfo aligned in one column.
            textBoxInfo.Font = new Font(FontFamily.GenericMonospace, 9f);
            textBoxInfo.Location = new Point(12, 12);
            textBoxInfo.Size = new Size(536, 260);
            // Anchored on all sides, so the text grows with the window while the button stays at
            // the bottom right.
            textBoxInfo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBoxInfo.Text = GetInfo();

            buttonClose.Text = "OK";
            buttonClose.Location = new Point(473, 284);
            buttonClose.Size = new Size(75, 24);
            buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonClose.Click += new EventHandler(buttonClose_Click);
            // With CancelButton set, Escape clicks OK, and the handler closes the window.
            CancelButton = buttonClose;

            Controls.Add(textBoxInfo);
            Controls.Add(buttonClose);
        }
        #endregion

        #region Methodes
        private static string GetInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Program:      {0} {1}\r\n", Application.ProductName, Application.ProductVersion);
            sb.AppendFormat("Executable:   {0}\r\n", Application.ExecutablePath);
            // GetCommandLineArgs includes the executable as its first element; joining with spaces
            // drops any quotes around arguments.
            sb.AppendFormat("Command line: {0}\r\n", string.Join(" ", Environment.GetCommandLineArgs()));
            sb.AppendFormat("Directory:    {0}\r\n", Directory.GetCurrentDirectory());
            sb.AppendFormat("Work path:    {0} -> {1}\r\n", Directory.Exists(mdiMPI.GetMPIWorkPath()), mdiMPI.GetMPIWorkPath());
            sb.AppendFormat("PCC-File:     {0} -> {1}\r\n", File.Exists(mdiMPI.cnstrFilenameGalvirenPcc), mdiMPI.cnstrFilenameGalvirenPcc);
            sb.AppendFormat("Log-File:     {0} -> {1}\r\n", File.Exists(mdiMPI.ClassLogFile.m_strFilenameLog), mdiMPI.ClassLogFile.m_strFilenameLog);
            sb.AppendFormat("Language:     {0}\r\n", mdiMPI.M_enLanguage);
            sb.AppendFormat("OS:           {0}; CLR {1}\r\n", Environment.OSVersion, Environment.Version);
            return sb.ToString();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion
    }
}
