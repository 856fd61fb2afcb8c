/*
 * Checks the program's printing by driving the shared main window on its UI thread and answering
 * the export dialog. Rendered pages are caught with a PreviewPrintController placed in the static
 * ClassPrinting.M_printController, which each helper resets to null in a finally block. Each page
 * image becomes a map of dark pixels, and the bounding rectangle and lowest line of that map are
 * compared with the A4 margin rectangle. One test prints to a PostScript file and reads its page
 * bounding box. Another puts a sleeping script named lp first on PATH to check that FileToPrint
 * gives up on it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using CALDAZA;
using Xunit;

namespace MPI.Tests
{
    /// <summary>
    /// Print (plain and extended) through exportData and ClassPrinting; the pages are caught with a
    /// PreviewPrintController (Mono still wants a configured printer).
    /// </summary>
    [Collection("Program")]
    public class PrintTests
    {
        // the default page: A4 with 1 inch margins, in 1/100 inch (= pixels of the preview pages)
        private static readonly Rectangle cnMargins = new Rectangle(100, 100, 627, 969);

        /// <summary>
        /// One program instance is shared by every class in the "Program" collection, so tests must
        /// leave its level and static fields as they found them.
        /// </summary>
        private readonly ProgramFixture m_program;
        public PrintTests(ProgramFixture program) { m_program = program; }

        [Fact]
        public void PlainPrintPrintsTheReportLinesWithinTheMargins()
        {
            // "T-PLAIN" is the serial number typed into the export dialog, and false leaves the
            // extended option unchecked.
            PreviewPageInfo[] pages = PrintFromMenu("T-PLAIN", false);
            Assert.NotEmpty(pages);
            Rectangle ink = Ink(pages[0]);
            // Inflating by 2 on each side allows 2 pixels of anti-aliasing, so the ink may start
            // at x 98 and end at x 729.
            Assert.True(Rectangle.Inflate(cnMargins, 2, 2).Contains(ink), ink.ToString());
            // The plain text must end before x 677 (727 - 50), which tells it apart from the
            // extended table whose boxes run to the right margin.
            Assert.True(ink.Right < cnMargins.Right - 50, "no box reaches the right margin");
            // The menu print also writes Report.txt to the work folder. One line must end with the
            // serial number, and the "Coating thickness" entry must occur exactly once.
            string[] report = File.ReadAllLines(mdiMPI.GetMPIWorkPath() + "Report.txt");
            Assert.Contains(report, l => l.EndsWith("T-PLAIN"));
            Assert.Single(report, l => l.Contains("Coating thickness"));
        }

        [Fact]
        public void ExtendedPrintPrintsTitleAndBoxedTable()
        {
            PreviewPageInfo[] pages = PrintFromMenu("T-EXT", true);
            Assert.NotEmpty(pages);
            Rectangle ink = Ink(pages[0]);
            // The extended title is drawn above the top margin, so the ink starts higher than y
            // 100.
            Assert.True(ink.Top < cnMargins.Top, "title above the top margin");
            // The boxed table spans the full print width, so both of its outer edges lie within 2
            // pixels of the left and right margins.
            Assert.InRange(ink.Left, cnMargins.Left - 2, cnMargins.Left + 2);
            Assert.InRange(ink.Right, cnMargins.Right - 2, cnMargins.Right + 2);
        }

        [Fact]
        public void CancelInTheDialogPrintsNothing()
        {
            string report = mdiMPI.GetMPIWorkPath() + "Report.txt";
            // The UTC write time taken before the cancelled print must be unchanged afterwards,
            // which shows Report.txt was not rewritten.
            DateTime written = File.GetLastWriteTimeUtc(report);
            Assert.Empty(PrintFromMenu(null, false));
            Assert.Equal(written, File.GetLastWriteTimeUtc(report));
        }

        [Fact]
        public void ExtendedTableBreaksALongTreeOverPagesAndPrintsTheChoicesOfTextLists()
        {
            // Factory level puts more parameters into the tree, so the tree runs over more than
            // one page. The finally block returns to Monitoring even if the export fails, because
            // the other tests expect that tree.
            SetLevel(EnumModeLevel.Factory);
            ClassPrint3 print;
            try
            {
                print = ExportData("T-LIST");
            }
            finally
            {
                SetLevel(EnumModeLevel.Monitoring);
            }
            // Single fails when Polarity is missing or appears twice. Its DataList cell holds a
            // StructShowData[] with one entry per text-list choice.
            DataRow polarity = print.M_dataTable.Rows.Cast<DataRow>().Single(r => "Polarity".Equals(r["Name"]));
            Assert.Equal(new[] { "Normal", "Reverse" }, ((StructShowData[])polarity["DataList"]).Select(d => d.M_strData));

            // This prints the table directly through ClassPrinting.Printing, without the menu or
            // the dialog.
            PreviewPageInfo[] pages = Print(print, print.M_dataTable);
            Assert.True(pages.Length >= 2, "the tree goes on on a second page");
            // The check covers every page, not only the first, so continuation pages must also
            // keep the table's right edge on the margin.
            Assert.All(pages, p => Assert.InRange(Ink(p).Right, cnMargins.Right - 2, cnMargins.Right + 2));

            // The copy has the same rows with every DataList set to DBNull. Its summed content
            // heights across all pages must be smaller, because the choices are printed on lines
            // of their own.
            DataTable withoutLists = print.M_dataTable.Copy();
            foreach (DataRow row in withoutLists.Rows) row["DataList"] = DBNull.Value;
            Assert.True(pages.Sum(p => ContentBottom(p)) > Print(print, withoutLists).Sum(p => ContentBottom(p)), "the choices take lines of their own");
        }

        [Fact]
        public void PrinterPageKeepsTheTextWithinTheMargins()
        {
            // PrintToFile sends the printer output to the temporary file. The test then reads that
            // file's %%PageBoundingBox line.
            string file = Path.GetTempFileName();
            var settings = new PrinterSettings { PrintToFile = true, PrintFileName = file };
            // The 110-dash line is the widest line of the text, so the bounding box shows whether
            // it was kept inside the margins.
            m_program.Ui(() => ClassPrinting.Printing("Date:\t12/10/2026\r\n\r\n\r\n" + new string('-', 110)
                + "\r\nM\t02013\t|\t|\t|\tCurrent limit\t\t50.0\tA\r\n", settings, "T-PS"));
            string bbox = File.ReadAllLines(file).First(l => l.StartsWith("%%PageBoundingBox:"));
            File.Delete(file);

            // PostScript points from the lower left; the margins of A4 are 72 (1 inch) to 523 and 770
            int[] box = bbox.Substring(18).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            // One point of tolerance applies on each side, so x must lie within 71..524 and y
            // within 71..771.
            Assert.True(box[0] >= 71 && box[1] >= 71 && box[2] <= 524 && box[3] <= 771, bbox);
        }

        [Fact]
        public void RowsWithoutDesignatorPrintNone()
        {
            // A new ClassPrint3 with the program's language supplies an empty table with the
            // columns that ClassPrinting expects. The rows below are added by column position.
            var print = new ClassPrint3((StructLanguage)m_program.Get("m_enLanguage"));
            DataTable table = print.M_dataTable;
            // The first row leaves its first column null, while the second sets it to 'S' and
            // carries a value with a unit.
            table.Rows.Add(null, 1, null, null, "Gauge");
            table.Rows.Add('S', 4, null, null, "Current limit", new StructShowData("50.0", "A"));
            bool[,] dark = Dark(Print(print, table)[0]);

            // a designator stands at the right margin, after the mode letter: there only the boxes' lines
            for (int y = cnMargins.Top; y < cnMargins.Bottom; y++)
            {
                // Counts dark pixels from x 667 to x 701, 35 pixels that end 26 pixels before the
                // right margin at 727. A full run of 35 is a horizontal box line, while a partial
                // count would be a glyph.
                int n = Enumerable.Range(cnMargins.Right - 60, 35).Count(x => dark[x, y]);
                Assert.True(n == 0 || n == 35, "ink at y " + y);
            }
        }

        [Fact]
        public void FileToPrintEndsAStalledLpAfterItsTimeout()
        {
            // The folder name contains the process id. Putting it first on PATH makes this script
            // the lp that gets started.
            string dir = Path.Combine(Path.GetTempPath(), "mpi-tests-lp-" + Process.GetCurrentProcess().Id);
            string file = Path.GetTempFileName();
            string path = Environment.GetEnvironmentVariable("PATH");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "lp"), "#!/bin/sh\nexec sleep 50\n");
            // The script is made executable before PATH is changed, and WaitForExit makes sure
            // chmod has finished first.
            Process.Start("chmod", "+x " + Path.Combine(dir, "lp")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                // a print server that does not answer: lp hangs; FileToPrint waits 30 s, then ends it
                Task<Exception> print = Task.Run(() => Record.Exception(() => new ClassPrinter().FileToPrint(file, "PDF")));
                // 45 s covers the 30 s limit with a margin and is still shorter than the script's
                // 50 s sleep, so passing shows that FileToPrint ended the wait itself.
                Assert.True(print.Wait(45000), "FileToPrint still waits for lp");
                // FileToPrint must throw a Win32Exception whose NativeErrorCode is 1460.
                Assert.Equal(1460, Assert.IsType<Win32Exception>(print.Result).NativeErrorCode);
            }
            finally
            {
                // PATH is process-wide, so it is restored, and the script folder and temporary
                // file are removed, even when an assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
                File.Delete(file);
            }
        }

        #region helpers
        /// <summary>Print as the menu does: the export dialog answered (no serial number: Cancel), the pages caught</summary>
        private PreviewPageInfo[] PrintFromMenu(string strSerialNo, bool bExtended)
        {
            // The export dialog lists the tree's nodes, so the scan has to finish first.
            WaitForScannedTree();
            var controller = new PreviewPrintController();
            // While this controller is set, ClassPrinting renders into it instead of sending pages
            // to a printer. Resetting it to null stops later prints from being caught here.
            ClassPrinting.M_printController = controller;
            try
            {
                // The handler shows a modal dialog, so it is started with BeginInvoke and the test
                // thread answers the dialog meanwhile. EndInvoke rethrows any exception raised by
                // the handler.
                IAsyncResult ar = m_program.Form.BeginInvoke(new Action(() => m_program.Call("shortPrintToolStripMenuItem_Click", this, EventArgs.Empty)));
                AnswerExportDialog(strSerialNo, bExtended);
                Assert.True(ar.AsyncWaitHandle.WaitOne(120000), "print not done");
                m_program.Form.EndInvoke(ar);
            }
            finally
            {
                ClassPrinting.M_printController = null;
            }
            // The captured pages are returned, and the array is empty when the dialog was
            // cancelled.
            return controller.GetPreviewPageInfo();
        }

        /// <summary>exportData as the print handler calls it, with the extended option</summary>
        private ClassPrint3 ExportData(string strSerialNo)
        {
            var print = new ClassPrint3((StructLanguage)m_program.Get("m_enLanguage"));
            // exportData is private and found by name, and Single requires exactly one overload
            // with six parameters.
            MethodInfo export = typeof(mdiMPI).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(m => m.Name == "exportData" && m.GetParameters().Length == 6);
            // The arguments are the caller name, the action, the Default scan option, true for
            // extended, the export header from the registry, and the ClassPrint3 that receives the
            // table.
            object[] args = { "PrintTests", "Print", FormDataInfo2.EnumScanOption.Default, true, StructExportHeader.ReadRegistry(), print };
            IAsyncResult ar = m_program.Form.BeginInvoke(new Func<object>(() => export.Invoke(m_program.Form, args)));
            AnswerExportDialog(strSerialNo, true);
            Assert.True(ar.AsyncWaitHandle.WaitOne(120000), "export not done");
            // exportData must return true. The filled print object is then returned to the caller.
            Assert.True((bool)m_program.Form.EndInvoke(ar));
            return print;
        }

        private void AnswerExportDialog(string strSerialNo, bool bExtended)
        {
            FormExportParameterData form = null;
            // The lambda assigns the form while WaitFor polls on the UI thread, so the first
            // visible export dialog is kept.
            Assert.True(m_program.WaitFor(() => (form = Application.OpenForms.OfType<FormExportParameterData>().FirstOrDefault(f => f.Visible)) != null));
            m_program.Ui(() =>
            {
                // A null serial number stands for the user pressing Cancel.
                if (strSerialNo == null)
                {
                    form.CancelButton.PerformClick();
                    return;
                }
                form.textBoxSerialNumber.Text = strSerialNo;
                form.checkBoxExtendedPrint.Checked = bExtended;
                form.AcceptButton.PerformClick();
            });
        }

        private PreviewPageInfo[] Print(ClassPrint3 print, DataTable table)
        {
            var controller = new PreviewPrintController();
            ClassPrinting.M_printController = controller;
            try
            {
                // A new PrinterSettings uses the default printer, and the output goes only to the
                // preview controller set above.
                m_program.Ui(() => ClassPrinting.Printing(print.M_strHeader, table, new PrinterSettings(), print.M_enLanguage, "T-LIST"));
            }
            finally
            {
                ClassPrinting.M_printController = null;
            }
            return controller.GetPreviewPageInfo();
        }

        /// <summary>Level as the User Level dialog sets it: icon and menus, then Reconnect builds the tree anew</summary>
        private void SetLevel(EnumModeLevel enLevel)
        {
            // The icon and menus are set first, and then Reconnect rebuilds the tree for the new
            // level.
            m_program.Call("SetUserLevelIcon", enLevel);
            m_program.Call("reconnectToolStripMenuItem_Click", this, EventArgs.Empty);
            WaitForScannedTree();
        }

        /// <summary>The export dialog offers the nodes of the tree: devices with their modules</summary>
        private void WaitForScannedTree()
        {
            // treeViewNew is a container control, and the TreeView is its first TreeView child.
            TreeView tree = ((Control)m_program.Get("treeViewNew")).Controls.OfType<TreeView>().First();
            // The tree counts as scanned once at least three top-level nodes have children, with
            // WaitFor's default limit of 30 s.
            Assert.True(m_program.WaitFor(() => tree.Nodes.Cast<TreeNode>().Count(n => n.Nodes.Count > 0) >= 3), "tree not scanned");
        }

        private static bool[,] Dark(PreviewPageInfo page)
        {
            var bitmap = (Bitmap)page.Image;
            // Locking as 32bpp ARGB makes each pixel one int. A row holds Stride/4 ints, which can
            // be more than Width.
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var pixels = new int[data.Stride / 4 * bitmap.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            bitmap.UnlockBits(data);
            var dark = new bool[bitmap.Width, bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    dark[x, y] = Color.FromArgb(pixels[y * data.Stride / 4 + x]).GetBrightness() < 0.5f;
            return dark;
        }

        /// <summary>The rectangle around everything printed on the page</summary>
        private static Rectangle Ink(PreviewPageInfo page)
        {
            bool[,] dark = Dark(page);
            // On a page with no dark pixel these start values stay unchanged, and FromLTRB then
            // gives a rectangle with negative size.
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < dark.GetLength(1); y++)
                for (int x = 0; x < dark.GetLength(0); x++)
                    if (dark[x, y])
                    {
                        // x + 1 and y + 1 make right and bottom exclusive, matching
                        // Rectangle.Right and Rectangle.Bottom.
                        left = Math.Min(left, x); right = Math.Max(right, x + 1);
                        top = Math.Min(top, y); bottom = Math.Max(bottom, y + 1);
                    }
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>The lowest printed line above the bottom margin (below it: the page number)</summary>
        private static int ContentBottom(PreviewPageInfo page)
        {
            bool[,] dark = Dark(page);
            // Scans upward from the bottom margin (y 1069) and returns the first row holding any
            // dark pixel, so a page number below the margin is ignored. A page with no such row
            // gives 0.
            for (int y = cnMargins.Bottom; y > 0; y--)
                for (int x = 0; x < dark.GetLength(0); x++)
                    if (dark[x, y]) return y;
            return 0;
        }
        #endregion
    }
}
