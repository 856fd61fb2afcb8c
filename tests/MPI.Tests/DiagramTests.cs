/*
 * Tests drive the running program from its own process, through reflection and its UI thread, and
 * share one ProgramFixture with every class in the "Program" collection. Each test reaches the
 * program's state through m_program.Get, Call, Ui and WaitFor, and clicks tree nodes with Select,
 * which calls the selection handler directly. P/Invoke calls into the PC node's library read and
 * write that node's values and parameters. Each test puts back what it changed in a finally block:
 * files, registry values, menu items, timers and the PC node's values.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MPI.Tests
{
    /// <summary>Value simulator, diagrams and the value log.</summary>
    [Collection("Program")]
    public class DiagramTests
    {
        /// <summary>
        /// Lets Field, Member and Curves reach private and public, static and instance members
        /// alike.
        /// </summary>
        private const BindingFlags cnAll = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        private readonly ProgramFixture m_program;
        public DiagramTests(ProgramFixture program)
        {
            m_program = program;
            // Every test looks up nodes under "Gauge", "Power" or "PC", so this waits until the
            // scan has put at least three top-level nodes into the tree.
            Assert.True(m_program.WaitFor(() => Tree.Nodes.Count >= 3), "the bus scanned");
        }

        // the PC node's library, loaded into this process by the program
        [DllImport("Galviren_C_Code_DLL2.dll")] private static extern void PrHApplnSavePrmAry(ushort[,] ary);
        /// <summary>
        /// SetPcParameter reads the whole parameter array with the call above, changes one entry
        /// and writes the array back with this one.
        /// </summary>
        [DllImport("Galviren_C_Code_DLL2.dll")] private static extern void PrHApplnInitPrmAry(ushort[,] ary);
        /// <summary>
        /// Fills fr with the frame of value val; WithSimulator takes the value from bytes 5 (high)
        /// and 6 (low) and the status from byte 7, the same parts WriteValue takes back as d and
        /// st.
        /// </summary>
        [DllImport("Galviren_C_Code_DLL2.dll")] private static extern void PrHApplnGetValue(byte apln, byte val, byte[] fr);
        [DllImport("Galviren_C_Code_DLL2.dll")] private static extern void PrHApplnWriteValue(byte apln, byte val, int d, byte st);

        #region Value simulator
        [Fact]
        public void SimulatorTransmitReachesThePcNodeAndTheValueItFeeds()
        {
            WithSimulator(sim =>
            {
                // While the simulator is shown the main form has the width m_nWidth; WithSimulator
                // checks that it returns to cnWinWeidth afterwards.
                Assert.Equal(m_program.Get("m_nWidth"), m_program.Ui(() => m_program.Form.Width));
                Assert.True(m_program.Ui(() => sim.Visible));
                Transmit(sim, 40000);
                // The 24-character prefix is exactly "Value: 40000; Status: OK", so anything the
                // simulator appends after it is ignored.
                Assert.Equal("Value: 40000; Status: OK", m_program.Ui(() => sim.ToString()).Substring(0, 24));

                // The raw 40000 is expected to show as 61.0 on the PC node and as 30.51 on the
                // rectifier's output current.
                Assert.Equal("61.0 Ok", ProcessValue("PC", "MPI PC node", "Simulator value", "61.0 Ok"));
                Assert.Equal("30.51 Ok", ProcessValue("Power", "Rectifier", "Output current", "30.51 Ok"));    // its source: the PC node's value 2
            });
        }

        [Fact]
        public void SimulatedValueBeyondALimitShowsItsStatus()
        {
            WithSimulator(sim =>
            {
                Select("PC", "MPI PC node", "Simulator value");                                     // shown from now on by tmGalviren
                // Setting the up-down alone, without a transmit, already moves the slider status
                // to OUT_OF_SPEC.
                m_program.Ui(() => Find<NumericUpDown>(sim, "numericUpDownValue").Value = 63000);   // over range 62259
                Assert.Equal(EnumSliderStatus.OUT_OF_SPEC, m_program.Ui(() => ((UserControlValueSimulator)sim).M_enSliderStatus));
                // Only a transmit beyond the flow limit checks the Fail radio button.
                Transmit(sim, 64500);                                                               // over flow 64225
                Assert.True(m_program.Ui(() => Find<RadioButton>(sim, "rdbFail").Checked));

                Assert.Equal("98.4 Fail", ProcessValue("PC", "MPI PC node", "Simulator value", "98.4 Fail"));
                // Only the status suffix is checked here, so any number in front of " Fail"
                // passes.
                Assert.EndsWith(" Fail", ProcessValue("Power", "Rectifier", "Output current", " Fail"));
            });
        }

        [Fact]
        public void SelfTimedPeriodSendsTheValueByItself()
        {
            WithSimulator(sim =>
            {
                // The timer that sends the value when a self-timed period is set.
                var tmSelfTransmit = (Timer)m_program.Get("tm_SelfTransmit");
                Button transmit = m_program.Ui(() => Find<Button>(sim, "btnTransmit"));
                try
                {
                    SetPcParameter(12, 500);                                                        // self-timed period 500 ms
                    // The program applies the new parameter later, hence the wait: a non-zero
                    // period disables the Transmit button and starts the timer.
                    Assert.True(m_program.WaitFor(() => !transmit.Enabled && tmSelfTransmit.Enabled));
                    // No click follows, so the 15.25 on the rectifier can only come from the timer
                    // sending the new 20000.
                    m_program.Ui(() => Find<NumericUpDown>(sim, "numericUpDownValue").Value = 20000);
                    Assert.Equal("15.25 Ok", ProcessValue("Power", "Rectifier", "Output current", "15.25 Ok"));
                }
                finally
                {
                    // A period of 0 gives manual transmits back, which the other simulator tests
                    // rely on.
                    SetPcParameter(12, 0);
                }
                Assert.True(m_program.WaitFor(() => transmit.Enabled && !tmSelfTransmit.Enabled));
            });
        }
        #endregion

        #region Diagram
        [Fact]
        public void DiagramDrawsTheDataSetsAndClosingDisablesTheMenu()
        {
            var menu = (ToolStripMenuItem)m_program.Get("diagramToolStripMenuItem");
            var button = (ToolStripItem)m_program.Get("toolStripButtonDiagram");
            // Remembered so that KeepDiagramFile removes the diagram file only when this test
            // created it.
            bool bDiagramFile = File.Exists(FormDiagramData.cnstrFilename);
            // The level is set before any selection and put back to Monitoring in the finally
            // block.
            SetUserLevel(EnumModeLevel.Factory);
            try
            {
                Select("Gauge", "Coating gauge", "Coating thickness");
                // WaitFor must run its full 2000 ms and return false: a plain value such as
                // Coating thickness enables neither the menu item nor the button.
                Assert.False(m_program.WaitFor(() => menu.Enabled || button.Enabled, 2000));
                Select("Gauge", "Coating gauge", "Layer profile");
                Assert.True(m_program.WaitFor(() => menu.Enabled && button.Enabled));
                m_program.Ui(() => button.PerformClick());

                var form = (FormDiagramData)m_program.Get("m_formDiagram");
                IList curves = null;
                // The diagram is ready once it shows exactly one curve of 100 points from the
                // module with serial number 1001.
                Assert.True(m_program.WaitFor(() => form.Visible && (curves = Curves(form, "M_listCurves")).Count == 1
                    && Field<IList>(curves[0], "M_listPoints").Count == 100 && form.M_nModulSerienNo == 1001));
                int nColor = 0;
                // The colour of data set 0 kept in the registry must match the curve's colour as
                // an ARGB integer.
                Assert.True(MPI.mdiMPI.ClassRegistry.GetRegData("ColorDataSet0", ref nColor));
                Assert.Equal(nColor, m_program.Ui(() => Field<Color>(curves[0], "M_color").ToArgb()));
                Assert.True(m_program.Ui(() => Field<CheckBox>(form, "checkBoxReference").Right <= form.ClientSize.Width));
                Assert.Equal(FormDiagrammColor.ClassDiagramColor.GetColorData(0), m_program.Ui(() => Field<Color>(curves[0], "M_color")));
                Assert.Equal("Vertical", m_program.Ui(() => Field<object>(Curves(form, "M_listMarkers")[0], "M_enKind").ToString()));
                // The curve object is compared by reference, so the wait below only ends when
                // tm_DiagramGraph has replaced it with a new one.
                object first = m_program.Ui(() => curves[0]);
                Assert.True(m_program.WaitFor(() => Curves(form, "M_listCurves")[0] != first), "refreshed by tm_DiagramGraph");

                // The menu and button are checked at once, in the same UI step as the close, while
                // the graph timer is allowed to stop later.
                m_program.Ui(() => form.Close());
                Assert.False(m_program.Ui(() => menu.Enabled || button.Enabled));
                Assert.True(m_program.WaitFor(() => !((Timer)m_program.Get("tm_DiagramGraph")).Enabled));
            }
            finally
            {
                SetUserLevel(EnumModeLevel.Monitoring);
                KeepDiagramFile(bDiagramFile);
            }
        }

        [Fact]
        public void DataSetWithMarkersDrawsThemAndKeepsThemInTheFile()
        {
            string strRef = TempFile(".ref");
            bool bDiagramFile = File.Exists(FormDiagramData.cnstrFilename);
            // Both forms are created on the UI thread but never shown; the finally block disposes
            // them.
            var form = m_program.Ui(() => new FormDiagramData());
            var reference = m_program.Ui(() => new FormDiagramData { IsReferenceDiagram = true });
            try
            {
                m_program.Ui(() =>
                {
                    // ratio data (type 1 << 1): horizontal marker 1 at 51 = 20 %; an inactive marker draws nothing
                    form.SetDataSet(0, DataSet(0x02, 0x01 | 1 << 1 | 1 << 4, 51, 255, 102), "");
                    // The second data set has marker bit 0 clear, so it adds no marker; both
                    // SetDataSet calls write the diagram file, which is copied next as a reference
                    // file.
                    form.SetDataSet(1, DataSet(0x00, 0x00 | 2 << 1, 1, 10, 20), "");
                    File.Copy(FormDiagramData.cnstrFilename, strRef);
                });
                // Marker position 51 of the full byte 255 gives 51 / 255 = 20 %, hence Y 20 at X
                // 0.
                Assert.Equal(new[] { "Horizontal M1 0 20" }, m_program.Ui(() => Markers(form)));
                // In ratio data the first byte 255 maps to 100 %; the second byte, 102, would map
                // to 40 %.
                Assert.Equal(new PointF(0, 100), m_program.Ui(() => Field<IList>(Curves(form, "M_listCurves")[0], "M_listPoints")[0]));

                // The reference form names the curves "Reference n" by data-set index and reads
                // the markers back from the file.
                Assert.True(m_program.Ui(() => reference.LoadReference(strRef)));
                Assert.Equal(new[] { "Reference 0", "Reference 1" }, m_program.Ui(() => Curves(reference, "M_listCurves").Cast<object>().Select(c => Field<string>(c, "M_strName")).ToArray()));
                Assert.Equal(new[] { "Horizontal M1 0 20" }, m_program.Ui(() => Markers(reference)));
            }
            finally
            {
                m_program.Ui(() => { form.Dispose(); reference.Dispose(); });
                File.Delete(strRef);
                KeepDiagramFile(bDiagramFile);
            }
        }

        [Fact]
        public void DiagramFilesExportRemoveAndLoadAsReference()
        {
            var export = (ToolStripItem)m_program.Get("exportDiagramFileToolStripMenuItem");
            var remove = (ToolStripItem)m_program.Get("removeDiagramFileToolStripMenuItem");
            var load = (ToolStripMenuItem)m_program.Get("diagramFileToolStripMenuItem");
            string strRef = TempFile(".ref");
            // The current reference file value is kept so that the finally block can put it back
            // on the form.
            object reference = m_program.Get("m_structReferenceFile");
            string strRegFile = null;
            bool bRegEnabled = true;
            // Each GetRegData result records whether the value existed, so RestoreRegistry can
            // either write the old data back or delete the value.
            bool bRegFile = MPI.mdiMPI.ClassRegistry.GetRegData(MPI.mdiMPI.ClassRegistry.EnumKeyID.ReferenceFile, ref strRegFile);
            bool bRegEnabledSet = MPI.mdiMPI.ClassRegistry.GetRegData(MPI.mdiMPI.ClassRegistry.EnumKeyID.ReferenceFileEnabled, ref bRegEnabled);
            try
            {
                // A throwaway form writes the diagram file with a single data set of three bytes.
                m_program.Ui(() => { using (var form = new FormDiagramData()) form.SetDataSet(0, DataSet(0, 0, 0, 7, 8, 9), ""); });
                // Enables the diagram file menu items as if the program had found a file.
                m_program.Call("SetMenuDiagramFile", true);

                FileDialog("exportDiagramToolStripMenuItem_Click", strRef);
                Assert.True(m_program.WaitFor(() => File.Exists(strRef)));
                // The export is a plain copy of the diagram file.
                Assert.Equal(File.ReadAllText(FormDiagramData.cnstrFilename), File.ReadAllText(strRef));

                FileDialog("diagramFileToolStripMenuItem_Click", strRef);
                // Loading a reference puts the file name in parentheses at the end of the menu
                // text, and the path and its enabled flag into the registry.
                Assert.True(m_program.WaitFor(() => load.Text.EndsWith("(" + Path.GetFileName(strRef) + ")")));
                string strFile = null;
                bool bEnabled = false;
                Assert.True(MPI.mdiMPI.ClassRegistry.GetRegData(MPI.mdiMPI.ClassRegistry.EnumKeyID.ReferenceFile, ref strFile)
                    && MPI.mdiMPI.ClassRegistry.GetRegData(MPI.mdiMPI.ClassRegistry.EnumKeyID.ReferenceFileEnabled, ref bEnabled));
                Assert.Equal(strRef, strFile);
                Assert.True(bEnabled);
                // A new diagram form picks the reference up by itself.
                Assert.True(m_program.Ui(() => { using (var form = new FormDiagramData()) return form.IsReferenceDiagram; }));
                m_program.Call("SetText");                                  // as Load and a change of language do
                Assert.EndsWith("(" + Path.GetFileName(strRef) + ")", m_program.Ui(() => load.Text));

                // The handler and both checks run in one UI call, so nothing else on the UI thread
                // runs between them.
                Assert.Equal("False False", m_program.Ui(() =>
                {
                    m_program.Call("removeDiagramFileToolStripMenuItem_Click", this, EventArgs.Empty);
                    return File.Exists(FormDiagramData.cnstrFilename) + " " + (export.Enabled || remove.Enabled);
                }));
            }
            finally
            {
                File.Delete(strRef);
                RestoreRegistry(MPI.mdiMPI.ClassRegistry.EnumKeyID.ReferenceFile, bRegFile, strRegFile);
                RestoreRegistry(MPI.mdiMPI.ClassRegistry.EnumKeyID.ReferenceFileEnabled, bRegEnabledSet, bRegEnabled);
                m_program.Ui(() =>
                {
                    // The saved reference value is written back first so that SetText builds the
                    // menu text without the test's file name.
                    Member("m_structReferenceFile").SetValue(m_program.Form, reference);
                    m_program.Call("SetText");
                    ((Form)m_program.Get("m_formDiagram")).Dispose();       // the reference stays out of the next diagram
                });
            }
        }
        #endregion

        #region Value log
        [Fact]
        public void ValueLogRecordsTheSelectedValueAndShowsItsGraph()
        {
            var add = (ToolStripItem)m_program.Get("addLogFileToolStripMenuItem");
            var export = (ToolStripItem)m_program.Get("exportLogFileDataToolStripMenuItem");
            var remove = (ToolStripItem)m_program.Get("removeLogFileDataToolStripMenuItem");
            string strExport = TempFile(".txt");
            try
            {
                Select("Gauge", "Coating gauge", "Coating thickness");
                // The menu's Opening handler decides whether Add is enabled for the selected
                // value; a fresh CancelEventArgs lets it run as on a right click.
                m_program.Call("contextMenuStripLogFunction_Opening", this, new System.ComponentModel.CancelEventArgs());
                Assert.True(m_program.Ui(() => add.Enabled));
                m_program.Call("addLogFileToolStripMenuItem_Click", this, EventArgs.Empty);
                Assert.Equal("Log: Coating gauge.Coating thickness", m_program.Ui(() => ((ToolStripItem)m_program.Get("toolStripStatusLabelLogWrite")).Text));
                m_program.Call("showGraphToolStripMenuItem_Click", this, EventArgs.Empty);

                var form = (FormDiagramValue)m_program.Get("m_formDiagramValue");
                // At least two points mean the log has been written more than once.
                Assert.True(m_program.WaitFor(() => form.Visible && Field<IList>(Curves(form, "M_listCurves")[0], "M_listPoints").Count >= 2
                    && export.Enabled && remove.Enabled));
                string[] lines = File.ReadAllLines(FormDiagramValue.cnstrFilename);
                // The file may hold more than one log, so the header of the last one is used along
                // with the record right after it.
                int nHeader = Array.FindLastIndex(lines, l => l.StartsWith("Date;"));
                Assert.Equal("Date;Time;Coating gauge.Coating thickness [um];Status", lines[nHeader]);
                // A record is a day.month.year date, a time, the value and its status, Ok or
                // OutOfSpecification.
                Assert.Matches(@"^\d\d\.\d\d\.\d{4};\d\d:\d\d:\d\d;[\d.]+;(Ok|OutOfSpecification)$", lines[nHeader + 1]);

                FileDialog("exportLogFileDataToolStripMenuItem_Click", strExport);
                // The export starts with the same first line as the log file.
                Assert.True(m_program.WaitFor(() => File.Exists(strExport) && File.ReadAllLines(strExport)[0] == lines[0]));
                Assert.Equal("False False", m_program.Ui(() =>
                {
                    m_program.Call("removeLogFileDataToolStripMenuItem_Click", this, EventArgs.Empty);    // in one go: the next tick writes a new log
                    return File.Exists(FormDiagramValue.cnstrFilename) + " " + (export.Enabled || remove.Enabled);
                }));
            }
            finally
            {
                File.Delete(strExport);
                m_program.Ui(() =>
                {
                    // no menu item ends a log: the program as it was started, without /LOG:
                    Member("m_classCurrentLogScanValue").SetValue(m_program.Form, new mdiMPI.ClassCurrentLogScanValue());
                    // The value graph is disposed only if one was created.
                    var form = (Form)m_program.Get("m_formDiagramValue");
                    if (form != null) form.Dispose();
                    ((Timer)m_program.Get("tm_LogWriteGraph")).Enabled = false;
                    ((ToolStripItem)m_program.Get("toolStripStatusLabelLogWrite")).Text = "";
                    m_program.Call("ShowMenuDiagramValue", false);
                    File.Delete(FormDiagramValue.cnstrFilename);
                    // With the log file deleted, its menu items are switched off as the program
                    // would find them.
                    m_program.Call("SetMenuDiagramValueFile", false);
                });
            }
        }

        [Fact]
        public void LogArgumentNamingAValueNotOnTheBusWaitsForIt()
        {
            // The /LOG: argument lists three entries separated by ';'.
            var cmdLine = new mdiMPI.ClassCmdLine(new[] { "MPI.exe", "/LOG:Gauge.Coating thickness;Gauge.Nothing;5.1" });
            Assert.True(cmdLine.IsDiagramLogMenu);

            var log = new mdiMPI.ClassCurrentLogScanValue();
            var matrix = (CMatrix)m_program.Get("m_cMatrix");
            // Returns the number of entries read, here 3.
            Assert.Equal(3, log.SetNodeAndValueName(cmdLine.m_classDiagrammLogMenu.M_strData));
            // True because at least one entry was found on the bus.
            Assert.True(m_program.Ui(() => log.Resolve(matrix)));
            // Found entries take the module's name ("Gauge" becomes "Coating gauge"); entries not
            // found are marked "(?)".
            Assert.Equal("Log: Coating gauge.Coating thickness; Gauge.Nothing (?); 5.1 (?)", log.GetNodesInfo());
            // Only the one resolved entry yields a value number.
            Assert.Single(log.GetNodeValueNums());
            Assert.False(m_program.Ui(() => log.Resolve(matrix)), "nothing new on the bus");
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The tree is the first TreeView among the children of the control treeViewNew.
        /// </summary>
        private TreeView Tree { get { return ((Control)m_program.Get("treeViewNew")).Controls.OfType<TreeView>().First(); } }

        /// <summary>
        /// Walks the path one level at a time by exact node text; returns null as soon as a level
        /// is missing, and also for an empty path.
        /// </summary>
        private TreeNode FindNode(params string[] path)
        {
            TreeNode node = null;
            TreeNodeCollection nodes = Tree.Nodes;
            foreach (string strText in path)
            {
                node = nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == strText);
                if (node == null) return null;
                nodes = node.Nodes;
            }
            return node;
        }

        /// <summary>A click on the tree node (after one on its module, which scans its values): the program acts on selections by mouse or keyboard only.</summary>
        private void Select(params string[] path)
        {
            // A value that is not in the tree yet is reached by clicking its module first; with
            // two elements the recursion does not go deeper.
            if (path.Length > 2 && m_program.Ui(() => FindNode(path) == null))
                Select(path.Take(2).ToArray());
            Assert.True(m_program.WaitFor(() => FindNode(path) != null), string.Join("\\", path));
            m_program.Ui(() =>
            {
                Tree.SelectedNode = FindNode(path);
                // The handler is called directly with ByMouse as the action, since setting
                // SelectedNode from code does not count as a user's choice.
                m_program.Call("trLevelNodes_AfterSelect_fkt", Tree, new TreeViewEventArgs(Tree.SelectedNode, TreeViewAction.ByMouse));
            });
        }

        /// <summary>As the user level dialog does after OK: level, then a new scan of the bus.</summary>
        private void SetUserLevel(EnumModeLevel enLevel)
        {
            // Reconnect is invoked by reflection with a null sender, and the wait allows up to 60
            // s for all three modules to return.
            m_program.Call("SetUserLevelIcon", enLevel);
            m_program.Ui(() => typeof(mdiMPI).GetMethod("reconnectToolStripMenuItem_Click", cnAll).Invoke(m_program.Form, new object[] { null, EventArgs.Empty }));
            Assert.True(m_program.WaitFor(() => FindNode("Gauge", "Coating gauge") != null && FindNode("Power", "Rectifier") != null
                && FindNode("PC", "MPI PC node") != null, 60000));
        }

        /// <summary>The process value panel of the value, once it ends with strExpected (or after the timeout).</summary>
        private string ProcessValue(string strDevice, string strModule, string strValue, string strExpected)
        {
            Select(strDevice, strModule, strValue);
            var panel = (UserControlValueDef)m_program.Get("userControlValueDef_ProcessValue");
            // For example M_strValue "61.0" with status Ok reads "61.0 Ok".
            Func<string> value = () => panel.M_strValue + " " + panel.M_enShowStatus;
            // The WaitFor result is ignored and the current text is returned, so that the caller's
            // assert shows the actual value on failure.
            m_program.WaitFor(() => value().EndsWith(strExpected));
            return m_program.Ui(value);
        }

        /// <summary>Simulator shown by its menu; afterwards hidden and the PC node's values as before.</summary>
        private void WithSimulator(Action<Control> test)
        {
            // Index 0 stays unused; values 1 to 3 are saved in 263-byte frames.
            var fr = new byte[4][];
            for (byte v = 1; v < 4; v++) PrHApplnGetValue(0, v, fr[v] = new byte[263]);
            var sim = (Control)m_program.Get("userControlValueSimulator1");
            // The menu handler toggles the simulator, so the second call in the finally block
            // hides it again.
            m_program.Call("mnValueSimulator_Click", this, new EventArgs());
            try
            {
                test(sim);
            }
            finally
            {
                m_program.Call("mnValueSimulator_Click", this, new EventArgs());
                // Rebuilds each saved value from bytes 5 and 6: for example 0x9C and 0x40 give
                // 0x9C40 = 40000, written back together with status byte 7.
                for (byte v = 1; v < 4; v++) PrHApplnWriteValue(0, v, fr[v][5] << 8 | fr[v][6], fr[v][7]);
                // The up-down gets value 1 back, so the simulator does not keep the test's number.
                m_program.Ui(() => Find<NumericUpDown>(sim, "numericUpDownValue").Value = fr[1][5] << 8 | fr[1][6]);
            }
            Assert.False(m_program.Ui(() => sim.Visible));
            Assert.Equal(m_program.Get("cnWinWeidth"), m_program.Ui(() => m_program.Form.Width));
        }

        private void Transmit(Control sim, int nValue)
        {
            m_program.Ui(() =>
            {
                Find<NumericUpDown>(sim, "numericUpDownValue").Value = nValue;
                Find<Button>(sim, "btnTransmit").PerformClick();
            });
        }

        private static void SetPcParameter(int nPrm, ushort uData)
        {
            // One row of 50 parameters; reading the row first keeps every other parameter as it
            // was.
            var ary = new ushort[1, 50];
            PrHApplnSavePrmAry(ary);
            ary[0, nPrm] = uData;
            PrHApplnInitPrmAry(ary);
        }

        /// <summary>A DATA_SET frame of node 1, value 3 with its marker and byte data.</summary>
        private static CMatrix.ClassTransfer.ClassDataSet DataSet(byte uDataType, int nMarkerType, int nMarkerPos, params byte[] data)
        {
            // Bytes 5 and 6 carry the marker position high byte first (51 gives 0 and 51), byte 7
            // the marker type, byte 17 the data length, byte 18 the data type, and the data starts
            // at byte 19.
            var fr = new byte[1, 263];
            fr[0, 3] = 0x28 | 1;
            fr[0, 4] = 3;
            fr[0, 5] = (byte)(nMarkerPos >> 8);
            fr[0, 6] = (byte)nMarkerPos;
            fr[0, 7] = (byte)nMarkerType;
            fr[0, 17] = (byte)data.Length;
            fr[0, 18] = uDataType;
            // More than 244 data bytes would run past the 263-byte frame and throw
            // IndexOutOfRangeException.
            for (int i = 0; i < data.Length; i++) fr[0, 19 + i] = data[i];
            return new CMatrix.ClassTransfer.ClassDataSet(fr);
        }

        /// <summary>Answers the file dialog the handler opens, from this thread.</summary>
        private void FileDialog(string strHandler, string strFilename)
        {
            // BeginInvoke queues the handler without waiting for it, because its modal file dialog
            // would otherwise block this thread.
            m_program.Form.BeginInvoke(new Action(() => m_program.Call(strHandler, this, EventArgs.Empty)));
            Form dialog = null;
            // The open dialog is recognised by its type name containing "CommonDialog".
            Assert.True(m_program.WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName.Contains("CommonDialog"))) != null));
            m_program.Ui(() =>
            {
                // The file name goes into the editable combo box, and the dialog is confirmed with
                // its button whose text is "Save" or "Open".
                dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = strFilename;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            });
            Assert.True(m_program.WaitFor(() => !Application.OpenForms.Cast<Form>().Contains(dialog)));
        }

        /// <summary>The diagram file as the program had it: gone (and its menu items off) when there was none.</summary>
        private void KeepDiagramFile(bool bExisted)
        {
            // A diagram file that existed before the test is left as it is.
            if (bExisted) return;
            File.Delete(FormDiagramData.cnstrFilename);
            m_program.Call("SetMenuDiagramFile", false);
        }

        private static string TempFile(string strExtension)
        {
            // A GUID in the name keeps each temporary file unique in the temp folder.
            return Path.Combine(Path.GetTempPath(), "mpi-diagram-" + Guid.NewGuid().ToString("N") + strExtension);
        }

        private static void RestoreRegistry<T>(MPI.mdiMPI.ClassRegistry.EnumKeyID enKey, bool bWasSet, T data)
        {
            // When the value was set before, its old data is written back; otherwise it is deleted
            // from HKCU\Software\Galviren\MPI, and DeleteValue with false does not throw when the
            // value is already gone.
            if (bWasSet)
                MPI.mdiMPI.ClassRegistry.SetRegData(enKey, data);
            else
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Galviren\MPI", true))
                    key.DeleteValue(enKey.ToString(), false);
        }

        /// <summary>
        /// Searches all descendants by name; First throws when no control matches.
        /// </summary>
        private static T Find<T>(Control root, string strName) where T : Control { return (T)root.Controls.Find(strName, true).First(); }

        private static FieldInfo Member(string strName) { return typeof(mdiMPI).GetField(strName, cnAll); }

        /// <summary>Curves or markers of a diagram form's curve view.</summary>
        private static IList Curves(Form form, string strList)
        {
            // Both diagram forms keep their curves and markers in the curve view held by the field
            // m_curveView.
            object view = form.GetType().GetField("m_curveView", cnAll).GetValue(form);
            return Field<IList>(view, strList);
        }

        private static string[] Markers(Form form)
        {
            // InvariantCulture keeps the decimal point in the coordinates, so the strings match
            // "Horizontal M1 0 20" under any locale.
            return Curves(form, "M_listMarkers").Cast<object>().Select(m => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2} {3}",
                Field<object>(m, "M_enKind"), Field<string>(m, "M_strText"), Field<float>(m, "M_fX"), Field<float>(m, "M_fY"))).ToArray();
        }

        private static T Field<T>(object obj, string strName)
        {
            // A property of that name is tried first and a field second; when neither exists,
            // GetField returns null and GetValue throws.
            PropertyInfo prop = obj.GetType().GetProperty(strName, cnAll);
            return (T)(prop != null ? prop.GetValue(obj) : obj.GetType().GetField(strName, cnAll).GetValue(obj));
        }

        #endregion
    }
}
