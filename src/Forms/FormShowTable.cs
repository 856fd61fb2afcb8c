/*
 * Shows a DataTable read-only in a grid and writes tables to tab-separated text files. The grid is
 * bound not to the table but to a copy from GetTextTable. In that copy every cell has gone through
 * GetCellText, the same conversion GetText uses for files, so screen and file show cells alike.
 * SaveTable has one overload for a single table and one that writes every table of a DataSet under
 * a header line. Both log exceptions and return false instead of throwing.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MPI
{
    /// <summary>
    /// Zeigt eine Tabelle an (jede Zelle als Text) und speichert Tabellen als Text-Datei (Tabulator getrennt).
    /// </summary>
    public class FormShowTable : Form
    {
        #region Declaration
        private readonly DataTable m_dataTable;
        private readonly DataGridView dataGridView1 = new DataGridView();
        private readonly StatusStrip statusStrip1 = new StatusStrip();
        private readonly ToolStripStatusLabel toolStripStatusLabelInfo = new ToolStripStatusLabel();
        private readonly Panel panelButtons = new Panel();
        private readonly Button buttonSave = new Button();
        private readonly Button buttonClose = new Button();
        #endregion

        #region Constructor
        public FormShowTable(DataTable dataTable)
        {
            // A null table becomes an empty one, so the title, status text and Save button work
            // without null checks.
            m_dataTable = dataTable != null ? dataTable : new DataTable();

            Text = m_dataTable.TableName;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(820, 480);

            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.ReadOnly = true;
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            // Bound to a string copy, so arrays appear joined with ';' and the grid does no
            // type-specific formatting.
            dataGridView1.DataSource = GetTextTable(m_dataTable);

            // A table "Params" with 12 rows shows "Params: 12"; the count is taken from the
            // original table.
            toolStripStatusLabelInfo.Text = string.Format("{0}: {1}", m_dataTable.TableName, m_dataTable.Rows.Count);
            statusStrip1.Items.Add(toolStripStatusLabelInfo);

            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Height = 36;
            buttonSave.Text = "Save";
            buttonSave.Location = new Point(8, 6);
            buttonSave.Size = new Size(75, 24);
            buttonSave.Click += new EventHandler(buttonSave_Click);
            buttonClose.Text = "OK";
            buttonClose.Location = new Point(89, 6);
            buttonClose.Size = new Size(75, 24);
            // OK closes through its DialogResult and also serves as CancelButton, so Escape closes
            // the form too.
            buttonClose.DialogResult = DialogResult.OK;
            panelButtons.Controls.Add(buttonSave);
            panelButtons.Controls.Add(buttonClose);
            CancelButton = buttonClose;

            // The Fill grid is added first, so the later bottom-docked panel and status strip
            // claim their space first and the grid gets what remains.
            Controls.Add(dataGridView1);
            Controls.Add(panelButtons);
            Controls.Add(statusStrip1);
        }
        #endregion

        #region Static
        /// <summary>
        /// Tabelle modal anzeigen
        /// </summary>
        public static void showDialog(DataTable dataTable)
        {
            // The using block disposes the form once the modal dialog returns.
            using (FormShowTable formShowTable = new FormShowTable(dataTable))
            {
                formShowTable.ShowDialog();
            }
        }

        /// <summary>
        /// Tabelle als Text-Datei: Kopfzeile mit den Spaltennamen, dann je Zeile die Zellen (Tabulator getrennt)
        /// </summary>
        public static bool SaveTable(string strFilename, DataTable dataTable)
        {
            try
            {
                // WriteAllText creates or overwrites the file; any I/O error is logged and
                // reported as false.
                File.WriteAllText(strFilename, GetText(dataTable), Encoding.Default);
                return true;
            }
            catch (Exception ex)
            {
                mdiMPI.ClassLogFile.TraceException("FormShowTable.SaveTable()", ex);
            }
            return false;
        }

        /// <summary>
        /// alle Tabellen des DataSets nacheinander in eine Text-Datei
        /// </summary>
        public static bool SaveTable(string strFilename, DataSet dataSet)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // A null dataSet throws here and, like a write error, ends in false.
                foreach (DataTable dataTable in dataSet.Tables)
                {
                    sb.AppendFormat("--- {0} ---\r\n", dataTable.TableName);
                    sb.Append(GetText(dataTable));
                    // GetText already ends each row with "\r\n", so this adds an empty line
                    // between tables.
                    sb.AppendLine();
                }
                File.WriteAllText(strFilename, sb.ToString(), Encoding.Default);
                return true;
            }
            catch (Exception ex)
            {
                mdiMPI.ClassLogFile.TraceException("FormShowTable.SaveTable()", ex);
            }
            return false;
        }

        private static string GetText(DataTable dataTable)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                // Header row: the column names joined by tabs, e.g. columns A and B give "A\tB".
                sb.Append(i > 0 ? "\t" : "").Append(dataTable.Columns[i].ColumnName);
            }
            sb.Append("\r\n");
            foreach (DataRow dataRow in dataTable.Rows)
            {
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    // Cells follow the column order of the header, so each row has as many fields
                    // as the header.
                    sb.Append(i > 0 ? "\t" : "").Append(GetCellText(dataRow[i]));
                }
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Zelle als Text; Arrays (z.B. Auswahllisten) mit ';' getrennt
        /// </summary>
        private static string GetCellText(object obj)
        {
            // Null and DBNull both become an empty field.
            if (obj == null || obj == DBNull.Value)
            {
                return "";
            }
            // Every element is written followed by ';', so {1, 2} gives "1;2;" and an empty array
            // gives "". Elements are not stripped of tabs or line breaks.
            if (obj is Array)
            {
                StringBuilder sb = new StringBuilder();
                foreach (object objItem in (IEnumerable)obj)
                {
                    sb.AppendFormat("{0};", objItem);
                }
                return sb.ToString();
            }
            // Line breaks and tabs become spaces so a cell cannot split a row or shift the
            // columns, e.g. "a\tb" becomes "a b".
            return obj.ToString().Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
        }

        /// <summary>
        /// Kopie der Tabelle mit Text-Spalten für die Anzeige
        /// </summary>
        private static DataTable GetTextTable(DataTable dataTable)
        {
            DataTable dTabText = new DataTable(dataTable.TableName);
            foreach (DataColumn dataColumn in dataTable.Columns)
            {
                // Every column is typed string whatever the source type; names are kept, so the
                // grid header matches the file header.
                dTabText.Columns.Add(dataColumn.ColumnName, typeof(string));
            }
            foreach (DataRow dataRow in dataTable.Rows)
            {
                // Rows.Add() with no arguments appends an empty row that is then filled cell by
                // cell.
                DataRow dRowText = dTabText.Rows.Add();
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    dRowText[i] = GetCellText(dataRow[i]);
                }
            }
            return dTabText;
        }
        #endregion

        #region Event Function
        private void buttonSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = "txt";
            // The default name is the table name plus ".txt", or "DataTable.txt" when the table is
            // unnamed.
            saveFileDialog.FileName = (string.IsNullOrEmpty(m_dataTable.TableName) ? "DataTable" : m_dataTable.TableName) + ".txt";
            saveFileDialog.Filter = ClassLanguageString.GetLanguageString(mdiMPI.M_enLanguage, ClassLanguageString.cnstrFilter_TxtAndAll);
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // On failure the message box shows only the file name; the exception itself was
                // logged by SaveTable.
                if (!SaveTable(saveFileDialog.FileName, m_dataTable))
                    MessageBox.Show(this, saveFileDialog.FileName, "Save failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            saveFileDialog.Dispose();
        }
        #endregion
    }
}
