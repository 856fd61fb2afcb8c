// FormSlider steht in MPI.Slider; die Teile von mdiMPI (Import) nutzen es ohne using
global using MPI.Slider;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MPI.Slider
{
    /// <summary>
    /// Fortschritt des Imports (threadImport). M_strInfo2 und SetBarGraph() dürfen aus dem Import-Thread
    /// gerufen werden. Abbrechen beendet den Dialog mit DialogResult.Cancel, pEnd mit OK, Error mit Abort.
    /// </summary>
    public class FormSlider : Form
    {
        #region Enumerator
        /// <summary>
        /// p30 to p100 are percentages written straight to the bar. pEnd and Error have no explicit
        /// value and get 101 and 102, but SetBarGraph handles them in their own cases.
        /// </summary>
        public enum EnumProgressBarValue
        {
            p30 = 30,
            p60 = 60,
            p80 = 80,
            p100 = 100,
            pEnd,
            Error,
        }
        #endregion

        #region Declaration
        private readonly Label labelInfo1 = new Label();
        private readonly Label labelInfo2 = new Label();
        /// <summary>
        /// The range 0 to 100 matches the percentage values of EnumProgressBarValue.
        /// </summary>
        private readonly ProgressBar progressBar1 = new ProgressBar();
        private readonly Button buttonCancel = new Button();
        #endregion

        #region Constructor
        public FormSlider(string strInfo)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 130);

            labelInfo1.Text = strInfo;
            labelInfo1.Location = new Point(12, 12);
            labelInfo1.Size = new Size(356, 20);
            progressBar1.Location = new Point(12, 38);
            progressBar1.Size = new Size(356, 20);
            progressBar1.Minimum = 0;
            progressBar1.Maximum = 100;
            labelInfo2.Location = new Point(12, 64);
            labelInfo2.Size = new Size(356, 20);
            buttonCancel.Text = ClassLanguageString.GetLanguageString(mdiMPI.M_enLanguage, "Cancel");
            buttonCancel.Location = new Point(293, 96);
            buttonCancel.Size = new Size(75, 24);
            // Cancel ends the modal dialog with DialogResult.Cancel, by click or by Escape.
            buttonCancel.DialogResult = DialogResult.Cancel;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { labelInfo1, progressBar1, labelInfo2, buttonCancel });

            // Handle im UI-Thread anlegen, damit der Import-Thread über Invoke arbeiten kann
            IntPtr hWnd = Handle;
        }
        #endregion

        #region Properties
        /// <summary>
        /// zweite Info-Zeile (aktueller Schritt)
        /// </summary>
        public string M_strInfo2
        {
            get { return labelInfo2.Text; }
            set
            {
                // From another thread the text is queued with BeginInvoke, so the caller does not
                // wait for the UI thread.
                if (InvokeRequired)
                {
                    BeginInvoke(new Action<string>(SetInfo2), value);
                }
                else
                {
                    SetInfo2(value);
                }
            }
        }
        #endregion

        #region Methodes
        public void SetBarGraph(EnumProgressBarValue enProgressBarValue)
        {
            if (InvokeRequired)
            {
                // The queued call re-enters this method on the UI thread, where InvokeRequired is
                // false.
                BeginInvoke(new Action<EnumProgressBarValue>(SetBarGraph), enProgressBarValue);
                return;
            }
            // A queued call can run after the dialog has been closed and disposed; this check
            // skips it then.
            if (IsDisposed)
            {
                return;
            }
            switch (enProgressBarValue)
            {
                case EnumProgressBarValue.pEnd:
                    // The bar is filled before DialogResult is set, and setting it to OK ends the
                    // modal dialog.
                    progressBar1.Value = progressBar1.Maximum;
                    DialogResult = DialogResult.OK;
                    break;
                case EnumProgressBarValue.Error:
                    labelInfo1.Text = ClassLanguageString.GetLanguageString(mdiMPI.M_enLanguage, "Error");
                    // Abort ends the modal dialog, with the first line switched to the language
                    // text for "Error".
                    DialogResult = DialogResult.Abort;
                    break;
                default:
                    // Math.Min keeps the value within the bar's Maximum of 100, e.g. p60 sets 60.
                    progressBar1.Value = Math.Min(progressBar1.Maximum, (int)enProgressBarValue);
                    break;
            }
        }

        private void SetInfo2(string strInfo)
        {
            // Same guard as in SetBarGraph for info text that arrives after the form is disposed.
            if (!IsDisposed)
            {
                labelInfo2.Text = strInfo;
            }
        }
        #endregion
    }
}
