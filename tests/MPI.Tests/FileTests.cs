/*
 * Drives the running program's file menu handlers through reflection and answers each modal dialog
 * from the test thread, then checks the written files, the tables the forms show and the main
 * form's fields. Click queues a handler on the UI thread without waiting. Answer and FileDialog
 * wait for the dialog, act on its thread and wait for it to close. Done then waits for the handler
 * to return, which it can only do once its dialogs are answered, so that order is required. The
 * constructor waits for both bus nodes and switches to Setup level, and Dispose undoes the level,
 * the registry header and the written files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using MPI.Slider;
using Xunit;

namespace MPI.Tests
{
    /// <summary>
    /// Parameter data files (XML export/import, Export Txt, data table, compare), PC setup files and the
    /// command line, through the menu handlers of the running program; the test answers the dialogs.
    /// </summary>
    [Collection("Program")]
    public class FileTests : IDisposable
    {
        /// <summary>
        /// Written into m_strCurrentTree before Open or Import; the tree has been rebuilt once the
        /// field no longer holds this text, which is how the tests see that a reconnect happened.
        /// </summary>
        private const string cnstrMarker = "FileTests: import running";
        private static string s_strExport;      // one export at Setup level, the base of the import files
        private readonly ProgramFixture m_program;
        // kept: Mono's file dialog opens in the last folder it saw and fails on a removed one
        private static readonly string s_strDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mpi-file-tests")).FullName;
        /// <summary>
        /// Read when each test instance is created and written back in Dispose, so the registry's
        /// export header is the same after the test as before it.
        /// </summary>
        private readonly StructExportHeader m_structHeaderSaved = StructExportHeader.ReadRegistry();

        public FileTests(ProgramFixture program)
        {
            m_program = program;
            // Waits before the level change, since the tests below rely on the devices and on the
            // value and parameter counts of nodes 1 and 2.
            WaitForNodes();
            // Setup level decides which parameters the export holds: the tests expect
            // Calibration-level entries such as Temp. alarm to stay out.
            m_program.Call("SetUserLevelIcon", EnumModeLevel.Setup);
        }

        public void Dispose()
        {
            // Each leftover form is closed on its own thread through Invoke, so a dialog left open
            // does not block the next test's handler.
            foreach (Form form in OpenForms().Where(f => f != m_program.Form)) form.Invoke(new Action(form.Close));   // left by a failed test
            m_program.Call("SetUserLevelIcon", EnumModeLevel.Monitoring);
            m_structHeaderSaved.SaveRegistry();
            // Only files are deleted, including those in subfolders such as preset; the folders
            // themselves stay.
            foreach (string strFile in Directory.GetFiles(s_strDir, "*", SearchOption.AllDirectories)) File.Delete(strFile);
        }

        #region Jobs
        [Fact]
        public void ExportXmlHoldsEveryParameterOfTheChosenNodes()
        {
            string strFile = Export(Path.Combine(s_strDir, "gauge.xml"), 1);
            XElement root = XElement.Load(strFile);
            Assert.Equal("Anleitung", root.Name.LocalName);
            Assert.Contains(root.Nodes().OfType<XComment>(), c => c.Value == "SerienNo: T-1");
            // Only node 1 was checked in the export dialog, so every DataSet must carry NodeNum 1.
            Assert.All(root.Elements("DataSet"), d => Assert.Equal("1", (string)d.Element("NodeNum")));
            var dicPrm = Parameters(strFile);
            Assert.Equal("15.0", dicPrm[@"Gauge\Coating gauge\Coating thickness\Thickness min"]);
            Assert.Equal("Medium", dicPrm[@"Gauge\Coating gauge\Coating thickness\Filter"]);
            Assert.Equal("100", dicPrm[@"Gauge\Coating gauge\Layer profile\Profile points"]);
            Assert.DoesNotContain(dicPrm.Keys, k => k.Contains("Temp. alarm"));   // Calibration level
        }

        [Fact]
        public void CancelInTheSaveDialogWritesNothing()
        {
            // The serial number is typed and OK pressed, then the Save dialog is cancelled after a
            // name has been entered.
            Task task = Click("exportXmlfileToolStripMenuItem_Click");
            Answer(f => f is FormExportParameterData, f => { ((FormExportParameterData)f).textBoxSerialNumber.Text = "T-2"; return Press(f, "OK"); });
            FileDialog(Path.Combine(s_strDir, "T-2.xml"), "Cancel");
            Done(task);
            // Dispose empties the folder after each test and the base export lives beside it, so
            // any file found here could only come from this export.
            Assert.Empty(Directory.GetFiles(s_strDir));
        }

        [Fact]
        public void ImportListsWhatWasNotTaken()
        {
            // Both values are refused by the program: one lies beyond its border, the other is not
            // a choice of the list.
            string strFile = Edit(BaseExport(), "beyond.xml", new Dictionary<string, string> {
                { "Thickness min", "999.0" },   // border 100.0
                { "Filter", "Bogus" },          // not in the list
            });
            string[] arrNotTaken = Import(strFile);
            Assert.Contains(@"Gauge\Coating gauge\Coating thickness\Thickness min", arrNotTaken);
            Assert.Contains(@"Gauge\Coating gauge\Coating thickness\Filter", arrNotTaken);
            // A fresh export of node 1 shows that the refused value left the device at its old
            // 15.0.
            Assert.Equal("15.0", Parameters(Export(Path.Combine(s_strDir, "after.xml"), 1))[@"Gauge\Coating gauge\Coating thickness\Thickness min"]);
        }

        [Fact]
        public void ExportTxtListsTheTreeOfTheChosenNodes()
        {
            string strFile = Path.Combine(s_strDir, "gauge.txt");
            Task task = Click("exportTxtfileToolStripMenuItem1_Click");
            AnswerExportDialog("T-3", 1);
            FileDialog(strFile, "Save");
            Done(task);
            string strText = File.ReadAllText(strFile);
            // The spaces are part of the assertion, so a change in the column width of the text
            // export fails it.
            Assert.Contains("Serial number:                 T-3", strText);
            Assert.Matches(@"Thickness min\s+15\.0 um", strText);
            Assert.Contains("Operating time", strText);         // basic adjustment
            Assert.DoesNotContain("Power", strText);
            Assert.DoesNotContain("Output current", strText);   // values of node 2
            Assert.DoesNotContain("Simulator value", strText);  // values of the PC node
        }

        [Fact]
        public void ShowDataTableShowsTheTablesOfTheMatrix()
        {
            Task task = Click("showDataTableToolStripMenuItem_Click");
            // The form may fill its tables after it is shown, so the value is polled until it
            // appears instead of being read once.
            Form form = WaitForm(f => f is FormDataAllInfo);
            // the tables as the form fills them (on the UI thread): name -> names of the rows
            Func<string, string, string> actual = (strTable, strName) => Descendants(form).OfType<DataGridView>().Select(g => (DataTable)g.DataSource)
                .Single(t => t.TableName == strTable).Rows.Cast<DataRow>().Where(r => (string)r["Name"] == strName).Select(r => r["Actual"] as string).SingleOrDefault();
            Assert.True(m_program.WaitFor(() => actual("ParameterPrf", "Thickness min") == "15.0 um"), "the actual value of the parameter");
            // The rows are copied on the UI thread while the form is still open; pressing OK
            // afterwards lets the handler return.
            var dicRows = m_program.Ui(() => Descendants(form).OfType<DataGridView>().Select(g => (DataTable)g.DataSource)
                .ToDictionary(t => t.TableName, t => t.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToArray()));
            m_program.Ui(() => Press(form, "OK"));
            Done(task);
            Assert.Equal(new[] { "Device", "Module", "ValuePrf", "ParameterPrf" }, dicRows.Keys);
            Assert.Equal(new[] { "Power", "Gauge", "PC" }, dicRows["Device"]);
            Assert.Contains("Layer profile", dicRows["ValuePrf"]);
            Assert.DoesNotContain("Temp. alarm", dicRows["ParameterPrf"]);   // Calibration level
        }

        [Fact]
        public void CompareMarksTheParametersThatDiffer()
        {
            // A copy of the base export where only Thickness max differs from the device.
            string strFile = Edit(BaseExport(), "compare.xml", new Dictionary<string, string> { { "Thickness max", "40.0" } });
            Task task = Click("compareParameterDataToolStripMenuItem_Click");
            FileDialog(strFile, "Open");
            // The table is taken from the grid before OK closes the form, so it stays readable
            // after the dialog is gone.
            DataTable dataTable = Answer(f => f is FormShowTable, f => { var t = Descendants(f).OfType<DataGridView>().Single().DataSource; Press(f, "OK"); return (DataTable)t; });
            Done(task);
            DataRow rowMax = dataTable.Rows.Cast<DataRow>().Single(r => ((string)r["FullPath"]).EndsWith(@"\Thickness max"));
            // Column 2 holds the 40.0 from the file and column 4 marks the row as different with
            // "<>"; the unchanged Thickness min is marked "=".
            Assert.Equal(new[] { "1.4", "40.0", "35.0", "<>" }, new[] { rowMax[0], rowMax[2], rowMax[3], rowMax[4] });
            DataRow rowMin = dataTable.Rows.Cast<DataRow>().Single(r => ((string)r["FullPath"]).EndsWith(@"\Thickness min"));
            Assert.Equal("=", rowMin[4]);
        }

        [Fact]
        public void PcSetupSaveAsOpenAndSave()
        {
            string strFile = Path.Combine(s_strDir, "setup.pcc");
            // Done runs the answer first, then waits, so the Save dialog is answered while the
            // handler blocks on it.
            Done(Click("mnSavePCSetup_Click"), () => FileDialog(strFile, "Save"));
            string[] arrLines = File.ReadAllLines(strFile);
            Assert.Equal(new[] { "Galviren MPI PC-Setup", "pccfile_ver: 1.01" }, arrLines.Take(2));
            // Two header lines and one more leading line, then 50 parameter lines: 3 + 50 = 53
            // lines.
            Assert.Equal(3 + 50, arrLines.Length);
            try
            {
                m_program.Ui(() => Set("m_strCurrentTree", cnstrMarker));
                Done(Click("openToolStripMenuItem_Click"), () => FileDialog(strFile, "Open"));
                // Open records the file in m_strFileNameIni, which Save below writes to without
                // asking for a name.
                Assert.Equal(strFile, Get("m_strFileNameIni"));
                Assert.True(m_program.WaitFor(() => (string)Get("m_strCurrentTree") != cnstrMarker), "no reconnect after Open");
                WaitForNodes();
                // Deleted so that Save has to write the file again; equal lines then show that
                // Save writes what Save As wrote.
                File.Delete(strFile);
                Done(Click("saveToolStripMenuItem_Click"));
                Assert.Equal(arrLines, File.ReadAllLines(strFile));
            }
            finally
            {
                // Clears the open file name and disables the save item so later tests, such as the
                // refused-file test that expects an empty name, start without an open setup file.
                m_program.Ui(() => { Set("m_strFileNameIni", ""); ((ToolStripMenuItem)Get("saveToolStripMenuItem1")).Enabled = false; });
            }
        }

        [Fact]
        public void ExportPresetFromTheCommandLine()
        {
            string strFolder = Path.Combine(s_strDir, "preset");
            Directory.CreateDirectory(strFolder);
            // The preset gives folder and file pattern, then the serial number, the tag and the
            // node; the asserts below show the prefixes SNO and TAG are stripped, giving C-7 and
            // tag7, and N2 becomes Node2.
            mdiMPI.m_classCmdLine = new mdiMPI.ClassCmdLine(new[] { "MPI.exe", "/EXPORT:" + strFolder + "/*.xml;SNOC-7;TAGtag7;N2" });
            try
            {
                Task task = Click("exportXmlfileToolStripMenuItem_Click");
                string[] arrPreset = Answer(f => f is FormExportParameterData, f =>
                {
                    var form = (FormExportParameterData)f;
                    var arr = new[] { form.textBoxSerialNumber.Text, form.M_structExportHeader.M_strTagNumber, form.M_enNodeID.ToString() };
                    Press(f, "OK");
                    return arr;
                });
                Assert.Equal(new[] { "C-7", "tag7", EnumNodeID.Node2.ToString() }, arrPreset);
                // A null name keeps the name the dialog proposes from the preset, and the folder
                // must then hold exactly one file.
                FileDialog(null, "Save");
                Done(task);
                string strFile = Assert.Single(Directory.GetFiles(strFolder));
                Assert.All(XElement.Load(strFile).Elements("DataSet"), d => Assert.Equal("2", (string)d.Element("NodeNum")));
            }
            finally
            {
                // Replaced by a command line built without arguments so later exports are not
                // preset.
                mdiMPI.m_classCmdLine = new mdiMPI.ClassCmdLine();
            }
        }
        #endregion

        #region Rules
        [Fact]
        public void ExportThenImportGivesTheSameParameters()
        {
            string strA = BaseExport();
            // B changes three parameters; importing it and exporting C must give B again, and
            // importing A back must give A, so the device ends as it began.
            string strB = Edit(strA, "changed.xml", new Dictionary<string, string> { { "Thickness max", "40.0" }, { "Filter", "Fast" }, { "Ramp time", "3.5" } });
            // Nothing but the self-advancing counters may be reported as not taken.
            Assert.DoesNotContain(Import(strB), p => !IsCounter(p));
            var dicC = Parameters(Export(Path.Combine(s_strDir, "C.xml")));
            // Assert.Equal compares the pairs in order, so the export must also keep the parameter
            // order.
            Assert.Equal(Parameters(strB).Where(p => !IsCounter(p.Key)), dicC.Where(p => !IsCounter(p.Key)));

            Assert.DoesNotContain(Import(strA), p => !IsCounter(p));
            var dicD = Parameters(Export(Path.Combine(s_strDir, "D.xml")));
            Assert.Equal(Parameters(strA).Where(p => !IsCounter(p.Key)), dicD.Where(p => !IsCounter(p.Key)));
        }

        [Fact]
        public void ImportOfAFileWithAMissingElementIsReported()
        {
            string strFile = Path.Combine(s_strDir, "missing.xml");
            // A DataSet with no FullPath, node number or value, which the import has to report
            // instead of applying.
            File.WriteAllText(strFile, "<Anleitung><DataSet><ModuleDesignator>01001</ModuleDesignator><Typ>Parameter</Typ></DataSet></Anleitung>");
            Task task = Click("importXmlfileToolStripMenuItem_Click");
            FileDialog(strFile, "Open");
            Answer(f => IsMessage(f, "Import Error"), f => Press(f, "OK"));
            Done(task);
            // Neither the progress form nor the result table may be left open after the error.
            Assert.DoesNotContain(OpenForms(), f => f is FormSlider || f is FormResultSetPrmData);
        }

        [Fact]
        public void CancelStopsTheImport()
        {
            // a value the node refuses keeps the import sending for seconds
            string strFile = Edit(BaseExport(), "cancel.xml", new Dictionary<string, string> { { "Thickness min", "999.0" } });
            Task task = Click("importXmlfileToolStripMenuItem_Click");
            FileDialog(strFile, "Open");
            Answer(f => f is FormSlider, f => Press(f, "Cancel"));
            Answer(f => IsMessage(f, "Error"), f => Press(f, "OK"));
            Done(task);
            Assert.DoesNotContain(OpenForms(), f => f is FormSlider || f is FormResultSetPrmData);
        }

        [Theory]
        [InlineData("Other header", 50)]
        [InlineData("Galviren MPI PC-Setup", 10)]
        public void PcSetupFileWithAWrongHeaderOrTooFewLinesIsRefused(string strHeader, int nParameters)
        {
            string strGood = Path.Combine(s_strDir, "good.pcc"), strBad = Path.Combine(s_strDir, "bad.pcc");
            // Writes a valid setup file directly, without the Save dialog.
            m_program.Call("SavePccFileData", strGood);
            string[] arrLines = File.ReadAllLines(strGood);
            File.WriteAllLines(strBad, new[] { strHeader }.Concat(arrLines.Skip(1).Take(2 + nParameters)));
            Task task = Click("openToolStripMenuItem_Click");
            FileDialog(strBad, "Open");
            // The refusal box is found by its caption ending in (27), and the text of its first
            // label is returned.
            string strMessage = Answer(f => f.Text.EndsWith("(27)"), f => { string s = Descendants(f).OfType<Label>().First().Text; Press(f, "OK"); return s; });
            Done(task);
            Assert.Equal("The pcc-file is not correct!", strMessage);
            Assert.Equal("", Get("m_strFileNameIni"));
        }

        [Fact]
        public void EachCommandLineSwitchIsParsed()
        {
            // The export switch carries path pattern, serial, tag and two nodes; the import switch
            // is written in lower case, so switch names must be matched regardless of case.
            var classCmdLine = new mdiMPI.ClassCmdLine(new[] { "MPI.exe", "/EXPORT:/data/out/*.xml;SNO123;TAGt9;N1;N7", "/import:/data/in/para.xml",
                "/FILE:/data/x.pcc", "/INFO", "/UARTLOG", "/DEBUG", "/LOG:1.2" });
            var export = classCmdLine.m_classExportCmdLine;
            // The folder keeps its trailing slash, the *.xml pattern gives an empty file name and
            // N1 and N7 are combined as flags.
            Assert.Equal(new object[] { false, "/data/out/", "", "123", "t9", EnumNodeID.Node1 | EnumNodeID.Node7 },
                new object[] { export.IsEmpty, export.M_strPath, export.M_strFilename, export.M_strSerienNumber, export.M_strTag, export.M_enNodeID });
            var import = classCmdLine.m_classImportCmdLine;
            // The import path is the folder without a trailing slash, and the file name keeps the
            // full path.
            Assert.Equal(new object[] { false, "/data/in", "/data/in/para.xml" }, new object[] { import.IsEmpty, import.M_strPath, import.M_strFilename });
            Assert.Equal("/data/x.pcc", classCmdLine.m_classInitFilePcc.M_strFileNameIni);
            // /LOG sets IsDiagramLogMenu; no switch sets IsPWFactory, so it stays false.
            Assert.Equal(new[] { true, true, true, true, false }, new[] { classCmdLine.IsInfo, classCmdLine.IsUartLog, classCmdLine.IsDebug, classCmdLine.IsDiagramLogMenu, classCmdLine.IsPWFactory });
            // An export value without the ;-separated fields leaves the export part empty.
            Assert.True(new mdiMPI.ClassCmdLine(new[] { "MPI.exe", "/EXPORT:no-file" }).m_classExportCmdLine.IsEmpty);
        }
        #endregion

        #region Helpers
        private TreeView Tree { get { return ((Control)m_program.Get("treeViewNew")).Controls.OfType<TreeView>().First(); } }

        /// <summary>The scan has found the devices and the value and parameter counts of both stand-in nodes
        /// (the import maps only nodes with known counts).</summary>
        private void WaitForNodes()
        {
            EnumNodeID enBusNodes = EnumNodeID.Node1 | EnumNodeID.Node2;
            // The scan marks each node whose counts it knows in the flags of M_enNodeID2, read by
            // reflection from m_classWaiting2.
            Func<EnumNodeID> nodes = () => { object o = Get("m_classWaiting2"); return (EnumNodeID)o.GetType().GetProperty("M_enNodeID2").GetValue(o); };
            // At least three device entries and both node bits, with up to 60 seconds for the
            // scan.
            Assert.True(m_program.WaitFor(() => Tree.Nodes.Count >= 3 && (nodes() & enBusNodes) == enBusNodes, 60000),
                "devices and counts of both stand-in nodes");
        }

        private object Get(string strName) { return m_program.Get(strName); }

        private void Set(string strName, object value)
        {
            // Sets a private field of the main form; callers run it on the UI thread.
            typeof(mdiMPI).GetField(strName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m_program.Form, value);
        }

        /// <summary>A menu handler, started on the UI thread and not waited for: its dialogs are modal.</summary>
        private Task Click(string strHandler)
        {
            // The completion source carries the handler's return or exception back to Done, where
            // task.Wait rethrows it.
            var tcs = new TaskCompletionSource<bool>();
            MethodInfo method = typeof(mdiMPI).GetMethod(strHandler, BindingFlags.Instance | BindingFlags.NonPublic);
            // BeginInvoke only queues the call, because the handler opens modal dialogs and would
            // block the test thread until they are answered.
            m_program.Form.BeginInvoke(new Action(() =>
            {
                try { method.Invoke(m_program.Form, new object[] { m_program.Form, EventArgs.Empty }); tcs.SetResult(true); }
                catch (Exception ex) { tcs.SetException(ex); }
            }));
            return tcs.Task;
        }

        private static void Done(Task task, Action answer = null)
        {
            if (answer != null) answer();
            // Up to three minutes for the handler to return after its last dialog.
            Assert.True(task.Wait(180000), "the menu handler did not return");
        }

        private Form[] OpenForms()
        {
            return m_program.Ui(() => Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray());
        }

        private Form WaitForm(Func<Form, bool> match)
        {
            Form form = null;
            Assert.True(m_program.WaitFor(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f))) != null, 180000),
                "the dialog did not open");
            // The dialog must belong to the main window's thread, because Answer runs its action
            // through the dialog's Invoke.
            Assert.False(m_program.Ui(() => form.InvokeRequired), "the dialog runs on a thread other than the main window's");
            return form;
        }

        /// <summary>Waits for the dialog, runs act on its thread, waits until it is gone.</summary>
        private T Answer<T>(Func<Form, bool> match, Func<Form, T> act)
        {
            Form form = WaitForm(match);
            T result = (T)form.Invoke(new Func<T>(() => act(form)));
            // A modal dialog may only be hidden rather than disposed, so either state counts as
            // closed.
            Assert.True(m_program.WaitFor(() => form.IsDisposed || !form.Visible), "the dialog stays open");
            return result;
        }

        private static bool Press(Form form, string strButton)
        {
            // First throws if the form has no button with this text.
            Descendants(form).OfType<Button>().First(b => b.Text == strButton).PerformClick();
            return true;
        }

        private static bool IsMessage(Form form, string strCaption)
        {
            return form.GetType().Name == "MessageBoxForm" && form.Text == strCaption;
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            // Depth-first: each control comes before its own descendants.
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child)) yield return grandChild;
            }
        }

        /// <summary>Mono's file dialog: the file name (null: as proposed), then the button.</summary>
        private void FileDialog(string strFile, string strButton)
        {
            Answer(f => f.GetType().Name == "DialogForm", f =>
            {
                // The name box is the one control of exact type ComboBox with DropDown style;
                // Single throws if there are none or several.
                if (strFile != null) f.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = strFile;
                return Press(f, strButton);
            });
        }

        private void AnswerExportDialog(string strSerialNo, params int[] arrNode)
        {
            Answer(f => f is FormExportParameterData, f =>
            {
                var form = (FormExportParameterData)f;
                form.textBoxSerialNumber.Text = strSerialNo;
                for (int i = 0; i < form.checkedListBoxData.Items.Count; i++)
                {
                    // Items start with N, the node number and a colon: for node 1, "N1:" matches
                    // "N1: ..." but not "N10: ...". An empty array checks every item.
                    bool bChecked = arrNode.Length == 0 || arrNode.Any(n => form.checkedListBoxData.Items[i].ToString().StartsWith("N" + n + ":"));
                    form.checkedListBoxData.SetItemChecked(i, bChecked);
                }
                return Press(f, "OK");
            });
        }

        /// <summary>Export Data File through the menu; no node given: all.</summary>
        private string Export(string strFile, params int[] arrNode)
        {
            Task task = Click("exportXmlfileToolStripMenuItem_Click");
            // The serial number is always T-1, which the XML export writes as its SerienNo
            // comment.
            AnswerExportDialog("T-1", arrNode);
            FileDialog(strFile, "Save");
            Done(task);
            Assert.True(File.Exists(strFile), "no export file");
            return strFile;
        }

        private string BaseExport()
        {
            // Exported once with all nodes and reused by later tests; exported again only if the
            // copy has gone.
            if (s_strExport == null || !File.Exists(s_strExport))
            {
                string strFile = Export(Path.Combine(s_strDir, "base.xml"));
                // The copy sits beside the test folder, not inside it, so Dispose's deletion does
                // not remove it.
                s_strExport = s_strDir + "-base.xml";
                File.Copy(strFile, s_strExport, true);
            }
            return s_strExport;
        }

        /// <summary>Import Data File through the menu; returns the full paths the result table lists as not taken
        /// (none with the message that all was taken), after the tree is rebuilt.</summary>
        private string[] Import(string strFile)
        {
            m_program.Ui(() => Set("m_strCurrentTree", cnstrMarker));
            Task task = Click("importXmlfileToolStripMenuItem_Click");
            FileDialog(strFile, "Open");
            string[] arrNotTaken = Answer(f => f is FormResultSetPrmData || IsMessage(f, "Info"), f =>
            {
                var formResult = f as FormResultSetPrmData;
                // The Info message appears when every parameter was taken, so no rows means an
                // empty list.
                string[] arr = formResult == null ? new string[0]
                    : ((DataTable)formResult.dataGridView1.DataSource).Rows.Cast<DataRow>().Select(r => (string)r["FullPath"]).ToArray();
                Press(f, "OK");
                return arr;
            });
            Done(task);
            // The import reconnects and rebuilds the tree; the tests wait for it before exporting
            // again.
            Assert.True(m_program.WaitFor(() => (string)Get("m_strCurrentTree") != cnstrMarker), "no reconnect after the import");
            WaitForNodes();
            return arrNotTaken;
        }

        private static Dictionary<string, string> Parameters(string strFile)
        {
            // Only DataSets of Typ Parameter are read; ToDictionary throws if two of them share a
            // FullPath.
            return XElement.Load(strFile).Elements("DataSet").Where(d => (string)d.Element("Typ") == "Parameter")
                .ToDictionary(d => (string)d.Element("FullPath"), d => (string)d.Element("Parameter"));
        }

        /// <summary>Copy of an export with new values for the parameters of these names.</summary>
        private string Edit(string strFrom, string strName, Dictionary<string, string> dicValue)
        {
            XElement root = XElement.Load(strFrom);
            foreach (var pair in dicValue)
            {
                // Single throws if the parameter name is missing or occurs in more than one
                // DataSet, so only names unique across all nodes can be edited.
                root.Elements("DataSet").Single(d => (string)d.Element("ParameterName") == pair.Key).Element("Parameter").Value = pair.Value;
            }
            string strFile = Path.Combine(s_strDir, strName);
            root.Save(strFile);
            return strFile;
        }

        /// <summary>Counters the stand-in nodes advance themselves (read-only)</summary>
        private static bool IsCounter(string strFullPath)
        {
            return strFullPath.EndsWith(@"\Operating time") || strFullPath.EndsWith(@"\Charge");
        }
        #endregion
    }
}
