using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MPI.Tests
{
    [Collection("Program")]
    public class MainWindowTests
    {
        private readonly ProgramFixture m_program;
        public MainWindowTests(ProgramFixture program) { m_program = program; }

        private TreeView Tree { get { return (TreeView)((Control)m_program.Get("treeViewNew")).Controls.OfType<TreeView>().First(); } }

        [Fact]
        public void StartOpensWindowAndScanFindsNodes()
        {
            Assert.True(m_program.Ui(() => m_program.Form.Visible));
            Assert.True(m_program.WaitFor(() => Tree.Nodes.Count >= 3), "devices of the PC node and both stand-in nodes");
            var names = m_program.Ui(() => Tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
            Assert.Contains("PC", names);
            Assert.Contains("Gauge", names);
            Assert.Contains("Power", names);
        }
    }
}
