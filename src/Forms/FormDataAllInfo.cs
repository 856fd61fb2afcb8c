/*
 * A dialog that shows the matrix tables for the current user level in tabs and fills an extra
 * "Actual" column with live value and parameter data. The constructor copies every table as text
 * and remembers, for each value and parameter key, which display row to update. StartScan queues
 * one request per key, and a 20 ms timer takes them one at a time, raising OnScanValueData or
 * OnScanParameterData with the key. Replies come back as frames through SetData, which writes the
 * decoded result into the row and reports the reply to the queue. Once the queue reports ready,
 * the timer stops and Refresh is enabled again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    /// <summary>
    /// Show Data Table: die Tabellen der Matrix (Device, Module, ValuePrf, ParameterPrf) bei der aktuellen
    /// Benutzerebene. Die aktuellen Wert- und Parameterdaten werden nacheinander angefragt und in der
    /// Spalte "Actual" eingetragen; die Antworten kommen vom Hauptfenster über SetData().
    /// </summary>
    public class FormDataAllInfo : Form
    {
        #region Enumerator
        /// <summary>
        /// Only Show exists; OnShown starts the first scan only for this value.
        /// </summary>
        public enum EnumShowData
        {
            Show,
        }
        #endregion

        #region Delegates, Events
        public delegate void OnScanValueNumHandler(object sender, StructNodeValueNum structNodeValueNum);
        public delegate void OnScanParameterNumHandler(object sender, StructNodeParameterNum structNodeParameterNum);
        public delegate void OnScanEditParameterDataHandler(object sender, StructNodeParameterNum structNodeParameterNum, UInt32 uPrmData);
        public delegate void OnScanValueDataHandler(object sender, StructNodeValueNum structNodeValueNum);
        public delegate void OnScanParameterDataHandler(object sender, StructNodeParameterNum structNodeParameterNum);
        public delegate void OnScanDefaultParameterNumHandler(object sender, StructNodeParameterNum structNodeParameterNum);

        public event OnScanValueNumHandler OnScanValueNum;
        public event OnScanParameterNumHandler OnScanParameterNum;
        public event OnScanEditParameterDataHandler OnScanEditParameterData;
        /// <summary>
        /// Raised from the scan timer for each queued value job, carrying the key whose data is to
        /// be requested.
        /// </summary>
        public event OnScanValueDataHandler OnScanValueData;
        /// <summary>
        /// Raised from the scan timer for each queued parameter job, carrying the key whose data is
        /// to be requested.
        /// </summary>
        public event OnScanParameterDataHandler OnScanParameterData;
        public event OnScanDefaultParameterNumHandler OnScanDefaultParameterNum;
        #endregion

        #region Declaration
        /// <summary>
        /// Name of the extra column added to the value and parameter tables; SetData writes the
        /// formatted results into it.
        /// </summary>
        private const string cnstrColumnData = "Actual";

        private readonly CMatrix m_cMatrix;
        private readonly StructLanguage m_enLanguage;
        private readonly EnumModeLevel m_enModeLevel;
        private readonly EnumShowData m_enShowData;
        private readonly DataSet m_dataSetShow = new DataSet("DataAllInfo");
        /// <summary>
        /// Maps each value key to its display row so SetData can update it directly; device-level
        /// values are left out, so they are neither scanned nor updated.
        /// </summary>
        private readonly Dictionary<StructNodeValueNum, DataRow> m_dicValueRow = new Dictionary<StructNodeValueNum, DataRow>();
        /// <summary>
        /// Maps each parameter key to its display row; every parameter row is included.
        /// </summary>
        private readonly Dictionary<StructNodeParameterNum, DataRow> m_dicParameterRow = new Dictionary<StructNodeParameterNum, DataRow>();
        /// <summary>
        /// Pending requests of the current scan: StartScan refills it, the timer sends from it, and
        /// SetData reports replies to it.
        /// </summary>
        private readonly ClassScanQueue m_classScanQueue = new ClassScanQueue();
        /// <summary>
        /// Re-entrancy guard for timerScan_Tick, set for the length of one tick.
        /// </summary>
        private bool m_bTick = false;

        private readonly TabControl tabControl1 = new TabControl();
        private readonly StatusStrip statusStrip1 = new StatusStrip();
        private readonly ToolStripStatusLabel toolStripStatusLabelInfo = new ToolStripStatusLabel();
        private readonly Panel panelButtons = new Panel();
        private readonly Button buttonRefresh = new Button();
        private readonly Button buttonSave = new Button();
        private readonly Button buttonClose = new Button();
        private readonly Timer timerScan = new Timer();
        #endregion

        #region Constructor
        public FormDataAllInfo(CMatrix cMatrix, DataSet dataSet, StructLanguage enLanguage, EnumModeLevel enModeLevel, EnumShowData enShowData, object objSender, string strInfo)
        {
            // A null matrix is replaced by a new CMatrix so CreateTables and StartScan need no
            // null checks.
            m_cMatrix = cMatrix != null ? cMatrix : new CMatrix();
            m_enLanguage = enLanguage;
            m_enModeLevel = enModeLevel;
            m_enShowData = enShowData;

            Text = string.Format("{0} - {1}", GetText("Parameter Table"), GetText(enModeLevel.ToString()));
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new Size(820, 520);

            tabControl1.Dock = DockStyle.Fill;
            toolStripStatusLabelInfo.Text = strInfo;
            statusStrip1.Items.Add(toolStripStatusLabelInfo);

            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Height = 36;
            buttonRefresh.Text = "Refresh";
            buttonRefresh.Location = new Point(8, 6);
            buttonRefresh.Size = new Size(90, 24);
            buttonRefresh.Click += new EventHandler(buttonRefresh_Click);
            buttonSave.Text = "Save";
            buttonSave.Location = new Point(104, 6);
            buttonSave.Size = new Size(90, 24);
            buttonSave.Click += new EventHandler(buttonSave_Click);
            buttonClose.Text = GetText("OK");
            buttonClose.Location = new Point(200, 6);
            buttonClose.Size = new Size(90, 24);
            // Clicking closes the dialog with OK, and as CancelButton the same button also answers
            // the Escape key.
            buttonClose.DialogResult = DialogResult.OK;
            panelButtons.Controls.AddRange(new Control[] { buttonRefresh, buttonSave, buttonClose });
            CancelButton = buttonClose;

            // The fill-docked tab control is added first and the bottom-docked panel and status
            // strip after it, so docking gives the tab control only the space they leave.
            Controls.Add(tabControl1);
            Controls.Add(panelButtons);
            Controls.Add(statusStrip1);

            // Each tick sends at most one request, so 20 ms limits a scan to about 50 requests a
            // second.
            timerScan.Interval = 20;
            timerScan.Tick += new EventHandler(timerScan_Tick);

            // Building the tables here means tabs and row maps exist before OnShown starts the
            // first scan.
            CreateTables();
        }
        #endregion

        #region Form
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (m_enShowData == EnumShowData.Show)
            {
                StartScan();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stopping the timer first keeps ticks from raising scan events while the form is
            // closing.
            timerScan.Stop();
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timerScan.Dispose();
            }
            base.Dispose(disposing);
        }

        private string GetText(string strText)
        {
            return ClassLanguageString.GetLanguageString(m_enLanguage, strText);
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            StartScan();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = "txt";
            saveFileDialog.FileName = "DataTable.txt";
            saveFileDialog.Filter = GetText(ClassLanguageString.cnstrFilter_TxtAndAll);
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // SaveTable gets every displayed table, including whatever Actual values have
                // arrived so far; a false result is reported with the file name.
                if (!FormShowTable.SaveTable(saveFileDialog.FileName, m_dataSetShow))
                    MessageBox.Show(this, saveFileDialog.FileName, "Save failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            saveFileDialog.Dispose();
        }
        #endregion

        #region Tables
        /// <summary>
        /// Anzeige-Tabellen: jede Zelle als Text, dazu bei Werten und Parametern die Spalte "Actual"
        /// </summary>
        private void CreateTables()
        {
            // The matrix supplies the tables for the given mode level, which decides which tables
            // and rows the dialog shows.
            DataSet dsMatrix = m_cMatrix.GetDataSet(m_enModeLevel);
            foreach (DataTable dTabMatrix in dsMatrix.Tables)
            {
                DataTable dTabShow = m_dataSetShow.Tables.Add(dTabMatrix.TableName);
                foreach (DataColumn dColumn in dTabMatrix.Columns)
                {
                    // Every column becomes a string column, so the grid shows cell text as is and
                    // the Actual column can hold results of any type as text.
                    dTabShow.Columns.Add(dColumn.ColumnName, typeof(string));
                }
                // Value and parameter tables are recognised by comparing the table name with the
                // enum names.
                bool bValue = dTabMatrix.TableName == EnumNodeTyp.ValuePrf.ToString();
                bool bParameter = dTabMatrix.TableName == EnumNodeTyp.ParameterPrf.ToString();
                if (bValue || bParameter)
                {
                    dTabShow.Columns.Add(cnstrColumnData, typeof(string));
                }
                foreach (DataRow dRowMatrix in dTabMatrix.Rows)
                {
                    DataRow dRowShow = dTabShow.Rows.Add();
                    foreach (DataColumn dColumn in dTabMatrix.Columns)
                    {
                        object objCell = dRowMatrix[dColumn];
                        // Null and DBNull cells both become empty strings.
                        dRowShow[dColumn.ColumnName] = (objCell == null || objCell == DBNull.Value) ? "" : objCell.ToString();
                    }
                    if (bValue)
                    {
                        // The key is read from the matrix row, not from the text copy, because the
                        // display row only holds its string form.
                        StructNodeValueNum structNodeValueNum = (StructNodeValueNum)dRowMatrix[EnumTabValuePrfName.StructNodeValueNumID.ToString()];
                        if (!structNodeValueNum.IsDevice)
                        {
                            m_dicValueRow[structNodeValueNum] = dRowShow;
                        }
                    }
                    else if (bParameter)
                    {
                        // If two rows carry the same key, the later row replaces the earlier one
                        // in the map, and only it receives data.
                        m_dicParameterRow[(StructNodeParameterNum)dRowMatrix[EnumTabParameterPrfName.StructNodeParameterNumID.ToString()]] = dRowShow;
                    }
                }

                // One read-only grid per table, bound to the display table, so values SetData
                // writes into a row show up in the grid.
                TabPage tabPage = new TabPage(dTabShow.TableName);
                DataGridView dataGridView = new DataGridView();
                dataGridView.Dock = DockStyle.Fill;
                dataGridView.ReadOnly = true;
                dataGridView.AllowUserToAddRows = false;
                dataGridView.AllowUserToDeleteRows = false;
                dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
                dataGridView.DataSource = dTabShow;
                tabPage.Controls.Add(dataGridView);
                tabControl1.TabPages.Add(tabPage);
            }
        }

        /// <summary>
        /// Status text listing each table with its row count, e.g. "Device: 1  Module: 4  ".
        /// </summary>
        private string GetRowInfo()
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataTable dTab in m_dataSetShow.Tables)
            {
                sb.AppendFormat("{0}: {1}  ", dTab.TableName, dTab.Rows.Count);
            }
            return sb.ToString();
        }
        #endregion

        #region Scan
        /// <summary>
        /// fragt die Daten aller angezeigten Werte (nicht selbst-getaktet) und Parameter an
        /// </summary>
        private void StartScan()
        {
            // Clearing drops any jobs left from an earlier scan, so Refresh always starts over.
            m_classScanQueue.Clear();
            foreach (StructNodeValueNum structNodeValueNum in m_dicValueRow.Keys)
            {
                // Values the matrix reports as self-timed are not requested; their rows change
                // only if a frame for them reaches SetData anyway.
                if (!m_cMatrix.m_classVM.IsSelfTimed(structNodeValueNum))
                {
                    m_classScanQueue.Add(new ClassScanQueue.ClassScanJob(EnumIdentifierID.DATA_VAL, structNodeValueNum.M_structNode, structNodeValueNum.M_uValNum));
                }
            }
            foreach (StructNodeParameterNum structNodeParameterNum in m_dicParameterRow.Keys)
            {
                m_classScanQueue.Add(new ClassScanQueue.ClassScanJob(EnumIdentifierID.DATA_PRM, structNodeParameterNum.M_structNode, structNodeParameterNum.M_uParNum));
            }
            // Refresh stays disabled until the timer finds the queue ready.
            buttonRefresh.Enabled = false;
            timerScan.Start();
        }

        private void timerScan_Tick(object sender, EventArgs e)
        {
            // A tick that starts while an earlier one is still running returns at once.
            if (m_bTick)
            {
                return;
            }
            m_bTick = true;
            try
            {
                m_classScanQueue.CheckTimeout();
                if (m_classScanQueue.IsReady)
                {
                    timerScan.Stop();
                    buttonRefresh.Enabled = true;
                    toolStripStatusLabelInfo.Text = GetRowInfo();
                    return;
                }
                // When GetNextSend returns null nothing is raised on this tick; only the progress
                // text is refreshed.
                ClassScanQueue.ClassScanJob classScanJob = m_classScanQueue.GetNextSend();
                if (classScanJob != null)
                {
                    if (classScanJob.M_enReply == EnumIdentifierID.DATA_VAL)
                    {
                        // The handler is copied to a local before the null check so it cannot
                        // change between the test and the call.
                        OnScanValueDataHandler onScanValueData = OnScanValueData;
                        if (onScanValueData != null) onScanValueData(this, classScanJob.M_structNodeValueNum);
                    }
                    else
                    {
                        OnScanParameterDataHandler onScanParameterData = OnScanParameterData;
                        if (onScanParameterData != null) onScanParameterData(this, classScanJob.M_structNodeParameterNum);
                    }
                }
                // Progress shown as "(index/count)" from the queue's own counters.
                toolStripStatusLabelInfo.Text = string.Format("{0} ({1}/{2})", GetText(ClassLanguageString.cnstrScanPrmData),
                    m_classScanQueue.M_nIndex, m_classScanQueue.M_nCount);
            }
            catch (Exception ex)
            {
                mdiMPI.ClassLogFile.TraceException("FormDataAllInfo.timerScan_Tick()", ex);
            }
            finally
            {
                // Runs after the early return and after an exception too, so the guard never stays
                // set.
                m_bTick = false;
            }
        }

        /// <summary>
        /// empfangene Frames (vom Hauptfenster): Wert- und Parameterdaten in die Tabellen eintragen
        /// </summary>
        public void SetData(object sender, byte[,] DataFromSc)
        {
            // Frames can arrive on another thread; the call is re-posted to the UI thread because
            // the rows it writes are bound to grids.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<object, byte[,]>(SetData), sender, DataFromSc);
                return;
            }
            // A null frame or one with a zero address byte is ignored.
            if (DataFromSc == null || DataFromSc[0, CMatrix.cnOffAdress] == 0)
            {
                return;
            }
            try
            {
                // Decoding works on a private copy, so a caller reusing its buffer after the
                // asynchronous hand-off cannot change it.
                byte[,] frame = (byte[,])DataFromSc.Clone();
                // The identifier byte yields both the reply type and the sending node.
                EnumIdentifierID enIdentifierID = StructNode.GetIdentifierID(frame[0, CMatrix.cnOffIdentifier]);
                StructNode structNode = StructNode.GetNodeID(frame[0, CMatrix.cnOffIdentifier]);
                StructShowData structShowData;
                DataRow dRow;
                // Frames with any other identifier are ignored.
                switch (enIdentifierID)
                {
                    case EnumIdentifierID.DATA_VAL:
                        CMatrix.ClassTransfer.ClassValueCoding classValueCoding = new CMatrix.ClassTransfer.ClassValueCoding(frame);
                        // The row is written only when the key is displayed and the matrix can
                        // compute a display value; the queue is told of the reply either way.
                        if (m_dicValueRow.TryGetValue(classValueCoding.M_structNodeValueNum, out dRow)
                            && m_cMatrix.CalculatedData(classValueCoding.M_structNodeValueNum, classValueCoding.M_uValueMag, out structShowData))
                        {
                            dRow[cnstrColumnData] = structShowData.ToString();
                        }
                        m_classScanQueue.Match(enIdentifierID, structNode, classValueCoding.M_nValNum);
                        break;
                    case EnumIdentifierID.DATA_PRM:
                        CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classPrmData = new CMatrix.ClassTransfer.ClassParameterCoding_ParameterData(frame);
                        // Same rule as for values: the row is written only for a displayed key
                        // with a computable result, and Match follows in every case.
                        if (m_dicParameterRow.TryGetValue(classPrmData.M_structNodeParameterNum, out dRow)
                            && m_cMatrix.CalculatedData(classPrmData, out structShowData))
                        {
                            dRow[cnstrColumnData] = structShowData.ToString();
                        }
                        m_classScanQueue.Match(enIdentifierID, structNode, classPrmData.M_uParNum);
                        break;
                }
            }
            catch (Exception ex)
            {
                mdiMPI.ClassLogFile.TraceException("FormDataAllInfo.SetData()", ex);
            }
        }
        #endregion
    }
}
