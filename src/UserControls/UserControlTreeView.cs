/*
 * A WinForms control that wraps a TreeView and shows a four-level hierarchy of device, module,
 * value and parameter, built from the tag structs declared here. Callers pass arrays of tags to
 * AddTree, which adds them level by level. When a parent is missing it is made up: an "???" device
 * collects modules that no device claims yet, and a module or value gets a default title. Each
 * TreeNode gets a key from GetTreeName and is stored in one flat dictionary. FindNode drops
 * entries whose node has left the tree, and siblings are kept ordered by M_nSortKey.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using CALDAZA;
using MPI;

namespace NamespaceUserCtrlTreeView
{
    /// <summary>
    /// Baum der Nodes am Bus:
    /// Ebene 0 Gerät (StructDevice), Ebene 1 Modul = Node (StructValueNodes1),
    /// Ebene 2 Wert (StructValueNodes2), Ebene 3 Parameter (StructParameterNodes).
    /// Jeder TreeNode trägt seine Daten im Tag; TreeNode.Name ist der eindeutige Schlüssel (GetTreeName()).
    /// </summary>
    public class UserControlTreeView : UserControl
    {
        #region Type Definitions
        /// <summary>
        /// Raised from treeView_AfterSelect with the inner TreeView as sender, not this user
        /// control, so handlers that compare sender with the control will not match.
        /// </summary>
        public delegate void EventAfterSelectHandler(object sender, TreeViewEventArgs e);

        /// <summary>
        /// GetSelectLevel clamps any deeper TreeNode level to cnNodeLevel3, and returns -1 only
        /// when nothing is selected.
        /// </summary>
        public enum EnumTreeNodeLevel : int
        {
            cnNodeLevelEmpty = -1,  // nichts ausgewählt
            cnNodeLevel0 = 0,       // Gerät
            cnNodeLevel1 = 1,       // Modul (Node)
            cnNodeLevel2 = 2,       // Wert
            cnNodeLevel3 = 3        // Parameter
        }

        /// <summary>Gemeinsame Daten aller Tags im Baum</summary>
        public interface IInterfaceTagNew
        {
            int M_nHelpCode { get; }
            string M_strTitle { get; }
            EnumTreeNodeLevel M_enTreeNodeLevel { get; }
            /// <summary>Sortierung unter den Geschwistern</summary>
            int M_nSortKey { get; }
            /// <summary>
            /// The key must be unique across the whole tree, because m_dicNodes is a single
            /// dictionary for all levels; the prefixes D, M, V and P keep the levels apart.
            /// </summary>
            string GetTreeName();
        }

        /// <summary>Tags, die zu genau einem Node (Modul) gehören</summary>
        public interface IInterfaceTag_Level1_or_2_or_3 : IInterfaceTagNew
        {
            StructNode M_structNode { get; }
        }

        /// <summary>Tags, die zu einem Wert gehören (der Wert selbst oder sein Parameter)</summary>
        public interface IInterfaceTag_Level2_or_3 : IInterfaceTag_Level1_or_2_or_3
        {
            StructNodeValueNum M_structNodeValueNum { get; }
        }

        #region struct StructDevice
        /// <summary>Ebene 0: Gerät; umfasst die Nodes der Maske (DP des Werte-Profils 0)</summary>
        public struct StructDevice : IInterfaceTagNew
        {
            /// <summary>
            /// The chained this() call initialises all auto-property backing fields, which a struct
            /// constructor must do before it assigns them.
            /// </summary>
            public StructDevice(EnumNodeID enDeviceMask, string strDeviceName, int nHelpCode)
                : this()
            {
                M_enDeviceMask = enDeviceMask;
                M_strTitle = strDeviceName;
                M_nHelpCode = nHelpCode;
            }
            public EnumNodeID M_enDeviceMask { get; private set; }
            public string M_strTitle { get; private set; }
            public int M_nHelpCode { get; private set; }
            public EnumTreeNodeLevel M_enTreeNodeLevel { get { return EnumTreeNodeLevel.cnNodeLevel0; } }
            /// <summary>absteigend nach der höchsten Node-Nummer</summary>
            public int M_nSortKey
            {
                get
                {
                    // Scans from bit 7 down, so the highest set bit n gives key 7 - n; mask 0x30
                    // has bit 5 highest and gives key 2, mask 0x01 gives 7, and an empty mask
                    // gives 8 and sorts last.
                    for (int n = 7; n >= 0; n--)
                    {
                        if (((byte)M_enDeviceMask & (1 << n)) != 0) return 7 - n;
                    }
                    return 8;
                }
            }
            public bool Contains(StructNode structNode)
            {
                // True when any bit of the node's ID overlaps the mask; GetDeviceNode and
                // AddDevice use this to decide where a module belongs.
                return ((byte)M_enDeviceMask & (byte)structNode.M_enNodeID) != 0;
            }
            public string GetTreeName()
            {
                // The mask as two hex digits, e.g. 0x30 gives "D30"; the placeholder device uses
                // the fixed key "D--" instead, which this format cannot produce.
                return string.Format("D{0:X2}", (byte)M_enDeviceMask);
            }
            public override string ToString()
            {
                return string.Format("Device: {0}; Node: ({1}); Help: {2};", M_strTitle, M_enDeviceMask, M_nHelpCode);
            }
        }
        #endregion

        #region struct StructValueNodes1
        /// <summary>Ebene 1: Modul = ein Node; Name aus dem Werte-Profil 0</summary>
        public struct StructValueNodes1 : IInterfaceTag_Level1_or_2_or_3
        {
            public StructValueNodes1(StructNode structNode, string strModuleName, int nHelpCode)
                : this()
            {
                M_structNode = structNode;
                M_strTitle = strModuleName;
                M_nHelpCode = nHelpCode;
            }
            public StructNode M_structNode { get; private set; }
            public string M_strTitle { get; private set; }
            public int M_nHelpCode { get; private set; }
            public EnumTreeNodeLevel M_enTreeNodeLevel { get { return EnumTreeNodeLevel.cnNodeLevel1; } }
            /// <summary>absteigende Darstellung der Nodes</summary>
            public int M_nSortKey { get { return 7 - M_structNode.M_uNode; } }
            /// <summary>
            /// Siblings sort by 7 - M_uNode, so node 7 gets key 0 and is listed first, node 0 last.
            /// </summary>
            public string GetTreeName()
            {
                return GetTreeName(M_structNode);
            }
            public static string GetTreeName(StructNode structNode)
            {
                // Static so that RemovedNode and GetModuleNode can build a module's key from a
                // bare StructNode; node 3 gives "M3".
                return string.Format("M{0}", structNode.M_uNode);
            }
            public override string ToString()
            {
                return string.Format("Module: {0}; Node: {1}; Help: {2};", M_strTitle, M_structNode, M_nHelpCode);
            }
        }
        #endregion

        #region struct StructValueNodes2
        /// <summary>Ebene 2: Wert eines Nodes</summary>
        public struct StructValueNodes2 : IInterfaceTag_Level2_or_3
        {
            public StructValueNodes2(StructNodeValueNum structNodeValueNum, string strValueName, int nHelpCode)
                : this()
            {
                M_structNodeValueNum = structNodeValueNum;
                M_strTitle = strValueName;
                M_nHelpCode = nHelpCode;
            }
            public StructNodeValueNum M_structNodeValueNum { get; private set; }
            /// <summary>
            /// Derived from the value number, so a value always hangs under the module whose key is
            /// "M" plus this node number.
            /// </summary>
            public StructNode M_structNode { get { return M_structNodeValueNum.M_structNode; } }
            public byte M_uNode { get { return M_structNodeValueNum.M_uNode; } }
            public byte M_uValNum { get { return M_structNodeValueNum.M_uValNum; } }
            public string M_strTitle { get; private set; }
            public int M_nHelpCode { get; private set; }
            public EnumTreeNodeLevel M_enTreeNodeLevel { get { return EnumTreeNodeLevel.cnNodeLevel2; } }
            /// <summary>
            /// Values sort ascending by value number under their module.
            /// </summary>
            public int M_nSortKey { get { return M_uValNum; } }
            public string GetTreeName()
            {
                return GetTreeName(M_structNodeValueNum);
            }
            /// <summary>
            /// Static so AddParameter can look up the parent value from a StructNodeValueNum alone;
            /// node 2, value 5 gives "V2.5".
            /// </summary>
            public static string GetTreeName(StructNodeValueNum structNodeValueNum)
            {
                return string.Format("V{0}.{1}", structNodeValueNum.M_uNode, structNodeValueNum.M_uValNum);
            }
            public override string ToString()
            {
                return string.Format("ValuePrf: {0}; Node: {1}; Help: {2};", M_strTitle, M_structNodeValueNum, M_nHelpCode);
            }
        }
        #endregion

        #region struct StructParameterNodes
        /// <summary>Ebene 3: Parameter; hängt unter seinem Wert (Node, ValNum)</summary>
        public struct StructParameterNodes : IInterfaceTag_Level2_or_3
        {
            public StructParameterNodes(StructNodeParameterNum structNodeParameterNum, byte uValueNum, string strParameterName, int nHelpCode, StructAccessID structAccessID, StructFormatID structFormatID)
                : this()
            {
                M_structNodeParameterNum = structNodeParameterNum;
                // The parent value is built from the parameter's node and the separately passed
                // value number; AddParameter uses it to find or create the value node to hang
                // under.
                M_structNodeValueNum = new StructNodeValueNum(structNodeParameterNum.M_structNode, uValueNum);
                M_strTitle = strParameterName;
                M_nHelpCode = nHelpCode;
                M_structAccessID = structAccessID;
                M_structFormatID = structFormatID;
            }
            public StructNodeParameterNum M_structNodeParameterNum { get; private set; }
            public StructNodeValueNum M_structNodeValueNum { get; private set; }
            public StructNode M_structNode { get { return M_structNodeParameterNum.M_structNode; } }
            public byte M_uPRM_NUM { get { return M_structNodeParameterNum.M_uParNum; } }
            public StructAccessID M_structAccessID { get; private set; }
            public StructFormatID M_structFormatID { get; private set; }
            public string M_strTitle { get; private set; }
            public int M_nHelpCode { get; private set; }
            public EnumTreeNodeLevel M_enTreeNodeLevel { get { return EnumTreeNodeLevel.cnNodeLevel3; } }
            /// <summary>
            /// Parameters sort ascending by parameter number under their value.
            /// </summary>
            public int M_nSortKey { get { return M_uPRM_NUM; } }
            public string GetTreeName()
            {
                // The value number is not part of the key, so the same node and parameter number
                // always map to one tree node, even when it arrives with another value number;
                // AddParameter then moves it.
                return string.Format("P{0}.{1}", M_structNodeParameterNum.M_uNode, M_structNodeParameterNum.M_uParNum);
            }
            public override string ToString()
            {
                return string.Format("ParameterPrf: {0}; Node: {1}; Value: {2}; Help: {3}; {4} {5}", M_strTitle, M_structNodeParameterNum, M_structNodeValueNum, M_nHelpCode, M_structAccessID, M_structFormatID);
            }
        }
        #endregion
        #endregion

        #region Declarations
        /// <summary>
        /// Title of the placeholder device that collects modules whose device tag has not been
        /// added yet.
        /// </summary>
        private const string cnstrDeviceUnknown = "???";
        /// <summary>
        /// Key of that placeholder; it cannot collide with the "D" plus two hex digits form.
        /// </summary>
        private const string cnstrNameDeviceUnknown = "D--";
        /// <summary>
        /// Title used for a placeholder value whose StructNodeValueNum reports IsDevice.
        /// </summary>
        private const string cnstrValueDevice = "(#)";

        private readonly TreeView m_treeView;
        /// <summary>
        /// Maps each key to its TreeNode for all levels; entries outlive removed nodes until
        /// FindNode meets them, and Clear empties it together with the tree.
        /// </summary>
        private readonly Dictionary<string, TreeNode> m_dicNodes = new Dictionary<string, TreeNode>();
        private bool m_bIsWaiting;

        public event EventAfterSelectHandler EventAfterSelect;
        #endregion

        #region Constructor
        public UserControlTreeView()
        {
            // The inner TreeView fills the control; HideSelection false keeps the selection
            // visible while another control has focus, and the tooltips show the tag text that
            // SetNode stores.
            m_treeView = new TreeView();
            m_treeView.Name = "treeView";
            m_treeView.Dock = DockStyle.Fill;
            m_treeView.BorderStyle = BorderStyle.None;
            m_treeView.HideSelection = false;
            m_treeView.ShowNodeToolTips = true;
            m_treeView.AfterSelect += new TreeViewEventHandler(treeView_AfterSelect);
            m_treeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(treeView_NodeMouseClick);
            Controls.Add(m_treeView);
            Size = new Size(330, 450);
        }
        #endregion

        #region Properties
        /// <summary>Sanduhr, solange der Baum eines Nodes noch abgefragt wird</summary>
        public bool IsWaiting
        {
            get { return m_bIsWaiting; }
            set
            {
                m_bIsWaiting = value;
                // UseWaitCursor on the user control also applies to the inner TreeView.
                UseWaitCursor = value;
            }
        }

        /// <summary>
        /// Ausgewählter Knoten. Ein Knoten aus einem früheren Aufbau des Baums wird über seinen Namen wiedergefunden;
        /// null lässt die Auswahl unverändert.
        /// </summary>
        public TreeNode SelectedNode
        {
            get { return m_treeView.SelectedNode; }
            set
            {
                if (value == null) return;
                // A node already in this tree is selected directly.
                if (value.TreeView == m_treeView)
                {
                    m_treeView.SelectedNode = value;
                    return;
                }
                // A node from an earlier build, e.g. before Clear, is matched by its key; if that
                // key is not in the current tree, the selection stays as it was.
                if (string.IsNullOrEmpty(value.Name)) return;
                TreeNode treeNode = FindNode(value.Name);
                if (treeNode != null) m_treeView.SelectedNode = treeNode;
            }
        }

        /// <summary>
        /// Focus always goes to the inner TreeView, so base.Focused alone would be false while the
        /// tree has the keyboard.
        /// </summary>
        public override bool Focused { get { return m_treeView.Focused || base.Focused; } }

        /// <summary>
        /// Each property reads the current selection anew through GetSelectLevel, so results follow
        /// any selection change.
        /// </summary>
        public bool IsNodeLevelEmpty { get { return GetSelectLevel() == EnumTreeNodeLevel.cnNodeLevelEmpty; } }
        public bool IsNodeLevel0 { get { return GetSelectLevel() == EnumTreeNodeLevel.cnNodeLevel0; } }
        public bool IsNodeLevel1 { get { return GetSelectLevel() == EnumTreeNodeLevel.cnNodeLevel1; } }
        public bool IsNodeLevel2 { get { return GetSelectLevel() == EnumTreeNodeLevel.cnNodeLevel2; } }
        public bool IsNodeLevel3 { get { return GetSelectLevel() == EnumTreeNodeLevel.cnNodeLevel3; } }
        public bool IsNodeLevel2_or_3 { get { return IsNodeLevel2 || IsNodeLevel3; } }
        #endregion

        #region Events
        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Copied to a local so the handler cannot turn null between the check and the call.
            EventAfterSelectHandler handler = EventAfterSelect;
            if (handler != null) handler(m_treeView, e);
        }

        // Rechtsklick wählt den Knoten, damit das Kontextmenü mit dem angeklickten Knoten arbeitet
        private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.Node != null && m_treeView.SelectedNode != e.Node)
            {
                // Only changes the selection when the right-clicked node differs, which avoids an
                // extra AfterSelect for the node already selected.
                m_treeView.SelectedNode = e.Node;
            }
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            // The inner TreeView covers the whole control, so the menu must be set on it to open
            // on a right click inside the tree.
            m_treeView.ContextMenuStrip = ContextMenuStrip;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Hides Control.Focus with new; a call made through a Control reference still reaches the
        /// base method.
        /// </summary>
        public new bool Focus()
        {
            return m_treeView.Focus();
        }

        public void Clear(string strSender)
        {
            // Tree and dictionary are cleared together so no key points to a node of the old
            // build.
            m_treeView.Nodes.Clear();
            m_dicNodes.Clear();
        }

        public void Expand(TreeNode treeNode)
        {
            // Nodes of another tree or detached nodes are ignored.
            if (treeNode != null && treeNode.TreeView == m_treeView)
            {
                treeNode.Expand();
            }
        }

        public object GetSelectedNode_Tag()
        {
            TreeNode treeNode = m_treeView.SelectedNode;
            return (treeNode != null) ? treeNode.Tag : null;
        }

        public EnumTreeNodeLevel GetSelectLevel()
        {
            TreeNode treeNode = m_treeView.SelectedNode;
            if (treeNode == null) return EnumTreeNodeLevel.cnNodeLevelEmpty;
            // Example: a selected node at TreeNode level 4 would still report cnNodeLevel3.
            return (EnumTreeNodeLevel)Math.Min(treeNode.Level, (int)EnumTreeNodeLevel.cnNodeLevel3);
        }

        public TreeNode[] GetAllTreeNode(EnumTreeNodeLevel enTreeNodeLevel)
        {
            List<TreeNode> listNodes = new List<TreeNode>();
            CollectNodes(m_treeView.Nodes, enTreeNodeLevel, listNodes);
            return listNodes.ToArray();
        }

        /// <summary>
        /// Descends only while above the target level and stops there; asking for level 2 visits
        /// devices and modules, collects values, and never enters parameters.
        /// </summary>
        private static void CollectNodes(TreeNodeCollection nodes, EnumTreeNodeLevel enTreeNodeLevel, List<TreeNode> listNodes)
        {
            foreach (TreeNode treeNode in nodes)
            {
                if (treeNode.Level == (int)enTreeNodeLevel) listNodes.Add(treeNode);
                else if (treeNode.Level < (int)enTreeNodeLevel) CollectNodes(treeNode.Nodes, enTreeNodeLevel, listNodes);
            }
        }

        /// <summary>Text aller Knoten mit Ebene und Tag, eingerückt</summary>
        public string GetTreeInfo()
        {
            StringBuilder strBuilder = new StringBuilder();
            AppendTreeInfo(m_treeView.Nodes, strBuilder);
            return strBuilder.ToString();
        }

        private static void AppendTreeInfo(TreeNodeCollection nodes, StringBuilder strBuilder)
        {
            foreach (TreeNode treeNode in nodes)
            {
                // Two spaces per level, then "level: text; tag", where the tag part is the
                // struct's ToString.
                strBuilder.Append(' ', 2 * treeNode.Level);
                strBuilder.AppendFormat("{0}: {1}; {2}\r\n", treeNode.Level, treeNode.Text, treeNode.Tag);
                AppendTreeInfo(treeNode.Nodes, strBuilder);
            }
        }

        /// <summary>
        /// Entfernt das Modul des Nodes mit allen Werten und Parametern; ein leeres Gerät verschwindet mit.
        /// </summary>
        public void RemovedNode(StructNode structNode)
        {
            // The module is found by its key; a node that has no module in the tree leaves
            // everything unchanged.
            TreeNode treeNodeModule = FindNode(StructValueNodes1.GetTreeName(structNode));
            if (treeNodeModule == null) return;
            // The parent is read before Remove, which detaches the module from it.
            TreeNode treeNodeDevice = treeNodeModule.Parent;
            // Values and parameters go with the module; their dictionary entries stay until
            // FindNode sees them detached.
            treeNodeModule.Remove();
            // Mono behält einen entfernten Knoten als Auswahl
            if (m_treeView.SelectedNode != null && m_treeView.SelectedNode.TreeView == null) m_treeView.SelectedNode = null;
            // A device, including the "???" placeholder, is removed once its last module is gone.
            if (treeNodeDevice != null && treeNodeDevice.Nodes.Count == 0)
            {
                treeNodeDevice.Remove();
            }
        }

        /// <summary>
        /// Fügt die Tags (StructDevice, StructValueNodes1, StructValueNodes2, StructParameterNodes) in den Baum ein;
        /// vorhandene Knoten (gleicher Schlüssel) erhalten Text und Tag neu.
        /// </summary>
        public void AddTree(string strSender, object[] objArrTags)
        {
            if (objArrTags == null) return;
            // BeginUpdate stops repainting during the bulk insert; the finally block calls
            // EndUpdate even if an add throws.
            m_treeView.BeginUpdate();
            try
            {
                // Geräte zuerst, damit jedes Modul sein Gerät findet
                foreach (object objTag in objArrTags)
                    if (objTag is StructDevice) AddDevice((StructDevice)objTag);
                // Modules before values and values before parameters, so parents from the same
                // array are used and placeholders are made only for parents found neither in the
                // array nor in the tree; tags of other types are skipped.
                foreach (object objTag in objArrTags)
                    if (objTag is StructValueNodes1) AddModule((StructValueNodes1)objTag);
                foreach (object objTag in objArrTags)
                    if (objTag is StructValueNodes2) AddValue((StructValueNodes2)objTag);
                foreach (object objTag in objArrTags)
                    if (objTag is StructParameterNodes) AddParameter((StructParameterNodes)objTag);
            }
            finally
            {
                m_treeView.EndUpdate();
            }
        }

        /// <summary>Knoten über seinen Schlüssel; alle Knoten entstehen in InsertSorted und stehen im Verzeichnis</summary>
        private TreeNode FindNode(string strName)
        {
            TreeNode treeNode;
            // A node counts as present only while its TreeView is this tree; Remove on it or an
            // ancestor detaches it, and its stale entry is dropped here.
            if (!m_dicNodes.TryGetValue(strName, out treeNode)) return null;
            if (treeNode.TreeView == m_treeView) return treeNode;
            m_dicNodes.Remove(strName);     // entfernt (RemovedNode, Knoten darüber entfernt)
            return null;
        }

        private static void SetNode(TreeNode treeNode, IInterfaceTagNew tag, Color color)
        {
            // Text is assigned only when it changes; tag, colour and tooltip are always replaced.
            if (treeNode.Text != tag.M_strTitle) treeNode.Text = tag.M_strTitle;
            treeNode.Tag = tag;
            treeNode.ForeColor = color;
            treeNode.ToolTipText = tag.ToString();
        }

        private TreeNode InsertSorted(TreeNodeCollection nodes, string strName, IInterfaceTagNew tag, Color color)
        {
            TreeNode treeNode = new TreeNode();
            treeNode.Name = strName;
            SetNode(treeNode, tag, color);
            // Linear scan to the first sibling with a larger key; equal keys go after the existing
            // ones, e.g. keys 0, 2, 5 and a new 2 gives index 2. Siblings without an
            // IInterfaceTagNew tag are passed over.
            int nIndex = 0;
            while (nIndex < nodes.Count)
            {
                IInterfaceTagNew tagSibling = nodes[nIndex].Tag as IInterfaceTagNew;
                if (tagSibling != null && tagSibling.M_nSortKey > tag.M_nSortKey) break;
                nIndex++;
            }
            nodes.Insert(nIndex, treeNode);
            // The indexer overwrites a stale entry with the same key.
            m_dicNodes[strName] = treeNode;
            return treeNode;
        }

        private void AddDevice(StructDevice structDevice)
        {
            // A zero mask is ignored; it would overlap no node.
            if ((byte)structDevice.M_enDeviceMask == 0) return;
            string strName = structDevice.GetTreeName();
            TreeNode treeNodeDevice = FindNode(strName);
            // An existing device is updated in place and keeps its modules.
            if (treeNodeDevice != null)
                SetNode(treeNodeDevice, structDevice, ClassColorMpi.cnColorQuavania);
            else
                treeNodeDevice = InsertSorted(m_treeView.Nodes, strName, structDevice, ClassColorMpi.cnColorQuavania);

            // Module ohne Gerät zum neuen Gerät umhängen
            TreeNode treeNodeUnknown = FindNode(cnstrNameDeviceUnknown);
            // The placeholder exists only while modules are parked under it.
            if (treeNodeUnknown == null) return;
            // Copied into a list first, because MoveNode removes nodes from the collection being
            // walked.
            foreach (TreeNode treeNodeModule in new List<TreeNode>(EnumerateNodes(treeNodeUnknown.Nodes)))
            {
                // Only modules whose node overlaps this device's mask move; the rest stay under
                // "???".
                if (treeNodeModule.Tag is StructValueNodes1 &&
                    structDevice.Contains(((StructValueNodes1)treeNodeModule.Tag).M_structNode))
                {
                    MoveNode(treeNodeModule, treeNodeDevice);
                }
            }
            // The placeholder disappears when emptied; when modules remain, its tag mask still
            // includes the bits of those that moved.
            if (treeNodeUnknown.Nodes.Count == 0) treeNodeUnknown.Remove();
        }

        private static IEnumerable<TreeNode> EnumerateNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode treeNode in nodes) yield return treeNode;
        }

        private void MoveNode(TreeNode treeNode, TreeNode treeNodeNewParent)
        {
            // Selection and expansion are read before Remove and restored after the insert, so
            // moving a node keeps what the user sees.
            bool bSelected = m_treeView.SelectedNode == treeNode;
            bool bExpanded = treeNode.IsExpanded;
            treeNode.Remove();
            IInterfaceTagNew tag = (IInterfaceTagNew)treeNode.Tag;
            int nIndex = 0;
            // Same ordering rule as InsertSorted; the dictionary already holds this TreeNode
            // object, so its entry stays valid.
            while (nIndex < treeNodeNewParent.Nodes.Count)
            {
                IInterfaceTagNew tagSibling = treeNodeNewParent.Nodes[nIndex].Tag as IInterfaceTagNew;
                if (tagSibling != null && tagSibling.M_nSortKey > tag.M_nSortKey) break;
                nIndex++;
            }
            treeNodeNewParent.Nodes.Insert(nIndex, treeNode);
            if (bExpanded) treeNode.Expand();
            if (bSelected) m_treeView.SelectedNode = treeNode;
        }

        private TreeNode GetDeviceNode(StructNode structNode)
        {
            // The first device in top-level order whose mask overlaps the node wins; the
            // placeholder is skipped by its key.
            foreach (TreeNode treeNodeDevice in m_treeView.Nodes)
            {
                if (treeNodeDevice.Name != cnstrNameDeviceUnknown && treeNodeDevice.Tag is StructDevice &&
                    ((StructDevice)treeNodeDevice.Tag).Contains(structNode))
                {
                    return treeNodeDevice;
                }
            }
            // Gerät unbekannt: Sammelknoten "???"
            TreeNode treeNodeUnknown = FindNode(cnstrNameDeviceUnknown);
            // The placeholder's mask is the OR of all nodes parked under it; parking IDs 0x02 and
            // then 0x08 gives 0x0A.
            StructDevice structDeviceUnknown = new StructDevice(structNode.M_enNodeID, cnstrDeviceUnknown, 0);
            if (treeNodeUnknown == null)
            {
                // A new placeholder is sorted by its mask at creation; later widening through
                // SetNode does not move it.
                treeNodeUnknown = InsertSorted(m_treeView.Nodes, cnstrNameDeviceUnknown, structDeviceUnknown, ClassColorMpi.cnColorQuavania);
            }
            else
            {
                // The cast holds because the "???" node is created only here, with a StructDevice
                // tag.
                StructDevice structDeviceOld = (StructDevice)treeNodeUnknown.Tag;
                structDeviceUnknown = new StructDevice(structDeviceOld.M_enDeviceMask | structNode.M_enNodeID, cnstrDeviceUnknown, 0);
                SetNode(treeNodeUnknown, structDeviceUnknown, ClassColorMpi.cnColorQuavania);
            }
            return treeNodeUnknown;
        }

        private TreeNode AddModule(StructValueNodes1 structValueNodes1)
        {
            string strName = structValueNodes1.GetTreeName();
            TreeNode treeNodeModule = FindNode(strName);
            // An existing module is updated but stays under its current parent; moving it off
            // "???" is done by AddDevice.
            if (treeNodeModule != null)
            {
                SetNode(treeNodeModule, structValueNodes1, ClassColorMpi.cnColorBlack);
                return treeNodeModule;
            }
            TreeNode treeNodeDevice = GetDeviceNode(structValueNodes1.M_structNode);
            return InsertSorted(treeNodeDevice.Nodes, strName, structValueNodes1, ClassColorMpi.cnColorBlack);
        }

        private TreeNode GetModuleNode(StructNode structNode)
        {
            TreeNode treeNodeModule = FindNode(StructValueNodes1.GetTreeName(structNode));
            if (treeNodeModule != null) return treeNodeModule;
            // A missing module is created with the node's own text as title and help code 0; a
            // later StructValueNodes1 with the same key replaces both through SetNode.
            return AddModule(new StructValueNodes1(structNode, structNode.ToString(), 0));
        }

        private TreeNode AddValue(StructValueNodes2 structValueNodes2)
        {
            string strName = structValueNodes2.GetTreeName();
            TreeNode treeNodeValue = FindNode(strName);
            if (treeNodeValue != null)
            {
                SetNode(treeNodeValue, structValueNodes2, ClassColorMpi.cnColorBlue);
                return treeNodeValue;
            }
            TreeNode treeNodeModule = GetModuleNode(structValueNodes2.M_structNode);
            // AddValue and GetModuleNode together ensure a value always has a module and a device
            // above it.
            return InsertSorted(treeNodeModule.Nodes, strName, structValueNodes2, ClassColorMpi.cnColorBlue);
        }

        private void AddParameter(StructParameterNodes structParameterNodes)
        {
            StructNodeValueNum structNodeValueNum = structParameterNodes.M_structNodeValueNum;
            // The parent value is found by the key made from the parameter's node and value
            // number.
            TreeNode treeNodeValue = FindNode(StructValueNodes2.GetTreeName(structNodeValueNum));
            if (treeNodeValue == null)
            {
                // Wert (noch) nicht im Baum: Wert 0 ist das Modul selbst "(#)"
                string strTitle = structNodeValueNum.IsDevice ? cnstrValueDevice : structNodeValueNum.ToString();
                // An IsDevice value gets the title "(#)", any other value its own text, with help
                // code 0; AddValue also creates a missing module.
                treeNodeValue = AddValue(new StructValueNodes2(structNodeValueNum, strTitle, 0));
            }

            string strName = structParameterNodes.GetTreeName();
            TreeNode treeNodeParameter = FindNode(strName);
            if (treeNodeParameter != null)
            {
                SetNode(treeNodeParameter, structParameterNodes, ClassColorMpi.cnColorGreen);
                // Because the key omits the value number, a parameter sent again with another
                // value number is moved under that value, keeping its selection and expansion.
                if (treeNodeParameter.Parent != treeNodeValue) MoveNode(treeNodeParameter, treeNodeValue);
                return;
            }
            // New parameters are inserted sorted by parameter number under their value.
            InsertSorted(treeNodeValue.Nodes, strName, structParameterNodes, ClassColorMpi.cnColorGreen);
        }
        #endregion
    }
}
