/*
 * Draws X/Y line curves, a grid with axis labels, markers and a legend onto a WinForms control
 * using GDI+ calls only. Callers fill M_listCurves and M_listMarkers, set the axis titles, and
 * then invalidate the control; OnPaint rebuilds the whole picture on every repaint. OnPaint first
 * asks GetRange for the bounds of all points and markers, then widens each axis with NiceRange to
 * round grid steps. It maps data to pixels through two lambdas that the grid, curve and marker
 * passes share. Curves and markers are clipped to the plot rectangle, while tick labels, titles
 * and the legend are drawn in the margins.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    /// <summary>
    /// Zeichnet Kurven (X/Y) mit Achsen, Gitter, Legende und Markern direkt mit GDI+.
    /// (System.Windows.Forms.DataVisualization.Charting ist unter Mono nur ein Rumpf:
    /// ChartAreas.Add / Series.Add werfen NotImplementedException.)
    /// </summary>
    internal class ClassCurveView : Control
    {
        #region Type Definations
        /// <summary>
        /// One polyline: a legend name, a pen color, an optional dash style, and points in data
        /// units; points are joined in list order, so they should be added sorted by X if the line
        /// must not double back.
        /// </summary>
        public class ClassCurve
        {
            public ClassCurve(string strName, Color color)
            {
                M_strName = strName;
                M_color = color;
                M_listPoints = new List<PointF>();
            }
            public string M_strName { get; set; }
            public Color M_color { get; set; }
            public bool IsDashed { get; set; }
            public List<PointF> M_listPoints { get; private set; }
        }

        /// <summary>
        /// An annotation in data units; which coordinates count depends on the kind: Vertical uses
        /// only M_fX, Horizontal only M_fY, and Point uses both.
        /// </summary>
        public class ClassMarker
        {
            public enum EnumMarkerKind
            {
                Point,          // Punkt auf der Kurve (X, Y)
                Horizontal,     // waagrechte Linie bei Y
                Vertical,       // senkrechte Linie bei X
            }
            public ClassMarker(EnumMarkerKind enKind, float fX, float fY, string strText, Color color)
            {
                M_enKind = enKind;
                M_fX = fX;
                M_fY = fY;
                M_strText = strText;
                M_color = color;
            }
            public EnumMarkerKind M_enKind { get; private set; }
            public float M_fX { get; private set; }
            public float M_fY { get; private set; }
            public string M_strText { get; private set; }
            public Color M_color { get; private set; }
        }
        #endregion

        #region Declarations
        /// <summary>
        /// Pixel margins around the plot rectangle: room for Y tick labels on the left, for the Y
        /// title and the legend above, and for X tick labels and the X title below.
        /// </summary>
        private const int cnMarginLeft = 60;
        private const int cnMarginRight = 15;
        private const int cnMarginTop = 24;
        private const int cnMarginBottom = 36;
        /// <summary>
        /// Target number of grid intervals per axis handed to NiceRange; after rounding to nice
        /// steps the real count can be somewhat higher or lower.
        /// </summary>
        private const int cnGridCount = 5;

        public ClassCurveView()
        {
            // Double buffering with all painting in WM_PAINT avoids flicker, and ResizeRedraw
            // repaints the whole control on every resize because the plot scales with ClientSize.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                   | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            M_listCurves = new List<ClassCurve>();
            M_listMarkers = new List<ClassMarker>();
            M_strTitleX = "";
            M_strTitleY = "";
        }

        public List<ClassCurve> M_listCurves { get; private set; }
        public List<ClassMarker> M_listMarkers { get; private set; }
        public string M_strTitleX { get; set; }
        public string M_strTitleY { get; set; }
        #endregion

        #region Methodes
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Example: a 400 x 300 client area gives a plot rectangle at (60, 24) that is 400 - 60
            // - 15 = 325 wide and 300 - 24 - 36 = 240 high.
            Rectangle rcPlot = new Rectangle(cnMarginLeft, cnMarginTop,
                ClientSize.Width - cnMarginLeft - cnMarginRight, ClientSize.Height - cnMarginTop - cnMarginBottom);
            // Below 20 pixels in either direction nothing is drawn at all, which also keeps a tiny
            // control from producing a negative-sized rectangle.
            if (rcPlot.Width < 20 || rcPlot.Height < 20)
                return;

            float fMinX, fMaxX, fMinY, fMaxY, fStepX, fStepY;
            // GetRange widens empty or flat spans, and NiceRange only widens further, so the
            // divisions in toX and toY below never divide by zero.
            GetRange(out fMinX, out fMaxX, out fMinY, out fMaxY);
            NiceRange(ref fMinX, ref fMaxX, out fStepX);
            NiceRange(ref fMinY, ref fMaxY, out fStepY);
            // toX maps data X linearly onto Left..Right and toY maps data Y onto Bottom..Top, so
            // larger values appear higher; e.g. X from 0 to 100 on a 325-pixel plot starting at 60
            // maps x = 50 to 60 + 50 * 325 / 100 = 222.5.
            Func<float, float> toX = x => rcPlot.Left + (x - fMinX) * rcPlot.Width / (fMaxX - fMinX);
            Func<float, float> toY = y => rcPlot.Bottom - (y - fMinY) * rcPlot.Height / (fMaxY - fMinY);

            // Gitter und Achsenbeschriftung
            using (Pen penGrid = new Pen(Color.Gainsboro))
            using (Brush brText = new SolidBrush(ForeColor))
            {
                // Adding half a step to the upper bound lets the final grid line at fMaxX through
                // even when float rounding puts fMinX + i * fStepX slightly above it.
                for (int i = 0; fMinX + i * fStepX <= fMaxX + fStepX / 2; i++)
                {
                    float fX = fMinX + i * fStepX;
                    float xs = toX(fX);
                    g.DrawLine(penGrid, xs, rcPlot.Top, xs, rcPlot.Bottom);
                    // G6 with the invariant culture keeps labels short and always uses a dot as
                    // decimal separator, whatever the user's locale.
                    string strX = fX.ToString("G6", CultureInfo.InvariantCulture);
                    SizeF szX = g.MeasureString(strX, Font);
                    g.DrawString(strX, Font, brText, xs - szX.Width / 2, rcPlot.Bottom + 2);
                }
                for (int i = 0; fMinY + i * fStepY <= fMaxY + fStepY / 2; i++)
                {
                    float fY = fMinY + i * fStepY;
                    float ys = toY(fY);
                    g.DrawLine(penGrid, rcPlot.Left, ys, rcPlot.Right, ys);
                    string strY = fY.ToString("G6", CultureInfo.InvariantCulture);
                    SizeF szY = g.MeasureString(strY, Font);
                    // Y labels are right-aligned 2 pixels left of the plot frame and centered
                    // vertically on their grid line.
                    g.DrawString(strY, Font, brText, rcPlot.Left - szY.Width - 2, ys - szY.Height / 2);
                }
                g.DrawRectangle(Pens.Black, rcPlot);
                SizeF szTitleX = g.MeasureString(M_strTitleX, Font);
                g.DrawString(M_strTitleX, Font, brText, rcPlot.Left + (rcPlot.Width - szTitleX.Width) / 2, rcPlot.Bottom + 18);
                // The Y title has no room beside the axis, so it sits in the top-left corner of
                // the control.
                g.DrawString(M_strTitleY, Font, brText, 2, 4);
            }

            // Kurven
            Region regionOld = g.Clip;
            g.SetClip(rcPlot);
            foreach (ClassCurve classCurve in M_listCurves)
            {
                // Curves without points are skipped; a curve with one point is shown as a small
                // circle, because DrawLines needs at least two points.
                if (classCurve.M_listPoints.Count == 0)
                    continue;
                PointF[] arrPoints = new PointF[classCurve.M_listPoints.Count];
                for (int i = 0; i < arrPoints.Length; i++)
                    arrPoints[i] = new PointF(toX(classCurve.M_listPoints[i].X), toY(classCurve.M_listPoints[i].Y));
                using (Pen pen = new Pen(classCurve.M_color, 2))
                {
                    if (classCurve.IsDashed)
                        pen.DashStyle = DashStyle.Dash;
                    if (arrPoints.Length > 1)
                        g.DrawLines(pen, arrPoints);
                    else
                        g.DrawEllipse(pen, arrPoints[0].X - 2, arrPoints[0].Y - 2, 4, 4);
                }
            }

            // Marker
            foreach (ClassMarker classMarker in M_listMarkers)
            {
                // Markers use a thin dotted line so they stand out from the 2-pixel curves, and
                // the brush draws their label in the same color.
                using (Pen pen = new Pen(classMarker.M_color, 1) { DashStyle = DashStyle.Dot })
                using (Brush brush = new SolidBrush(classMarker.M_color))
                {
                    float xs = toX(classMarker.M_fX), ys = toY(classMarker.M_fY);
                    switch (classMarker.M_enKind)
                    {
                        case ClassMarker.EnumMarkerKind.Vertical:
                            g.DrawLine(pen, xs, rcPlot.Top, xs, rcPlot.Bottom);
                            g.DrawString(classMarker.M_strText, Font, brush, xs + 2, rcPlot.Top + 2);
                            break;
                        case ClassMarker.EnumMarkerKind.Horizontal:
                            g.DrawLine(pen, rcPlot.Left, ys, rcPlot.Right, ys);
                            // The label sits at the left edge, one font height above the
                            // horizontal line.
                            g.DrawString(classMarker.M_strText, Font, brush, rcPlot.Left + 2, ys - Font.Height);
                            break;
                        // Point markers, and any kind not handled above, become an 8-pixel filled
                        // dot centered on the data point with the label up and to the right.
                        default:
                            g.FillEllipse(brush, xs - 4, ys - 4, 8, 8);
                            g.DrawString(classMarker.M_strText, Font, brush, xs + 5, ys - Font.Height - 2);
                            break;
                    }
                }
            }
            g.Clip = regionOld;
            regionOld.Dispose();

            // Legende über der Zeichenfläche
            float fLegendX = rcPlot.Left;
            foreach (ClassCurve classCurve in M_listCurves)
            {
                using (Pen pen = new Pen(classCurve.M_color, 2))
                using (Brush brush = new SolidBrush(ForeColor))
                {
                    if (classCurve.IsDashed)
                        pen.DashStyle = DashStyle.Dash;
                    // Vertically centered in the top margin: 24 / 2 = 12 pixels below the top of
                    // the control.
                    float fY = cnMarginTop / 2;
                    g.DrawLine(pen, fLegendX, fY, fLegendX + 16, fY);
                    g.DrawString(classCurve.M_strName, Font, brush, fLegendX + 18, fY - Font.Height / 2);
                    fLegendX += 26 + g.MeasureString(classCurve.M_strName, Font).Width;
                }
            }
        }

        /// <summary>
        /// Bereich aller Punkte und Marker; leere oder flache Bereiche werden aufgeweitet.
        /// </summary>
        private void GetRange(out float fMinX, out float fMaxX, out float fMinY, out float fMaxY)
        {
            // Starting min at MaxValue and max at MinValue lets the first point replace both; if
            // nothing was seen, min stays above max, which the checks below detect.
            fMinX = fMinY = float.MaxValue;
            fMaxX = fMaxY = float.MinValue;
            foreach (ClassCurve classCurve in M_listCurves)
            {
                foreach (PointF pt in classCurve.M_listPoints)
                {
                    fMinX = Math.Min(fMinX, pt.X); fMaxX = Math.Max(fMaxX, pt.X);
                    fMinY = Math.Min(fMinY, pt.Y); fMaxY = Math.Max(fMaxY, pt.Y);
                }
            }
            foreach (ClassMarker classMarker in M_listMarkers)
            {
                // Horizontal markers contribute only their Y and vertical markers only their X, so
                // the coordinate a kind ignores does not stretch the range.
                if (classMarker.M_enKind != ClassMarker.EnumMarkerKind.Horizontal)
                {
                    fMinX = Math.Min(fMinX, classMarker.M_fX); fMaxX = Math.Max(fMaxX, classMarker.M_fX);
                }
                if (classMarker.M_enKind != ClassMarker.EnumMarkerKind.Vertical)
                {
                    fMinY = Math.Min(fMinY, classMarker.M_fY); fMaxY = Math.Max(fMaxY, classMarker.M_fY);
                }
            }
            // With no points and no markers an axis falls back to 0..1.
            if (fMinX > fMaxX) { fMinX = 0; fMaxX = 1; }
            if (fMinY > fMaxY) { fMinY = 0; fMaxY = 1; }
            // A flat span, such as one point or a constant curve, is widened by 1 on each side;
            // e.g. all Y equal to 5 gives 4..6.
            if (fMaxX - fMinX < 1e-6f) { fMinX -= 1; fMaxX += 1; }
            if (fMaxY - fMinY < 1e-6f) { fMinY -= 1; fMaxY += 1; }
        }

        /// <summary>Bereich auf runde Schritte (1, 2, 5 * 10^n) erweitern, etwa cnGridCount Schritte</summary>
        private static void NiceRange(ref float fMin, ref float fMax, out float fStep)
        {
            // Example for 0..87: 87 / 5 = 17.4, log10 gives 1.24, floor 1, so the first step is
            // 10; the factor 1.74 is at most 2, so the step becomes 20 and the range 0..100 with
            // five intervals.
            double dbStep = Math.Pow(10, Math.Floor(Math.Log10((fMax - fMin) / cnGridCount)));
            double dbFactor = (fMax - fMin) / cnGridCount / dbStep;
            dbStep *= (dbFactor <= 1) ? 1 : (dbFactor <= 2) ? 2 : (dbFactor <= 5) ? 5 : 10;
            // Min is rounded down and max up to multiples of the step, so the nice range always
            // contains the original one.
            fMin = (float)(Math.Floor(fMin / dbStep) * dbStep);
            fMax = (float)(Math.Ceiling(fMax / dbStep) * dbStep);
            fStep = (float)dbStep;
        }
        #endregion
    }
}
