/*
 * Lets the user pick an integer value with a vertical slider or a number box, and a status with
 * four radio buttons. Clicking Transmit raises EventButtonTransmit, and the owner then reads
 * M_classSimulatorValue and M_enSliderStatus. SliderChange2 takes the four limits, widens the
 * slider range around them and the value, shows the limits as text, and recomputes the status.
 * Every change to the slider, the number box or a radio button ends in ShowStatus, where a value
 * beyond the flow or range limits overrides the user's choice. The flag m_bUpdate marks changes
 * made by code so that the change handlers do not echo them back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MPI
{
    /// <summary>
    /// Werte-Simulator des PC-Nodes: Wert (Schieber und Eingabe), Status (Ok, Out of Specification, no Media, Fail)
    /// und Transmit. Ein Wert jenseits der Grenzen des PC-Nodes (Over/Under Range, Over/Under Flow) setzt den Status selbst.
    /// </summary>
    public class UserControlValueSimulator : UserControl
    {
        #region Type Definitions
        /// <summary>
        /// Has the same signature as EventHandler; the control passes itself as sender.
        /// </summary>
        public delegate void EventButtonHandler(object sender, EventArgs e);

        #region class ClassSimulatorValue
        /// <summary>Wert im Format des PC-Nodes (PrHApplnWriteValue / Parameter des Simulators)</summary>
        public class ClassSimulatorValue
        {
            /// <summary>
            /// Private, so instances are created only through FromGalvirenValue.
            /// </summary>
            private ClassSimulatorValue(int nGalvirenValue)
            {
                M_nGalvirenValue = nGalvirenValue;
            }

            public static ClassSimulatorValue FromGalvirenValue(int nGalvirenValue)
            {
                return new ClassSimulatorValue(nGalvirenValue);
            }

            public int M_nGalvirenValue { get; private set; }

            public override string ToString()
            {
                return M_nGalvirenValue.ToString();
            }
        }
        #endregion

        #region struct StructRange
        /// <summary>Grenzen des Simulators aus den Parametern des PC-Nodes</summary>
        public struct StructRange
        {
            /// <summary>
            /// A null limit is skipped when SliderChange2 builds the slider range, and a pair with
            /// a null member is not checked by GetRangeStatus.
            /// </summary>
            public ClassSimulatorValue OverRange;
            public ClassSimulatorValue UnderRange;
            public ClassSimulatorValue OverFlow;
            public ClassSimulatorValue UnderFlow;

            public override string ToString()
            {
                // Null limits print as nothing; with only the ranges set to -100 and 100 the
                // result is "Range: -100..100; Flow: ..;".
                return string.Format("Range: {0}..{1}; Flow: {2}..{3};", UnderRange, OverRange, UnderFlow, OverFlow);
            }
        }
        #endregion
        #endregion

        #region Declarations
        private readonly GroupBox groupBoxValueSimulator;
        private readonly NumericUpDown numericUpDownValue;
        private readonly TrackBar trackBarValue;
        private readonly Label lblMax;
        private readonly Label lblMin;
        private readonly GroupBox grbStatus;
        private readonly RadioButton rdbOk;
        private readonly RadioButton rdbOutOfSpec;
        private readonly RadioButton rdbNoMedia;
        private readonly RadioButton rdbFail;
        private readonly Button btnTransmit;

        /// <summary>
        /// Until SliderChange2 runs, all four limits are null, so GetRangeStatus returns OK and the
        /// user's choice always applies.
        /// </summary>
        private StructRange m_structRange;
        private EnumSliderStatus m_enUserStatus = EnumSliderStatus.OK;     // vom Benutzer gewählter Status
        private EnumSliderStatus m_enSliderStatus = EnumSliderStatus.OK;   // gültiger Status (Benutzer oder Grenzen)
        /// <summary>
        /// True while code changes the slider, number box or radio buttons, so their change
        /// handlers return early.
        /// </summary>
        private bool m_bUpdate = false;

        public event EventButtonHandler EventButtonTransmit;
        #endregion

        #region Constructor
        public UserControlValueSimulator()
        {
            groupBoxValueSimulator = new GroupBox();
            groupBoxValueSimulator.Name = "groupBoxValueSimulator";
            groupBoxValueSimulator.Text = "Value Simulator";
            groupBoxValueSimulator.Dock = DockStyle.Fill;
            // erst die Größe des Panels, dann die Kinder: die Anker beziehen sich auf diese Größe
            Name = "UserControlValueSimulator";
            Size = new Size(211, 354);
            Controls.Add(groupBoxValueSimulator);

            numericUpDownValue = new NumericUpDown();
            numericUpDownValue.Name = "numericUpDownValue";
            numericUpDownValue.Location = new Point(8, 20);
            numericUpDownValue.Size = new Size(195, 20);
            // Covering the full int range lets any value from SliderChange2 fit, and
            // Convert.ToInt32 on the box value stays within int.
            numericUpDownValue.Minimum = int.MinValue;
            numericUpDownValue.Maximum = int.MaxValue;
            numericUpDownValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            numericUpDownValue.ValueChanged += new EventHandler(numericUpDownValue_ValueChanged);

            trackBarValue = new TrackBar();
            trackBarValue.Name = "trackBarValue";
            trackBarValue.Orientation = Orientation.Vertical;
            trackBarValue.Location = new Point(8, 46);
            trackBarValue.Size = new Size(45, 180);
            trackBarValue.TickStyle = TickStyle.BottomRight;
            // This 0..1000 range holds until SliderChange2 replaces it.
            trackBarValue.SetRange(0, 1000);
            trackBarValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom;
            trackBarValue.Scroll += new EventHandler(trackBarValue_Scroll);

            lblMax = new Label();
            lblMax.Name = "lblMax";
            lblMax.Location = new Point(58, 46);
            lblMax.Size = new Size(145, 60);
            lblMax.TextAlign = ContentAlignment.TopLeft;
            lblMax.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lblMin = new Label();
            lblMin.Name = "lblMin";
            lblMin.Location = new Point(58, 166);
            lblMin.Size = new Size(145, 60);
            lblMin.TextAlign = ContentAlignment.BottomLeft;
            lblMin.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            grbStatus = new GroupBox();
            grbStatus.Name = "grbStatus";
            grbStatus.Text = "Status";
            grbStatus.Location = new Point(8, 228);
            grbStatus.Size = new Size(195, 94);
            grbStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            rdbOk = CreateRadioButton("rdbOk", "Ok", 0);
            rdbOutOfSpec = CreateRadioButton("rdbOutOfSpec", "Out of Specification", 1);
            rdbNoMedia = CreateRadioButton("rdbNoMedia", "no Media", 2);
            rdbFail = CreateRadioButton("rdbFail", "Fail", 3);
            grbStatus.Controls.AddRange(new Control[] { rdbOk, rdbOutOfSpec, rdbNoMedia, rdbFail });

            btnTransmit = new Button();
            btnTransmit.Name = "btnTransmit";
            btnTransmit.Text = "Transmit";
            btnTransmit.Location = new Point(8, 324);
            btnTransmit.Size = new Size(195, 24);
            btnTransmit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnTransmit.UseVisualStyleBackColor = true;
            btnTransmit.Click += new EventHandler(btnTransmit_Click);

            groupBoxValueSimulator.Controls.AddRange(new Control[] { numericUpDownValue, trackBarValue, lblMax, lblMin, grbStatus, btnTransmit });

            // No limits are known yet, so this checks the radio button for the initial user status
            // OK.
            ShowStatus();
        }

        private RadioButton CreateRadioButton(string strName, string strText, int nRow)
        {
            RadioButton radioButton = new RadioButton();
            radioButton.Name = strName;
            radioButton.Text = strText;
            // The rows sit at y = 16, 34, 52 and 70; the last one ends at 88 inside the
            // 94-pixel-high status box.
            radioButton.Location = new Point(8, 16 + nRow * 18);
            radioButton.Size = new Size(180, 18);
            radioButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // All four buttons share one handler, which tells them apart by reference.
            radioButton.CheckedChanged += new EventHandler(rdbStatus_CheckedChanged);
            return radioButton;
        }
        #endregion

        #region Properties
        public string M_lblValueSimulatorText
        {
            get { return groupBoxValueSimulator.Text; }
            set { groupBoxValueSimulator.Text = value ?? ""; }
        }
        public string M_lblButtonTransmitText
        {
            get { return btnTransmit.Text; }
            set { btnTransmit.Text = value ?? ""; }
        }
        public string M_lblGrbStatusText
        {
            get { return grbStatus.Text; }
            set { grbStatus.Text = value ?? ""; }
        }
        public string M_lblRdbOkText
        {
            get { return rdbOk.Text; }
            set { rdbOk.Text = value ?? ""; }
        }
        public string M_lblRdbOutOfSpecText
        {
            get { return rdbOutOfSpec.Text; }
            set { rdbOutOfSpec.Text = value ?? ""; }
        }
        public string M_lblRdbNoMediaText
        {
            get { return rdbNoMedia.Text; }
            set { rdbNoMedia.Text = value ?? ""; }
        }
        public string M_lblRdbFailText
        {
            get { return rdbFail.Text; }
            set { rdbFail.Text = value ?? ""; }
        }

        /// <summary>Transmit freigegeben; aus, wenn der PC-Node den Wert selbst zyklisch sendet</summary>
        public bool IsButtonTransmit
        {
            get { return btnTransmit.Enabled; }
            set { btnTransmit.Enabled = value; }
        }

        /// <summary>Eingestellter Wert</summary>
        public ClassSimulatorValue M_classSimulatorValue
        {
            // A new object is built on each read from the number box, not from the slider, because
            // the slider position may be clamped.
            get { return ClassSimulatorValue.FromGalvirenValue(Convert.ToInt32(numericUpDownValue.Value)); }
        }

        /// <summary>Status des Wertes: der gewählte, außer der Wert liegt jenseits einer Grenze</summary>
        public EnumSliderStatus M_enSliderStatus
        {
            // Only ShowStatus assigns this value.
            get { return m_enSliderStatus; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Grenzen des PC-Nodes und Wert übernehmen: Bereich des Schiebers, Anzeige der Grenzen und Status.
        /// </summary>
        public void SliderChange2(StructRange structRange, ClassSimulatorValue classSimulatorValue)
        {
            // Stored first so that ShowStatus at the end tests the value against the new limits.
            m_structRange = structRange;

            // A null value keeps the value currently in the number box.
            int nValue = (classSimulatorValue != null) ? classSimulatorValue.M_nGalvirenValue : Convert.ToInt32(numericUpDownValue.Value);
            // Starting min and max at the value keeps the value inside the slider range even when
            // it lies beyond every limit.
            int nMin = nValue, nMax = nValue;
            foreach (ClassSimulatorValue limit in new ClassSimulatorValue[] { structRange.UnderFlow, structRange.UnderRange, structRange.OverRange, structRange.OverFlow })
            {
                if (limit == null) continue;
                nMin = Math.Min(nMin, limit.M_nGalvirenValue);
                nMax = Math.Max(nMax, limit.M_nGalvirenValue);
            }
            // With no limits and a value of 5, both ends are 5, so the range becomes 5..105.
            if (nMax <= nMin) nMax = nMin + 100;
            // etwas Platz über die Flow-Grenzen hinaus, damit der Schieber sie überschreiten kann
            int nMargin = Math.Max(1, (nMax - nMin) / 10);
            nMin = (int)Math.Max(int.MinValue, (long)nMin - nMargin);
            nMax = (int)Math.Min(int.MaxValue, (long)nMax + nMargin);

            m_bUpdate = true;
            try
            {
                trackBarValue.SetRange(nMin, nMax);
                // For -300..900 (span 1200), SmallChange is 12, and LargeChange and TickFrequency
                // are 120.
                trackBarValue.SmallChange = Math.Max(1, (nMax - nMin) / 100);
                trackBarValue.LargeChange = Math.Max(1, (nMax - nMin) / 10);
                trackBarValue.TickFrequency = Math.Max(1, (nMax - nMin) / 10);
                // The value already lies within nMin..nMax; the clamp keeps the assignment inside
                // the slider range.
                trackBarValue.Value = Math.Max(nMin, Math.Min(nMax, nValue));
                // Because m_bUpdate is set, numericUpDownValue_ValueChanged returns without moving
                // the slider a second time.
                numericUpDownValue.Value = nValue;
            }
            finally
            {
                m_bUpdate = false;
            }

            // A missing limit leaves the text after its colon empty.
            lblMax.Text = string.Format("Over Flow: {0}\r\nOver Range: {1}", structRange.OverFlow, structRange.OverRange);
            lblMin.Text = string.Format("Under Range: {0}\r\nUnder Flow: {1}", structRange.UnderRange, structRange.UnderFlow);
            ShowStatus();
        }

        /// <summary>Status aus den Grenzen: jenseits Flow = Fail, jenseits Range = Out of Specification</summary>
        private EnumSliderStatus GetRangeStatus(int nValue)
        {
            StructRange r = m_structRange;
            // FAIL is tested first, so a value beyond the flow limits is not reported as merely
            // out of specification. A pair counts only when both limits exist and the upper one is
            // greater. Example: UnderFlow -200, OverFlow 800, UnderRange 0, OverRange 500 give
            // FAIL for 900, OUT_OF_SPEC for 600 and OK for 100.
            if (r.OverFlow != null && r.UnderFlow != null && r.OverFlow.M_nGalvirenValue > r.UnderFlow.M_nGalvirenValue &&
                (nValue > r.OverFlow.M_nGalvirenValue || nValue < r.UnderFlow.M_nGalvirenValue))
            {
                return EnumSliderStatus.FAIL;
            }
            if (r.OverRange != null && r.UnderRange != null && r.OverRange.M_nGalvirenValue > r.UnderRange.M_nGalvirenValue &&
                (nValue > r.OverRange.M_nGalvirenValue || nValue < r.UnderRange.M_nGalvirenValue))
            {
                return EnumSliderStatus.OUT_OF_SPEC;
            }
            return EnumSliderStatus.OK;
        }

        /// <summary>Gültigen Status bestimmen und an den Radio-Buttons zeigen</summary>
        private void ShowStatus()
        {
            EnumSliderStatus enRangeStatus = GetRangeStatus(Convert.ToInt32(numericUpDownValue.Value));
            // A range status overrides the user's choice, but m_enUserStatus is kept. If the user
            // picked NO_MEDIA and the value moves to 900, FAIL is shown; moving back to 100 shows
            // NO_MEDIA again.
            m_enSliderStatus = (enRangeStatus != EnumSliderStatus.OK) ? enRangeStatus : m_enUserStatus;

            // Keeps rdbStatus_CheckedChanged from writing a forced range status into
            // m_enUserStatus.
            m_bUpdate = true;
            try
            {
                // All four buttons are set explicitly, so exactly the button for m_enSliderStatus
                // ends up checked.
                rdbOk.Checked = m_enSliderStatus == EnumSliderStatus.OK;
                rdbOutOfSpec.Checked = m_enSliderStatus == EnumSliderStatus.OUT_OF_SPEC;
                rdbNoMedia.Checked = m_enSliderStatus == EnumSliderStatus.NO_MEDIA;
                rdbFail.Checked = m_enSliderStatus == EnumSliderStatus.FAIL;
            }
            finally
            {
                m_bUpdate = false;
            }
        }

        public override string ToString()
        {
            return string.Format("Value: {0}; Status: {1}; {2}", numericUpDownValue.Value, m_enSliderStatus, m_structRange);
        }
        #endregion

        #region Events
        private void trackBarValue_Scroll(object sender, EventArgs e)
        {
            // Skips scroll events caused by code.
            if (m_bUpdate) return;
            m_bUpdate = true;
            try
            {
                // The slider range lies within int, which the number box covers, so this
                // assignment always fits.
                numericUpDownValue.Value = trackBarValue.Value;
            }
            finally
            {
                m_bUpdate = false;
            }
            ShowStatus();
        }

        private void numericUpDownValue_ValueChanged(object sender, EventArgs e)
        {
            if (m_bUpdate) return;
            int nValue = Convert.ToInt32(numericUpDownValue.Value);
            m_bUpdate = true;
            try
            {
                // The number box can hold values outside the slider range. Typing 5000 with a
                // slider maximum of 900 puts the slider at 900, while the number box and the
                // status keep 5000.
                trackBarValue.Value = Math.Max(trackBarValue.Minimum, Math.Min(trackBarValue.Maximum, nValue));
            }
            finally
            {
                m_bUpdate = false;
            }
            ShowStatus();
        }

        private void rdbStatus_CheckedChanged(object sender, EventArgs e)
        {
            if (m_bUpdate) return;
            RadioButton radioButton = sender as RadioButton;
            // CheckedChanged also fires on the button that is being unchecked; only the newly
            // checked button updates the user status.
            if (radioButton == null || !radioButton.Checked) return;
            if (radioButton == rdbOk) m_enUserStatus = EnumSliderStatus.OK;
            else if (radioButton == rdbOutOfSpec) m_enUserStatus = EnumSliderStatus.OUT_OF_SPEC;
            else if (radioButton == rdbNoMedia) m_enUserStatus = EnumSliderStatus.NO_MEDIA;
            else if (radioButton == rdbFail) m_enUserStatus = EnumSliderStatus.FAIL;
            ShowStatus();
        }

        private void btnTransmit_Click(object sender, EventArgs e)
        {
            // Copying the event to a local makes the null check and the call use the same handler,
            // even if a subscriber is removed in between.
            EventButtonHandler handler = EventButtonTransmit;
            // The control itself is passed as sender, not the button, together with the click's
            // EventArgs.
            if (handler != null) handler(this, e);
        }
        #endregion
    }
}
