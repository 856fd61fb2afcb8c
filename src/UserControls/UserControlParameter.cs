/*
 * A hand-built WinForms panel that shows one parameter and turns user actions into events without
 * sending anything itself. Button clicks and the F9–F12/Esc keys go through Raise, which records
 * the last action and fires the matching event. Dragging the slider sets m_bSliderChanged and
 * fires EventButtonChangeSlider. Releasing it by mouse or key sends the position once through
 * EventUpdateParameterValues; Enter in the text box sends the trimmed text through the same event.
 * The owner fills the panel through properties and SetSliderMinMaxTicks. M_enButtonEnabled3 alone
 * decides which controls are enabled, and the input box and slider also need the Cancel bit. Clear
 * resets everything between parameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace MPI
{
    /// <summary>
    /// Parameter-Panel: Name, aktueller Wert, Minimum/Maximum, Schieber, Eingabefeld und die Tasten
    /// Edit, Up, Down, Select Default (F9), Select Source (F10), Save (F11), Undo (Esc oder F12).
    /// Das Panel meldet nur Ereignisse; das Hauptfenster sendet die Frames und füllt das Panel mit der Antwort.
    /// </summary>
    public class UserControlParameter : UserControl, IHashCode
    {
        #region Type Definitions
        public delegate void EventButtonHandler(object sender, EventArgs e);
        public delegate void EventUpdateParameterValue(object sender, EventArgsUpdateParameterValue e);

        public enum EnumTextAlign
        {
            Left,
            Center,
            Right
        }

        /// <summary>Freigaben der Tasten und Eingaben</summary>
        [Flags]
        public enum EnumButtonEnabled3 : int
        {
            Edit = 0x0001,                      // Edit-Taste (Parameter editierbar, Edit-Modus nicht aktiv)
            /// <summary>
            /// The Cancel bit also marks edit mode: IsEditMode tests only this bit, and the input
            /// box and slider are enabled only with it.
            /// </summary>
            Cancel = 0x0002,                    // Undo (Esc/F12): Edit-Modus aktiv
            Back = 0x0004,                      // Save (F11): Wert zurückschreiben
            Increase = 0x0008,                  // Up
            Decrease = 0x0010,                  // Down
            Rapid = 0x0020,                     // Select Source (F10): PushSet
            Default = 0x0040,                   // Select Default (F9)
            LblMinMax = 0x0080,                 // Minimum und Maximum anzeigen
            txtBxEditSlider_Enable = 0x0100,    // Eingabefeld
            /// <summary>
            /// This bit alone makes the slider visible; enabling it also needs Cancel.
            /// </summary>
            Slider_Enable = 0x0200,             // Schieber
        }

        /// <summary>Daten des Schiebers: PrnData = Parameterdaten, ShowData = Anzeigewert * 10^DP</summary>
        public enum EnumSliderDataType
        {
            PrnData,
            ShowData
        }

        public enum EnumLastButton
        {
            Empty,
            ButtonEdit,
            ButtonUp,
            ButtonDown,
            ButtonSelectDefault,
            ButtonSelectSource,
            ButtonSave,
            ButtonUndo,
            Slider,
            UserInput
        }

        #region class EventArgsUpdateParameterValue
        /// <summary>Neuer Wert vom Schieber (PrmMag_Value, Int32) oder aus dem Eingabefeld (ShowParamterValue, Text)</summary>
        public class EventArgsUpdateParameterValue : EventArgs
        {
            public enum EnumParameterValueTyp
            {
                PrmMag_Value,
                ShowParamterValue
            }

            public EventArgsUpdateParameterValue(EnumParameterValueTyp enParameterValueTyp, object objParameterValues, EnumSliderDataType enSliderDataType)
            {
                M_enParameterValueTyp = enParameterValueTyp;
                M_objParameterValues = objParameterValues;
                M_enSliderDataType = enSliderDataType;
            }

            public EnumParameterValueTyp M_enParameterValueTyp { get; private set; }
            /// <summary>
            /// Typed as object, so receivers must cast by M_enParameterValueTyp: a boxed int for
            /// PrmMag_Value, a string for ShowParamterValue.
            /// </summary>
            public object M_objParameterValues { get; private set; }
            public EnumSliderDataType M_enSliderDataType { get; private set; }

            public override string ToString()
            {
                return string.Format("{0}: {1} ({2}); ", M_enParameterValueTyp, M_objParameterValues, M_enSliderDataType);
            }
        }
        #endregion
        #endregion

        #region Declarations
        /// <summary>
        /// Trace keeps at most this many entries and drops the oldest first.
        /// </summary>
        private const int cnTraceSize = 100;

        public GroupBox groupBoxParameter;
        private readonly Label lblParameterName;
        private readonly Label lblParameterCurrentValue;
        private readonly Label lblParameterMin;
        private readonly Label lblParameterMax;
        private readonly TrackBar trackBarSlider;
        private readonly TextBox txtParameterUserInput;
        private readonly Button btnEdit;
        private readonly Button btnUp;
        private readonly Button btnDown;
        private readonly Button btnSelectDefault;
        private readonly Button btnSelectSource;
        private readonly Button btnSave;
        private readonly Button btnUndo;
        private readonly ToolTip toolTip;

        /// <summary>
        /// Starts at 0, so the constructor's ApplyButtonEnabled disables every button and the
        /// input, and hides the slider and min/max.
        /// </summary>
        private EnumButtonEnabled3 m_enButtonEnabled3 = 0;
        private EnumTextAlign m_enParameterCurrentValue_TextAlign = EnumTextAlign.Left;
        private EnumSliderDataType m_enSliderDataType = EnumSliderDataType.PrnData;
        /// <summary>
        /// True from the first user scroll until the value is sent. While it is set,
        /// SetSliderMinMaxTicks keeps the user's position instead of the owner's value.
        /// </summary>
        private bool m_bSliderChanged = false;
        /// <summary>
        /// Text of the last action, shown in ToString and M_strInfo2.
        /// </summary>
        private string m_strInfo2 = "";
        private readonly List<string> m_listTrace = new List<string>();

        private string m_strToolTipBtnEdit = "";
        private string m_strToolTipBtnSave = "";
        private string m_strToolTipBtnSelectDefault = "";
        private string m_strToolTipBtnSelectSource = "";
        private string m_strToolTipBtnUndo = "";
        private string m_strToolTipInputUserData = "";

        public event EventButtonHandler EventButtonUp;
        public event EventButtonHandler EventButtonDown;
        public event EventButtonHandler EventButtonSelectDefault;
        public event EventButtonHandler EventButtonSelectSource;
        public event EventButtonHandler EventButtonSave;
        public event EventButtonHandler EventButtonUndo;
        public event EventButtonHandler EventButtonEdit;
        public event EventButtonHandler EventButtonChangeSlider;
        public event EventUpdateParameterValue EventUpdateParameterValues;
        #endregion

        #region Constructor
        public UserControlParameter()
        {
            toolTip = new ToolTip();

            groupBoxParameter = new GroupBox();
            groupBoxParameter.Name = "groupBoxParameter";
            groupBoxParameter.Text = "Parameter";
            groupBoxParameter.Dock = DockStyle.Fill;
            // erst die Größe des Panels, dann die Kinder: die Anker beziehen sich auf diese Größe
            Name = "UserControlParameter";
            Size = new Size(402, 250);
            Controls.Add(groupBoxParameter);

            lblParameterName = new Label();
            lblParameterName.Name = "lblParameterName";
            lblParameterName.Location = new Point(8, 18);
            lblParameterName.Size = new Size(386, 20);
            // The bold font is derived from the panel's font as it is at construction time.
            lblParameterName.Font = new Font(Font, FontStyle.Bold);
            lblParameterName.TextAlign = ContentAlignment.MiddleLeft;
            lblParameterName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lblParameterCurrentValue = new Label();
            lblParameterCurrentValue.Name = "lblParameterCurrentValue";
            lblParameterCurrentValue.Location = new Point(8, 42);
            lblParameterCurrentValue.Size = new Size(386, 26);
            lblParameterCurrentValue.BorderStyle = BorderStyle.Fixed3D;
            lblParameterCurrentValue.Font = new Font(Font.FontFamily, 11f, FontStyle.Bold);
            lblParameterCurrentValue.BackColor = ClassColorMpi.cnColorActiveDef;
            lblParameterCurrentValue.TextAlign = ContentAlignment.MiddleLeft;
            lblParameterCurrentValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lblParameterMin = new Label();
            lblParameterMin.Name = "lblParameterMin";
            lblParameterMin.Location = new Point(8, 72);
            lblParameterMin.Size = new Size(190, 18);
            lblParameterMin.TextAlign = ContentAlignment.MiddleLeft;
            lblParameterMin.Anchor = AnchorStyles.Top | AnchorStyles.Left;

            lblParameterMax = new Label();
            lblParameterMax.Name = "lblParameterMax";
            lblParameterMax.Location = new Point(204, 72);
            lblParameterMax.Size = new Size(190, 18);
            lblParameterMax.TextAlign = ContentAlignment.MiddleRight;
            lblParameterMax.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            trackBarSlider = new TrackBar();
            trackBarSlider.Name = "trackBarSlider";
            trackBarSlider.Location = new Point(8, 92);
            trackBarSlider.Size = new Size(386, 45);
            // The empty range 0..0 holds until SetSliderMinMaxTicks is called.
            trackBarSlider.SetRange(0, 0);
            trackBarSlider.TickStyle = TickStyle.BottomRight;
            trackBarSlider.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // Scroll fires while dragging and only updates the display; MouseUp and KeyUp send the
            // value.
            trackBarSlider.Scroll += new EventHandler(trackBarSlider_Scroll);
            trackBarSlider.MouseUp += new MouseEventHandler(trackBarSlider_MouseUp);
            trackBarSlider.KeyUp += new KeyEventHandler(trackBarSlider_KeyUp);

            txtParameterUserInput = new TextBox();
            txtParameterUserInput.Name = "txtParameterUserInput";
            txtParameterUserInput.Location = new Point(8, 142);
            txtParameterUserInput.Size = new Size(386, 20);
            txtParameterUserInput.TextAlign = HorizontalAlignment.Right;
            txtParameterUserInput.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtParameterUserInput.KeyDown += new KeyEventHandler(txtParameterUserInput_KeyDown);

            // Buttons sit in one row by column index; CreateButton places them.
            btnEdit = CreateButton("btnEdit", "Edit", 0);
            btnUp = CreateButton("btnUp", "+", 1);
            btnDown = CreateButton("btnDown", "-", 2);
            btnSelectDefault = CreateButton("btnSelectDefault", "Default", 3);
            btnSelectSource = CreateButton("btnSelectSource", "Source", 4);
            btnSave = CreateButton("btnSave", "Save", 5);
            btnUndo = CreateButton("btnUndo", "Undo", 6);
            btnEdit.Click += new EventHandler(btnEdit_Click);
            btnUp.Click += new EventHandler(btnUp_Click);
            btnDown.Click += new EventHandler(btnDown_Click);
            btnSelectDefault.Click += new EventHandler(btnSelectDefault_Click);
            btnSelectSource.Click += new EventHandler(btnSelectSource_Click);
            btnSave.Click += new EventHandler(btnSave_Click);
            btnUndo.Click += new EventHandler(btnUndo_Click);

            groupBoxParameter.Controls.AddRange(new Control[] {
                lblParameterName, lblParameterCurrentValue, lblParameterMin, lblParameterMax,
                trackBarSlider, txtParameterUserInput,
                btnEdit, btnUp, btnDown, btnSelectDefault, btnSelectSource, btnSave, btnUndo });

            ApplyButtonEnabled();
        }

        private static Button CreateButton(string strName, string strText, int nColumn)
        {
            Button button = new Button();
            button.Name = strName;
            button.Text = strText;
            // x = 8 + column * 55; for example column 6 (Undo) starts at 338 and, at 52 wide, ends
            // at 390 inside the 402-wide panel.
            button.Location = new Point(8 + nColumn * 55, 172);
            button.Size = new Size(52, 28);
            button.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            button.UseVisualStyleBackColor = true;
            return button;
        }
        #endregion

        #region Properties
        public string M_strParameterName
        {
            get { return lblParameterName.Text; }
            // Null is stored as "", so the label text is never null.
            set { lblParameterName.Text = value ?? ""; }
        }

        public string M_strParameterCurrentValue
        {
            get { return lblParameterCurrentValue.Text; }
            set { lblParameterCurrentValue.Text = value ?? ""; }
        }

        public string M_strParameterMin
        {
            get { return lblParameterMin.Text; }
            set { lblParameterMin.Text = value ?? ""; }
        }

        public string M_strParameterMax
        {
            get { return lblParameterMax.Text; }
            set { lblParameterMax.Text = value ?? ""; }
        }

        /// <summary>Eingabefeld für einen neuen Wert (mit Enter übernehmen)</summary>
        public string M_strParameterUserInput
        {
            get { return txtParameterUserInput.Text; }
            set { txtParameterUserInput.Text = value ?? ""; }
        }

        public EnumTextAlign M_enParameterCurrentValue_TextAlign
        {
            get { return m_enParameterCurrentValue_TextAlign; }
            set
            {
                m_enParameterCurrentValue_TextAlign = value;
                switch (value)
                {
                    case EnumTextAlign.Center: lblParameterCurrentValue.TextAlign = ContentAlignment.MiddleCenter; break;
                    case EnumTextAlign.Right: lblParameterCurrentValue.TextAlign = ContentAlignment.MiddleRight; break;
                    default: lblParameterCurrentValue.TextAlign = ContentAlignment.MiddleLeft; break;
                }
            }
        }

        public EnumButtonEnabled3 M_enButtonEnabled3
        {
            get { return m_enButtonEnabled3; }
            set
            {
                m_enButtonEnabled3 = value;
                // Applied at once; setting the same value again still reapplies it, which empties
                // the input box when input is not enabled.
                ApplyButtonEnabled();
            }
        }

        /// <summary>Der Node meldet den Parameter im Edit-Modus (Undo freigegeben)</summary>
        public bool IsEditMode
        {
            get { return (m_enButtonEnabled3 & EnumButtonEnabled3.Cancel) != 0; }
        }

        public EnumLastButton M_enLastButton { get; private set; }

        public int M_nSliderValue
        {
            get { return trackBarSlider.Value; }
            // TrackBar.Value throws outside Minimum..Maximum, so the value is clamped; with range
            // 0..100, 150 becomes 100.
            set { trackBarSlider.Value = Math.Max(trackBarSlider.Minimum, Math.Min(trackBarSlider.Maximum, value)); }
        }

        public int M_nSliderStep
        {
            // This is the step set by SetSliderMinMaxTicks (at least 1).
            get { return trackBarSlider.SmallChange; }
        }

        /// <summary>Einstellung des Schiebers</summary>
        public string M_strInfo
        {
            get
            {
                return string.Format("Slider: {0}..{1}; Step: {2}; Value: {3}; {4};",
                    trackBarSlider.Minimum, trackBarSlider.Maximum, trackBarSlider.SmallChange, trackBarSlider.Value, m_enSliderDataType);
            }
        }

        /// <summary>Letzte Aktion im Panel</summary>
        public string M_strInfo2
        {
            get { return m_strInfo2; }
        }

        public string HashCode
        {
            get
            {
                // Changes when any shown text, the enable flags, the slider settings or the input
                // text change; Tag, M_enLastButton and m_strInfo2 are left out.
                return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", M_strParameterName, M_strParameterCurrentValue,
                    M_strParameterMin, M_strParameterMax, (int)m_enButtonEnabled3, M_strInfo, M_strParameterUserInput);
            }
        }

        public string M_ToolTipBtnEdit
        {
            get { return m_strToolTipBtnEdit; }
            set { m_strToolTipBtnEdit = value ?? ""; toolTip.SetToolTip(btnEdit, m_strToolTipBtnEdit); }
        }
        public string M_ToolTipBtnSave
        {
            get { return m_strToolTipBtnSave; }
            set { m_strToolTipBtnSave = value ?? ""; toolTip.SetToolTip(btnSave, m_strToolTipBtnSave); }
        }
        public string M_ToolTipBtnSelectDefault
        {
            get { return m_strToolTipBtnSelectDefault; }
            set { m_strToolTipBtnSelectDefault = value ?? ""; toolTip.SetToolTip(btnSelectDefault, m_strToolTipBtnSelectDefault); }
        }
        public string M_ToolTipBtnSelectSource
        {
            get { return m_strToolTipBtnSelectSource; }
            set { m_strToolTipBtnSelectSource = value ?? ""; toolTip.SetToolTip(btnSelectSource, m_strToolTipBtnSelectSource); }
        }
        public string M_ToolTipBtnUndo
        {
            get { return m_strToolTipBtnUndo; }
            set { m_strToolTipBtnUndo = value ?? ""; toolTip.SetToolTip(btnUndo, m_strToolTipBtnUndo); }
        }
        public string M_ToolTipInputUserData
        {
            get { return m_strToolTipInputUserData; }
            set
            {
                m_strToolTipInputUserData = value ?? "";
                toolTip.SetToolTip(txtParameterUserInput, m_strToolTipInputUserData);
                // The same tooltip is set on both the input box and the slider.
                toolTip.SetToolTip(trackBarSlider, m_strToolTipInputUserData);
            }
        }
        #endregion

        #region Functions
        /// <summary>Freigaben aus M_enButtonEnabled3; Eingabefeld und Schieber nur im Edit-Modus</summary>
        private void ApplyButtonEnabled()
        {
            EnumButtonEnabled3 en = m_enButtonEnabled3;
            bool bEditMode = IsEditMode;

            btnEdit.Enabled = (en & EnumButtonEnabled3.Edit) != 0;
            btnUndo.Enabled = (en & EnumButtonEnabled3.Cancel) != 0;
            btnSave.Enabled = (en & EnumButtonEnabled3.Back) != 0;
            btnUp.Enabled = (en & EnumButtonEnabled3.Increase) != 0;
            btnDown.Enabled = (en & EnumButtonEnabled3.Decrease) != 0;
            btnSelectSource.Enabled = (en & EnumButtonEnabled3.Rapid) != 0;
            btnSelectDefault.Enabled = (en & EnumButtonEnabled3.Default) != 0;

            bool bMinMax = (en & EnumButtonEnabled3.LblMinMax) != 0;
            lblParameterMin.Visible = bMinMax;
            lblParameterMax.Visible = bMinMax;

            // Input needs both edit mode and its own bit.
            bool bInput = bEditMode && (en & EnumButtonEnabled3.txtBxEditSlider_Enable) != 0;
            txtParameterUserInput.Enabled = bInput;
            txtParameterUserInput.BackColor = bInput ? ClassColorMpi.cnColorActiveInput : SystemColors.Control;
            // Whenever input is disabled, any typed text that was not sent is wiped.
            if (!bInput) txtParameterUserInput.Text = "";

            trackBarSlider.Visible = (en & EnumButtonEnabled3.Slider_Enable) != 0;
            // Outside edit mode the slider may be visible but still disabled.
            trackBarSlider.Enabled = bEditMode && (en & EnumButtonEnabled3.Slider_Enable) != 0;

            // The current-value background shows whether edit mode is active.
            lblParameterCurrentValue.BackColor = bEditMode ? ClassColorMpi.cnColorActiveInput : ClassColorMpi.cnColorActiveDef;
        }

        /// <summary>Bereich, Schrittweite und Stellung des Schiebers</summary>
        public void SetSliderMinMaxTicks(int nMin, int nMax, int nTicks, EnumSliderDataType enSliderDataType, int nValue)
        {
            // Swaps the bounds so SetRange always gets min <= max; for example (50, 10) becomes
            // 10..50.
            if (nMin > nMax)
            {
                int nTemp = nMin;
                nMin = nMax;
                nMax = nTemp;
            }
            // A tick count of 0 or less becomes a step of 1.
            int nStep = Math.Max(1, nTicks);
            m_enSliderDataType = enSliderDataType;

            trackBarSlider.SetRange(nMin, nMax);
            trackBarSlider.SmallChange = nStep;
            // LargeChange is a tenth of the span but never below the step, for example 0..1000
            // with step 5 gives 100, and 0..20 with step 5 gives max(5, 2) = 5. TickFrequency uses
            // a twentieth, so 0..1000 gives 50.
            trackBarSlider.LargeChange = Math.Max(nStep, (nMax - nMin) / 10);
            trackBarSlider.TickFrequency = Math.Max(nStep, (nMax - nMin) / 20);
            // solange der Benutzer den Schieber bewegt (noch nicht übernommen), bleibt seine Stellung
            if (m_bSliderChanged) nValue = trackBarSlider.Value;
            // Clamped to the new range, including a kept user position that falls outside it.
            trackBarSlider.Value = Math.Max(nMin, Math.Min(nMax, nValue));
        }

        /// <summary>Zeigt den Wert, den die Schieberstellung ergibt, im Eingabefeld</summary>
        public void SetInputSimulator(string strValue)
        {
            txtParameterUserInput.Text = strValue ?? "";
        }

        public void Clear(string strSender)
        {
            m_strInfo2 = string.Format("Clear({0})", strSender);
            // Tag is cleared because ToString prints it when set.
            Tag = null;
            M_enLastButton = EnumLastButton.Empty;
            lblParameterName.Text = "";
            lblParameterCurrentValue.Text = "";
            lblParameterMin.Text = "";
            lblParameterMax.Text = "";
            txtParameterUserInput.Text = "";
            // The range is set before the value, so 0 is valid.
            trackBarSlider.SetRange(0, 0);
            trackBarSlider.Value = 0;
            m_bSliderChanged = false;
            m_enSliderDataType = EnumSliderDataType.PrnData;
            // Set through the property so ApplyButtonEnabled disables every button, hides the
            // slider and min/max, and empties the input.
            M_enButtonEnabled3 = 0;
        }

        /// <summary>
        /// bAdd: den Zustand des Panels in die Trace-Liste aufnehmen; bWrite: die Liste auf die Konsole schreiben und leeren
        /// </summary>
        public void Trace(bool bAdd, bool bWrite)
        {
            if (bAdd)
            {
                m_listTrace.Add(string.Format("{0:HH:mm:ss.fff}; {1}", DateTime.Now, ToString()));
                // After the 101st entry the oldest is removed, so 100 remain.
                if (m_listTrace.Count > cnTraceSize) m_listTrace.RemoveAt(0);
            }
            if (bWrite)
            {
                // With bAdd and bWrite both true, the entry just added is written too; the list is
                // empty afterwards.
                foreach (string strLine in m_listTrace) Console.WriteLine("UserControlParameter: {0}", strLine);
                m_listTrace.Clear();
            }
        }

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendFormat("Name: {0}; Value: {1}; Min: {2}; Max: {3}; ", M_strParameterName, M_strParameterCurrentValue, M_strParameterMin, M_strParameterMax);
            strBuilder.AppendFormat("Buttons: {0}; EditMode: {1}; LastButton: {2}; ", m_enButtonEnabled3, IsEditMode, M_enLastButton);
            strBuilder.AppendFormat("{0} Input: {1}; {2}; ", M_strInfo, M_strParameterUserInput, m_strInfo2);
            if (Tag != null) strBuilder.AppendFormat("Tag: {0}", Tag);
            return strBuilder.ToString();
        }

        // F9 Default, F10 Source, F11 Save, Esc/F12 Undo: nur wenn die Taste freigegeben ist
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Button button = null;
            // keyData includes modifiers, so only the plain keys match; Shift+F9, for example,
            // goes to the base.
            switch (keyData)
            {
                case Keys.F9: button = btnSelectDefault; break;
                case Keys.F10: button = btnSelectSource; break;
                case Keys.F11: button = btnSave; break;
                case Keys.F12:
                case Keys.Escape: button = btnUndo; break;
            }
            if (button != null)
            {
                if (button.Enabled) button.PerformClick();
                // The key is consumed even when its button is disabled; Esc with Undo disabled
                // does nothing and does not reach other controls.
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        #endregion

        #region Events
        private void Raise(EventButtonHandler handler, EnumLastButton enLastButton, EventArgs e)
        {
            M_enLastButton = enLastButton;
            m_strInfo2 = enLastButton.ToString();
            // M_enLastButton and m_strInfo2 are recorded even when no handler is attached.
            if (handler != null) handler(this, e);
        }

        private void btnEdit_Click(object sender, EventArgs e) { Raise(EventButtonEdit, EnumLastButton.ButtonEdit, e); }
        private void btnUp_Click(object sender, EventArgs e) { Raise(EventButtonUp, EnumLastButton.ButtonUp, e); }
        private void btnDown_Click(object sender, EventArgs e) { Raise(EventButtonDown, EnumLastButton.ButtonDown, e); }
        private void btnSelectDefault_Click(object sender, EventArgs e) { Raise(EventButtonSelectDefault, EnumLastButton.ButtonSelectDefault, e); }
        private void btnSelectSource_Click(object sender, EventArgs e) { Raise(EventButtonSelectSource, EnumLastButton.ButtonSelectSource, e); }
        private void btnSave_Click(object sender, EventArgs e) { Raise(EventButtonSave, EnumLastButton.ButtonSave, e); }
        private void btnUndo_Click(object sender, EventArgs e) { Raise(EventButtonUndo, EnumLastButton.ButtonUndo, e); }

        // Schieber bewegt: Anzeige des neuen Wertes (EventButtonChangeSlider -> SetInputSimulator)
        private void trackBarSlider_Scroll(object sender, EventArgs e)
        {
            m_bSliderChanged = true;
            m_strInfo2 = string.Format("Slider: {0}", trackBarSlider.Value);
            // The handler is copied to a local before the null check.
            EventButtonHandler handler = EventButtonChangeSlider;
            if (handler != null) handler(this, e);
        }

        // Schieber losgelassen: Wert übernehmen
        private void trackBarSlider_MouseUp(object sender, MouseEventArgs e)
        {
            SendSliderValue();
        }

        private void trackBarSlider_KeyUp(object sender, KeyEventArgs e)
        {
            SendSliderValue();
        }

        private void SendSliderValue()
        {
            // Nothing is sent unless a scroll happened since the last send. A click without
            // movement sends nothing, while an arrow key moves the slider, raises Scroll and then
            // sends on KeyUp.
            if (!m_bSliderChanged) return;
            // The flag is cleared before the event, so a SetSliderMinMaxTicks call from the
            // handler places the slider at the owner's value again.
            m_bSliderChanged = false;
            M_enLastButton = EnumLastButton.Slider;
            EventUpdateParameterValue handler = EventUpdateParameterValues;
            if (handler != null)
            {
                handler(this, new EventArgsUpdateParameterValue(
                    EventArgsUpdateParameterValue.EnumParameterValueTyp.PrmMag_Value, trackBarSlider.Value, m_enSliderDataType));
            }
        }

        // Enter im Eingabefeld: eingegebenen Text übernehmen
        private void txtParameterUserInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter sends; other keys edit the text normally.
            if (e.KeyCode != Keys.Enter) return;
            e.Handled = true;
            // SuppressKeyPress keeps the Enter from reaching KeyPress and the text box.
            e.SuppressKeyPress = true;
            string strInput = txtParameterUserInput.Text.Trim();
            // Blank or whitespace-only input is ignored, and M_enLastButton stays unchanged.
            if (strInput.Length == 0) return;
            M_enLastButton = EnumLastButton.UserInput;
            m_strInfo2 = string.Format("Input: {0}", strInput);
            EventUpdateParameterValue handler = EventUpdateParameterValues;
            if (handler != null)
            {
                // The text is passed as typed and trimmed, without parsing; the receiver converts
                // it.
                handler(this, new EventArgsUpdateParameterValue(
                    EventArgsUpdateParameterValue.EnumParameterValueTyp.ShowParamterValue, strInput, m_enSliderDataType));
            }
        }
        #endregion
    }
}
