/*
 * Lets the user pick nodes from every entry of CMatrix.cnenArrNodeID and returns them as one
 * combined EnumNodeID. M_enNodeID ORs the checked entries into a byte. GetAllNode checks every
 * entry and returns the same combination, which also works when the dialog is never shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MPI
{
    /// <summary>
    /// Auswahl der Nodes (Node0 ... Node7); GetAllNode() wählt alle.
    /// </summary>
    public class FormGetNodeID : Form
    {
        #region Declaration
        private readonly CheckedListBox checkedListBoxNode = new CheckedListBox();
        private readonly Button buttonOk = new Button();
        private readonly Button buttonCancel = new Button();
        #endregion

        #region Constructor
        public FormGetNodeID()
        {
            Text = "Nodes";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(220, 200);

            checkedListBoxNode.Location = new Point(12, 12);
            checkedListBoxNode.Size = new Size(196, 140);
            checkedListBoxNode.CheckOnClick = true;
            foreach (EnumNodeID enNodeID in CMatrix.cnenArrNodeID)
            {
                // The items are the enum values themselves, shown by their enum name and cast back
                // in M_enNodeID.
                checkedListBoxNode.Items.Add(enNodeID);
            }
            buttonOk.Text = "OK";
            buttonOk.Location = new Point(52, 164);
            buttonOk.Size = new Size(75, 24);
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.Text = ClassLanguageString.GetLanguageString(mdiMPI.M_enLanguage, "Cancel");
            buttonCancel.Location = new Point(133, 164);
            buttonCancel.Size = new Size(75, 24);
            buttonCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { checkedListBoxNode, buttonOk, buttonCancel });
        }
        #endregion

        #region Properties
        /// <summary>
        /// die gewählten Nodes
        /// </summary>
        public EnumNodeID M_enNodeID
        {
            get
            {
                // With nothing checked the result is 0.
                byte uNodeID = 0;
                foreach (object objItem in checkedListBoxNode.CheckedItems)
                {
                    uNodeID |= (byte)(EnumNodeID)objItem;
                }
                return (EnumNodeID)uNodeID;
            }
        }
        #endregion

        #region Methodes
        /// <summary>
        /// alle Nodes wählen
        /// </summary>
        public EnumNodeID GetAllNode()
        {
            for (int i = 0; i < checkedListBoxNode.Items.Count; i++)
            {
                // SetItemChecked updates CheckedItems at once, so M_enNodeID below sees every
                // node.
                checkedListBoxNode.SetItemChecked(i, true);
            }
            return M_enNodeID;
        }
        #endregion
    }
}
