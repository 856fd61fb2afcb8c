/*
 * A dialog that plots the data sets received for one value as curves in a ClassCurveView and keeps
 * them in a text file. SetGraphName starts a new value and drops earlier sets, while each
 * SetDataSet call stores or replaces one set by number, redraws and rewrites cnstrFilename. Redraw
 * rebuilds all curves and markers from scratch, adding dashed reference curves read by
 * LoadReference when the Reference box is checked. Sets are stored as semicolon-separated lines
 * that ToLine writes and FromLine parses, and a file counts as a diagram file once one such line
 * parses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    /// <summary>
    /// Diagramm der Datensätze (DATA_SET) eines Wertes mit Datensatz-Format: jeder Datensatz ist eine Kurve
    /// (Farben aus FormDiagrammColor.ClassDiagramColor), sein Marker eine Linie bzw. ein Punkt.
    /// Das Diagramm wird in cnstrFilename gehalten; eine exportierte Datei (*.ref) dient als Referenz.
    /// </summary>
    public class FormDiagramData : Form
    {
        #region Type Definations
        /// <summary>ein Datensatz: Nummer, Typ-Byte (Datentyp + Marker) und Rohdaten</summary>
        private class ClassDataSetCurve
        {
            /// <summary>
            /// Holds one set as received; the raw bytes are kept unscaled and converted only when
            /// plotted.
            /// </summary>
            public ClassDataSetCurve(int nIndex, StructDiagramType structDiagramType, byte[] uArrData)
            {
                M_nIndex = nIndex;
                M_structDiagramType = structDiagramType;
                M_uArrData = uArrData;
            }
            public int M_nIndex { get; private set; }
            public StructDiagramType M_structDiagramType { get; private set; }
            public byte[] M_uArrData { get; private set; }

            /// <summary>Y-Wert eines Rohwertes: Byte direkt, Ratio in % vom Endwert 255</summary>
            public double GetY(double dbRaw)
            {
                // Ratio data is scaled so 255 becomes 100 %, e.g. raw 128 gives 128 * 100 / 255 ≈
                // 50.2; all other types are plotted raw.
                if (M_structDiagramType.M_enDataType == StructDiagramType.EnumDataType.TypeRatio)
                    return dbRaw * 100.0 / 255.0;
                return dbRaw;
            }

            /// <summary>DataSet;Nummer;Datentyp-Byte;Marker-Typ;Marker-Position;Anzahl;Daten...</summary>
            public string ToLine()
            {
                StructDiagramType st = M_structDiagramType;
                // Packs the diagram data type with the low three bits of the data type shifted
                // left by one; e.g. values 1 and 3 give 1 | (3 << 1) = 7, the byte FromLine hands
                // back to StructDiagramType.
                byte uDataType = (byte)((byte)st.M_enDiagramDataType | (((int)st.M_enDataType & 0x07) << 1));
                // Starts with the "DataSet" tag and reserves about four characters per byte: up to
                // three digits plus a separator.
                StringBuilder sb = new StringBuilder(cnstrDataSet, 16 + M_uArrData.Length * 4);
                // A line then reads, for example, "DataSet;2;7;1;40;3;10;20;30": set 2, type byte
                // 7, marker type 1 at position 40, three data bytes.
                sb.AppendFormat(CultureInfo.InvariantCulture, ";{0};{1};{2};{3};{4}", M_nIndex, uDataType,
                    st.M_MarkerType.M_uMarkerType, st.M_MarkerType.M_uMarkerPos, M_uArrData.Length);
                foreach (byte uData in M_uArrData)
                    sb.Append(';').Append(uData);
                return sb.ToString();
            }

            public static bool FromLine(string strLine, out ClassDataSetCurve classCurve)
            {
                classCurve = null;
                string[] arrs = strLine.Split(';');
                int nIndex, nCount;
                byte uDataType, uMarkerType;
                short nMarkerPos;
                // A line is rejected unless it starts with the DataSet tag, has five numeric
                // header fields, a non-negative count and at least that many data fields after
                // them; any extra fields are ignored.
                if (arrs.Length < 6 || arrs[0] != cnstrDataSet
                    || !int.TryParse(arrs[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out nIndex)
                    || !byte.TryParse(arrs[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out uDataType)
                    || !byte.TryParse(arrs[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out uMarkerType)
                    || !short.TryParse(arrs[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out nMarkerPos)
                    || !int.TryParse(arrs[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out nCount)
                    || nCount < 0 || arrs.Length < 6 + nCount)
                    return false;
                byte[] uArrData = new byte[nCount];
                for (int i = 0; i < nCount; i++)
                {
                    // A data field outside 0..255 rejects the whole line.
                    if (!byte.TryParse(arrs[6 + i], NumberStyles.Integer, CultureInfo.InvariantCulture, out uArrData[i]))
                        return false;
                }
                classCurve = new ClassDataSetCurve(nIndex, new StructDiagramType(uDataType, uMarkerType, nMarkerPos), uArrData);
                return true;
            }
        }
        #endregion

        #region Declaration
        /// <summary>
        /// The working file lives in the program's work folder and is rewritten after every
        /// received set.
        /// </summary>
        public static readonly string cnstrFilename = mdiMPI.GetMPIWorkPath() + "DiagramData.txt";
        private const string cnstrDataSet = "DataSet";
        private const string cnstrTitle = "Diagram";

        /// <summary>
        /// Sets keyed by number; SortedDictionary keeps them in ascending order, which fixes the
        /// order of curves, legend entries and saved lines.
        /// </summary>
        private readonly SortedDictionary<int, ClassDataSetCurve> m_dicDataSet = new SortedDictionary<int, ClassDataSetCurve>();
        /// <summary>
        /// Reference sets from LoadReference; they survive SetGraphName and are replaced only by
        /// the next successful load.
        /// </summary>
        private readonly List<ClassDataSetCurve> m_listReference = new List<ClassDataSetCurve>();
        private readonly ClassCurveView m_curveView = new ClassCurveView();
        private readonly Label labelInfo = new Label();
        private readonly CheckBox checkBoxReference = new CheckBox();
        private readonly Button buttonColor = new Button();
        private string m_strName = "";
        private string m_strValueInfo = "";
        private string m_strReferenceFilename = "";
        private int? m_nModulSerienNo = null;
        #endregion

        #region Constructor
        public FormDiagramData()
        {
            Text = cnstrTitle;
            ClientSize = new Size(640, 420);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            Panel panelTop = new Panel { Dock = DockStyle.Top, Size = new Size(ClientSize.Width, 30) };   // Breite vor den Ankern
            labelInfo.Name = "labelInfo";
            labelInfo.Location = new Point(6, 8);
            labelInfo.Size = new Size(400, 18);
            labelInfo.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            checkBoxReference.Name = "checkBoxReference";
            checkBoxReference.Text = "Reference";
            checkBoxReference.Location = new Point(412, 5);
            checkBoxReference.Size = new Size(110, 22);
            checkBoxReference.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            bool bReferenceEnabled = true;
            // true stays in effect unless GetRegData replaces it with the stored setting.
            mdiMPI.ClassRegistry.GetRegData<bool>(mdiMPI.ClassRegistry.EnumKeyID.ReferenceFileEnabled, ref bReferenceEnabled);
            checkBoxReference.Checked = bReferenceEnabled;          // beim Beenden wieder in die Registry
            // Toggling the box rebuilds the curves so the reference appears or disappears at once.
            checkBoxReference.CheckedChanged += (sender, e) => Redraw();
            buttonColor.Name = "buttonColor";
            buttonColor.Text = "Colors...";
            buttonColor.Location = new Point(528, 3);
            buttonColor.Size = new Size(100, 24);
            buttonColor.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonColor.Click += buttonColor_Click;
            panelTop.Controls.AddRange(new Control[] { labelInfo, checkBoxReference, buttonColor });

            m_curveView.Name = "curveView";
            m_curveView.Dock = DockStyle.Fill;
            m_curveView.M_strTitleX = "Data";
            // The fill-docked view is added before the top panel so docking gives the panel its
            // strip first and the view the rest.
            Controls.Add(m_curveView);
            Controls.Add(panelTop);
            UpdateInfo();
        }
        #endregion

        #region Properties
        /// <summary>Seriennummer des Moduls (Parameter 6 über DATA_PRM); null = noch nicht bekannt</summary>
        public int? M_nModulSerienNo
        {
            get { return m_nModulSerienNo; }
            set
            {
                // The label is refreshed at once; the saved file picks up the new number with the
                // next SetDataSet.
                m_nModulSerienNo = value;
                UpdateInfo();
            }
        }

        /// <summary>Referenzkurven anzeigen (Registry ReferenceFileEnabled)</summary>
        public bool IsReferenceDiagram
        {
            get { return checkBoxReference.Checked; }
            set { checkBoxReference.Checked = value; }
        }
        #endregion

        #region Methodes
        /// <summary>neuer Wert: Name (Pfad im Baum), alte Datensätze verwerfen</summary>
        public void SetGraphName(string strName)
        {
            m_strName = strName ?? "";
            m_strValueInfo = "";
            // Only the received sets are dropped; the loaded reference stays.
            m_dicDataSet.Clear();
            Text = string.IsNullOrEmpty(m_strName) ? cnstrTitle : string.Format("{0} - {1}", cnstrTitle, m_strName);
            Redraw();
        }

        /// <summary>
        /// Datensatz nIndex übernehmen, zeichnen und das Diagramm in cnstrFilename sichern.
        /// </summary>
        /// <param name="strValueInfo">Wert und Quelle des Datensatzes als Text</param>
        public void SetDataSet(int nIndex, CMatrix.ClassTransfer.ClassDataSet classDataSet, string strValueInfo)
        {
            // A set with a number already present replaces the earlier one.
            m_dicDataSet[nIndex] = new ClassDataSetCurve(nIndex, classDataSet.M_structDiagramType, classDataSet.M_uArrData);
            m_strValueInfo = strValueInfo ?? "";
            Redraw();
            // Saving after every set keeps the file equal to all sets received since the last
            // SetGraphName.
            Save(cnstrFilename);
        }

        /// <summary>Referenz laden: die ersten zwei Datensätze einer gesicherten Diagramm-Datei</summary>
        public bool LoadReference(string strFilename)
        {
            List<ClassDataSetCurve> listCurve;
            // On failure the previous reference and file name are kept unchanged.
            if (!ReadDataSets(strFilename, out listCurve))
                return false;
            m_listReference.Clear();
            // Takes the first cnCountRefData sets, or all of them if the file holds fewer.
            m_listReference.AddRange(listCurve.GetRange(0, Math.Min(listCurve.Count, FormDiagrammColor.ClassDiagramColor.cnCountRefData)));
            m_strReferenceFilename = strFilename;
            Redraw();
            return true;
        }

        /// <summary>true, wenn die Datei mindestens einen Datensatz enthält</summary>
        public static bool IsDiagramFile(string strFilename)
        {
            List<ClassDataSetCurve> listCurve;
            return ReadDataSets(strFilename, out listCurve);
        }

        private static bool ReadDataSets(string strFilename, out List<ClassDataSetCurve> listCurve)
        {
            listCurve = new List<ClassDataSetCurve>();
            try
            {
                // A missing file returns false without a log entry, while read errors are logged
                // and give false because nothing was collected.
                if (!File.Exists(strFilename))
                    return false;
                foreach (string strLine in File.ReadAllLines(strFilename))
                {
                    ClassDataSetCurve classCurve;
                    // Lines that don't parse, such as the header lines Save writes, are skipped.
                    if (ClassDataSetCurve.FromLine(strLine.Trim(), out classCurve))
                        listCurve.Add(classCurve);
                }
            }
            catch (Exception ex)
            {
                mdiMPI.ClassLogFile.TraceException("FormDiagramData.ReadDataSets()", ex);
            }
            return listCurve.Count > 0;
        }

        private void Save(string strFilename)
        {
            try
            {
                StringBuilder sb = new StringBuilder(4096);
                // Three header lines come first: title and name, serial number and date;
                // ReadDataSets skips them when reading.
                sb.AppendFormat("{0};{1}\r\n", cnstrTitle, m_strName);
                // A null serial number formats as an empty field.
                sb.AppendFormat("SerialNo;{0}\r\n", m_nModulSerienNo);
                sb.AppendFormat("Date;{0}\r\n", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                foreach (ClassDataSetCurve classCurve in m_dicDataSet.Values)
                    sb.AppendLine(classCurve.ToLine());
                File.WriteAllText(strFilename, sb.ToString());
            }
            catch (Exception ex)
            {
                mdiMPI.ClassLogFile.TraceException("FormDiagramData.Save()", ex);
            }
        }

        private void UpdateInfo()
        {
            // "---" stands for a serial number that is not yet known.
            string strSerienNo = (m_nModulSerienNo != null) ? m_nModulSerienNo.ToString() : "---";
            string strInfo = string.Format("S/N: {0}   {1}", strSerienNo, m_strValueInfo);
            // The reference file name is shown only while references are enabled.
            if (IsReferenceDiagram && !string.IsNullOrEmpty(m_strReferenceFilename))
                strInfo += string.Format("   Ref: {0}", Path.GetFileName(m_strReferenceFilename));
            labelInfo.Text = strInfo;
        }

        /// <summary>Kurven und Marker aus den Datensätzen (und der Referenz) neu aufbauen</summary>
        private void Redraw()
        {
            m_curveView.M_listCurves.Clear();
            m_curveView.M_listMarkers.Clear();
            // Reference curves are added first, so the data curves are drawn over them.
            if (IsReferenceDiagram)
            {
                for (int i = 0; i < m_listReference.Count; i++)
                {
                    AddCurve(m_listReference[i], string.Format("Reference {0}", i),
                        FormDiagrammColor.ClassDiagramColor.GetColorRefData(i), true);
                }
            }
            foreach (ClassDataSetCurve classCurve in m_dicDataSet.Values)
            {
                AddCurve(classCurve, string.Format("Data Set {0}", classCurve.M_nIndex),
                    FormDiagrammColor.ClassDiagramColor.GetColorData(classCurve.M_nIndex), false);
            }
            m_curveView.M_strTitleY = "";
            // Only the lowest-numbered set decides the Y title: "%" when it holds ratio data,
            // otherwise empty.
            foreach (ClassDataSetCurve classCurve in m_dicDataSet.Values)
            {
                if (classCurve.M_structDiagramType.M_enDataType == StructDiagramType.EnumDataType.TypeRatio)
                    m_curveView.M_strTitleY = "%";
                break;
            }
            UpdateInfo();
            m_curveView.Invalidate();
        }

        private void AddCurve(ClassDataSetCurve classCurve, string strName, Color color, bool bDashed)
        {
            // Each byte becomes one point, with its index in the set as X.
            ClassCurveView.ClassCurve curve = new ClassCurveView.ClassCurve(strName, color) { IsDashed = bDashed };
            for (int i = 0; i < classCurve.M_uArrData.Length; i++)
                curve.M_listPoints.Add(new PointF(i, (float)classCurve.GetY(classCurve.M_uArrData[i])));
            m_curveView.M_listCurves.Add(curve);

            MarkerType marker = classCurve.M_structDiagramType.M_MarkerType;
            // Curves are always added; only the marker depends on IsActive.
            if (!marker.IsActive)
                return;
            string strText = string.Format("M{0}", marker.M_uMarkerNo);
            int nPos = marker.M_uMarkerPos;
            switch (marker.M_enType)
            {
                // Vertical markers stand at the data index nPos.
                case MarkerType.EnumType.Vertical:
                    m_curveView.M_listMarkers.Add(new ClassCurveView.ClassMarker(ClassCurveView.ClassMarker.EnumMarkerKind.Vertical, nPos, 0, strText, color));
                    break;
                case MarkerType.EnumType.Horizontal:
                    // Horizontal marker positions are scaled with GetY like the data, so a ratio
                    // marker lines up with its percentage curve.
                    m_curveView.M_listMarkers.Add(new ClassCurveView.ClassMarker(ClassCurveView.ClassMarker.EnumMarkerKind.Horizontal, 0, (float)classCurve.GetY(nPos), strText, color));
                    break;
                case MarkerType.EnumType.Color:
                    // Color markers put a red dot on the curve at index nPos; a position outside
                    // the data has no value to mark and is dropped.
                    if (nPos >= 0 && nPos < classCurve.M_uArrData.Length)
                        m_curveView.M_listMarkers.Add(new ClassCurveView.ClassMarker(ClassCurveView.ClassMarker.EnumMarkerKind.Point, nPos, (float)classCurve.GetY(classCurve.M_uArrData[nPos]), strText, Color.Red));
                    break;
            }
        }

        private void buttonColor_Click(object sender, EventArgs e)
        {
            using (FormDiagrammColor dlg = new FormDiagrammColor())
            {
                // Redraw fetches the curve colors again, so colors changed in the dialog take
                // effect at once.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    Redraw();
            }
        }
        #endregion
    }
}
