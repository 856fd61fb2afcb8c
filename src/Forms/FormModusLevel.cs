/*
 * Lets the user pick an operating level from a dialog with one radio button per EnumModeLevel
 * value, and returns the choice in M_enMode once the dialog ends with OK. Moving to a level above
 * the one active at opening asks for a numeric password. That password is the value read through
 * ClassDllApi for the level's parameter number in StructUserLevelId. Monitoring, the current level
 * and anything below it pass without one. Every radio change re-runs SetPasswordEnabled, which
 * enables or clears the password box, and buttonOk_Click repeats the same check before accepting.
 * Captions go through GetText, which falls back to the resource key itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    public partial class mdiMPI
    {
        /// <summary>
        /// Auswahl der Benutzerebene (Monitoring ... Factory).
        /// Eine Ebene über der aktuellen braucht ihr Passwort: den Wert des Passwort-Parameters im PC-Node
        /// (0 = kein Passwort gesetzt). Factory wird nur mit dem Factory-Token der Kommandozeile angeboten.
        /// </summary>
        public class FormModusLevel : Form
        {
            #region struct StructUserLevelId...
            /// <summary>
            /// Parameternummern der Passwörter im PC-Node je Benutzerebene
            /// </summary>
            public struct StructUserLevelId
            {
                /// <summary>
                /// These are parameter numbers, not passwords: GetPassword hands the number for a
                /// level to ClassDllApi and compares the typed text with the value it returns.
                /// </summary>
                public byte m_uMonitoring;
                public byte m_uAdjust;
                public byte m_uSetup;
                public byte m_uCalibration;
                public byte m_uSystem;

                /// <summary>
                /// m_uMonitoring is left out, so a struct holding only a Monitoring number still
                /// counts as empty, and GetPassword then locks every level above Monitoring.
                /// </summary>
                public bool IsEmpty
                {
                    get { return m_uAdjust == 0 && m_uSetup == 0 && m_uCalibration == 0 && m_uSystem == 0; }
                }

                /// <summary>
                /// Factory maps to m_uSystem; Monitoring and any value not listed fall through to
                /// m_uMonitoring.
                /// </summary>
                public byte GetUserLevelID(EnumModeLevel enUserLevel)
                {
                    switch (enUserLevel)
                    {
                        case EnumModeLevel.Adjust: return m_uAdjust;
                        case EnumModeLevel.Setup: return m_uSetup;
                        case EnumModeLevel.Calibration: return m_uCalibration;
                        case EnumModeLevel.Factory: return m_uSystem;
                        default: return m_uMonitoring;
                    }
                }
            }
            #endregion ... struct StructUserLevelId

            #region Declaration
            /// <summary>
            /// The level active when the dialog opened; it decides which levels count as a step up
            /// and is the fallback of GetSelectedLevel.
            /// </summary>
            private readonly EnumModeLevel m_enModeCurrent;
            private readonly StructUserLevelId m_structUserLevelId;
            private readonly ResourceManager m_rm;
            /// <summary>
            /// Filled in the constructor with a button for every enum value, a hidden Factory
            /// button included, so lookups by level do not miss.
            /// </summary>
            private readonly Dictionary<EnumModeLevel, RadioButton> m_dicRadioButton = new Dictionary<EnumModeLevel, RadioButton>();
            private readonly TextBox textBoxPassword = new TextBox();
            private readonly Label labelPassword = new Label();
            private readonly Label labelInfo = new Label();
            private readonly Button buttonOk = new Button();
            private readonly Button buttonCancel = new Button();
            #endregion

            #region Constructor
            /// <summary>
            /// uMonitoringNum only replaces a zero Monitoring number in the struct copy; a nonzero
            /// one is kept. bRadioButtonSystem shows the Factory button, which is also shown when
            /// the dialog opens already in Factory.
            /// </summary>
            public FormModusLevel(EnumModeLevel enMode, byte uMonitoringNum, StructUserLevelId structUserLevelId, bool bRadioButtonSystem, ResourceManager rm)
            {
                m_enModeCurrent = enMode;
                // Starts as the current level, so a cancelled dialog leaves M_enMode unchanged.
                M_enMode = enMode;
                if (structUserLevelId.m_uMonitoring == 0)
                    structUserLevelId.m_uMonitoring = uMonitoringNum;
                m_structUserLevelId = structUserLevelId;
                m_rm = rm;

                Text = GetText("User Level");
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MaximizeBox = false;
                MinimizeBox = false;
                ShowInTaskbar = false;
                ClientSize = new Size(260, 250);

                var groupBox = new GroupBox { Text = GetText("Mode"), Location = new Point(12, 8), Size = new Size(236, 140) };
                int nY = 20;
                foreach (EnumModeLevel enLevel in Enum.GetValues(typeof(EnumModeLevel)))
                {
                    bool bVisible = enLevel != EnumModeLevel.Factory || bRadioButtonSystem || enMode == EnumModeLevel.Factory;
                    var radioButton = new RadioButton
                    {
                        Name = "radioButton" + enLevel,
                        Text = GetLevelText(enLevel),
                        Location = new Point(12, nY),
                        Size = new Size(210, 22),
                        Tag = enLevel,
                        Checked = enLevel == enMode,
                        Visible = bVisible,
                    };
                    // Hooked after Checked is set in the initializer, so building the buttons
                    // raises no event; the final SetPasswordEnabled call of the constructor sets
                    // the first state. A switch fires on both the old and the new button, and both
                    // calls give the same result.
                    radioButton.CheckedChanged += radioButton_CheckedChanged;
                    m_dicRadioButton[enLevel] = radioButton;
                    groupBox.Controls.Add(radioButton);
                    // Only visible buttons advance nY, so a hidden Factory button leaves no gap in
                    // the group.
                    if (bVisible) nY += 23;
                }

                labelPassword.Text = GetText("Password") + ":";
                labelPassword.Location = new Point(12, 158);
                labelPassword.Size = new Size(80, 20);
                textBoxPassword.Name = "textBoxPassword";
                textBoxPassword.PasswordChar = '*';
                textBoxPassword.Location = new Point(96, 155);
                textBoxPassword.Size = new Size(152, 20);
                labelInfo.Name = "labelInfo";
                labelInfo.ForeColor = Color.Red;
                labelInfo.Location = new Point(12, 182);
                labelInfo.Size = new Size(236, 20);

                buttonOk.Name = "buttonOk";
                buttonOk.Text = GetText("ok");
                buttonOk.Location = new Point(92, 212);
                buttonOk.Click += buttonOk_Click;
                buttonCancel.Name = "buttonCancel";
                buttonCancel.Text = GetText("Cancel");
                buttonCancel.Location = new Point(173, 212);
                // Cancel closes through its DialogResult, while OK has none and closes only from
                // buttonOk_Click, so a wrong password keeps the dialog open.
                buttonCancel.DialogResult = DialogResult.Cancel;

                Controls.AddRange(new Control[] { groupBox, labelPassword, textBoxPassword, labelInfo, buttonOk, buttonCancel });
                // Enter runs buttonOk_Click and Escape triggers Cancel.
                AcceptButton = buttonOk;
                CancelButton = buttonCancel;
                SetPasswordEnabled();
            }
            #endregion

            #region Properties
            /// <summary>die gewählte Benutzerebene (gültig nach DialogResult.OK)</summary>
            public EnumModeLevel M_enMode { get; private set; }
            #endregion

            #region Methodes
            /// <summary>
            /// Returns the level of the checked button; with none checked it falls back to the
            /// level at opening.
            /// </summary>
            private EnumModeLevel GetSelectedLevel()
            {
                foreach (var kv in m_dicRadioButton)
                {
                    if (kv.Value.Checked) return kv.Key;
                }
                return m_enModeCurrent;
            }

            /// <summary>
            /// Passwort der Ebene aus dem PC-Node; 0 = kein Passwort. Ohne Parameternummern ist jede Ebene über Monitoring gesperrt.
            /// </summary>
            private int GetPassword(EnumModeLevel enLevel)
            {
                if (enLevel == EnumModeLevel.Monitoring) return 0;
                // -2 marks missing parameter numbers; being nonzero it makes IsPasswordRequired
                // true, and buttonOk_Click rejects any input because it tests IsEmpty before
                // comparing, so typing "-2" cannot match.
                if (m_structUserLevelId.IsEmpty) return -2;
                // The returned value is compared as an int, e.g. a parameter value of 1234 accepts
                // "1234" and, after Trim, " 1234 ".
                return ClassDllApi.DllPrHApplnGetParameterDataMag(m_structUserLevelId.GetUserLevelID(enLevel));
            }

            private bool IsPasswordRequired(EnumModeLevel enLevel)
            {
                // CompareTo compares the enum's underlying values, so any level not above the
                // opening one needs no password, e.g. going back down to a lower level.
                if (enLevel == EnumModeLevel.Monitoring || enLevel.CompareTo(m_enModeCurrent) <= 0) return false;
                // A level whose parameter holds 0 is open without a password.
                return GetPassword(enLevel) != 0;
            }

            private void SetPasswordEnabled()
            {
                bool bRequired = IsPasswordRequired(GetSelectedLevel());
                textBoxPassword.Enabled = bRequired;
                labelPassword.Enabled = bRequired;
                // Clearing the box when no password is needed keeps an earlier entry from staying
                // in a disabled field.
                if (!bRequired) textBoxPassword.Text = "";
                // Any earlier "Wrong password!" message is removed whenever the selection changes.
                labelInfo.Text = "";
            }

            private void radioButton_CheckedChanged(object sender, EventArgs e)
            {
                SetPasswordEnabled();
            }

            private void buttonOk_Click(object sender, EventArgs e)
            {
                EnumModeLevel enLevel = GetSelectedLevel();
                if (IsPasswordRequired(enLevel))
                {
                    int nPassword;
                    // TryParse fails on empty or non-numeric text such as "abc", which counts as a
                    // wrong password.
                    if (m_structUserLevelId.IsEmpty || !int.TryParse(textBoxPassword.Text.Trim(), out nPassword) || nPassword != GetPassword(enLevel))
                    {
                        ClassLogFile.WriteFunctionData("FormModusLevel.buttonOk_Click()", "wrong password: " + enLevel);
                        labelInfo.Text = GetText("Wrong password!");
                        // Selecting and focusing the text lets the user retype at once.
                        textBoxPassword.SelectAll();
                        textBoxPassword.Focus();
                        return;
                    }
                }
                // M_enMode changes only after the check passes, and setting DialogResult to OK
                // ends the modal dialog.
                M_enMode = enLevel;
                ClassLogFile.WriteFunctionData("FormModusLevel.buttonOk_Click()", "UserLevel: " + enLevel);
                DialogResult = DialogResult.OK;
                Close();
            }

            private string GetLevelText(EnumModeLevel enLevel)
            {
                switch (enLevel)
                {
                    // Adjust uses the key "Adjustment" and Factory the key in cnstrSystem; every
                    // other level uses its enum name as key.
                    case EnumModeLevel.Adjust: return GetText("Adjustment");
                    case EnumModeLevel.Factory: return GetText(cnstrSystem);
                    default: return GetText(enLevel.ToString());
                }
            }

            /// <summary>
            /// Returns the key itself when no ResourceManager was given, the resource is missing,
            /// or the entry is null or empty, e.g. "Mode" stays "Mode" without a translation.
            /// </summary>
            private string GetText(string strKey)
            {
                string strText = null;
                try
                {
                    if (m_rm != null) strText = m_rm.GetString(strKey);
                }
                catch (MissingManifestResourceException) { }
                return string.IsNullOrEmpty(strText) ? strKey : strText;
            }
            #endregion
        }
    }
}
