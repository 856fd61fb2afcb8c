/*
 * Shows a read-only table in a dialog with a status line and an OK button. The form adds no rows
 * and no status text itself, so other code fills the public dataGridView1 and
 * toolStripStatusLabelInfo before showing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MPI
{
    /// <summary>
    /// Ergebnis des Imports: die Parameter, die nicht übernommen wurden (Tabelle aus ClassTableImportMsgBox)
    /// </summary>
    public class FormResultSetPrmData : Form
    {
        #region Declaration
        /// <summary>
        /// Public so other code can fill it. ReadOnly and the two AllowUserTo flags keep the user
        /// from editing, adding or deleting rows.
        /// </summary>
        public DataGridView dataGridView1 = new DataGridView();
        public ToolStripStatusLabel toolStripStatusLabelInfo = new ToolStripStatusLabel();
        private readonly StatusStrip statusStrip1 = new StatusStrip();
        private readonly Panel panelButtons = new Panel();
        private readonly Button buttonOk = new Button();
        #endregion

        #region Constructor
        public FormResultSetPrmData()
        {
            Text = ClassLanguageString.GetLanguageString(mdiMPI.M_enLanguage, "Import XML-file Result");
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(760, 420);

            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.ReadOnly = true;
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;

            statusStrip1.Items.Add(toolStripStatusLabelInfo);

            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Height = 36;
            buttonOk.Text = "OK";
            buttonOk.Location = new Point(8, 6);
            buttonOk.Size = new Size(75, 24);
            buttonOk.DialogResult = DialogResult.OK;
            panelButtons.Controls.Add(buttonOk);
            // Enter and Esc both press the same OK button, so the dialog always closes with
            // DialogResult.OK.
            AcceptButton = buttonOk;
            CancelButton = buttonOk;

            // The order matters for docking. The Fill grid is added first and so is laid out last,
            // taking only the space left above the bottom panel and the status strip, which dock
            // to the bottom before it.
            Controls.Add(dataGridView1);
            Controls.Add(panelButtons);
            Controls.Add(statusStrip1);
        }
        #endregion
    }
}
