/*
 * Lets the user tick target nodes and pick an access level for a master reset, then hands both
 * back as bytes. The constructor fills the node list from a path-to-number map, marks the PC node
 * and pre-ticks a given destination node. It offers only access levels up to the current user's
 * level and preselects the highest of them. After the dialog closes with OK, the caller reads
 * DestNdNum, a bitmask of the ticked nodes, and AccessLevel, the level shifted left by one. OK
 * stays disabled until at least one node is ticked and a level is selected, and ItemCheck keeps
 * that state current while the user ticks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    /// <summary>
    /// Master-Reset: Auswahl der Nodes und der Zugriffsebene, bis zu der die Parameter auf Default gesetzt werden (SET_RST_DFLT).
    /// </summary>
    public class MasterResetOptions : Form
    {
        #region Declaration
        /// <summary>
        /// The PC node, used only in the constructor to tag its list entry with " (PC)".
        /// </summary>
        private readonly StructNode m_structSrcNode;
        private readonly CheckedListBox checkedListBoxNodes = new CheckedListBox();
        private readonly ComboBox comboBoxAccessLevel = new ComboBox();
        private readonly Button buttonOk = new Button();
        private readonly Button buttonCancel = new Button();
        #endregion

        #region Constructor
        /// <param name="dicNodes">Pfad im Baum -> Node-Nummer</param>
        /// <param name="structDestNdNum">vorgewählter Node (leer: keiner)</param>
        /// <param name="btAcLvConfig">Zugriffs-Byte der aktuellen Benutzerebene (Ebene &lt;&lt; 1)</param>
        /// <param name="structSrcNode">der PC-Node</param>
        public MasterResetOptions(Dictionary<string, int> dicNodes, StructNode structDestNdNum, byte btAcLvConfig, StructNode structSrcNode)
        {
            m_structSrcNode = structSrcNode;

            Text = "Master Reset";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 290);

            var labelNodes = new Label { Text = "Nodes:", Location = new Point(12, 10), Size = new Size(296, 18) };
            checkedListBoxNodes.Name = "checkedListBoxNodes";
            checkedListBoxNodes.Location = new Point(12, 30);
            checkedListBoxNodes.Size = new Size(296, 150);
            checkedListBoxNodes.CheckOnClick = true;
            foreach (var kv in dicNodes)
            {
                // Only the low three bits of the map value are kept as node number 0..7, e.g. 13 &
                // 7 = 5. The entry is tagged as the PC node only when the source node is not empty
                // and has the same number.
                var item = new NodeItem(kv.Key, (byte)(kv.Value & 7), (kv.Value & 7) == m_structSrcNode.M_uNode && !m_structSrcNode.IsEmpty);
                // Pre-ticked when a destination node is given and its number matches. Two paths
                // with the same low three bits are both ticked.
                bool bChecked = !structDestNdNum.IsEmpty && structDestNdNum.M_uNode == item.M_uNode;
                checkedListBoxNodes.Items.Add(item, bChecked);
            }
            // Attached after the list is filled, so the initial ticks above do not run the
            // handler; the SetOkEnabled() call at the end of the constructor covers them instead.
            checkedListBoxNodes.ItemCheck += checkedListBoxNodes_ItemCheck;

            var labelAccess = new Label { Text = "Access Level:", Location = new Point(12, 192), Size = new Size(100, 18) };
            comboBoxAccessLevel.Name = "comboBoxAccessLevel";
            comboBoxAccessLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxAccessLevel.Location = new Point(116, 189);
            comboBoxAccessLevel.Size = new Size(192, 21);
            // The access byte carries the level in bits 1..3: btAcLvConfig 0x06 gives level 3, so
            // only enum members whose value is at most 3 are listed.
            int nMaxLevel = (btAcLvConfig >> 1) & 7;
            foreach (EnumModeLevel enLevel in Enum.GetValues(typeof(EnumModeLevel)))
            {
                if (Convert.ToInt32(enLevel) <= nMaxLevel)
                    comboBoxAccessLevel.Items.Add(enLevel);
            }
            // Enum.GetValues returns members ordered by value, so the last listed item is the
            // highest allowed level. When no level is allowed, nothing is selected and OK stays
            // disabled.
            if (comboBoxAccessLevel.Items.Count > 0)
                comboBoxAccessLevel.SelectedIndex = comboBoxAccessLevel.Items.Count - 1;

            buttonOk.Name = "buttonOk";
            buttonOk.Text = "OK";
            buttonOk.Location = new Point(152, 252);
            buttonOk.DialogResult = DialogResult.OK;
            // Click runs before the form closes with DialogResult.OK, so the log records the same
            // values the caller will read.
            buttonOk.Click += buttonOk_Click;
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Text = "Cancel";
            buttonCancel.Location = new Point(233, 252);
            buttonCancel.DialogResult = DialogResult.Cancel;

            Controls.AddRange(new Control[] { labelNodes, checkedListBoxNodes, labelAccess, comboBoxAccessLevel, buttonOk, buttonCancel });
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            SetOkEnabled();
        }
        #endregion

        #region Properties
        /// <summary>Zugriffs-Byte für SET_RST_DFLT (Ebene &lt;&lt; 1)</summary>
        public byte AccessLevel
        {
            get
            {
                // No selection gives 0; otherwise level 3 gives 3 << 1 = 0x06, the same layout as
                // btAcLvConfig.
                if (comboBoxAccessLevel.SelectedItem == null) return 0;
                return (byte)(Convert.ToInt32(comboBoxAccessLevel.SelectedItem) << 1);
            }
        }

        /// <summary>Ziel-Nodes als Bitmaske (1 &lt;&lt; Node) der angehakten Nodes</summary>
        public byte DestNdNum
        {
            get
            {
                // Each ticked node sets bit (1 << node): nodes 0 and 2 give 0x05, and no ticked
                // node gives 0. Node numbers are at most 7 because of the masking in the
                // constructor, so the shift fits in a byte.
                byte uDest = 0;
                foreach (NodeItem item in checkedListBoxNodes.CheckedItems)
                    uDest |= (byte)(1 << item.M_uNode);
                return uDest;
            }
        }
        #endregion

        #region Methodes
        private void SetOkEnabled()
        {
            SetOkEnabled(checkedListBoxNodes.CheckedItems.Count);
        }

        private void SetOkEnabled(int nCheckedCount)
        {
            buttonOk.Enabled = nCheckedCount > 0 && comboBoxAccessLevel.SelectedItem != null;
        }

        private void checkedListBoxNodes_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck kommt vor der Änderung: neue Anzahl selbst ausrechnen
            int nCount = checkedListBoxNodes.CheckedItems.Count;
            // ItemCheck fires before the change, so the count is still the old one. Ticking adds
            // one and unticking subtracts one: with one node ticked, unticking it gives 0 and
            // disables OK.
            if (e.CurrentValue != CheckState.Checked && e.NewValue == CheckState.Checked) nCount++;
            if (e.CurrentValue == CheckState.Checked && e.NewValue != CheckState.Checked) nCount--;
            SetOkEnabled(nCount);
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            ClassLogFile.WriteFunctionData("MasterResetOptions.buttonOk_Click()",
                string.Format("DestNdNum: 0x{0:X2}; AccessLevel: 0x{1:X2}", DestNdNum, AccessLevel));
        }
        #endregion

        #region class NodeItem
        /// <summary>
        /// List entry for one node. ToString supplies the text shown in the list, while M_uNode
        /// feeds the DestNdNum bitmask.
        /// </summary>
        private class NodeItem
        {
            public NodeItem(string strPath, byte uNode, bool bIsPcNode)
            {
                M_strPath = strPath;
                M_uNode = uNode;
                IsPcNode = bIsPcNode;
            }
            public string M_strPath { get; private set; }
            public byte M_uNode { get; private set; }
            public bool IsPcNode { get; private set; }
            public override string ToString()
            {
                return IsPcNode ? M_strPath + " (PC)" : M_strPath;
            }
        }
        #endregion
    }

    /// <summary>
    /// EventArgs für reconnectToolStripMenuItem_Click nach einem Master-Reset
    /// </summary>
    public class MasterResetEventArgs : EventArgs
    {
    }
}
