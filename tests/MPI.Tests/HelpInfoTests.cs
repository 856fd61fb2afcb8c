/*
 * Checks help text, info boxes, Remove Entry, the test-data and adapter tables, the status bar and
 * the debug dump by calling the main form's private handlers and fields through the fixture and
 * reading controls on the UI thread. Tree selection goes through SelectByMouse, modal windows
 * through ShowModal, which queues the handler with BeginInvoke and polls for the window. Tests
 * that raise the user level put it back to Monitoring in finally, so the next test in the shared
 * program sees the default level.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CALDAZA;
using Xunit;

namespace MPI.Tests
{
    /// <summary>
    /// Help text, Info, Remove Entry, Test Data, the tree's context Info, status bar, Test FTDI, debug views.
    /// </summary>
    [Collection("Program")]
    public class HelpInfoTests
    {
        private readonly ProgramFixture m_program;
        public HelpInfoTests(ProgramFixture program) { m_program = program; }

        [Fact]
        public void HelpTextHidesShowsAndFollowsTheSelectedNode()
        {
            object item = m_program.Get("helpTextToolStripMenuItem");
            // The handler toggles the help box: it starts visible, the first call hides it and the
            // second shows it again.
            m_program.Call("helpTextToolStripMenuItem_Click", item, new EventArgs());
            Assert.False(m_program.Ui(() => Control("txtHelp").Visible));
            m_program.Call("helpTextToolStripMenuItem_Click", item, new EventArgs());
            Assert.True(m_program.Ui(() => Control("txtHelp").Visible));

            SelectByMouse("Gauge");
            // The help text is the name, a CRLF, then the description.
            Assert.Equal("Gauge\r\nMeasuring device for the coating thickness.", m_program.Ui(() => Control("txtHelp").Text));
        }

        [Fact]
        public void HelpTextOfACodeMissingFromHtdAndOfTheOtherLanguage()
        {
            var english = (StructLanguage)m_program.Get("m_enLanguage");
            var german = english;
            german.M_enLanguageCode = StructLanguage.EnumLanguageCode.German;
            // Code 4711 has no entry, so the lookup falls back to the no-help text.
            Assert.Equal("No Help available", m_program.Call("GetHelpText", 4711, english));
            Assert.Equal("Messgeraet\r\nMessgeraet fuer die Schichtdicke.", m_program.Call("GetHelpText", 1000, german));
        }

        [Fact]
        public void HelpFileSkipsCommentsAndJoinsContinuedLines()
        {
            string file = Path.GetTempFileName();
            // A block comment over two lines, a #define line, an entry whose quoted text holds a
            // comma and // followed by a trailing // comment, and an entry continued by a
            // backslash at the end of its line.
            File.WriteAllText(file, "/* { 1, 00, \"comment\" },\r\n   still comment */\r\n#define HTD\r\n"
                + "{ 7, 01, \"a, b // c\" }, // tail\r\n{ 8, 00, \"first\\\r\n   second\" },\r\n");
            var data = ClassGalvirenHelpFile.GetData(file).Where(d => !d.IsEmpty).ToArray();
            File.Delete(file);

            // The quoted comma and // stay, the tail comment goes, and the continuation keeps the
            // backslash but drops the next line's leading spaces; fields are joined with
            // semicolons and empty results are filtered out.
            Assert.Equal(new[] { "7;01;\"a, b // c\"", "8;00;\"first\\second\"" }, data.Select(d => d.ToString()));
        }

        [Fact]
        public void InfoShowsProgramNameAndVersion()
        {
            Form about = ShowModal("infoToolStripMenuItem_Click", f => f.Name == "AboutBox1");
            string[] texts = m_program.Ui(() => about.Controls.OfType<Label>().Select(l => l.Text).ToArray());
            m_program.Ui(() => about.Close());

            Assert.Contains("Quavania-Galviren-MPI", texts);
            // The expected version is read from the program's assembly, so it follows each build.
            Assert.Contains("Version " + typeof(mdiMPI).Assembly.GetName().Version, texts);
        }

        [Fact]
        public void DirInfoOfTheInfoStartTellsOfAMissingLibrary()
        {
            string dir = Directory.GetCurrentDirectory();
            // The working directory is changed only while the check runs and restored in finally
            // before the box is read.
            Directory.SetCurrentDirectory(Path.GetTempPath());   // /INFO started where Galviren_C_Code_DLL2.dll is not
            Form box = null;
            try
            {
                m_program.Form.BeginInvoke(new Action(() => m_program.Call("TestCurrentDirectory")));
                Assert.True(m_program.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Dir-Info (803)")) != null));
            }
            finally { Directory.SetCurrentDirectory(dir); }
            // The box's text is in the private label field m_lblText, read by reflection.
            string text = m_program.Ui(() => ((Label)box.GetType().GetField("m_lblText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box)).Text);
            m_program.Ui(() => box.Close());
            Assert.Contains("File.Exist: False\r\n", text);
        }

        [Fact]
        public void RemoveEntryTakesTheModuleOutOfTreeAndMatricesAndReconnectBringsItBack()
        {
            SelectByMouse("Gauge\\Coating gauge");
            bool[] after = m_program.Ui(() =>
            {
                // Removal and both checks run in one UI call, so they see the state before any
                // reconnect can refill tree and matrix.
                m_program.Call("removeEntryToolStripMenuItem_Click", this, EventArgs.Empty);
                return new[] { Find("Gauge\\Coating gauge") == null, IsValueData(1, 0) };
            });
            Assert.True(after[0], "module still in the tree");
            Assert.False(after[1], "node 1 still in the value matrix");

            m_program.Call("reconnectToolStripMenuItem_Click", this, EventArgs.Empty);
            Assert.True(m_program.WaitFor(() => Find("Gauge\\Coating gauge") != null && IsValueData(1, 0)));
        }

        [Fact]
        public void RemovingTheNodeBeingEditedClosesTheEditMode()
        {
            // Adjust level is needed for the edit button; SetLevel reconnects so the tree is built
            // for that level.
            SetLevel(EnumModeLevel.Adjust);
            try
            {
                SelectByMouse("Gauge\\Coating gauge");
                SelectByMouse("Gauge\\Coating gauge\\Coating thickness");
                SelectByMouse("Gauge\\Coating gauge\\Coating thickness\\Thickness min");
                // The parameter control gets its tag only after the selection has been handled, so
                // it is polled.
                Assert.True(m_program.WaitFor(() => Parameter.Tag is CMatrix.ClassTransfer.ClassParameterCoding_ParameterData));
                m_program.Call("bntEdit_Click", this, EventArgs.Empty);
                Assert.True(m_program.WaitFor(() => Parameter.IsEditMode && !Control("treeViewNew").Enabled), "edit mode");

                m_program.Call("removeEntryToolStripMenuItem_Click", this, EventArgs.Empty);

                Assert.True(m_program.Ui(() => Control("treeViewNew").Enabled && Parameter.Tag == null && !Parameter.IsEditMode));
                // A removed node has no TreeView, so a selected node must either be null or still
                // belong to this tree.
                Assert.True(m_program.Ui(() => Tree.SelectedNode == null || Tree.SelectedNode.TreeView == Tree), "a removed node stays selected");
                // The edit timeout timer must stop with the edit mode, or it would fire for a node
                // that no longer exists.
                Assert.False((bool)m_program.Ui(() => ((Timer)m_program.Get("tm_EditTimeout")).Enabled));
            }
            finally
            {
                SetLevel(EnumModeLevel.Monitoring);
            }
        }

        [Fact]
        public void TestDataShowsTheSimulatorFlagsWhenTheRegistryFlagIsSet()
        {
            object flag = m_program.Get("m_classSimulatorFlag");
            bool isSimulation = (bool)flag.GetType().GetProperty("IsSimulation").GetValue(flag);
            // The menu item is available exactly when the simulation flag is set.
            Assert.Equal(isSimulation, m_program.Ui(() => ((ToolStripItem)m_program.Get("testDataToolStripMenuItem")).Available));

            DataTable table = ShowTable("testDataToolStripMenuItem_Click");
            Assert.Equal(10, table.Rows.Count);
            // The first row is IsSimulation, with its value in the aktiv column.
            Assert.Equal(isSimulation.ToString(), table.Rows[0]["aktiv"].ToString());
            Assert.Equal("IsSimulation", table.Rows[0]["Name"]);
        }

        [Fact]
        public void TreeContextInfoShowsTheSelectedNodesTag()
        {
            SelectByMouse("Gauge");
            Form box = ShowModal("contextMenu_ToolStripMenuItem_Click", f => f.Text == "Info");
            string text = m_program.Ui(() => box.Controls.OfType<Label>().Single().Text);
            int[] widths = m_program.Ui(() => new[] { box.ClientSize.Width, box.Controls.OfType<Label>().Single().PreferredSize.Width });
            // Closed through its accept button, as pressing OK would.
            m_program.Ui(() => ((IButtonControl)box.AcceptButton).PerformClick());

            Assert.Equal("ID: 1000\r\nDevice: Gauge; Node: (Node1); Help: 1000;", text);
            Assert.True(widths[0] >= widths[1], "the message box is narrower than its text");
        }

        [Fact]
        public void StatusBarShowsTimePortPowerLevelAndTheWaitingPicture()
        {
            // The tick handlers are called directly instead of waiting for the timers.
            m_program.Call("timerStatusBar_Tick", this, EventArgs.Empty);
            m_program.Call("tmPower_Tick", this, EventArgs.Empty);
            Assert.Matches(new Regex(@"^\d\d:\d\d:\d\d$"), Status("toolStripStatusLabelTime"));
            Assert.Equal("Power: PC", Status("toolStripStatusLabelPower"));
            Assert.Equal("Mode: Monitoring", Status("toolStripStatusLabelUserLevel"));
            Assert.Contains("COM3", Status("toolStripStatusLabelUart"));

            var tree = (NamespaceUserCtrlTreeView.UserControlTreeView)m_program.Get("treeViewNew");
            // Setting IsWaiting, ticking and reading the picture all happen in one UI call, first
            // with IsWaiting on and then off.
            bool[] shown = m_program.Ui(() =>
            {
                tree.IsWaiting = true;
                m_program.Call("timerStatusBar_Tick", this, EventArgs.Empty);
                bool bWaiting = Control("pbWaiting").Visible;
                tree.IsWaiting = false;
                m_program.Call("timerStatusBar_Tick", this, EventArgs.Empty);
                return new[] { bWaiting, Control("pbWaiting").Visible };
            });
            Assert.Equal(new[] { true, false }, shown);
        }

        [Fact]
        public void TestFtdiListsTheAdaptersAtFactoryLevel()
        {
            var item = (ToolStripItem)m_program.Get("testFTDIToolStripMenuItem");
            // The adapter test item is hidden below Factory level and appears once the level is
            // raised.
            Assert.False(m_program.Ui(() => item.Available));
            m_program.Call("SetUserLevelIcon", EnumModeLevel.Factory);
            try
            {
                Assert.True(m_program.Ui(() => item.Available));
                DataTable table = ShowTable("testFTDIToolStripMenuItem_Click");
                DataRow row = table.Rows.Cast<DataRow>().Single();
                Assert.Equal("COM3", row["PortName"]);
                Assert.NotEqual("0", row["LibVersion"].ToString());
                Assert.NotEqual("0", row["DriverVersion"].ToString());
            }
            finally
            {
                m_program.Call("SetUserLevelIcon", EnumModeLevel.Monitoring);
            }
        }

        [Fact]
        public void DebugMenusStayHiddenAndClosingsDumpTreeListsTheTree()
        {
            Assert.False(m_program.Ui(() => ((ToolStripItem)m_program.Get("testToolStripMenuItem1")).Available));
            Assert.False(m_program.Ui(() => ((ToolStripItem)m_program.Get("snapshootToolStripMenuItem")).Available));

            Assert.True(m_program.WaitFor(() => Find("Gauge") != null));
            m_program.Call("DumpTree", "HelpInfoTests");
            string dump = File.ReadAllText(mdiMPI.GetMPIWorkPath() + "DumpTree.txt");
            // The dump file may hold earlier dumps, so only the part from the last header is
            // checked.
            dump = dump.Substring(dump.LastIndexOf("--- DumpTree"));
            Assert.Contains("HelpInfoTests", dump);
            Assert.Contains("Gauge; Help: 1000; StructDevice", dump);
            Assert.Matches(new Regex(@"Tree: Level0 \d+;.* Nodes \d+;"), dump);
        }

        #region helpers
        private TreeView Tree { get { return ((Control)m_program.Get("treeViewNew")).Controls.OfType<TreeView>().First(); } }
        private UserControlParameter Parameter { get { return (UserControlParameter)m_program.Get("userControlParameter1"); } }
        private Control Control(string name) { return (Control)m_program.Get(name); }
        private string Status(string name) { return m_program.Ui(() => ((ToolStripItem)m_program.Get(name)).Text); }

        private TreeNode Find(string path)
        {
            return m_program.Ui(() => All(Tree.Nodes).FirstOrDefault(n => n.FullPath == path));
        }

        private static System.Collections.Generic.IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            // Pre-order: each node comes before its children.
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        /// <summary>Selects the node as a mouse click does (the handler takes ByMouse selections only)</summary>
        private void SelectByMouse(string path)
        {
            Assert.True(m_program.WaitFor(() => Find(path) != null), path + " not in the tree");
            m_program.Ui(() =>
            {
                TreeNode node = Find(path);
                // Setting SelectedNode in code raises the selection with TreeViewAction.Unknown,
                // so the handler is called again with ByMouse.
                Tree.SelectedNode = node;
                m_program.Call("treeViewNew_EventAfterSelect", Tree, new TreeViewEventArgs(node, TreeViewAction.ByMouse));
            });
        }

        private bool IsValueData(byte node, byte value)
        {
            var matrix = (CMatrix)m_program.Get("m_cMatrix");
            return m_program.Ui(() => matrix.m_classVM.IsData(new StructNodeValueNum(node, value)));
        }

        /// <summary>Level as the User Level dialog sets it: icon and menus, then Reconnect builds the tree anew</summary>
        private void SetLevel(EnumModeLevel enLevel)
        {
            m_program.Call("SetUserLevelIcon", enLevel);
            m_program.Call("reconnectToolStripMenuItem_Click", this, EventArgs.Empty);
            // Both device modules must be back before the tests go on.
            Assert.True(m_program.WaitFor(() => Find("Gauge\\Coating gauge") != null && Find("Power\\Rectifier") != null));
        }

        /// <summary>Runs the handler (it shows a modal window) and returns that window once it is open</summary>
        private Form ShowModal(string handler, Func<Form, bool> match)
        {
            // Queued with BeginInvoke so the modal window does not block this thread; the main
            // window itself is excluded from the match.
            m_program.Form.BeginInvoke(new Action(() => m_program.Call(handler, this, EventArgs.Empty)));
            Form form = null;
            Assert.True(m_program.WaitFor(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != m_program.Form && f.Visible && match(f))) != null));
            return form;
        }

        private DataTable ShowTable(string handler)
        {
            Form form = ShowModal(handler, f => f is FormShowTable);
            DataTable table = m_program.Ui(() => (DataTable)form.Controls.OfType<DataGridView>().Single().DataSource);
            m_program.Ui(() => form.Close());
            // The handler returns only once the window is disposed.
            Assert.True(m_program.WaitFor(() => form.IsDisposed));
            return table;
        }
        #endregion
    }
}
