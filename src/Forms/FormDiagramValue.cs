/*
 * Keeps a running log of values: SetNames fixes which values are logged and lines the curve list
 * up with them, and AddData turns each sample into one semicolon-separated line in cnstrFilename
 * and one point per curve. The two methods share m_arrInfo and m_bHeaderWritten. A name change
 * clears the flag, so the next AddData writes a fresh header line before its data. AddData plots
 * only as many values as SetNames created curves for, so SetNames should be called first. The file
 * still gets every value in arrValue. When the user closes the window it is only hidden, so later
 * calls keep filling file and curves.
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
    /// Werte-Log: die geloggten Werte über der Zeit (Kurven) und als Zeilen in cnstrFilename.
    /// Schliessen durch den Benutzer blendet das Fenster nur aus, das Loggen läuft weiter.
    /// </summary>
    public class FormDiagramValue : Form
    {
        #region Type Definations
        /// <summary>Name eines geloggten Wertes: Node (Modul), Wert und Einheit</summary>
        public struct StructDataNode_Info
        {
            public StructDataNode_Info(string strNodeName, string strValueName, string strUnit) : this()
            {
                // Null parts become empty strings, so ToString and the name comparison in SetNames
                // never see null.
                M_strNodeName = strNodeName ?? "";
                M_strValueName = strValueName ?? "";
                M_strUnit = strUnit ?? "";
            }
            public string M_strNodeName { get; private set; }
            public string M_strValueName { get; private set; }
            public string M_strUnit { get; private set; }

            public override string ToString()
            {
                // Node "A", value "B" and no unit give "A.B"; with unit "V" the result is "A.B
                // [V]".
                if (string.IsNullOrEmpty(M_strUnit))
                    return string.Format("{0}.{1}", M_strNodeName, M_strValueName);
                return string.Format("{0}.{1} [{2}]", M_strNodeName, M_strValueName, M_strUnit);
            }
        }
        #endregion

        #region Declaration
        public static readonly string cnstrFilename = mdiMPI.GetMPIWorkPath() + "DiagramValue.txt";
        private const string cnstrTitle = "Log";
        /// <summary>
        /// Upper limit of points per curve; once a curve passes it, its oldest point is dropped.
        /// </summary>
        private const int cnMaxPoints = 3600;

        private StructDataNode_Info[] m_arrInfo = new StructDataNode_Info[0];
        private readonly ClassCurveView m_curveView = new ClassCurveView();
        /// <summary>
        /// Time origin of the x axis: each point's x is the seconds between this instant and the
        /// sample time.
        /// </summary>
        private readonly DateTime m_dtStart = DateTime.Now;
        /// <summary>
        /// False means the next AddData writes a header line before its data line.
        /// </summary>
        private bool m_bHeaderWritten = false;
        #endregion

        #region Constructor
        public FormDiagramValue()
        {
            Text = cnstrTitle;
            ClientSize = new Size(640, 400);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            m_curveView.Name = "curveView";
            m_curveView.Dock = DockStyle.Fill;
            m_curveView.M_strTitleX = "t [s]";
            Controls.Add(m_curveView);
        }
        #endregion

        #region Methodes
        /// <summary>
        /// Namen der geloggten Werte; die Kurven behalten ihre Punkte, neue Namen erhalten eine neue Kopfzeile im Log.
        /// </summary>
        public void SetNames(StructDataNode_Info[] arrInfo)
        {
            arrInfo = arrInfo ?? new StructDataNode_Info[0];
            // Names are compared through ToString, so an equal list returns early and keeps the
            // current header and the curve names.
            bool bChanged = arrInfo.Length != m_arrInfo.Length;
            for (int i = 0; !bChanged && i < arrInfo.Length; i++)
                bChanged = arrInfo[i].ToString() != m_arrInfo[i].ToString();
            if (!bChanged)
                return;
            // Stored as a copy, so later changes to the caller's array do not alter the logged
            // names.
            m_arrInfo = (StructDataNode_Info[])arrInfo.Clone();
            m_bHeaderWritten = false;

            List<ClassCurveView.ClassCurve> listCurves = m_curveView.M_listCurves;
            // Surplus curves are removed from the end; the remaining curves keep their points even
            // if their name changes.
            while (listCurves.Count > m_arrInfo.Length)
                listCurves.RemoveAt(listCurves.Count - 1);
            for (int i = 0; i < m_arrInfo.Length; i++)
            {
                if (i >= listCurves.Count)
                    listCurves.Add(new ClassCurveView.ClassCurve("", FormDiagrammColor.ClassDiagramColor.GetColorData(i)));
                listCurves[i].M_strName = m_arrInfo[i].ToString();
            }
            Text = string.Format("{0} - {1}", cnstrTitle, string.Join("; ", Array.ConvertAll(m_arrInfo, info => info.ToString())));
            m_curveView.Invalidate();
        }

        /// <summary>
        /// Eine Zeile ins Log schreiben (Zeit; Wert; Status; ...) und die Werte an die Kurven anhängen.
        /// Ein leerer Wert (null) wurde in diesem Intervall nicht empfangen.
        /// </summary>
        public void AddData(DateTime dtTime, double?[] arrValue, EnumShowStatus[] arrStatus)
        {
            StringBuilder sb = new StringBuilder(256);
            try
            {
                // A header is written again if the names changed or the log file was deleted in
                // the meantime.
                if (!m_bHeaderWritten || !File.Exists(cnstrFilename))
                {
                    sb.Append("Date;Time");
                    foreach (StructDataNode_Info info in m_arrInfo)
                        sb.AppendFormat(";{0};Status", info);
                    sb.AppendLine();
                    m_bHeaderWritten = true;
                }
                // The quoted ';' is written literally, so date and time land in two columns that
                // match "Date;Time" in the header.
                sb.Append(dtTime.ToString("dd.MM.yyyy';'HH:mm:ss", CultureInfo.InvariantCulture));
                for (int i = 0; i < arrValue.Length; i++)
                {
                    if (arrValue[i] != null)
                        sb.AppendFormat(CultureInfo.InvariantCulture, ";{0:G6};{1}", arrValue[i], (i < arrStatus.Length) ? arrStatus[i] : EnumShowStatus.Empty);
                    else
                        sb.Append(";;");
                }
                sb.AppendLine();
                File.AppendAllText(cnstrFilename, sb.ToString());
            }
            catch (Exception ex)
            {
                mdiMPI.ClassLogFile.TraceException("FormDiagramValue.AddData()", ex);
            }

            // Sample time minus m_dtStart; a sample from 90 seconds after the form was created
            // gets x = 90.
            float fTime = (float)(dtTime - m_dtStart).TotalSeconds;
            List<ClassCurveView.ClassCurve> listCurves = m_curveView.M_listCurves;
            // The loop is bounded by both lengths, so values beyond the configured curves are not
            // plotted.
            for (int i = 0; i < arrValue.Length && i < listCurves.Count; i++)
            {
                if (arrValue[i] == null)
                    continue;
                listCurves[i].M_listPoints.Add(new PointF(fTime, (float)arrValue[i].Value));
                // RemoveAt(0) drops the oldest point, so each curve holds at most cnMaxPoints
                // points.
                if (listCurves[i].M_listPoints.Count > cnMaxPoints)
                    listCurves[i].M_listPoints.RemoveAt(0);
            }
            m_curveView.Invalidate();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close by the user is cancelled; other close reasons still close and dispose
            // the form.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
        #endregion
    }
}
