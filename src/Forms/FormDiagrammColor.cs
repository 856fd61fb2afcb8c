/*
 * Holds the curve colours in a static table that every diagram reads, and offers a dialog to edit
 * them. The dialog creates one colour button per table entry, with five data entries first and
 * then two reference entries. Picking a colour only changes the button's BackColor. Only the OK
 * handler copies all button colours back into the table, so Cancel discards every change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    /// <summary>
    /// Farben der Diagramm-Kurven: fünf Datensätze (ColorDataSet0-4) und zwei Referenzkurven (ColorRefDataSet0-1).
    /// Das Hauptfenster liest/schreibt die Farben in der Registry (mdiMPI-Konstruktor, FormClosed).
    /// </summary>
    public class FormDiagrammColor : Form
    {
        #region class ClassDiagramColor ...
        public static class ClassDiagramColor
        {
            public const int cnCountData = 5;
            public const int cnCountRefData = 2;

            /// <summary>
            /// Only the array references are readonly; SetColorData and SetColorRefData change the
            /// entries for every caller.
            /// </summary>
            private static readonly Color[] m_arrColorData = { Color.Blue, Color.Green, Color.Red, Color.DarkOrange, Color.Magenta };
            private static readonly Color[] m_arrColorRefData = { Color.Gray, Color.Black };

            /// <summary>Farbe des Datensatzes nIndex (weitere Datensätze wiederholen die fünf Farben)</summary>
            public static Color GetColorData(int nIndex)
            {
                // Indexes wrap around the five colours: index 7 gives entry 2 (Red) and -1 gives
                // entry 1 (Green).
                return m_arrColorData[Math.Abs(nIndex) % cnCountData];
            }
            public static void SetColorData(int nIndex, Color color)
            {
                // Indexes outside the table are ignored without an error, unlike GetColorData,
                // which wraps them.
                if (nIndex >= 0 && nIndex < cnCountData)
                    m_arrColorData[nIndex] = color;
            }
            public static Color GetColorRefData(int nIndex)
            {
                return m_arrColorRefData[Math.Abs(nIndex) % cnCountRefData];
            }
            public static void SetColorRefData(int nIndex, Color color)
            {
                if (nIndex >= 0 && nIndex < cnCountRefData)
                    m_arrColorRefData[nIndex] = color;
            }
        }
        #endregion

        #region Declaration
        private readonly Button[] m_arrButtonData = new Button[ClassDiagramColor.cnCountData];
        private readonly Button[] m_arrButtonRefData = new Button[ClassDiagramColor.cnCountRefData];
        #endregion

        #region Constructor
        public FormDiagrammColor()
        {
            Text = "Diagram Colors";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(260, 300);

            // Rows are 30 pixels apart starting at 12: the five data rows end with nY = 162, the
            // 10-pixel gap moves the reference rows to 172 and 202, and OK and Cancel sit at 242.
            int nY = 12;
            for (int i = 0; i < m_arrButtonData.Length; i++, nY += 30)
                m_arrButtonData[i] = AddColorButton(string.Format("Data Set {0}", i), ClassDiagramColor.GetColorData(i), nY);
            nY += 10;
            for (int i = 0; i < m_arrButtonRefData.Length; i++, nY += 30)
                m_arrButtonRefData[i] = AddColorButton(string.Format("Reference {0}", i), ClassDiagramColor.GetColorRefData(i), nY);

            // The Click handler copies the colours before the OK DialogResult closes the modal
            // dialog.
            Button buttonOk = new Button { Name = "buttonOk", Text = "OK", Location = new Point(92, nY + 10), DialogResult = DialogResult.OK };
            Button buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", Location = new Point(173, nY + 10), DialogResult = DialogResult.Cancel };
            buttonOk.Click += buttonOk_Click;
            Controls.AddRange(new Control[] { buttonOk, buttonCancel });
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }
        #endregion

        #region Methodes
        private Button AddColorButton(string strText, Color color, int nY)
        {
            Label label = new Label { Text = strText, Location = new Point(12, nY + 4), Size = new Size(120, 18) };
            // The button's BackColor holds the pending colour; the flat style keeps that colour
            // visible.
            Button button = new Button { Location = new Point(140, nY), Size = new Size(108, 24), BackColor = color, FlatStyle = FlatStyle.Flat };
            button.Click += buttonColor_Click;
            Controls.AddRange(new Control[] { label, button });
            return button;
        }

        private void buttonColor_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            using (ColorDialog dlg = new ColorDialog())
            {
                // The picker opens with the button's current colour; a cancelled picker leaves it
                // unchanged.
                dlg.Color = button.BackColor;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    button.BackColor = dlg.Color;
            }
        }

        // Übernahme erst mit OK
        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Button index i belongs to table entry i, because the constructor filled both in the
            // same order.
            for (int i = 0; i < m_arrButtonData.Length; i++)
                ClassDiagramColor.SetColorData(i, m_arrButtonData[i].BackColor);
            for (int i = 0; i < m_arrButtonRefData.Length; i++)
                ClassDiagramColor.SetColorRefData(i, m_arrButtonRefData[i].BackColor);
        }
        #endregion
    }
}
