/*
 * Shows a fixed-size modal dialog with a text label above a right-to-left row of buttons, one
 * button for each DialogResult that the MessageBoxButtons value implies. The constructor gets the
 * ordered result list from GetDialogResults and creates the buttons in reverse, so the first
 * result ends up leftmost. Each caption comes from GetButtonText, which uses the language stored
 * at construction. The first result becomes AcceptButton (Enter), while Cancel, or a lone button,
 * becomes CancelButton (Escape). The client size is computed from the preferred sizes once all
 * controls are in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MPI;

namespace CALDAZA
{
    /// <summary>
    /// Meldungsfenster mit Knopf-Texten in der Programmsprache (ClassMessageBox.Show3/Show4)
    /// </summary>
    internal class FormMessageBox : Form
    {
        #region Declarations
        private readonly Label m_lblText = new Label();
        private readonly FlowLayoutPanel m_panelButtons = new FlowLayoutPanel();
        /// <summary>
        /// Read by GetButtonText inside the constructor's button loop, so it is assigned before
        /// that loop runs.
        /// </summary>
        private readonly StructLanguage m_enLanguage;
        #endregion

        #region Constructors
        /// <summary>
        /// Passes SystemColors.Control as the text background, so the label has the same colour as
        /// the dialog.
        /// </summary>
        public FormMessageBox(StructLanguage enLanguage, string text, string caption, MessageBoxButtons buttons)
            : this(enLanguage, text, caption, SystemColors.Control, buttons)
        {
        }

        public FormMessageBox(StructLanguage enLanguage, string text, string caption, Color backTextColor, MessageBoxButtons buttons)
        {
            m_enLanguage = enLanguage;

            Text = caption ?? "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            Padding = new Padding(10);

            m_lblText.Text = text ?? "";
            m_lblText.BackColor = backTextColor;
            m_lblText.AutoSize = true;
            // A height of 0 means no height limit, so text wider than 600 pixels wraps and the
            // label grows downward instead.
            m_lblText.MaximumSize = new Size(600, 0);
            m_lblText.Padding = new Padding(6);
            m_lblText.Dock = DockStyle.Top;

            m_panelButtons.FlowDirection = FlowDirection.RightToLeft;
            m_panelButtons.Dock = DockStyle.Bottom;
            m_panelButtons.Padding = new Padding(0, 10, 0, 0);

            // rechts beginnend, daher in umgekehrter Reihenfolge
            List<DialogResult> listResult = GetDialogResults(buttons);
            // For YesNoCancel the list is Yes, No, Cancel, and the loop adds Cancel, No, Yes. The
            // right-to-left flow places the first-added button rightmost, so the row reads Yes,
            // No, Cancel from left to right.
            for (int i = listResult.Count - 1; i >= 0; i--)
            {
                Button button = new Button();
                button.Text = GetButtonText(listResult[i]);
                button.DialogResult = listResult[i];
                button.AutoSize = true;
                m_panelButtons.Controls.Add(button);
                // Index 0 is the first entry of the list, for example OK or Yes, which becomes the
                // default for the Enter key.
                if (i == 0)
                {
                    AcceptButton = button;
                }
                // YesNo and AbortRetryIgnore contain no Cancel, so no CancelButton is assigned for
                // them. With OK alone, the single button is both the accept and the cancel button.
                if (listResult[i] == DialogResult.Cancel || listResult.Count == 1)
                {
                    CancelButton = button;
                }
            }

            Controls.Add(m_panelButtons);
            Controls.Add(m_lblText);

            // Größe aus den Wunschgrößen: ein AutoSize-Fenster mit angedockten Kindern misst Mono zu klein
            Size sizeText = m_lblText.PreferredSize, sizeButtons = m_panelButtons.PreferredSize;
            // Sets the panel to its preferred height, so the bottom-docked panel is as tall as its
            // buttons plus its top padding.
            m_panelButtons.Height = sizeButtons.Height;
            // Example: text 400×60, buttons 170×33, and a dialog padding of 10 on each side give a
            // client size of (400 + 20) × (60 + 33 + 20) = 420×113.
            ClientSize = new Size(Math.Max(sizeText.Width, sizeButtons.Width) + Padding.Horizontal, sizeText.Height + sizeButtons.Height + Padding.Vertical);
        }
        #endregion

        #region Methodes
        /// <summary>
        /// Any value that is not listed falls through to the default and yields a single OK button.
        /// </summary>
        private static List<DialogResult> GetDialogResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new List<DialogResult> { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore: return new List<DialogResult> { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel: return new List<DialogResult> { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo: return new List<DialogResult> { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel: return new List<DialogResult> { DialogResult.Retry, DialogResult.Cancel };
                case MessageBoxButtons.OK:
                default: return new List<DialogResult> { DialogResult.OK };
            }
        }

        /// <summary>
        /// The lookup key is the enum name, for example "Cancel" for DialogResult.Cancel.
        /// </summary>
        private string GetButtonText(DialogResult dialogResult)
        {
            // "OK", "Cancel", "Yes", "No" stehen in ClassLanguageString, die übrigen bleiben englisch
            return ClassLanguageString.GetLanguageString(m_enLanguage, dialogResult.ToString());
        }
        #endregion
    }
}
