/*
 * Drives the running program through ProgramFixture, which is shared in the "Program" collection.
 * Each test reads and clicks the program's controls by field name on the UI thread, then waits on
 * conditions, because the program fills the tree and the status bar on its own timers. The first
 * group checks the window, the scan into the tree, losing and reconnecting nodes, exit, and the PC
 * node's answers while the fixture's bus nodes run. The second group stops those nodes in PlayBus,
 * writes frames built by Wire and DeviceProfile on their end of the serial pair, and reads the bus
 * back with Receive. Tests that stop nodes, add devices, change a PC value or end the program undo
 * this in finally blocks, so the next test finds the program as it was at start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MPI.Tests
{
    /// <summary>The main window: start, scan, reconnect, exit, the PC node on the bus, the receive path.</summary>
    [Collection("Program")]
    public class MainWindowTests
    {
        private readonly ProgramFixture m_program;
        public MainWindowTests(ProgramFixture program) { m_program = program; }

        /// <summary>
        /// treeViewNew is a container; the tree read by every helper is the first TreeView among
        /// its children, so each use must run on the UI thread.
        /// </summary>
        private TreeView Tree { get { return (TreeView)((Control)m_program.Get("treeViewNew")).Controls.OfType<TreeView>().First(); } }
        private string[] Devices() { return m_program.Ui(() => Tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()); }
        /// <summary>
        /// True only with exactly three top-level entries; an extra device left by a frame test
        /// makes it false.
        /// </summary>
        private bool AllNodes() { var d = Devices(); return d.Length == 3 && d.Contains("PC") && d.Contains("Gauge") && d.Contains("Power"); }
        /// <summary>After the start the first tm_Value tick sees the port open and reconnects: wait for that and for the nodes.</summary>
        private void Ready() { Assert.True(m_program.WaitFor(() => (bool)m_program.Get("m_bIsPortOpen") && AllNodes()), "the nodes in the tree"); }
        /// <summary>
        /// Reads a field of the main window by name through the fixture and casts it, so a wrong
        /// type throws InvalidCastException.
        /// </summary>
        private T Item<T>(string name) { return (T)m_program.Get(name); }

        /// <summary>The tree node under the path of texts, or null (UI thread).</summary>
        private TreeNode Node(params string[] path)
        {
            TreeNode node = null;
            foreach (string text in path)
            {
                // The first step searches the top level and each later step the children of the
                // node found before it; the first entry with matching text wins.
                node = (node == null ? Tree.Nodes : node.Nodes).Cast<TreeNode>().FirstOrDefault(n => n.Text == text);
                if (node == null) return null;
            }
            return node;
        }

        /// <summary>Selects the node as a mouse click does (the program ignores selections by code).</summary>
        private void Select(params string[] path)
        {
            m_program.Ui(() =>
            {
                Tree.SelectedNode = Node(path);
                // The handler is called directly with ByMouse after the selection is set.
                m_program.Call("treeViewNew_EventAfterSelect", Tree, new TreeViewEventArgs(Tree.SelectedNode, TreeViewAction.ByMouse));
            });
        }

        [Fact]
        public void StartOpensWindowWithMenusToolbarAndStatusBar()
        {
            // OpenForms holding only the main form means start opened no other form.
            Assert.True(m_program.Ui(() => m_program.Form.Visible && Application.OpenForms.Cast<Form>().All(f => f == m_program.Form)), "the main window alone, no exception dialog");
            // Menu texts are compared with '&' removed, since a mnemonic puts it into Text.
            Assert.True(m_program.Ui(() => new[] { "File", "Extras", "Help" }.All(t => Item<MenuStrip>("mnGalviren").Items.Cast<ToolStripItem>().Any(i => i.Text.Replace("&", "") == t && i.Visible))));
            Assert.True(m_program.Ui(() => Item<ToolStrip>("toolStrip1").Visible && Item<ToolStripItem>("toolStripButtonReconnect").Visible));
            // The labels are filled by timers, so the test waits; the time must read hh:mm:ss and
            // the port label must end in ": COM3".
            Assert.True(m_program.WaitFor(() => Regex.IsMatch(Item<ToolStripItem>("toolStripStatusLabelTime").Text, @"^\d\d:\d\d:\d\d$")
                && Item<ToolStripItem>("toolStripStatusLabelUart").Text.EndsWith(": COM3")
                && Item<ToolStripItem>("toolStripStatusLabelUserLevel").Text == "Mode: Monitoring"), "status bar: time, port, user level");
        }

        [Fact]
        public void ScanFillsTreeWithDevicesModulesValuesAndParameters()
        {
            Ready();
            // Each device's module is the first level below it and exists right after the scan,
            // before anything is selected.
            Assert.True(m_program.WaitFor(() => Node("PC", "MPI PC node") != null && Node("Gauge", "Coating gauge") != null && Node("Power", "Rectifier") != null),
                "devices and modules of the PC node and both stand-in nodes");
            // Values and parameters appear only after their module is selected, hence the second
            // wait.
            Select("Power", "Rectifier");
            Assert.True(m_program.WaitFor(() => Node("Power", "Rectifier", "Output current", "Charge") != null && Node("Power", "Rectifier", "Bath voltage") != null),
                "selecting the module scans its values and parameters");
            Select("Power", "Rectifier", "Output current");
            var value = (UserControlValueDef)m_program.Get("userControlValueDef_ProcessValue");
            Assert.True(m_program.WaitFor(() => value.M_strName == "Output current" && value.M_strUnit == "A"), "name and unit from the value profile");
            // Clears the selection so later tests in the collection start with no node selected.
            m_program.Ui(() => Tree.SelectedNode = null);
        }

        [Fact]
        public void NodesLeaveWhenStandInStopsAndReconnectBringsThemBack()
        {
            Ready();
            // The program drops the nodes only after its timeout, hence the 90 s wait; StartNodes
            // in finally brings them back even when the wait fails.
            m_program.StopNodes();
            try { Assert.True(m_program.WaitFor(() => Devices().SequenceEqual(new[] { "PC" }), 90000), "the nodes leave the tree after the timeout"); }
            finally { m_program.StartNodes(); }
            foreach (string name in new[] { "reconnectToolStripMenuItem", "toolStripButtonReconnect" })
            {
                // The click and the read share one UI call, so the tree is read right after the
                // click, when it holds only PC.
                Assert.Equal(new[] { "PC" }, m_program.Ui(() => { Item<ToolStripItem>(name).PerformClick(); return Devices(); }));
                // Each command in turn must bring back all three devices.
                Assert.True(m_program.WaitFor(AllNodes), name + " rebuilds the tree with the nodes");
            }
        }

        [Fact]
        public void ExitWritesPcSettingsAndEndsProgram()
        {
            string pcc = mdiMPI.GetMPIWorkPath() + "galvirenV02.pcc";
            // One second before now, so a write in the same second still counts as after the
            // start.
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            // Posted with BeginInvoke so the test thread is not blocked while the click ends
            // Application.Run.
            m_program.Form.BeginInvoke((Action)(() => Item<ToolStripItem>("mnExit").PerformClick()));
            try
            {
                Assert.True(m_program.WaitForExit(30000), "Application.Run returns");
                Assert.True(File.GetLastWriteTimeUtc(pcc) > start, "galvirenV02.pcc written");
            }
            finally
            {
                // WaitForExit(0) only checks; if the program ended, it is started again for the
                // collection's other tests.
                if (m_program.WaitForExit(0)) m_program.Start();
            }
        }

        [Fact]
        public void PcNodeAnswersRequestOfStandInNode()
        {
            // Only log text written after this point is searched, so an answer logged earlier does
            // not count.
            int seen = m_program.NodesLog.Length;
            // node 2 asks the PC node (mask 0x01) for its value 2 every second; the answer goes back to node 2 (mask 0x04)
            Assert.True(m_program.WaitFor(() => Regex.IsMatch(m_program.NodesLog.Substring(seen), @"<- DATA_VAL +from node 0 to mask 0x04, \[4\] = 2,")),
                "the stand-in receives the PC node's answer");
        }

        // ---- the receive path's rules, with the test in the place of the stand-in nodes ----

        [Fact]
        public void SplitStuffedFrameIsJoinedAndBadChecksumDropped()
        {
            Ready();
            try
            {
                PlayBus(bus =>
                {
                    // Device profile of node 5 as if sent by that node; its UnitBase bytes 0x5A
                    // and 0xA5 are doubled on the wire.
                    byte[] zeta = Wire(0x08 | 5, DeviceProfile(5, "Zeta"));
                    // Index 0 is SOF 0x5A and index 1 the address, so the search starts at 2; a
                    // and b land just after the first byte of a doubled pair, so both cuts split a
                    // pair.
                    int a = Array.IndexOf(zeta, (byte)0x5A, 2) + 1, b = Array.IndexOf(zeta, (byte)0xA5, a) + 1;   // cut inside doubled bytes
                    // Three writes with 100 ms pauses, which the receiver must join into one
                    // frame.
                    foreach (var part in new[] { zeta.Take(a), zeta.Skip(a).Take(b - a), zeta.Skip(b) })
                    {
                        bus.Write(part.ToArray(), 0, part.Count());
                        Thread.Sleep(100);
                    }
                    // The bad frame's checksum is off by one; the good frame follows in the same
                    // write and must still be read once the bad one is dropped.
                    byte[] bad = Wire(0x08 | 6, DeviceProfile(6, "Bad"), 1), good = Wire(0x08 | 7, DeviceProfile(7, "Good"));
                    bus.Write(bad.Concat(good).ToArray(), 0, bad.Length + good.Length);
                    Assert.True(m_program.WaitFor(() => Devices().Contains("Zeta") && Devices().Contains("Good")), "split stuffed frame and the frame after the bad one");
                    Assert.DoesNotContain("Bad", Devices());
                });
            }
            finally { m_program.Ui(() => Item<ToolStripItem>("reconnectToolStripMenuItem").PerformClick()); }   // the test's devices go
            // The reconnect in finally removed the test's devices; this waits until the fixture's
            // nodes are back.
            Ready();
        }

        [Fact]
        public void RequestToPcNodeIsAnsweredStuffedOnTheBus()
        {
            // old receives value 1 of node 0 as the library returns it; its bytes 5 to 7 restore
            // it in finally.
            var old = new byte[1, 263];
            Dll("PrHApplnGetValue", (byte)0, (byte)1, old);
            // 0x5AA5 puts both special bytes into the answer, so their doubling can be checked.
            Dll("PrHApplnWriteValue", (byte)0, (byte)1, 0x5AA5, (byte)0);
            try
            {
                PlayBus(bus =>
                {
                    // The identifier's low bits carry the sending node, here 2.
                    byte[] req = Wire(0x80 | 2, new byte[] { 1 });   // REQ_VAL of value 1 from node 2
                    bus.Write(req, 0, req.Length);
                    // DATA_VAL from node 0 to node 2 (mask 0x04 ^ 'Z'): value 1 = 0x5AA5, status ok; checksum 0xFE9E; 0x5A/0xA5 doubled
                    var answer = new byte[] { 0x5A, 0x5E, 0x04, 0x00, 0x01, 0x5A, 0x5A, 0xA5, 0xA5, 0x00, 0x9E, 0xFE, 0xA5, 0xA1 };
                    // Compared as hex text, so the whole answer must appear in order within what
                    // Receive gathered.
                    Assert.Contains(BitConverter.ToString(answer), Receive(bus, BitConverter.ToString(answer)));
                });
            }
            finally { Dll("PrHApplnWriteValue", (byte)0, (byte)1, old[0, 5] << 8 | old[0, 6], old[0, 7]); }
        }

        /// <summary>Stops the stand-in nodes and runs play on their end of the serial pair, then starts them again.</summary>
        private void PlayBus(Action<SerialPort> play)
        {
            // The nodes use the same end, NodesTty, so they are stopped before the test opens it.
            m_program.StopNodes();
            try
            {
                // 19200 baud, 8 data bits, even parity, one stop bit; the 200 ms read timeout lets
                // Receive check its deadline between reads.
                using (var bus = new SerialPort(m_program.NodesTty, 19200, Parity.Even, 8, StopBits.One) { ReadTimeout = 200 })
                {
                    bus.Open();
                    // The using block closes the port before finally restarts the nodes on it.
                    play(bus);
                }
            }
            finally { m_program.StartNodes(); }
        }

        /// <summary>What the bus brings within 10 s, as hex "5A-5E-...", until expected shows.</summary>
        private static string Receive(SerialPort bus, string expected)
        {
            var data = new List<byte>();
            var buffer = new byte[263];
            // The whole list is rendered each pass, so an answer split across reads is still
            // found; the loop ends at the match or after 10 s.
            for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end && !BitConverter.ToString(data.ToArray()).Contains(expected);)
            {
                // Read returns how many bytes it stored; a TimeoutException after 200 ms without
                // data only repeats the loop.
                try { data.AddRange(buffer.Take(bus.Read(buffer, 0, buffer.Length))); }
                catch (TimeoutException) { }
            }
            return BitConverter.ToString(data.ToArray());
        }

        /// <summary>A frame to the PC node (mask 0x01) as on the wire: address ^ 'Z', checksum (+ error), EOF, ~address, 0x5A/0xA5 doubled.</summary>
        private static byte[] Wire(int id, byte[] payload, int error = 0)
        {
            // SOF, then address 0x01 ^ 0x5A = 0x5B, payload length and identifier.
            var fr = new List<byte> { 0x5A, 0x01 ^ 0x5A, (byte)payload.Length, (byte)id };
            fr.AddRange(payload);
            // The negated sum of all bytes from the address on, so the bytes plus the checksum add
            // to zero in 16 bits; error spoils it. Example REQ_VAL: 0x5B + 0x01 + 0x82 + 0x01 =
            // 0xDF, so 0x21, 0xFF are sent.
            int sum = -fr.Skip(1).Sum(x => x) + error;
            // Low byte first, then EOF 0xA5 and ~0x5B = 0xA4.
            fr.AddRange(new[] { (byte)sum, (byte)(sum >> 8), (byte)0xA5, (byte)~fr[1] });
            // fr.Count is already final here, so doubling skips SOF, address, EOF and inverted
            // address; every other 0x5A or 0xA5, checksum bytes included, is sent twice.
            return fr.SelectMany((x, i) => i >= 2 && i < fr.Count - 2 && (x == 0x5A || x == 0xA5) ? new[] { x, x } : new[] { x }).ToArray();
        }

        /// <summary>Value profile 0 of a node: the device (unit field) with UnitBase 0x5AA5, module "Module".</summary>
        private static byte[] DeviceProfile(int node, string device)
        {
            // Value number 0, two zero bytes, node, source value 0, DP = 1 << node, UnitBase
            // 0x5AA5, range 0.
            var p = new List<byte> { 0, 0, 0, (byte)node, 0, (byte)(1 << node), 0x5A, 0xA5, 0, 0 };
            // The name fills the five-byte unit field; a name longer than five characters would
            // shift every later field.
            p.AddRange(Encoding.ASCII.GetBytes(device.PadRight(5, '\0')));
            // Help 0, then the name length byte 7 = "Module".Length + 1.
            p.AddRange(new byte[] { 0, 0, 7 });
            p.AddRange(Encoding.ASCII.GetBytes("Module"));
            return p.ToArray();
        }

        /// <summary>The PC node's library (mdiMPI.ClassDllApi).</summary>
        private static void Dll(string name, params object[] args)
        {
            // Arguments go as given to the non-public static method; an array such as old comes
            // back filled, since Invoke passes the reference.
            typeof(mdiMPI).GetNestedType("ClassDllApi", BindingFlags.NonPublic).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }
    }
}
