/*
 * Shows one value inside a group box: a bold name line, a framed value with its unit beside it,
 * and a status line below. The text properties pass straight through to the labels and replace
 * null with an empty string. M_strInfo also becomes the tooltip of the value label. Setting
 * M_enShowStatus chooses the status text and colour and recolours the value, and Clear resets the
 * display through these same setters. StructUserCtrlData holds the info, name, unit and value
 * strings so callers can pass them around as one item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MPI
{
    /// <summary>
    /// Werte-Panel (Process Value / Source Value): Name, Wert mit Einheit und Status des Wertes.
    /// </summary>
    public class UserControlValueDef : UserControl
    {
        #region struct StructUserCtrlData
        /// <summary>Anzeigedaten eines Wertes (CMatrix.CalculatedData)</summary>
        public struct StructUserCtrlData
        {
            /// <summary>
            /// Name, unit and value become empty strings, so ToString gives " =  ; " followed by
            /// the info.
            /// </summary>
            public StructUserCtrlData(string strInfo)
                : this(strInfo, "", "", "")
            {
            }
            /// <summary>
            /// The chain to this() lets the auto-properties be assigned inside the struct
            /// constructor.
            /// </summary>
            public StructUserCtrlData(string strInfo, string strName, string strUnit, string strValue)
                : this()
            {
                M_strInfo = strInfo;
                M_strName = strName;
                M_strUnit = strUnit;
                M_strValue = strValue;
            }
            public string M_strInfo { get; private set; }
            public string M_strName { get; private set; }
            public string M_strUnit { get; private set; }
            public string M_strValue { get; private set; }

            public override string ToString()
            {
                // Example: name "Temp", value "21.5", unit "C" and info "x" give "Temp = 21.5 C;
                // x".
                return string.Format("{0} = {1} {2}; {3}", M_strName, M_strValue, M_strUnit, M_strInfo);
            }
        }
        #endregion

        #region Declarations
        private readonly GroupBox groupBoxValue;
        private readonly Label lblName;
        private readonly Label lblValue;
        private readonly Label lblUnit;
        private readonly Label lblValueStatus;
        private readonly ToolTip toolTip;

        /// <summary>
        /// Starts as Empty to match the blank status label. The setter is not run here, so the
        /// label colours keep their defaults until the first assignment.
        /// </summary>
        private EnumShowStatus m_enShowStatus = EnumShowStatus.Empty;
        /// <summary>
        /// Stays null until it is set; the tooltip receives "" in place of null.
        /// </summary>
        private string m_strInfo = null;
        #endregion

        #region Constructor
        public UserControlValueDef()
        {
            toolTip = new ToolTip();

            groupBoxValue = new GroupBox();
            groupBoxValue.Name = "groupBoxValue";
            groupBoxValue.Dock = DockStyle.Fill;
            // erst die Größe des Panels, dann die Kinder: die Anker beziehen sich auf diese Größe
            Name = "UserControlValueDef";
            Size = new Size(402, 96);
            Controls.Add(groupBoxValue);

            lblName = new Label();
            lblName.Name = "lblName";
            lblName.Location = new Point(8, 16);
            // 8 + 386 = 394 leaves an 8-pixel gap inside the 402-wide panel, and the left/right
            // anchor keeps that gap when the panel is resized.
            lblName.Size = new Size(386, 20);
            // Bold variant of the control's current font.
            lblName.Font = new Font(Font, FontStyle.Bold);
            lblName.TextAlign = ContentAlignment.MiddleLeft;
            lblName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lblValue = new Label();
            lblValue.Name = "lblValue";
            lblValue.Location = new Point(8, 38);
            // The value spans 8 to 308 and the unit spans 312 to 394. On resize, the value grows
            // or shrinks in width, while the unit, anchored only to the right, moves with the edge
            // and keeps its 82 pixels.
            lblValue.Size = new Size(300, 26);
            lblValue.BorderStyle = BorderStyle.Fixed3D;
            lblValue.BackColor = ClassColorMpi.cnColorActiveDef;
            lblValue.Font = new Font(Font.FontFamily, 11f, FontStyle.Bold);
            lblValue.TextAlign = ContentAlignment.MiddleRight;
            lblValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lblUnit = new Label();
            lblUnit.Name = "lblUnit";
            lblUnit.Location = new Point(312, 38);
            lblUnit.Size = new Size(82, 26);
            lblUnit.Font = new Font(Font.FontFamily, 11f, FontStyle.Regular);
            lblUnit.TextAlign = ContentAlignment.MiddleLeft;
            // Anchored only top and right, so the unit keeps its width and moves with the right
            // edge.
            lblUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            lblValueStatus = new Label();
            lblValueStatus.Name = "lblValueStatus";
            lblValueStatus.Location = new Point(8, 68);
            lblValueStatus.Size = new Size(386, 20);
            lblValueStatus.TextAlign = ContentAlignment.MiddleLeft;
            lblValueStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            groupBoxValue.Controls.AddRange(new Control[] { lblName, lblValue, lblUnit, lblValueStatus });
        }
        #endregion

        #region Properties
        public string M_strGroupBoxText
        {
            get { return groupBoxValue.Text; }
            // Mapping null to "" keeps null out of the label text.
            set { groupBoxValue.Text = value ?? ""; }
        }

        public string M_strName
        {
            get { return lblName.Text; }
            set { lblName.Text = value ?? ""; }
        }

        public string M_strValue
        {
            get { return lblValue.Text; }
            set { lblValue.Text = value ?? ""; }
        }

        public string M_strUnit
        {
            get { return lblUnit.Text; }
            set { lblUnit.Text = value ?? ""; }
        }

        /// <summary>Herkunft des Wertes (Node.Wert), als Tooltip des Wertes</summary>
        public string M_strInfo
        {
            get { return m_strInfo; }
            set
            {
                // The field keeps null as given while the tooltip receives "", so the getter can
                // return null.
                m_strInfo = value;
                toolTip.SetToolTip(lblValue, value ?? "");
            }
        }

        /// <summary>Text des Status; wird von M_enShowStatus gesetzt</summary>
        public string M_strValueStatus
        {
            get { return lblValueStatus.Text; }
            // A direct assignment changes neither the colour nor M_enShowStatus, and the next
            // assignment to M_enShowStatus overwrites this text.
            set { lblValueStatus.Text = value ?? ""; }
        }

        /// <summary>Status des Wertes: Text und Farbe</summary>
        public EnumShowStatus M_enShowStatus
        {
            get { return m_enShowStatus; }
            set
            {
                m_enShowStatus = value;
                // Black is kept only for Empty; every other case picks its own colour.
                Color color = ClassColorMpi.cnColorBlack;
                switch (value)
                {
                    case EnumShowStatus.Empty:
                        M_strValueStatus = "";
                        break;
                    case EnumShowStatus.Ok:
                        M_strValueStatus = "Ok";
                        color = ClassColorMpi.cnColorGreen;
                        break;
                    case EnumShowStatus.OutOfSpecification:
                        M_strValueStatus = "Out of Specification";
                        color = Color.DarkOrange;
                        break;
                    case EnumShowStatus.NoMedia:
                        M_strValueStatus = "no Media";
                        color = ClassColorMpi.cnColorBlue;
                        break;
                    case EnumShowStatus.Fail:
                        M_strValueStatus = "Fail";
                        color = ClassColorMpi.cnColorRed;
                        break;
                    default:
                        // A value outside the named cases, for example 7, shows "Status 7" in red.
                        M_strValueStatus = string.Format("Status {0}", (int)value);
                        color = ClassColorMpi.cnColorRed;
                        break;
                }
                lblValueStatus.ForeColor = color;
                // The value text stays black for Ok and Empty. Any other status gives the value
                // the same colour as the status line, so Fail turns both red.
                lblValue.ForeColor = (value == EnumShowStatus.Ok || value == EnumShowStatus.Empty) ? ClassColorMpi.cnColorBlack : color;
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Löscht die Anzeige; bOnlyValue: Name und Einheit bleiben stehen.
        /// </summary>
        public void Clear(string strSender, bool bOnlyValue)
        {
            // Any object a caller stored in Tag is dropped by every Clear, whether or not
            // bOnlyValue is set.
            Tag = null;
            M_strValue = "";
            // Assigning null through the setter also sets the tooltip text to "".
            M_strInfo = null;
            M_enShowStatus = EnumShowStatus.Empty;
            // When bOnlyValue is true, the name and unit labels keep their text.
            if (!bOnlyValue)
            {
                M_strName = "";
                M_strUnit = "";
            }
        }

        public override string ToString()
        {
            // Reads the fields, so a null info prints as empty text.
            return string.Format("{0}: {1} = {2} {3}; Status: {4} ({5}); Info: {6};",
                M_strGroupBoxText, M_strName, M_strValue, M_strUnit, M_strValueStatus, m_enShowStatus, m_strInfo);
        }
        #endregion
    }
}
