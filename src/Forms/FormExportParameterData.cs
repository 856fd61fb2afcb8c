/*
 * Collects everything needed to export or print parameter data: header texts, nodes, export
 * language, the extended flag and, when printing, the printer. The caller adds the nodes with
 * AddNode and sets IsPrinterSelect before showing the dialog. After OK it reads
 * M_structExportHeader, M_enLanguage, IsExtendedMenu and M_printerSettings. CheckOk keeps OK
 * disabled until the serial number is filled and at least one node is checked. It runs from the
 * constructor, from AddNode, from serial-number edits and from the list's ItemCheck event, each
 * time with the current number of checked nodes.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    /// <summary>
    /// Export und Druck der Parameterdaten: Kopfdaten (Seriennummer ... Änderungsdatum), die Nodes,
    /// die Sprache, die erweiterten Merkmale und beim Druck der Drucker.
    /// </summary>
    public class FormExportParameterData : Form
    {
        #region class ClassNodeItem...
        /// <summary>
        /// Eintrag der Node-Liste
        /// </summary>
        private class ClassNodeItem
        {
            public ClassNodeItem(StructNode structNode, string strName)
            {
                M_structNode = structNode;
                M_strName = strName;
            }
            public StructNode M_structNode { get; private set; }
            public string M_strName { get; private set; }
            public override string ToString()
            {
                // A node with M_uNode 3 and name "X" is listed as "N3: X".
                return string.Format("N{0}: {1}", M_structNode.M_uNode, M_strName);
            }
        }
        #endregion

        #region Declaration
        /// <summary>
        /// Language of the dialog texts, and the base from which M_enLanguage builds the export
        /// language.
        /// </summary>
        private readonly StructLanguage m_enLanguage;
        private readonly StructExportHeader m_structExportHeader;
        private bool m_bPrinterSelect = false;

        public TextBox textBoxSerialNumber = new TextBox();
        public CheckedListBox checkedListBoxData = new CheckedListBox();
        public CheckBox checkBoxExtendedPrint = new CheckBox();

        private readonly TextBox textBoxMountingUnit = new TextBox();
        private readonly TextBox textBoxMeasuringPoint = new TextBox();
        private readonly TextBox textBoxTagNumber = new TextBox();
        private readonly TextBox textBoxChangedBy = new TextBox();
        private readonly TextBox textBoxChangeDate = new TextBox();
        private readonly ComboBox comboBoxLanguage = new ComboBox();
        private readonly ComboBox comboBoxPrinter = new ComboBox();
        private readonly Label labelPrinter = new Label();
        private readonly Label labelMandatory = new Label();
        private readonly Label labelTextInfo = new Label();
        private readonly Button buttonOk = new Button();
        private readonly Button buttonCancel = new Button();
        #endregion

        #region Constructor
        public FormExportParameterData(StructLanguage enLanguage, StructExportHeader structExportHeader)
        {
            m_enLanguage = enLanguage;
            m_structExportHeader = structExportHeader;

            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(460, 470);

            // Kopfdaten
            TextBox[] arrTextBox = new TextBox[] { textBoxSerialNumber, textBoxMountingUnit, textBoxMeasuringPoint, textBoxTagNumber, textBoxChangedBy, textBoxChangeDate };
            for (int i = 0; i < arrTextBox.Length; i++)
            {
                // Position i links a text box to header label i and to EnumDataID value i, so the
                // three orders must match; only the first, the serial number, is marked mandatory
                // with " *".
                string strLabel = GetText(ClassPrintFkt.cnstrArrPrnHeader2[i]) + (i == 0 ? " *" : "") + ":";
                Controls.Add(new Label { Text = strLabel, Location = new Point(12, 15 + i * 28), Size = new Size(170, 20) });
                arrTextBox[i].Location = new Point(190, 12 + i * 28);
                arrTextBox[i].Size = new Size(258, 20);
                arrTextBox[i].Text = structExportHeader.GetData((StructExportHeader.EnumDataID)i);
                Controls.Add(arrTextBox[i]);
            }
            // An empty change date is filled with today's date in the current culture's short date
            // format.
            if (string.IsNullOrEmpty(textBoxChangeDate.Text))
            {
                textBoxChangeDate.Text = DateTime.Now.ToShortDateString();
            }
            // Only the serial number needs to re-check OK, because it is the only mandatory text.
            textBoxSerialNumber.TextChanged += new EventHandler(Check_Changed);

            // Nodes
            Controls.Add(new Label { Text = "Nodes:", Location = new Point(12, 185), Size = new Size(170, 20) });
            checkedListBoxData.Location = new Point(190, 182);
            checkedListBoxData.Size = new Size(258, 124);
            checkedListBoxData.CheckOnClick = true;
            // The count of checked items is not yet updated when ItemCheck fires, so the handler
            // corrects it itself.
            checkedListBoxData.ItemCheck += new ItemCheckEventHandler(checkedListBoxData_ItemCheck);
            Controls.Add(checkedListBoxData);

            // Sprache
            Controls.Add(new Label { Text = GetText("Language") + ":", Location = new Point(12, 317), Size = new Size(170, 20) });
            comboBoxLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxLanguage.Location = new Point(190, 314);
            comboBoxLanguage.Size = new Size(258, 21);
            comboBoxLanguage.Items.Add(GetText(ClassLanguageString.cnstrEnglish));
            comboBoxLanguage.Items.Add(GetText(ClassLanguageString.cnstrGerman));
            // Index 1 means German and anything else English; M_enLanguage reads the box back with
            // the same mapping.
            comboBoxLanguage.SelectedIndex = (enLanguage.M_enLanguageCode == StructLanguage.EnumLanguageCode.German) ? 1 : 0;
            Controls.Add(comboBoxLanguage);

            // Drucker
            labelPrinter.Text = GetText("Printer") + ":";
            labelPrinter.Location = new Point(12, 345);
            labelPrinter.Size = new Size(170, 20);
            comboBoxPrinter.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxPrinter.Location = new Point(190, 342);
            comboBoxPrinter.Size = new Size(258, 21);
            FillPrinter();
            Controls.Add(labelPrinter);
            Controls.Add(comboBoxPrinter);

            // erweiterte Merkmale
            checkBoxExtendedPrint.Text = GetText(ClassLanguageString.cnstrExtendedPrint);
            checkBoxExtendedPrint.Location = new Point(190, 370);
            checkBoxExtendedPrint.Size = new Size(258, 22);
            Controls.Add(checkBoxExtendedPrint);

            labelMandatory.Text = "* " + GetText(ClassLanguageString.cnstrMandatoryField);
            labelMandatory.Location = new Point(12, 398);
            labelMandatory.Size = new Size(170, 20);
            labelTextInfo.Location = new Point(190, 398);
            labelTextInfo.Size = new Size(258, 20);
            Controls.Add(labelMandatory);
            Controls.Add(labelTextInfo);

            buttonOk.Text = GetText("OK");
            buttonOk.Location = new Point(292, 432);
            buttonOk.Size = new Size(75, 26);
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.Text = GetText("Cancel");
            buttonCancel.Location = new Point(373, 432);
            buttonCancel.Size = new Size(75, 26);
            buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;

            // The printer row is hidden by default and shown only when the caller sets
            // IsPrinterSelect to true.
            IsPrinterSelect = false;
            // No nodes exist yet here, so OK starts disabled until AddNode adds a checked node.
            CheckOk(checkedListBoxData.CheckedItems.Count);
        }
        #endregion

        #region Properties
        /// <summary>
        /// true: Drucken, der Drucker wird angeboten
        /// </summary>
        public bool IsPrinterSelect
        {
            get { return m_bPrinterSelect; }
            set
            {
                m_bPrinterSelect = value;
                labelPrinter.Visible = value;
                comboBoxPrinter.Visible = value;
            }
        }

        /// <summary>
        /// erweiterte Merkmale (Standardwerte und Auswahllisten, ausführliches Drucken)
        /// </summary>
        public bool IsExtendedMenu { get { return checkBoxExtendedPrint.Checked; } }

        public string M_strPrinterName
        {
            get
            {
                // Order of choice: the selected printer, otherwise the system default, otherwise
                // "" if reading the default throws.
                if (comboBoxPrinter.SelectedItem != null)
                {
                    return comboBoxPrinter.SelectedItem.ToString();
                }
                try
                {
                    return new PrinterSettings().PrinterName;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public PrinterSettings M_printerSettings
        {
            get
            {
                PrinterSettings printerSettings = new PrinterSettings();
                string strPrinterName = M_strPrinterName;
                // With an empty name the new PrinterSettings keeps its default printer.
                if (!string.IsNullOrEmpty(strPrinterName))
                {
                    printerSettings.PrinterName = strPrinterName;
                }
                return printerSettings;
            }
        }

        /// <summary>
        /// Hinweistext (Factory: die aktuelle Sprache)
        /// </summary>
        public string M_strTextInfo
        {
            get { return labelTextInfo.Text; }
            set { labelTextInfo.Text = value; }
        }

        /// <summary>
        /// Sprache des Exports (Advanced-Flag wie die Sprache der Oberfläche)
        /// </summary>
        public StructLanguage M_enLanguage
        {
            get
            {
                StructLanguage enLanguage = m_enLanguage;
                // Only the language code comes from the combo box; all other fields are taken from
                // the language passed to the constructor.
                enLanguage.M_enLanguageCode = (comboBoxLanguage.SelectedIndex == 1) ? StructLanguage.EnumLanguageCode.German : StructLanguage.EnumLanguageCode.English;
                return enLanguage;
            }
        }

        /// <summary>
        /// die angehakten Nodes
        /// </summary>
        public EnumNodeID M_enNodeID
        {
            get
            {
                // The IDs of the checked nodes are ORed into one byte; if the IDs are single bits,
                // 0x01 and 0x04 give 0x05, and no checked node gives 0.
                byte uNodeID = 0;
                foreach (object objItem in checkedListBoxData.CheckedItems)
                {
                    if (objItem is ClassNodeItem)
                    {
                        uNodeID |= (byte)((ClassNodeItem)objItem).M_structNode.M_enNodeID;
                    }
                }
                return (EnumNodeID)uNodeID;
            }
        }

        public StructExportHeader M_structExportHeader
        {
            get
            {
                // Every text is trimmed, and the node set comes from the current check marks.
                return new StructExportHeader(M_enNodeID, textBoxSerialNumber.Text.Trim(), textBoxMountingUnit.Text.Trim(), textBoxMeasuringPoint.Text.Trim(),
                    textBoxTagNumber.Text.Trim(), textBoxChangedBy.Text.Trim(), textBoxChangeDate.Text.Trim());
            }
        }
        #endregion

        #region Methodes
        /// <summary>
        /// Node in die Liste aufnehmen
        /// </summary>
        public void AddNode(StructNode structNode, string strName, bool bChecked)
        {
            checkedListBoxData.Items.Add(new ClassNodeItem(structNode, strName), bChecked);
            // Added nodes may be checked already, so OK may have to be enabled now.
            CheckOk(checkedListBoxData.CheckedItems.Count);
        }

        private string GetText(string strText)
        {
            return ClassLanguageString.GetLanguageString(m_enLanguage, strText);
        }

        private void FillPrinter()
        {
            try
            {
                // The default printer is preselected; if it is not listed, the first printer is
                // chosen, and any exception is traced and leaves the list as far as filled.
                string strDefault = new PrinterSettings().PrinterName;
                foreach (string strPrinter in PrinterSettings.InstalledPrinters)
                {
                    int nIndex = comboBoxPrinter.Items.Add(strPrinter);
                    if (strPrinter == strDefault)
                    {
                        comboBoxPrinter.SelectedIndex = nIndex;
                    }
                }
                if (comboBoxPrinter.SelectedIndex < 0 && comboBoxPrinter.Items.Count > 0)
                {
                    comboBoxPrinter.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                mdiMPI.ClassLogFile.TraceException("FormExportParameterData.FillPrinter()", ex);
            }
        }

        private void Check_Changed(object sender, EventArgs e)
        {
            CheckOk(checkedListBoxData.CheckedItems.Count);
        }

        private void checkedListBoxData_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck kommt vor der Änderung
            int nChecked = checkedListBoxData.CheckedItems.Count;
            if (e.NewValue == CheckState.Checked && e.CurrentValue != CheckState.Checked) nChecked++;
            if (e.NewValue != CheckState.Checked && e.CurrentValue == CheckState.Checked) nChecked--;
            CheckOk(nChecked);
        }

        /// <summary>
        /// OK erst mit Seriennummer (Pflichtfeld) und mindestens einer Node
        /// </summary>
        private void CheckOk(int nCheckedNodes)
        {
            // A serial number made only of spaces counts as empty.
            buttonOk.Enabled = !string.IsNullOrEmpty(textBoxSerialNumber.Text.Trim()) && nCheckedNodes > 0;
        }
        #endregion
    }
}
