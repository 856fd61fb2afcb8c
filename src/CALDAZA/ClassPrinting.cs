/*
 * Prints two kinds of output through System.Drawing.Printing. One is plain text whose
 * tab-separated lines become labelled fields and table columns. The other is a parameter table
 * from a DataTable, drawn as nested boxes with tree connector lines, a title, a header with a
 * legend and page numbers. Each static Printing call builds a fresh ClassPrintText or
 * ClassPrintObject, which creates fonts and a PrintDocument, resets its per-print state and calls
 * Print. The PrintPage handler keeps its read position (a StringReader or a row index) in fields,
 * so every page resumes where the previous one stopped. For the table, BeginPrint first records
 * every named row's tree level, each page records the outline of each printed box, and connector
 * lines are drawn from those records; traces of rectangles and lines go to text files under
 * mdiMPI.GetMPIWorkPath().
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MPI;

namespace CALDAZA
{
    /// <summary>
    /// Static entry point. The nested printers hold their read position and page counter in
    /// instance fields, and each call builds a new printer, so repeated printouts start from zero.
    /// </summary>
    public class ClassPrinting
    {
        /// <summary>
        /// The private constructor keeps callers on the static members.
        /// </summary>
        private ClassPrinting() {}

        /// <summary>
        /// Druck-Steuerung aller Ausdrucke (null: an den Drucker), z.B. PreviewPrintController für die Seiten als Bilder
        /// </summary>
        public static PrintController M_printController { get; set; }

        /// <summary>
        /// Prints text through ClassPrintText. Lines up to the first blank line, and again up to
        /// the second, are drawn in one or two columns split at the first tab. After that only a
        /// dashed rule line is drawn, and every later non-empty line is spread over fixed table
        /// columns. A non-empty strSerialNo only changes the spooler document name.
        /// </summary>
        public static void Printing(string strLineData, PrinterSettings printerSettings, string strSerialNo = null)
        {
            ClassPrintText classPrint = new ClassPrintText();
            classPrint.Printing(strLineData, printerSettings, strSerialNo);
        }

        /// <summary>
        /// Prints the parameter table. strHeader holds header lines split into name and value at a
        /// tab. dtab holds the parameter rows, read by the column names of ClassPrint3.EnumTabName.
        /// enLanguage selects the translated title and legend texts. A non-empty strSerialNo is
        /// also appended to the page title.
        /// </summary>
        public static void Printing(string strHeader, DataTable dtab, PrinterSettings printerSettings, StructLanguage enLanguage, string strSerialNo = null)
        {
            ClassPrintObject classPrint = new ClassPrintObject();
            classPrint.Printing(strHeader, dtab, printerSettings, enLanguage, strSerialNo);
        }

        /// <summary>
        /// Text printer whose state survives between PrintPage calls: m_streamToPrint is the read
        /// position in the text and m_nAbschnitt the current parsing section. ClassPrintObject
        /// derives from it to reuse the fonts, Empty and SetPageUnit, and hides Empty and
        /// pd_PrintPage with its own versions.
        /// </summary>
        private class ClassPrintText
        {
            /// <summary>
            /// Init font types and string io class
            /// </summary>
            protected Font m_nameFont, m_printFont, m_helpFont;
            /// <summary>
            /// Starts as a reader over an empty string so the field holds an object before Empty
            /// runs. Empty replaces it with a reader over m_strLineData, or with null when that is
            /// null.
            /// </summary>
            private StringReader m_streamToPrint = new StringReader("");

            string m_strLineData;
            /// <summary>
            /// m_nAbschnitt only grows. In 0 and 1 field lines are drawn and each blank line moves
            /// one step; 2 waits for a dashed rule; 3 draws table rows. Only Empty resets it, so a
            /// page continues in the section the previous page ended in.
            /// </summary>
            int m_nAbschnitt;

            /// <summary>
            /// Prints strLineData on the given printer
            /// </summary>
            /// <param name="strLineData"></param>
            /// <param name="printerSettings"></param>
            /// <param name="strSerialNo"></param>
            public void Printing(string strLineData, PrinterSettings printerSettings, string strSerialNo = null)
            {
                // Any exception from font creation, printer settings or printing ends up in a
                // message box rather than with the caller, so the static Printing method returns
                // normally either way.
                try
                {
                    m_strLineData = strLineData;

                    m_nameFont = new Font("Arial", 10, FontStyle.Bold);
                    m_printFont = new Font("Arial", 10, FontStyle.Regular);
                    m_helpFont = new Font("Arial", 10, FontStyle.Italic);
                    PrintDocument pd = new PrintDocument();
                    // The handler is attached to a document that exists only for this call, so no
                    // handler from an earlier printout stays subscribed.
                    pd.PrintPage += new PrintPageEventHandler(this.pd_PrintPage);
                    pd.PrinterSettings = printerSettings;
                    // M_printController is static, so once set it replaces the standard controller
                    // for every printout. A preview controller also changes SetPageUnit's
                    // decision, because IsPreview is then true.
                    if (M_printController != null) pd.PrintController = M_printController;

                    pd.DocumentName = "CALDAZA";
                    if (!string.IsNullOrEmpty(strSerialNo)) {
                        pd.DocumentName = "CALDAZA: " + strSerialNo;
                    }

                    // Empty must run after m_strLineData is assigned and before Print, because the
                    // first PrintPage reads from the reader Empty builds.
                    Empty();
                    pd.Print();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            protected void Empty()
            {
                m_nAbschnitt = 0;
                if (m_strLineData != null)
                {
                    m_streamToPrint = new StringReader(m_strLineData);
                }
                else
                {
                    m_streamToPrint = null;
                }
            }

            /// <summary>
            /// Mono (libgdiplus) setzt Text auf dem Drucker (nicht in der Vorschau) in Punkt statt in der
            /// Seiteneinheit: in Punkt auf 1/100 Zoll skaliert stimmen Text, Linien und MarginBounds überein
            /// </summary>
            protected static void SetPageUnit(object sender, Graphics gr)
            {
                // Type.GetType("Mono.Runtime") only resolves on Mono, so on .NET Framework nothing
                // changes. One 1/100 inch is 0.72 point, so with point units and a 0.72 scale a
                // coordinate of 100 lands at 72 points, one inch, the same place it has in the
                // default printer units.
                if (Type.GetType("Mono.Runtime") != null && !((PrintDocument)sender).PrintController.IsPreview)
                {
                    gr.PageUnit = GraphicsUnit.Point;
                    // Without the reset, the second page would be scaled twice, by 0.72 × 0.72 =
                    // 0.5184, and the third page further still.
                    gr.ResetTransform();  // Mono: dieselbe Graphics für alle Seiten
                    gr.ScaleTransform(0.72f, 0.72f);
                }
            }

            /// <summary>
            /// Print content for current page.
            /// </summary>
            protected void pd_PrintPage(object sender, PrintPageEventArgs ev)
            {
                // This must run before anything is measured or drawn, so that text lines up with
                // MarginBounds and with GetHeight(100), which are both in 1/100 inch.
                SetPageUnit(sender, ev.Graphics);
                float linesPerPage = 0;
                float yPos = 0;
                int count = 0;
                float leftMargin = ev.MarginBounds.Left;
                float topMargin = ev.MarginBounds.Top;
                // Example: with MarginBounds.Height 900 and a font height of 16, linesPerPage is
                // 56.25. The loop runs while count is below that, so 57 lines (count 0 to 56)
                // start inside the margin box.
                string line = null;

                // Calculate the number of lines per page.
                linesPerPage = ev.MarginBounds.Height /
                   m_printFont.GetHeight(100);  // 1/100 Zoll wie MarginBounds

                // Print each line of the file.
                StringFormat format = new StringFormat();
                // One ClassPrintRows per page. It keeps no state between calls; each
                // SetStructRowData call builds fresh slot data.
                ClassPrintRows classPrintRows = new ClassPrintRows();

                // The ReadLine sits behind the count test, so no line is consumed once the page is
                // full. line then still holds the last drawn text, and the HasMorePages test below
                // relies on that.
                while (count < linesPerPage && ((line = m_streamToPrint.ReadLine()) != null))
                {
                    if (count >= linesPerPage)
                    {
                        break;
                    }
                    // Lines are placed by slot number, so a blank line that draws nothing still
                    // uses up one slot of vertical space.
                    yPos = topMargin + (count * m_printFont.GetHeight(100));

                    switch (m_nAbschnitt) {
                        case 0:
                        case 1:
                            string[] strs = new string[2];
                            int nXOffs = 0;
                            // A blank line moves to the next section without drawing. After the
                            // first blank, section 1 keeps the same two-column layout; after the
                            // second, section 2 starts.
                            if (string.IsNullOrEmpty(line)) {
                                m_nAbschnitt++;
                            } else {
                                int nPos;
                                // Only the first tab splits; the rest, trimmed, becomes the second
                                // column. For "Key\tValue\tMore" the columns are "Key" and
                                // "Value\tMore", the latter drawn as one string.
                                if ((nPos = line.IndexOf('\t')) != (-1))
                                {
                                    strs[0] = line.Substring(0, nPos).Trim();
                                    strs[1] = line.Substring(nPos).Trim();
                                }
                                else
                                {
                                    strs[0] = line.Trim();
                                    strs[1] = "";
                                }
                                for (int i = 0; i < strs.Length; i++) {
                                    // Empty parts are skipped without advancing nXOffs. A line
                                    // that starts with a tab therefore has its value drawn at
                                    // leftMargin in the first column, not at offset 340.
                                    if (!string.IsNullOrEmpty(strs[i])) {
                                        ev.Graphics.DrawString(strs[i], m_printFont,
                                            Brushes.Black, leftMargin + nXOffs, yPos, format);
                                        nXOffs += 340;
                                    }
                                }
                            }
                            break;
                        case 2:
                            // Lines in section 2 are dropped until one contains the dash run. That
                            // rule line is drawn, and the section switches to 3.
                            if (line.IndexOf("-----------") != (-1))
                            {
                                m_nAbschnitt++;
                                ev.Graphics.DrawString(line, m_printFont,
                                    Brushes.Black, leftMargin, yPos, format); 
                            }
                            break;
                        case 3:
                            // Blank lines in section 3 draw nothing but still take a slot.
                            if (!string.IsNullOrEmpty(line))
                            {
                                // Each tab field lands in the next column slot. Each slot's
                                // M_nDrawStringOffs is its x offset from leftMargin.
                                var arrStructRowData = classPrintRows.SetStructRowData(line);
                                {
                                    for (int i = 0; i < arrStructRowData.Length; i++)
                                    {
                                        if (!arrStructRowData[i].IsEmpty)
                                        {
                                            var strText = arrStructRowData[i].M_strTextTrim;
                                            if (!string.IsNullOrEmpty(strText))
                                            {
                                                var nDrawStringOffs = arrStructRowData[i].M_nDrawStringOffs;
                                                // Column 7 is right-aligned so its text ends at
                                                // offset 500, where column 8 starts. The width from
                                                // TextRenderer.MeasureText is subtracted from that
                                                // edge: text 60 wide starts at leftMargin + 440.
                                                if (i == 7)
                                                {
                                                    var sizeText = TextRenderer.MeasureText(ev.Graphics, strText, m_printFont);
                                                    ev.Graphics.DrawString(strText, m_printFont,
                                                        Brushes.Black, leftMargin + nDrawStringOffs - sizeText.Width, yPos, format);
                                                }
                                                else
                                                {
                                                    ev.Graphics.DrawString(strText, m_printFont,
                                                        Brushes.Black, leftMargin + nDrawStringOffs, yPos, format);
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            break;
                        // Reached only when m_nAbschnitt is above 3; the raw line is drawn
                        // unchanged.
                        default:
                            // Print the line.
                            ev.Graphics.DrawString(line, m_printFont,
                                Brushes.Black, leftMargin, yPos, format);

                            break;
                    }

                    count++;
                }

                // If more lines exist, print another page.
                if (line != null)
                {
                    // A non-null line means the loop stopped on the page limit, so PrintPage is
                    // raised again with the reader and m_nAbschnitt carried over. A null line
                    // means the text has ended.
                    ev.HasMorePages = true;
                }
                else
                {
                    ev.HasMorePages = false;
                }
            }

            /// <summary>
            /// Splits one tab-separated table line into at most nine column slots, each with a
            /// fixed drawing offset.
            /// </summary>
            public class ClassPrintRows
            {
                public StructRowData[] SetStructRowData(string strLine)
                {
                    // The nine slots are rebuilt on each call, so texts from an earlier line never
                    // carry over. The second argument is the x offset used by pd_PrintPage; slots
                    // 7 and 8 share 500 because slot 7 is right-aligned to it.
                    StructRowData[] arrStructRowData = new StructRowData[] {
                        //   nCharOffs, nDrawStringOffs
                        new StructRowData(3, 10),
                        new StructRowData(7, 25),
                        new StructRowData(3, 80),
                        new StructRowData(2, 100),

                        new StructRowData(3, 120),
                        new StructRowData(2, 140),
                        new StructRowData(25, 340),
                        new StructRowData(25, 500),
                        new StructRowData(25, 500)
                    };
                    List<StructRowData> listStructRowData = new List<StructRowData>();
                    if (!string.IsNullOrEmpty(strLine))
                    {
                        // Split keeps empty fields, so "a\t\tc" fills slots 0 to 2 with "a", ""
                        // and "c". The empty slot is returned but skipped when drawing, because
                        // IsEmpty is true.
                        string[] strs = strLine.Split('\t');
                        if (strs.Length > 0)
                        {
                            int nIndex2Array = 0;
                            int nStringsLen = strs.Length;
                            for (int i = 0; i < nStringsLen; i++)
                            {
                                // Fields beyond the ninth are joined onto slot 8 with a space.
                                // With 11 fields f0 to f10, slot 8 ends up as "f8 f9 f10".
                                if (nIndex2Array < arrStructRowData.Length)
                                {
                                    arrStructRowData[nIndex2Array++].M_strText = strs[i];
                                    listStructRowData.Add(arrStructRowData[nIndex2Array - 1]);
                                }
                                else
                                {
                                    arrStructRowData[nIndex2Array - 1].M_strText += " " + strs[i];
                                    // StructRowData is a struct, so the list holds a copy. After
                                    // appending to the array element, the list entry at the same
                                    // index is replaced with the updated copy. List and array
                                    // indices coincide because each earlier field added exactly
                                    // one entry.
                                    listStructRowData[nIndex2Array - 1] = arrStructRowData[nIndex2Array - 1];
                                }
                            }
                        }
                    }
                    // The result has one entry per field, up to nine, not always nine; an empty or
                    // null line gives an empty array.
                    return listStructRowData.ToArray();
                }

                /// <summary>
                /// A value type: assignments and list entries copy it, so a change to one copy does
                /// not reach the others.
                /// </summary>
                public struct StructRowData
                {
                    public StructRowData(int nCharOffs, int nDrawStringOffs, string strText = null)
                    {
                        // Assigning a default value to this first satisfies the struct rule that
                        // every field is assigned before the auto-property setters may be called.
                        this = new StructRowData();
                        M_nCharOffs = nCharOffs;
                        M_nDrawStringOffs = nDrawStringOffs;
                        M_strText = strText;
                    }

                    public bool IsEmpty 
                    {
                        get { return string.IsNullOrEmpty(M_strText); }
                    }
                    public int M_nCharOffs { get; set; }
                    public int M_nDrawStringOffs { get; set; }
                    public string M_strText { get; set; }
                    public string M_strTextTrim {
                        // Trim throws when M_strText is null, so callers check IsEmpty first, as
                        // pd_PrintPage does.
                        get { return M_strText.Trim(); }
                    }
                    /// <summary>
                    /// Debug text, for example 3; 10; " a"; -&gt; "a" for a filled slot, and empty
                    /// quotes for an empty one.
                    /// </summary>
                    public override string ToString()
                    {
                        if (!IsEmpty) {
                            return string.Format(
                                "{0}; {1}; \"{2}\"; -> \"{3}\"",
                                M_nCharOffs, M_nDrawStringOffs, M_strText, M_strTextTrim);
                        }
                        return string.Format(
                            "{0}; {1}; \"\"; -> \"\"",
                            M_nCharOffs, M_nDrawStringOffs);
                    }
                }
            }
        }

        /// <summary>
        /// Parameter-table printer. For one printout it holds the header text, the DataTable, the
        /// next row to print (m_nRowIndex) and the number of pages done (m_nPage); both counters
        /// start at zero because each call uses a new instance. Each row becomes a framed block
        /// whose layout depends on its tree level and on whether it carries a value list.
        /// </summary>
        private class ClassPrintObject : ClassPrintText
        {
            /// <summary>
            /// Fallback text; Printing replaces it with the translated title.
            /// </summary>
            string m_strTitle = "Parameter Table";

            /// <summary>
            /// Column captions that printTabHeader draws in vertical text, 50 units apart.
            /// </summary>
            static readonly string[] cnHeader = new string[] {
                "Modul im Sensor", "Prozesswert", "Parameter",
                "Modus", "Grundeinstellung", "Einstellung bei Auslieferung", 
                "physik. Einheit", "Beschreibung" };

            /// <summary>
            /// Init font types and string io class
            /// </summary>
            Font m_fontTitle = new Font("Arial", 10, FontStyle.Bold);                    
            Font m_fontTitleDate = new Font("Arial", 10);                    
            Font m_fontTableHeader = new Font("Arial", 10);                    
            Font m_fontMode = new Font("Arial", 10);                    
            /// <summary>
            /// Pens for the tree connector lines, indexed by nesting depth. For deeper levels
            /// ClassTreeLine keeps using the last pen it took.
            /// </summary>
            readonly Pen[] m_penTreeLine = new Pen[] {
                new Pen(Color.Black, 1),
                new Pen(Color.Black, 1),
                new Pen(Color.Black, 1) };

            const char chOkay = '√';
            const char chHome = '⌂';
            /// <summary>
            /// cnstrHomeAndSeparator1 may use cnstrSeparator1, declared below, because constants
            /// are resolved at compile time regardless of order. Its printed width sets the indent
            /// of the unit text in printValuePrf.
            /// </summary>
            const string cnstrHomeAndSeparator1 = "⌂" + cnstrSeparator1 + " ";
            const string cnstrSeparator1 = "○" + " ";
            const string cnstrSeparator2 = "●" + " ";

            string m_strSerialNumber = "";
            StructLanguage m_enLanguage = StructLanguage.Default();
            /// <summary>
            /// Taken when the instance is created, so every page of one printout shows the same
            /// date and time.
            /// </summary>
            DateTime m_dt = DateTime.Now;
            readonly string cnstrFilenameTrace = mdiMPI.GetMPIWorkPath() + "TestRect.txt";

            int m_nPage;
            int m_nRowIndex;

            string m_strHeader;
            DataTable m_dtab;
            /// <summary>
            /// Static: one trace table collects rows from every table printout in the process. Each
            /// page's Dispose call rewrites the whole trace file with all rows collected so far.
            /// </summary>
            static ClassTraceLine m_classTraceLine = new ClassTraceLine();

            public void Printing(string strHeader, DataTable dtab, PrinterSettings printerSettings, StructLanguage enLanguage, string strSerialNo = null)
            {
                try
                {
                    m_enLanguage = enLanguage;
                    m_strTitle = ClassLanguageString.GetLanguageString(m_enLanguage, "Parameter Table");

                    // Empty runs before m_strHeader and m_dtab are assigned because it clears
                    // both; in the other order nothing would be printed.
                    Empty();
                    m_strHeader = strHeader;
                    m_dtab = dtab;

                    m_nameFont = new Font("Arial", 10, FontStyle.Bold);
                    m_printFont = new Font("Arial", 10, FontStyle.Regular);
                    m_helpFont = new Font("Arial", 10, FontStyle.Italic);
                    PrintDocument pd = new PrintDocument();
                    // Inside this class, this.pd_PrintPage binds the hiding version declared here,
                    // not the text printer's handler.
                    pd.PrintPage += new PrintPageEventHandler(this.pd_PrintPage);
                    // BeginPrint is raised once before the first page. It fills the tree-line
                    // lookup, which needs every row in advance.
                    pd.BeginPrint += new PrintEventHandler(this.pd_BeginPrint);
                    pd.PrinterSettings = printerSettings;
                    if (M_printController != null) pd.PrintController = M_printController;

                    pd.DocumentName = "CALDAZA";
                    if (!string.IsNullOrEmpty(strSerialNo)) {
                        pd.DocumentName = "CALDAZA: " + strSerialNo;
                        // Only a non-empty number reaches the title; otherwise the title ends with
                        // a comma and a space.
                        m_strSerialNumber = strSerialNo;
                    }

                    pd.Print();
                }
                catch (Exception ex)
                {
                    // Unlike the text printer, this shows the message together with the full
                    // exception text, including the stack trace.
                    string strException = string.Format(
                        "{0}\r\n{1}\r\n",
                        ex.Message, ex);
                    MessageBox.Show(strException, "Exception");
                }
            }

            /// <summary>
            /// Hides the base Empty. The base part resets m_nAbschnitt and, because m_strLineData
            /// is null here, sets m_streamToPrint to null. m_nRowIndex is not reset.
            /// </summary>
            protected new void Empty()
            {
                base.Empty();
                m_nPage = 0;
                m_strHeader = null;
                m_dtab = null;
            }


            /// <summary>
            /// Matches the exact type only: a boxed long read as int, a subclass, DBNull or null
            /// all give false. On false the out target receives default(T), which overwrites
            /// whatever it held, including a field's initial value.
            /// </summary>
            private static bool GetData<T>(object objDataSrc, out T oDataDest)
            {
                if (objDataSrc != null && objDataSrc.GetType() == typeof(T))
                {
                    oDataDest = (T)objDataSrc;
                    return true;
                }
                oDataDest = default(T);
                return false;
            }

            /// <summary>
            /// Draws a legend symbol at xPos and its text offs2 further right, then moves yPos down
            /// by the text height. xPos is passed by ref but stays unchanged, and enLanguage is not
            /// read.
            /// </summary>
            private static void printLegend(
                    Graphics gr, 
                    Font font, Brush brush,
                    StructLanguage enLanguage,
                    string strChar, string strText,
                    ref int xPos, int offs2, ref int yPos)
            {
                StringFormat format = new StringFormat();

                gr.DrawString(strChar, font,
                    brush, xPos, yPos, format);
                Size size = Size.Ceiling(gr.MeasureString(strText, font));
                gr.DrawString(strText, font,
                    brush, xPos + offs2, yPos, format);
                yPos += size.Height;
            }

            /// <summary>
            /// Before the first page, records the name, row index and tree level of every row that
            /// has a Name, keyed by row index. SetTreeLine uses these entries to look at the row
            /// after the last box printed so far, which may only appear on the next page.
            /// </summary>
            void pd_BeginPrint(object sender, PrintEventArgs e)
            {
                var listOfStructRectangleData = new List<ClassTreeLine.StructRectangleData>();
                for (int i = 0; i < m_dtab.Rows.Count; i++) {

                    DataRow dr = m_dtab.Rows[i];
                    // Rows without a Name are skipped here and in pd_PrintPage alike, so the
                    // lookup has no entry for them.
                    if (dr.IsNull(ClassPrint3.EnumTabName.Name.ToString())) {
                        continue;
                    }

                    ClassShowData classShowData= null;
                    GetClassShowData(dr, out classShowData);

                    var structRectangleData =
                        new ClassTreeLine.StructRectangleData();
                    {
                        structRectangleData.m_strName = classShowData.m_strName;
                        structRectangleData.m_nRow = i;
                        structRectangleData.m_enTreeLvl = classShowData.M_enTreeLvl;
                    }
                    listOfStructRectangleData.Add(structRectangleData);
                }
                m_classTreeLine.Add(listOfStructRectangleData.ToArray());
            }

            /// <summary>
            /// Print title, header with legend, parameter rows and page number for current page.
            /// </summary>
            protected new void pd_PrintPage(object sender, PrintPageEventArgs ev)
            {
                SetPageUnit(sender, ev.Graphics);
                int leftMargin = ev.MarginBounds.Left;
                int topMargin = ev.MarginBounds.Top;
                bool bMorePages = false;
                Brush brush = Brushes.Black;
                Pen pen = new Pen(brush);
                // Header values start at the horizontal middle of the margin box.
                int nHalfWidth = ev.MarginBounds.Width / 2;
                Graphics gr = ev.Graphics;

                int xPos = leftMargin;
                int yPos = topMargin;

                // Title with serial number and date
                GraphicsUnit pageUnit = gr.PageUnit;
                StringFormat formatTitle = new StringFormat();
                string strTitle = m_strTitle + ", " + m_strSerialNumber;
                Rectangle rectTitle = ev.MarginBounds;
                formatTitle.Alignment = StringAlignment.Center;
                // Title and date are measured and drawn with PageUnit Display. The unit that
                // SetPageUnit chose is restored afterwards.
                gr.PageUnit = GraphicsUnit.Display;
                Size sizeTitle = Size.Ceiling(gr.MeasureString(strTitle, m_fontTitle));
                // Moving the rectangle up by two title heights puts the title above the top
                // margin: a top margin of 100 and a title height of 17 give Y = 66.
                rectTitle.Y -= sizeTitle.Height;
                rectTitle.Y -= sizeTitle.Height;
                gr.DrawString(strTitle, m_fontTitle, brush, rectTitle, formatTitle);
                string strDate = m_dt.ToShortDateString() + " " + m_dt.ToShortTimeString();
                Size sizeDate = Size.Ceiling(gr.MeasureString(strDate, m_fontTitleDate));
                // The date ends at the right margin and shares the title's Y.
                float xPosDate = Convert.ToSingle(ev.MarginBounds.Right - sizeDate.Width);
                float yPosDate = Convert.ToSingle(rectTitle.Y);
                gr.DrawString(strDate, m_fontTitleDate, brush, xPosDate, yPosDate, new StringFormat());
                gr.PageUnit = pageUnit;

                // Header and legend on the first page
                if (m_nPage == 0 && m_strHeader != null) {
                    // Only the first page, while m_nPage is still 0, gets the header block and
                    // legend, framed by a rectangle.
                    StringFormat format = new StringFormat();
                    Size size = new Size();
                    // The height starts as yPos and is replaced once the bottom of the block is
                    // known.
                    Rectangle rectHeader = new Rectangle(ev.MarginBounds.Left, yPos, ev.MarginBounds.Width, yPos);
                    StringReader readerHeader = new StringReader(m_strHeader);
                    string line;
                    while ((line = readerHeader.ReadLine()) != null) {
                        if (!string.IsNullOrEmpty(line)) {
                            // Only the first tab splits a header line. The value starts at
                            // nHalfWidth whatever the name's width.
                            int nPos = line.IndexOf('\t');
                            if (nPos != -1) {
                                string strName = line.Substring(0, nPos);
                                string strValue = line.Substring(nPos + 1);
                                size = Size.Ceiling(gr.MeasureString(strName, m_fontMode));
                                gr.DrawString(strName, m_fontMode, brush, xPos, yPos, format);
                                gr.DrawString(strValue, m_fontMode, brush, xPos + nHalfWidth, yPos, format);
                            } else {
                                size = Size.Ceiling(gr.MeasureString(line, m_fontMode));
                                gr.DrawString(line, m_fontMode, brush, xPos, yPos, format);
                            }
                        } else {
                            // A blank line advances by the height of "Wq", a sample with a capital
                            // and a descender, so the gap matches one text line.
                            size = Size.Ceiling(gr.MeasureString("Wq", m_fontMode));
                        }
                        yPos += size.Height;
                    }

                    string strLegend = ClassLanguageString.GetLanguageString(m_enLanguage, "Legend") + ":";
                    size = Size.Ceiling(gr.MeasureString(strLegend, m_fontMode));
                    gr.DrawString(strLegend, m_fontMode, brush, xPos, yPos, format);
                    yPos += size.Height;

                    string strHome = chHome.ToString() + " ";
                    Size sizeHome = Size.Ceiling(gr.MeasureString(strHome, m_fontMode));
                    string strSelectable = "○  ";
                    Size sizeSelectable = Size.Ceiling(gr.MeasureString(strSelectable, m_fontMode));
                    string strActual = "●  ";
                    Size sizeActual = Size.Ceiling(gr.MeasureString(strActual, m_fontMode));
                    // The legend texts start at the width of the widest of the three symbols, so
                    // all three texts line up.
                    int nLegendOffs = ClassGlobalFunction.max(sizeHome.Width, sizeSelectable.Width);
                    nLegendOffs = ClassGlobalFunction.max(sizeActual.Width, nLegendOffs);

                    strLegend = ClassLanguageString.GetLanguageString(m_enLanguage, "Default setting");
                    printLegend(gr, m_fontMode, brush, m_enLanguage, strHome, strLegend, ref xPos, nLegendOffs, ref yPos);
                    strLegend = ClassLanguageString.GetLanguageString(m_enLanguage, "Actual setting");
                    printLegend(gr, m_fontMode, brush, m_enLanguage, strActual, strLegend, ref xPos, nLegendOffs, ref yPos);
                    strLegend = ClassLanguageString.GetLanguageString(m_enLanguage, "Selectable item");
                    printLegend(gr, m_fontMode, brush, m_enLanguage, strSelectable, strLegend, ref xPos, nLegendOffs, ref yPos);
                    // One more line of the Legend caption's height is added as padding at the
                    // bottom of the frame.
                    yPos += size.Height;

                    // Example: a header top of 100 and yPos of 250 give a frame 150 high.
                    rectHeader.Height = yPos - rectHeader.Y;
                    gr.DrawRectangle(pen, rectHeader);
                }

                // Parameter rows
                if (m_dtab != null) {
                    if (m_nRowIndex < m_dtab.Rows.Count) {
                        // A 20-unit gap separates the rows from the title or header.
                        yPos += 20;
                        for (int nRow = m_nRowIndex; nRow < m_dtab.Rows.Count; nRow++) {
                            Rectangle rectOutLine = new Rectangle();
                            // m_nRowIndex advances on every path that stays in the loop, so it
                            // equals nRow here. A break leaves it at the row that did not fit, and
                            // the next page resumes there.
                            DataRow dr = m_dtab.Rows[m_nRowIndex];
                            xPos = leftMargin;
                            if (!dr.IsNull(ClassPrint3.EnumTabName.Name.ToString())) {
                                // A row that would start at or below the bottom margin waits for
                                // the next page.
                                if (yPos >= ev.MarginBounds.Bottom) {
                                    break;
                                }
                                ClassShowData classShowData = null;
                                GetClassShowData(dr, out classShowData);
                                Size sizeName = Size.Ceiling(gr.MeasureString(classShowData.m_strName, m_printFont));
                                xPos = ev.MarginBounds.Left;
                                float nX2 = 0;

                                // Dispatch by tree level. Every level except ParameterPrfData gets
                                // a value box. ParameterPrfData rows with a non-empty value list
                                // get a list box; the other ParameterPrfData rows get a min/max
                                // box.
                                if (classShowData.M_enTreeLvl != EnumPrintTreeLvl.ParameterPrfData) {
                                    EnumPrnStatus enStatus = printValuePrf(gr, pen, m_nameFont, m_printFont, m_helpFont,
                                        ref xPos, ref yPos, ev.MarginBounds, classShowData, out nX2, out rectOutLine);
                                    // The returned outline is stored for the tree lines with the
                                    // current 0-based page number. A gap of one name height then
                                    // follows the box; printValuePrf has already added the box
                                    // height to yPos.
                                    if (enStatus == EnumPrnStatus.PrintOk) {
                                        m_classTreeLine.AddRectangle(nRow, classShowData.ToString(), m_nPage,
                                            classShowData.M_enTreeLvl, rectOutLine);
                                        yPos += sizeName.Height;
                                        m_nRowIndex++;
                                        continue;
                                    }
                                    // A box that does not fit ends the page, and the row is tried
                                    // again on the next one. The check after the loop sets
                                    // bMorePages back to true because rows remain.
                                    bMorePages = false;
                                    break;
                                }
                                if (classShowData.IsDataList) {
                                    int xPosList = ev.MarginBounds.Left;
                                    EnumPrnStatus enStatus = printList(gr, pen, m_nameFont, m_printFont, m_helpFont,
                                        ref xPosList, ref yPos, ev.MarginBounds, classShowData, out rectOutLine);
                                    if (enStatus == EnumPrnStatus.PageEmpty) {
                                        bMorePages = false;
                                        break;
                                    }
                                    m_classTreeLine.AddRectangle(nRow, classShowData.ToString(), m_nPage,
                                        classShowData.M_enTreeLvl, rectOutLine);
                                    yPos += sizeName.Height;
                                    m_nRowIndex++;
                                    continue;
                                }
                                if (classShowData.M_enTreeLvl == EnumPrintTreeLvl.ParameterPrfData) {
                                    int xPosData = ev.MarginBounds.Left;
                                    EnumPrnStatus enStatus = printPrnData(gr, pen, m_nameFont, m_printFont, m_helpFont,
                                        ref xPosData, ref yPos, ev.MarginBounds, classShowData, out rectOutLine);
                                    if (enStatus == EnumPrnStatus.PageEmpty) {
                                        bMorePages = false;
                                        break;
                                    }
                                    m_classTreeLine.AddRectangle(nRow, classShowData.ToString(), m_nPage,
                                        classShowData.M_enTreeLvl, rectOutLine);
                                    yPos += sizeName.Height;
                                    m_nRowIndex++;
                                    continue;
                                }
                            }
                            m_nRowIndex++;
                        }
                    }
                    // Any remaining row, whether it will be printed or skipped, means another
                    // page.
                    if (m_nRowIndex < m_dtab.Rows.Count) {
                        bMorePages = true;
                    }
                }

                // Page number
                GraphicsUnit pageUnitFooter = gr.PageUnit;
                StringFormat formatPage = new StringFormat();
                Font fontPage = m_printFont;
                Rectangle rectPage = ev.PageBounds;
                formatPage.Alignment = StringAlignment.Center;
                gr.PageUnit = GraphicsUnit.Display;
                // Incremented before drawing, so the first page shows 1, while its boxes were
                // stored with page 0.
                m_nPage++;
                string strPage = m_nPage.ToString();
                // The page number is centered across the full page width, starting at the bottom
                // margin.
                rectPage.Y = ev.MarginBounds.Y + ev.MarginBounds.Height;
                gr.DrawString(strPage, fontPage, brush, rectPage, formatPage);
                gr.PageUnit = pageUnitFooter;

                // Draws the connectors for this page's boxes. xPos is back at the left margin
                // here, and MarginBounds.Top is where lines continued from an earlier page begin.
                m_classTreeLine.SetTreeLine(gr, m_penTreeLine, xPos, ev.MarginBounds.Top);
                // The tree-line log is written once, after the last page.
                if (!bMorePages) {
                    m_classTreeLine.Save();
                }
                ev.HasMorePages = bMorePages;
                // Dispose writes the trace table to its file after every page; the static instance
                // keeps collecting afterwards.
                m_classTraceLine.Dispose();
            }

            /// <summary>
            /// One parameter row converted to strings by GetClassShowData. Fields without a
            /// matching cell stay null or default; m_strName becomes null when the Name cell is not
            /// a string.
            /// </summary>
            private class ClassShowData
            {
                public char m_chMode;
                EnumPrintTreeLvl m_enTreeLvl;
                public string m_strData, m_strDataDef;
                public string[] m_strDataList;
                public string m_strDataMin, m_strDataMax;
                public string m_strUnitName;
                public string m_strName = "";
                public string m_strHelp;
                /// <summary>
                /// int.MinValue marks a missing designator; IsDesignator tests for it.
                /// </summary>
                public int m_nDesignator = int.MinValue;

                /// <summary>
                /// Names the positions in the GetPrmData array: Data 0, DataDef 1, DataList 2, Help
                /// 3.
                /// </summary>
                private enum EnumShowData {
                    Data = 0,
                    DataDef,
                    DataList,
                    Help,
                    LastEntry,
                }

                public EnumPrintTreeLvl M_enTreeLvl {
                    get { return m_enTreeLvl; }
                    set { m_enTreeLvl = value; }
                }
                public bool IsDesignator {
                    get { return (m_nDesignator != int.MinValue) ? true : false; }
                }
                public bool IsChMode {
                    get { return (m_chMode != 0) ? true : false; }
                }
                public bool IsDataList {
                    get { return (m_strDataList != null) && m_strDataList.Length > 0 ? true : false; }
                }

                /// <summary>
                /// Returns data, default, list and help in that order, matching EnumShowData.
                /// </summary>
                public object[] GetPrmData()
                {
                    return (new List<object>() {
                        m_strData, m_strDataDef, m_strDataList, m_strHelp
                    }).ToArray();
                }

                public override string ToString()
                { 
                    return string.Format("{0}", m_strName);
                }
            }
            /// <summary>
            /// Reads each cell by column name and converts it with GetData; a cell of any other
            /// type leaves the field null or default. Data, DataDef, Min and Max must be
            /// StructShowData values and are kept as their ToString text. DataList must be a
            /// StructShowData array.
            /// </summary>
            private static void GetClassShowData(DataRow dr, out ClassShowData classShowData)
            {
                string[] strDataList = null;
                string strHelp = null;

                classShowData = new ClassShowData();

                {
                    GetData(dr[ClassPrint3.EnumTabName.Mode.ToString()], out classShowData.m_chMode);
                    GetData(dr[ClassPrint3.EnumTabName.Name.ToString()], out classShowData.m_strName);

                    // A failed read writes 0 into m_nDesignator through the out parameter.
                    // int.MinValue is restored so that IsDesignator stays false.
                    if (!GetData(dr[ClassPrint3.EnumTabName.Designator.ToString()], out classShowData.m_nDesignator)) {
                        classShowData.m_nDesignator = int.MinValue;
                    }
                    int enTreeLvl = 0;
                    // A level cell that is not an int leaves M_enTreeLvl at the enum's zero value.
                    if (GetData(dr[ClassPrint3.EnumTabName.Ebende.ToString()], out enTreeLvl)) {
                        classShowData.M_enTreeLvl = (EnumPrintTreeLvl)enTreeLvl;
                    }

                    StructShowData data;
                    if (GetData(dr[ClassPrint3.EnumTabName.Data.ToString()], out data)) {
                        classShowData.m_strData = data.ToString();
                    }
                    string strUnitName;
                    if (GetData(dr[ClassPrint3.EnumTabName.UnitName.ToString()], out strUnitName)) {
                        classShowData.m_strUnitName = strUnitName;
                    }
                    if (GetData(dr[ClassPrint3.EnumTabName.Help.ToString()], out strHelp)) {
                        classShowData.m_strHelp = strHelp;
                    } else {
                        strHelp = null;
                    }
                    if (GetData(dr[ClassPrint3.EnumTabName.DataDef.ToString()], out data)) {
                        classShowData.m_strDataDef = data.ToString();
                    }
                    if (GetData(dr[ClassPrint3.EnumTabName.Min.ToString()], out data)) {
                        classShowData.m_strDataMin = data.ToString();
                    }
                    if (GetData(dr[ClassPrint3.EnumTabName.Max.ToString()], out data)) {
                        classShowData.m_strDataMax = data.ToString();
                    }

                    StructShowData[] arrStructShowData = null;
                    if (GetData(dr[ClassPrint3.EnumTabName.DataList.ToString()], out arrStructShowData)) {
                        // An empty array leaves m_strDataList null, so IsDataList is false and the
                        // row takes the min/max layout.
                        if (arrStructShowData.Length > 0) {
                            strDataList = new string[arrStructShowData.Length];
                            for (int n = 0; n < arrStructShowData.Length; n++) {
                                strDataList[n] = arrStructShowData[n].ToString();
                            }
                            classShowData.m_strDataList = strDataList;
                        }
                    }
                }
            }

            /// <summary>
            /// Indent of a box by tree level: level 1 gives 0, level 3 gives 40, level 0 gives -20.
            /// </summary>
            private static int GetNameOffs(EnumPrintTreeLvl enTreeLvl)
            {
                return ((int)enTreeLvl - 1) * 20;
            }

            /// <summary>
            /// determines the longest string of all output strings
            /// </summary>
            private static int getMeasurementMax(Graphics gr, Font font, string strSeparator, string[] strDataList)
            {
                int nRetWidth;
                int nLineWidth;

                // Starts from the separator alone, so a null or all-empty list still yields its
                // width. Each entry is measured with the separator in front: a separator 20 wide
                // and entries measuring 45 and 70 with it return 70.
                SizeF size = gr.MeasureString(strSeparator, font);
                nRetWidth = Convert.ToInt32(size.Width);

                if (strDataList != null) {
                    for (int n = 0; n < strDataList.Length; n++) {
                        if (!string.IsNullOrEmpty(strDataList[n])) {
                            nLineWidth = Convert.ToInt32(gr.MeasureString(strSeparator + strDataList[n], font).Width);
                            if (nRetWidth < nLineWidth) {
                                nRetWidth = nLineWidth;
                            }
                        }
                    }
                }
                return nRetWidth;
            }

            /// <summary>
            /// PageEmpty means the box does not fit below yPos and nothing was drawn. NotFound
            /// comes from printList without a list or printPrnData with one.
            /// </summary>
            private enum EnumPrnStatus {
                NotFound = 0,
                PrintOk,
                PageEmpty
            }
            /// <summary>
            /// Draws the box for a row without a list. The upper band has the name on the left and
            /// mode and designator on the right. The lower band has wrapped help text on the left
            /// and the unit in brackets on the right, all indented by tree level. Everything is
            /// measured first and the fit is checked twice. Drawing happens only when the whole
            /// outline ends above the bottom margin, and yPos then moves down by the outline
            /// height.
            /// </summary>
            private static EnumPrnStatus printValuePrf(
                Graphics gr,
                Pen pen,
                Font nameFont, Font printFont, Font helpFont, 
                ref int xPos, ref int yPos,
                Rectangle rectMargin,
                ClassShowData classShowData,
                out float nX2,
                out Rectangle rectAll
                )
            {
                EnumPrnStatus enRes = EnumPrnStatus.NotFound;
                StringFormat format = new StringFormat();

                nX2 = 0;
                rectAll = new Rectangle();
                ClassPrnNameOffs CNameOffs = new ClassPrnNameOffs(gr, nameFont, classShowData);
                // Quick check: if even one line of the designator sample height does not fit, no
                // layout is attempted.
                if (yPos + CNameOffs.LineHeight >= rectMargin.Bottom) {
                    enRes = EnumPrnStatus.PageEmpty;
                    rectAll = new Rectangle();
                    return enRes;
                }

                string strOut = null;
                Brush brush = Brushes.Black;

                // Slot 0 holds the margin box, 1 the outline and 2 the designator cell on the
                // right. 3 is the name cell, 4 the unit cell under 2 and 5 the help cell under 3.
                ClassRectangle rects = new ClassRectangle(6);
                {
                    rects.m_rectData[0] = rectMargin;

                    // Rect Name with chMode, name and Parameterwert
                    rects.m_rectData[1].X = xPos + CNameOffs.xPosParameter;
                    rects.m_rectData[1].Y = yPos;
                    rects.m_rectData[1].Width = rectMargin.Right - rects.m_rectData[1].X;
                    rects.m_rectData[1].Height = 0;

                    // Parameter container
                    rects.m_rectData[3] = rects.m_rectData[1];
                    // Example: a level-2 row on a margin from 100 to 800 gives an outline at X
                    // 120, 680 wide. The name cell is 410 wide and the designator cell spans 530
                    // to 800.
                    rects.m_rectData[3].Width -= CNameOffs.wPosDesignator;

                    // Designator container
                    rects.m_rectData[2] = rects.m_rectData[3];
                    rects.m_rectData[2].X = rects.m_rectData[3].Right;
                    rects.m_rectData[2].Width = CNameOffs.wPosDesignator;

                    // EditHelp container
                    rects.m_rectData[5] = rects.m_rectData[3];
                    rects.m_rectData[5].Y = rects.m_rectData[3].Bottom;
                }

                // Create container for chMode and Designatorstring
                // set actual width
                string strText = "";
                if (classShowData.IsChMode) {
                    strText += string.Format("{0};", classShowData.m_chMode);
                }
                if (classShowData.IsDesignator) {
                    // Mode and designator read "M; 00042" for mode M and designator 42; either
                    // part is left out when it is not set.
                    strText += string.Format(" {0:00000}", classShowData.m_nDesignator);
                }
                int nRectHeight = 0;
                Size size = Size.Ceiling(gr.MeasureString(strText, nameFont));
                nRectHeight = size.Height;
                /// after creating string, determine actual width
                if (classShowData.m_strName != null) {
                    size = Size.Ceiling(gr.MeasureString(classShowData.m_strName, nameFont));
                    nRectHeight = ClassGlobalFunction.max(size.Height, nRectHeight);
                }
                // The upper band takes the taller of this text and the name.
                rects.m_rectData[3].Height = nRectHeight; // Parameter container
                rects.m_rectData[2].Height = nRectHeight; // Designator container
                rects.m_rectData[5].Y = rects.m_rectData[3].Bottom;


                /// after determining actual width, determine actual height
                if (classShowData.m_strHelp != null) {
                    int nWidth = rects.m_rectData[5].Width; // EditHelp container
                    // Help text wraps to the width of the name cell, so its height grows with the
                    // number of wrapped lines.
                    Size sizeHelp = Size.Ceiling(gr.MeasureString(classShowData.m_strHelp, helpFont, nWidth));
                    rects.m_rectData[5].Height = sizeHelp.Height;
                }
                if (classShowData.m_strUnitName != null) {
                    strOut = classShowData.m_strUnitName;
                    if (!string.IsNullOrEmpty(strOut)) {
                        string strOut2 = "[" + strOut + "]";
                        int nWidth = rects.m_rectData[4].Width; // Unit container
                        Size sizeHelp = Size.Ceiling(gr.MeasureString(cnstrHomeAndSeparator1 + strOut2, helpFont, nWidth));
                        rects.m_rectData[4].Height = sizeHelp.Height;
                        strOut = strOut2;
                    } else {
                        strOut = null;
                    }
                }

                // Both lower cells get the taller of help and unit, and the outline height is the
                // upper band plus this lower band.
                int nCnt = ClassGlobalFunction.max(rects.m_rectData[5].Height, rects.m_rectData[4].Height);
                rects.m_rectData[5].Height = nCnt;
                rects.m_rectData[4].Height = nCnt;
                nRectHeight += nCnt;

                // The unit cell is rebuilt from the designator cell here, after its height has
                // been taken above.
                rects.m_rectData[4] = rects.m_rectData[2];  // unit container from designator container either modify
                rects.m_rectData[4].Y = rects.m_rectData[2].Bottom;
                rects.m_rectData[4].Height = rects.m_rectData[5].Height;
                rects.m_rectData[1].Height = nRectHeight;   // finally set height of all container to outline

                string strLineInfo = string.Format(
                    "--- printValuePrf \"{0}\" ---\r\n",
                    classShowData.m_strName);
                rects.Save(strLineInfo);

                // Second check with the full height. PageEmpty here also means nothing was drawn.
                if (rects.m_rectData[1].Bottom > rectMargin.Bottom)
                {
                    return EnumPrnStatus.PageEmpty;
                }

                // Write Designator and chMode string
                SizeF sizeF = gr.MeasureString(strText, printFont);
                int nWidthText = Convert.ToInt32(sizeF.Width);
                // Drawn right-aligned against the margin, which is also the right edge of the
                // designator cell.
                DrawString(gr, printFont, strText, rectMargin.Right - nWidthText, yPos, format);

                // Parametername
                nX2 = xPos + CNameOffs.xPosParameter;
                if (classShowData.m_strName != null)
                {
                    DrawString(gr, nameFont, classShowData.m_strName, 
                            rects.m_rectData[3].X, rects.m_rectData[3].Y, format);
                }                
                
                // Help string
                if (classShowData.m_strHelp != null)
                {
                    gr.DrawString(classShowData.m_strHelp, helpFont, brush, rects.m_rectData[5], format);
                }            
                if (strOut != null) {
                    // The unit text is indented by the printed width of the home sign and
                    // separator.
                    int size2Offs1 = Convert.ToInt32(gr.MeasureString(cnstrHomeAndSeparator1, printFont).Width);
                    gr.DrawString(strOut, printFont, brush,
                        rects.m_rectData[4].Left + size2Offs1,
                        rects.m_rectData[4].Top, format);
                }

                // Draw all Rectangles
                gr.DrawRectangle(pen, rects.m_rectData[2]);
                gr.DrawRectangle(pen, rects.m_rectData[3]);
                gr.DrawRectangle(pen, rects.m_rectData[4]);
                gr.DrawRectangle(pen, rects.m_rectData[5]);
                gr.DrawRectangle(pen, rects.m_rectData[1]);

                // The outline is handed back through rectAll and later stored for the tree lines.
                yPos += rects.m_rectData[1].Height;
                rectAll = rects.m_rectData[1];
                enRes = EnumPrnStatus.PrintOk;

                return enRes;
            }

            /// <summary>
            /// Draws the box for a row with a value list. The upper band has name and
            /// mode/designator. The lower band has the list on the right, one entry per line, and
            /// wrapped help on the left. An entry equal to m_strData gets the filled marker, and
            /// one equal to m_strDataDef gets the home sign before it.
            /// </summary>
            private static EnumPrnStatus printList(
                Graphics gr,
                Pen pen, 
                Font nameFont, Font printFont, Font helpFont,
                ref int xPos, ref int yPos,
                Rectangle rectMargin,
                ClassShowData classShowData,
                out Rectangle rectOutLine)
            {
                EnumPrnStatus enRes = EnumPrnStatus.NotFound;

                ClassPrnNameOffs CNameOffs = new ClassPrnNameOffs(gr, printFont, classShowData);
                // xPos is shifted by the level indent. The caller passes a fresh variable each
                // time, so the shift does not build up.
                xPos += CNameOffs.xPosParameter;

                rectOutLine = new Rectangle();
                if (classShowData.m_strDataList != null) {
                    Rectangle[] rectAll = new Rectangle[6];
                    string strOut = "";
                    StringFormat format = new StringFormat();

                    // Thirty W characters give one line's height in the name font; the width is
                    // replaced below.
                    Size size = Size.Ceiling(gr.MeasureString(new string('W', 30), nameFont));
                    int nWidth = rectMargin.Right - xPos;
                    size.Width = Convert.ToInt32(
                        ClassGlobalFunction.max<float>(
                        Convert.ToSingle(nWidth) / 3.0f + 80.0f, //fixed width
                        getMeasurementMax(gr, printFont, chHome + cnstrSeparator1, classShowData.m_strDataList)
                        ));

                    // The right column is the wider of a third of the box plus 80 and the widest
                    // list entry with home sign and marker; the name cell gets the rest. A box 600
                    // wide with a widest entry of 150 gives 280 and 320.
                    int nParaWidth = nWidth - size.Width;

                    Size sizeParam = new Size(nParaWidth, size.Height);
                    int nWidthDef = sizeParam.Width;

                    int nWidth1Offs1 = nWidthDef + 20;  // Standardwert .'⌂'
                    int nEditHelp, nNameHeight;

                    nEditHelp = string.IsNullOrEmpty(classShowData.m_strHelp) ? 0 : 1;
                    bool bEditHelp = nEditHelp != 0;

                    bool bName = classShowData.m_strName != null ? true : false;

                    int nXPos = xPos;
                    int nYPos = yPos;

                    for (int i = 0; i < rectAll.Length; i++) {
                        rectAll[i] = new Rectangle();
                    }
                    rectAll[0] = rectMargin;
                    rectAll[1] = new Rectangle(nXPos, nYPos, nWidth, sizeParam.Height);
                    // ParameterContainer
                    rectAll[3] = new Rectangle(rectAll[1].Left, rectAll[1].Top, sizeParam.Width, sizeParam.Height);
                    // DesignatorContainer
                    rectAll[2] = new Rectangle(rectAll[3].Right, rectAll[1].Top, size.Width, sizeParam.Height);
                    // Standard, factoryvalue Container
                    rectAll[4] = rectAll[2];
                    rectAll[4].Y += rectAll[2].Height;
                    // Help
                    rectAll[5] = rectAll[3];

                    int nWidthN = 0;
                    /// determine height of listbox
                    if (bName)
                    {
                        SizeF sizeNew = gr.MeasureString(classShowData.m_strName, nameFont);
                        nNameHeight = Convert.ToInt32(sizeNew.Height);
                        rectAll[3].Height = ClassGlobalFunction.max(nNameHeight, rectAll[2].Height);
                    }
                    // For height only: the designator is measured with its number even when none
                    // is set.
                    strOut = string.Format("{0}; {1:00000}",    // Designator
                        classShowData.m_chMode, classShowData.m_nDesignator);
                    rectAll[2].Height = Convert.ToInt32(gr.MeasureString(strOut, printFont).Height);

                    // Both upper cells get the same height so the band lines up.
                    rectAll[3].Height = ClassGlobalFunction.max(rectAll[3].Height, rectAll[2].Height);  // white space
                    rectAll[2].Height = rectAll[3].Height;  // Designator.Height = Name.Height

                    rectAll[4].Y = rectAll[2].Bottom;
                    rectAll[4].Height = 0;
                    if (classShowData.m_strDataList != null)
                    {
                        // One line per list entry: three entries of height 16 give 48.
                        for (int j = 0; j < classShowData.m_strDataList.Length; j++) {
                            strOut = cnstrSeparator1 + classShowData.m_strDataList[j];
                            Size size1 = Size.Ceiling(gr.MeasureString(strOut, printFont));
                            rectAll[4].Height += size1.Height;
                        }
                    }
                    /// determine height of "standard container" and "help container"
                    if (bEditHelp) {
                        strOut = classShowData.m_strHelp;
                        nWidthN = rectAll[3].Width;
                        Size sizeNew = Size.Ceiling(gr.MeasureString(strOut, helpFont, nWidthN, format));
                        rectAll[5].Width = nWidthN;
                        rectAll[5].Height = sizeNew.Height;
                    }
                    // nWidthN holds a height here: the taller of help and list, shared by both
                    // lower cells.
                    nWidthN = ClassGlobalFunction.max(rectAll[5].Height, rectAll[4].Height);
                    rectAll[1].Height = nWidthN + rectAll[3].Height;
                    rectAll[5].Y = rectAll[3].Bottom;
                    rectAll[5].Height = nWidthN;
                    rectAll[4].Height = nWidthN;


                    // List entries start right after the home sign, whose width is added to
                    // nWidthDef, where the sign itself is drawn.
                    nWidth1Offs1 = nWidthDef + Convert.ToInt32(gr.MeasureString(chHome.ToString(), printFont).Width);

                    // Trace rectangles
                    var classRectangle = new ClassRectangle(rectAll);
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine("--- printList ---");
                    stringBuilder.AppendFormat("nWidth: {0:#.##}\r\n", nWidth);
                    string strLineInfo = stringBuilder.ToString();
                    classRectangle.Save(strLineInfo);

                    // Nothing is drawn unless the whole outline ends above the bottom margin.
                    if (rectAll[1].Bottom > rectMargin.Bottom)
                    {
                        return EnumPrnStatus.PageEmpty;
                    }
                    // Parametername
                    StringFormat format2 = new StringFormat();
                    if (classShowData.m_strName != null)
                    {
                        DrawString(gr, nameFont, classShowData.m_strName,
                            rectAll[3].Left, rectAll[3].Top, format2);
                    }
                    // ParameterContainer
                    strOut = string.Format(classShowData.IsDesignator ? "{0}; {1:00000}" : "{0};", // Designator
                        classShowData.m_chMode, classShowData.m_nDesignator);
                    Size size2 = Size.Ceiling(gr.MeasureString(strOut, printFont));
                    DrawString(gr, printFont, strOut,
                        rectAll[2].Right - size2.Width, rectAll[2].Top, format);

                    /// Standard, factoryvalue & List of strings
                    if (classShowData.m_strDataList != null) {
                        int nYPos2 = rectAll[4].Top;
                        for (int n = 0; n < classShowData.m_strDataList.Length; n++) {
                            strOut = cnstrSeparator1;
                            // string.CompareTo with a null argument returns a positive number, so
                            // a null m_strDataDef or m_strData never marks an entry.
                            if (classShowData.m_strDataList[n].CompareTo(classShowData.m_strDataDef) == 0) {
                                DrawString(gr, printFont, chHome.ToString(),
                                    xPos + nWidthDef, nYPos2, format);
                            }
                            if (classShowData.m_strDataList[n].CompareTo(classShowData.m_strData) == 0) {
                                strOut = cnstrSeparator2;
                            }
                            strOut += classShowData.m_strDataList[n];
                            Size size3 = Size.Ceiling(gr.MeasureString(strOut, printFont));
                            DrawString(gr, printFont, strOut, xPos + nWidth1Offs1, nYPos2, format);

                            nYPos2 += size3.Height;
                        }
                    }
                    if (bEditHelp) {
                        strOut = classShowData.m_strHelp;
                        Brush brush2 = Brushes.Black;
                        gr.DrawString(classShowData.m_strHelp, helpFont, brush2, rectAll[5], format);
                    }
                    yPos += rectAll[1].Height;

                    // The six rectangles are added to the shared trace table.
                    m_classTraceLine.SetData(rectAll, "PrintData");

                    // The designator cell gets no frame of its own; the outline covers its outer
                    // edges.
                    gr.DrawRectangle(pen, rectAll[3]);
                    gr.DrawRectangle(pen, rectAll[4]);
                    gr.DrawRectangle(pen, rectAll[5]);
                    gr.DrawRectangle(pen, rectAll[1]);
                    rectOutLine = rectAll[1];
                    enRes = EnumPrnStatus.PrintOk;
                }
 
                return enRes;
            }

            /// <summary>
            /// Draws the box for a row without a list, laid out like printList. The right column
            /// shows the home sign and then the default with its range, as "5 (0...10)" for default
            /// 5, min 0 and max 10. The line below shows the filled marker and the current value. A
            /// missing min or max prints as empty.
            /// </summary>
            private static EnumPrnStatus printPrnData(
                    Graphics gr,
                    Pen pen, 
                    Font nameFont, Font printFont, Font helpFont, 
                    ref int xPos, ref int yPos,
                    Rectangle rectMargin,
                    ClassShowData classShowData,
                    out Rectangle rectOutLine
                    )
            {
                EnumPrnStatus enRes = EnumPrnStatus.NotFound;
                
                ClassPrnNameOffs CNameOffs = new ClassPrnNameOffs(gr, printFont, classShowData);
                xPos += CNameOffs.xPosParameter;

                rectOutLine = new Rectangle();
                // Rows with a list belong to printList; for them this returns NotFound and draws
                // nothing.
                if (classShowData.m_strDataList == null) {

                    Rectangle[] rectAll = new Rectangle[6];
                    string strOut = "";
                    StringFormat format = new StringFormat();

                    Size size = Size.Ceiling(gr.MeasureString(new string('W', 30), nameFont));
                    int nWidth = rectMargin.Right - xPos;
                    size.Width = Convert.ToInt32(
                        ClassGlobalFunction.max<float>(
                        Convert.ToSingle(nWidth) / 3.0f + 80.0f, //fixed width
                        getMeasurementMax(gr, printFont, chHome + cnstrSeparator1, classShowData.m_strDataList)
                        ));

                    int nParaWidth = nWidth - size.Width;

                    Size sizeParam = new Size(nParaWidth, size.Height);
                    int nWidthDef = sizeParam.Width;

                    int nNameHeight;
                    int nEditHelp = string.IsNullOrEmpty(classShowData.m_strHelp) ? 0 : 1;
                    bool bEditHelp = nEditHelp != 0;

                    bool bName = classShowData.m_strName != null ? true : false;

                    int nXPos = xPos;
                    int nYPos = yPos;

                    for (int i = 0; i < rectAll.Length; i++) {
                        rectAll[i] = new Rectangle();
                    }
                    rectAll[0] = rectMargin;
                    rectAll[1] = new Rectangle(nXPos, nYPos, nWidth, sizeParam.Height);
                    // ParameterContainer
                    rectAll[3] = new Rectangle(rectAll[1].Left, rectAll[1].Top, sizeParam.Width, sizeParam.Height);
                    // DesignatorContainer
                    rectAll[2] = new Rectangle(rectAll[3].Right, rectAll[1].Top, size.Width, sizeParam.Height);
                    // Standard, factoryvalue Container
                    rectAll[4] = rectAll[2];
                    rectAll[4].Y += rectAll[2].Height;
                    // Help
                    rectAll[5] = rectAll[3];

                    // Two entries, so the value cell is always measured as two text lines tall.
                    string[] strlists = new string[] { "", ""};
                    if (classShowData.m_strDataMin != null)
                    {
                        strlists[0] = classShowData.m_strDataMin;
                    }
                    if (classShowData.m_strDataMax != null)
                    {
                        strlists[1] = classShowData.m_strDataMax;
                    }


                    int nWidthN = 0;
                    /// determine height of listbox
                    if (bName)
                    {
                        SizeF sizeNew = gr.MeasureString(classShowData.m_strName, nameFont);
                        nNameHeight = Convert.ToInt32(sizeNew.Height);
                        rectAll[3].Height = ClassGlobalFunction.max(nNameHeight, rectAll[2].Height);
                    }
                    strOut = string.Format("{0}; {1:00000}",    // Designator
                        classShowData.m_chMode, classShowData.m_nDesignator);
                    rectAll[4].Height = Convert.ToInt32(gr.MeasureString(strOut, printFont).Height);

                    rectAll[3].Height = ClassGlobalFunction.max(rectAll[3].Height, rectAll[2].Height);  // white space
                    rectAll[2].Height = rectAll[3].Height;  // Designator.Height = Name.Height

                    rectAll[4].Y = rectAll[2].Bottom;
                    rectAll[4].Height = 0;
                    for (int j = 0; j < strlists.Length; j++) {
                        strOut = cnstrSeparator1 + strlists[j];
                        Size size1 = Size.Ceiling(gr.MeasureString(strOut, printFont));
                        rectAll[4].Height += size1.Height;
                    }
                    /// determine height of "standard container" and "help container"
                    if (bEditHelp) {
                        strOut = classShowData.m_strHelp;
                        nWidthN = rectAll[3].Width;
                        Size sizeNew = Size.Ceiling(gr.MeasureString(strOut, helpFont, nWidthN, format));
                        rectAll[5].Width = nWidthN;
                        rectAll[5].Height = sizeNew.Height;
                    }
                    nWidthN = ClassGlobalFunction.max(rectAll[5].Height, rectAll[4].Height);
                    rectAll[1].Height = nWidthN + rectAll[3].Height;
                    rectAll[5].Y = rectAll[3].Bottom;
                    rectAll[5].Height = nWidthN;
                    rectAll[4].Height = nWidthN;

                    // Trace rectangles
                    var classRectangle = new ClassRectangle(rectAll);
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine("--- printList ---");
                    stringBuilder.AppendFormat("nWidth: {0:#.##}\r\n", nWidth);
                    string strLineInfo = stringBuilder.ToString();
                    classRectangle.Save(strLineInfo);

                    if (rectAll[1].Bottom > rectMargin.Bottom)
                    {
                        return EnumPrnStatus.PageEmpty;
                    }
                    // Parametername
                    if (classShowData.m_strName != null)
                    {
                        DrawString(gr, nameFont, classShowData.m_strName,
                            rectAll[3].Left, rectAll[3].Top, format);
                    }
                    // ParameterContainer
                    strOut = string.Format(classShowData.IsDesignator ? "{0}; {1:00000}" : "{0};", // Designator
                        classShowData.m_chMode, classShowData.m_nDesignator);
                    Size size2 = Size.Ceiling(gr.MeasureString(strOut, printFont));

                    DrawString(gr, printFont, strOut,
                        rectAll[2].Right - size2.Width, rectAll[2].Top, format);

                    /// Standard, factoryvalue & List of strings
                    for(int i = 0; i < strlists.Length; i++) {
                        int nYPos2 = rectAll[4].Top;
                        Size sizeMode = Size.Ceiling(gr.MeasureString(chHome.ToString(), printFont));
                        Size sizeData = Size.Ceiling(gr.MeasureString(cnstrSeparator2, printFont));
                        // The home sign sits at nWidthDef, and the default text follows after the
                        // widths of home sign and marker. The current value is one line lower,
                        // behind the filled marker placed after the home sign's width.
                        int nOffset = sizeMode.Width + sizeData.Width;
                        strOut = chHome.ToString();
                        DrawString(gr, printFont, strOut,
                            xPos + nWidthDef, nYPos2, format);

                        // defaultvalue
                        strOut = string.Format("{0} ({1}...{2})",
                            classShowData.m_strDataDef, strlists[0], strlists[1]);

                        DrawString(gr, printFont, strOut,
                            xPos + nWidthDef + nOffset, nYPos2, format);

                        nYPos2 += Convert.ToInt32(gr.MeasureString(strOut, printFont).Height);

                        strOut = cnstrSeparator2;
                        DrawString(gr, printFont, cnstrSeparator2, 
                            xPos +nWidthDef + sizeMode.Width, nYPos2, format);

                        strOut = string.Format("{0}",
                            classShowData.m_strData);
                        DrawString(gr, printFont, strOut,
                            xPos + nWidthDef + nOffset, nYPos2, format);
                    }
                    if (bEditHelp) {
                        strOut = classShowData.m_strHelp;
                        Brush brush = Brushes.Black;
                        gr.DrawString(classShowData.m_strHelp, helpFont, brush, rectAll[5], format);
                    }
                    yPos += rectAll[1].Height;

                    m_classTraceLine.SetData(rectAll, "PrintData");

                    gr.DrawRectangle(pen, rectAll[3]);
                    gr.DrawRectangle(pen, rectAll[4]);
                    gr.DrawRectangle(pen, rectAll[5]);
                    gr.DrawRectangle(pen, rectAll[1]);
                    rectOutLine = rectAll[1];
                    enRes = EnumPrnStatus.PrintOk;
                }
 
                return enRes;
            }

            /// <summary>
            /// Prepends a rotation of nWinkel degrees to gr's transform, which stays in effect for
            /// later drawing on gr. It then draws only the angle and position label in m_printFont.
            /// </summary>
            private void DrawString(Graphics gr, string strText, 
                float xPos, float yPos, float nWinkel = 0.0f)
            {
                strText = "";
                string strLine = String.Format("W:{0};X:{1};Y:{2};", nWinkel, xPos, yPos);

                gr.RotateTransform(nWinkel, System.Drawing.Drawing2D.MatrixOrder.Prepend);
                gr.DrawString(strText + strLine, m_printFont,
                    Brushes.Black, xPos, yPos);
            }
            /// <summary>
            /// Point overload that forwards to the coordinate version.
            /// </summary>
            private static void DrawString(Graphics gr, Font printFont, string strText,
                PointF ptrF, StringFormat format)
            {
                DrawString(gr, printFont, strText, ptrF.X, ptrF.Y, format);
            }
            private static void DrawString(Graphics gr, Font printFont, string strText, 
                float xPos, float yPos, StringFormat format)
            {
                gr.DrawString(strText, printFont,
                    Brushes.Black, xPos, yPos, format);
            }

            /// <summary>
            /// Draws the cnHeader captions in vertical text from leftMargin, 50 units apart.
            /// MeasureString without the vertical format returns the horizontal size, so the width
            /// becomes the printed height and the height the column thickness. The result is the
            /// right edge of the last caption and the height of the longest one; eight captions
            /// give leftMargin + 350 + one line height.
            /// </summary>
            private static SizeF printTabHeader(Graphics gr, Font printFont,
                float leftMargin, float yPos)
            {
                float xPos = 0;
                StringFormat format = new StringFormat();

                format.FormatFlags = StringFormatFlags.DirectionVertical;
                xPos = leftMargin;
                SizeF retSize = new SizeF();
                for (int i = 0; i < cnHeader.Length; i++)
                {
                    SizeF size = gr.MeasureString(cnHeader[i], printFont);
                    DrawString(gr, printFont, cnHeader[i],
                        xPos + 50 * i, yPos, 
                        format);
                    retSize.Width = xPos + 50 * i + size.Height;
                    if (retSize.Height < size.Width)
                    {
                        retSize.Height = size.Width;
                    }
                }
                return retSize;
            }



            /// <summary>
            /// One instance per printout, filled by pd_BeginPrint and by every page.
            /// </summary>
            ClassTreeLine m_classTreeLine = new ClassTreeLine();

            /// <summary>
            /// Collects rectangles and points as rows of a DataTable and writes them, separated by
            /// semicolons, to a file whenever Dispose is called.
            /// </summary>
            private class ClassTraceLine : IDisposable
            {
                private enum EnumDataType { 
                    RectF, RectFArray, LineF, LineFArray
                };

                const string cnstrTabCounter = "Counter";
                const string cnstrTabType = "Typ";
                const string cnstrTabRect = "Rect";
                const string cnstrTabInfo = "Info";

                /// <summary>
                /// Advances once per single entry or per rectangle array, so the rows of one array
                /// share a number and differ in the second part.
                /// </summary>
                int m_nCounter;
                DataTable m_dtRectangle = new DataTable("TraceInfo");
                public ClassTraceLine()
                {
                    m_dtRectangle.Columns.Add(cnstrTabCounter, typeof(string));
                    m_dtRectangle.Columns.Add(cnstrTabType, typeof(EnumDataType));
                    m_dtRectangle.Columns.Add(cnstrTabRect, typeof(string));
                    m_dtRectangle.Columns.Add(cnstrTabInfo, typeof(string));
                }

                /// <summary>
                /// Writes the column names and then every row, each value followed by a semicolon,
                /// overwriting the file. The table is kept, so the next call writes it again with
                /// any new rows.
                /// </summary>
                public void Dispose()
                {
                    var stringBuilder = new StringBuilder();
                    for (int nCol = 0; nCol < m_dtRectangle.Columns.Count; nCol++) {
                        stringBuilder.AppendFormat("{0};",
                            m_dtRectangle.Columns[nCol].ColumnName);
                    }
                    stringBuilder.AppendLine();
                    for (int nRow = 0; nRow < m_dtRectangle.Rows.Count; nRow++) {
                        for (int nCol = 0; nCol < m_dtRectangle.Columns.Count; nCol++) {
                            stringBuilder.AppendFormat("{0};",
                                m_dtRectangle.Rows[nRow][nCol]);
                        }
                        stringBuilder.AppendLine();
                    }

                    File.WriteAllText(mdiMPI.GetMPIWorkPath() + "TabPrnData_Rect.txt",
                        stringBuilder.ToString(), Encoding.Default);
                }
                public void SetData(Rectangle rectF, string strInfo)
                {
                    DataRow dr = m_dtRectangle.Rows.Add();
                    dr[cnstrTabCounter] = (m_nCounter++).ToString();
                    dr[cnstrTabType] = EnumDataType.RectF;
                    dr[cnstrTabRect] = rectF.ToString();
                    dr[cnstrTabInfo] = strInfo;
                }

                public void SetData(Rectangle[] rectF, string strInfo)
                {
                    for (int i = 0; i < rectF.Length; i++) {
                        DataRow dr = m_dtRectangle.Rows.Add();
                        // Counter 3 and element 2 give "003.002".
                        dr[cnstrTabCounter] = string.Format("{0:000}.{1:000}", 
                            m_nCounter, i);
                        dr[cnstrTabType] = EnumDataType.RectFArray;
                        dr[cnstrTabRect] = rectF[i].ToString();
                        dr[cnstrTabInfo] = string.Format("[{0}] {1}", i, strInfo);
                    }
                    m_nCounter++;
                }
                public void SetData(Point ptF, string strInfo)
                {
                    DataRow dr = m_dtRectangle.Rows.Add();
                    dr[cnstrTabCounter] = (m_nCounter++).ToString();
                    dr[cnstrTabType] = EnumDataType.LineF;
                    dr[cnstrTabRect] = ptF.ToString();
                    dr[cnstrTabInfo] = strInfo;
                }

                public void SetData(Point[] ptF, string strInfo)
                {
                    for (int i = 0; i < ptF.Length; i++) {
                        DataRow dr = m_dtRectangle.Rows.Add();
                        dr[cnstrTabCounter] = string.Format("{0:000}.{1:000}",
                            m_nCounter, i);
                        dr[cnstrTabType] = EnumDataType.LineFArray;
                        dr[cnstrTabRect] = ptF[i].ToString();
                        dr[cnstrTabInfo] = string.Format("[{0}] {1}", i, strInfo);
                    }
                }
 
            }

            /// <summary>
            /// Horizontal measures for a row box. xPosParameter is the indent of its tree level,
            /// wPosDesignator the fixed 270 width of the designator cell, and LineHeight the height
            /// of a short sample in the given font.
            /// </summary>
            class ClassPrnNameOffs
            {
                public ClassPrnNameOffs(Graphics gr, Font printFont, ClassShowData classShowData)
                {
                    // A sample of digits and descending letters gives the full height of one line.
                    m_sizeDesignator = Size.Ceiling(gr.MeasureString("888yy", printFont));
                    m_classShowData = classShowData;
                }
                public int xPos0
                {
                    get { return 0; }
                }
                public int xPos1
                {
                    get { return 0; }
                }
                public int xPos2
                {
                    get { return 0; }
                }
                public int xPosParameter
                {
                    get { return xPos2 + GetNameOffs(m_classShowData.M_enTreeLvl); }
                }
                public int wPosDesignator
                {
                    get { return 270; }
                }
                public int LineHeight
                {
                    get { return m_sizeDesignator.Height; }
                }

                Size m_sizeDesignator = new Size();
                ClassShowData m_classShowData = new ClassShowData();

            }


            /// <summary>
            /// Holds two views of the rows: the lookup from BeginPrint, keyed by row index, with
            /// every named row, and the list of boxes actually printed with their page and outline.
            /// SetTreeLine draws connectors from the list, and Save writes the drawing log and the
            /// list to a file.
            /// </summary>
            private class ClassTreeLine
            {
                /// <summary>
                /// Static, so the first Save in the process overwrites the file and later saves
                /// append to it.
                /// </summary>
                static bool m_bData;
                const int cnLineOffs3 = 10;
                readonly string cnstrFilename = mdiMPI.GetMPIWorkPath() + "StructRectangleData.txt";
                /// <summary>
                /// X offsets of the vertical line for each nesting depth. 10, 30 and 50 sit halfway
                /// into the 20-unit indents from GetNameOffs.
                /// </summary>
                readonly int[] cnLineXOffs = new int[] { 10, 30, 50, 70 };

                public ClassTreeLine()
                {
                }
                List<StructRectangleData> m_listStructRectangleData = new List<StructRectangleData>();
                StringBuilder m_sBuilder = new StringBuilder();
                public struct StructRectangleData {
                    public int m_nRow;
                    public string m_strName;
                    public int m_nPage;
                    public EnumPrintTreeLvl m_enTreeLvl;
                    public Rectangle m_rectOutLine;

                    public StructRectangleData(int nRow, string strName, int nPage,
                                EnumPrintTreeLvl enTreeLvl, Rectangle rectOutLine)
                    {
                        // Assigning a default value to this first satisfies the struct rule for
                        // assigning every field in the constructor.
                        this = new StructRectangleData();
                        m_nRow = nRow;
                        m_strName = strName;
                        m_nPage = nPage;
                        m_enTreeLvl = enTreeLvl;
                        m_rectOutLine = rectOutLine;
                    }
                    public override string ToString()
                    {
                        return string.Format(
                            "{0}; {1}; {2}; \"{3}\"; {4};",
                            m_nPage, (int)m_enTreeLvl, m_enTreeLvl,
                            m_strName, m_rectOutLine
                            );
                    }
                }
                public bool Save()
                {
                    return Save(cnstrFilename);
                }

                private bool Save(string strFilename)
                {
                    bool bRes = false;
                    try
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        {
                            stringBuilder.AppendLine(m_sBuilder.ToString());
                            for (int i = 0; i < m_listStructRectangleData.Count; i++) {
                                stringBuilder.AppendFormat("{0}. {1}\r\n",
                                    i, m_listStructRectangleData[i]);
                            }
                        }
                        if (!m_bData) {
                            m_bData = true;
                            File.WriteAllText(strFilename,
                                stringBuilder.ToString(), Encoding.Default);
                            bRes = true;
                        } else {
                            File.AppendAllText(strFilename, "\r\n" + stringBuilder.ToString(), Encoding.Default);
                            bRes = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Write errors are logged, and Save then returns false.
                        ClassLogFile.TraceException("ClassPrinting.ClassPrintObject.ClassTreeLine().Save()", ex);
                    }
                    return bRes;
                }
                Dictionary<int, StructRectangleData> m_dicStructRectangleData = new
                    Dictionary<int, StructRectangleData>();
                public void Add(StructRectangleData[] arrStructRectangleData)
                {
                    for (int i = 0; i < arrStructRectangleData.Length; i++) {
                        // A later entry for the same row replaces the earlier one.
                        m_dicStructRectangleData[arrStructRectangleData[i].m_nRow] =
                            arrStructRectangleData[i];
                    }
                    return;
                }

                public void AddRectangle(int nRow, string strName, int nPage, EnumPrintTreeLvl enTreeLvl, Rectangle rectOutLine)
                {
                    var structRectangleData =
                        new StructRectangleData(nRow, strName, nPage, enTreeLvl, rectOutLine);
                    m_listStructRectangleData.Add(structRectangleData);
                }

                public void SetTreeLine(Graphics gr, Pen[] penLine, int xPos, int yPos)
                {
                    // Walks back from the last printed box through all boxes of the same page and
                    // stops at the first one from an earlier page, so each box is connected once,
                    // on its own page.
                    int nIndex = m_listStructRectangleData.Count - 1;
                    if (nIndex >= 0 && nIndex < m_listStructRectangleData.Count) {
                        int nPage = m_listStructRectangleData[nIndex].m_nPage;
                        for (int i = nIndex; i >= 0; i--) {
                            if(i >= 0 && i < m_listStructRectangleData.Count)
                            {
                                if (nPage != m_listStructRectangleData[i].m_nPage) {
                                    break;
                                }
                                SetTreeLine(gr, penLine, xPos, yPos, i);
                            }
                        }
                    }
                }

                private void SetTreeLine(Graphics gr, Pen[] penLine, int xPos, int yPos, int nIndex)
                {
                    if (nIndex >= 0 && nIndex < m_listStructRectangleData.Count) {
                        int nPage = m_listStructRectangleData[nIndex].m_nPage;

                        StringBuilder stringBuilder0 = new StringBuilder();
                        stringBuilder0.AppendFormat("Page: {0}\r\n", nPage);

                        // Half the pen width, rounded. For the width-1 pens, Convert.ToInt32(0.5)
                        // rounds to even and gives 0.
                        int nOffsStart = Convert.ToInt32(penLine[0].Width / 2);
                        int nIndexOfLine = (int)m_listStructRectangleData[nIndex].m_enTreeLvl - 1;
                        // The first box in the list and level-0 boxes get no connector.
                        if (nIndex > 0 && nIndexOfLine >= 0) {

                            int nIndexPrev = nIndex - 1;
                            int nIndexNext = nIndex + 1 < m_listStructRectangleData.Count ? 
                                nIndex + 1 : -1;

                            int nOffsXActual = 0;
                            // Level L draws L-1 vertical lines, at most four: level 3 draws them
                            // at xPos + 10 and xPos + 30.
                            int n = ClassGlobalFunction.min(cnLineXOffs.Length, nIndexOfLine);
                            int nOffsXAct = 0;
                            Pen pen = penLine[0];

                            stringBuilder0.AppendFormat("Name: {0}\r\n",
                                m_listStructRectangleData[nIndex].m_strName);

                            for (int i = 0; i < n; i++) {
                                nOffsXActual = xPos + cnLineXOffs[i];
                                nOffsXAct = nOffsXActual;
                                if (i < penLine.Length) {
                                    pen = penLine[i];
                                    nOffsStart = Convert.ToInt32(pen.Width / 2);
                                }

                                // Each vertical line runs from the bottom of the previous box to
                                // this box's bottom. If the previous box was on an earlier page,
                                // it starts at the top margin instead.
                                int nYTop = m_listStructRectangleData[nIndexPrev].m_rectOutLine.Bottom;
                                int nYBottom = m_listStructRectangleData[nIndex].m_rectOutLine.Bottom;
                                if (m_listStructRectangleData[nIndexPrev].m_nPage <
                                    m_listStructRectangleData[nIndex].m_nPage) 
                                {
                                    nYTop = yPos;
                                }
                                int nOffsY = m_listStructRectangleData[nIndex].m_rectOutLine.Top + 
                                    cnLineOffs3;

                                // If the next printed box has a lower level, only the innermost
                                // line ends at this box's first line (top + 10). With no printed
                                // box after this one, the lookup row after it decides: a lower
                                // level or a missing row ends every line at top + 10, an equal or
                                // higher level lets them run on. No line is drawn when its top is
                                // not above its bottom.
                                if (nIndexNext > 0) { 
                                    if((int)m_listStructRectangleData[nIndexNext].m_enTreeLvl < 
                                        (int)m_listStructRectangleData[nIndex].m_enTreeLvl && 
                                        i + 1 == n)
                                    {
                                        nYBottom = nOffsY;
                                    }
                                } else if(m_dicStructRectangleData.Count > 0) {
                                    int nIndexNext2 = m_listStructRectangleData[nIndex].m_nRow + 1;
                                    if (m_dicStructRectangleData.ContainsKey(nIndexNext2)) {
                                        StructRectangleData structRectangleData =
                                            m_dicStructRectangleData[nIndexNext2];
                                        if ((int)structRectangleData.m_enTreeLvl <
                                            (int)m_listStructRectangleData[nIndex].m_enTreeLvl) {
                                            nYBottom = nOffsY;
                                        }
                                    }
                                    else {
                                        nYBottom = nOffsY;
                                    }
                                } else {
                                    nYBottom = nOffsY;
                                }

                                if (nYTop < nYBottom) {
                                    gr.DrawLine(pen, nOffsXActual,
                                        nYTop, nOffsXActual, nYBottom);
                                    stringBuilder0.AppendFormat("Vert.Line: {0}.{1}  to {2}.{3}\r\n",
                                        nOffsXActual, nYTop, nOffsXActual, nYBottom);
                                }
                            }

                            // From level 2 on, a horizontal stub joins the innermost vertical line
                            // to the box's left edge at top + 10; for level 3 it runs from xPos +
                            // 30 to xPos + 40.
                            if (nIndexOfLine > 0) {
                                int nY = m_listStructRectangleData[nIndex].m_rectOutLine.Top +
                                    cnLineOffs3 - nOffsStart;
                                int nX1 = nOffsXAct - nOffsStart;
                                int nX2 = m_listStructRectangleData[nIndex].m_rectOutLine.Left;
                                gr.DrawLine(pen, nX1, nY, nX2, nY);

                                stringBuilder0.AppendFormat("Horz.Line: {0}.{1}  to {2}.{3}\r\n",
                                    nX1, nY, nX2, nY);
                            }
                        }
                        // Records the lines drawn in m_sBuilder, which Save writes out.
                        m_sBuilder.AppendLine(stringBuilder0.ToString());
                    }
                }
            }
        }
    }
}
