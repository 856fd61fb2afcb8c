/*
 * Calls the model classes directly, without the running program: value conversion and stepping,
 * frame building and parsing, the input cache, access and language bytes, sorting, CMatrix, XML
 * export and import, DataSet saving and printing. Profiles are built as receive frames by ValPfl
 * and PrmPfl on top of Frame and the two Put overloads. Node 1's device, value and parameter
 * profiles are shared by the CMatrix and print tests. A few non-public members are reached by
 * reflection. Invariant turns the current culture's decimal separator into '.', so the expected
 * texts hold in any culture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using CALDAZA;
using Xunit;
using static MPI.CMatrix.ClassTransfer;

namespace MPI.Tests
{
    /// <summary>
    /// The model layer without the running program: conversion, stepping, frames, access, ordering,
    /// language, CMatrix, XML export/import and the print list, called as the program calls them.
    /// </summary>
    public class ModelTests
    {
        // Parameters below: DP 0x31 = one decimal, factor 5 (step 0.5); range 16384, base -1000: display * 10 = mag / 4 - 1000
        private static readonly ClassDP cnDP = new ClassDP(0x31);
        /// <summary>
        /// Example: raw 4048 gives 4048 / 4 - 1000 = 12, shown as 1.2; raw 0 is -100.0.
        /// </summary>
        private static readonly ClassUnitRangeBase cnURB = new ClassUnitRangeBase(16384, -1000);

        /// <summary>
        /// Display = (raw * range / 65536 + base) / 10^decimals: 13107 * 1000 / 65536 ≈ 200, minus
        /// 500 is -300, i.e. -3.00; 32768 * 200 / 65536 - 50 = 50.
        /// </summary>
        [Theory]
        [InlineData(0x32, 1000u, -500, 13107u, "-3.00")]  // two decimals, factor 5, scaled range, negative base
        [InlineData(0x01, 0u, -100, 1234u, "113.4")]      // range 0 = 65536: raw value + base, decimal point only
        [InlineData(0x00, 200u, -50, 32768u, "50")]       // no decimals: plain number
        public void RawDataToDisplayTextAndBack(byte uDP, uint uRange, int nBase, uint uMag, string strText)
        {
            var classDP = new ClassDP(uDP);
            var classURB = new ClassUnitRangeBase(uRange, nBase);
            // The unit passed in follows the number after a space.
            Assert.True(ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP, uMag, classURB, out StructShowData show, "mm"));
            Assert.Equal(strText + " mm", Invariant(show.ToString()));
            // back, as a typed-in parameter value is sent
            Assert.Equal(uMag, ClassGlobalFunction.CalculateValueSliderToPrmData2(double.Parse(show.M_strData), classDP, classURB));
        }

        /// <summary>
        /// cnDP's step of 0.5 is 20 raw counts: 4040 (1.0) + 20 = 4060 (1.5); an off-grid 4048
        /// (1.2) goes to the next grid point in the step's direction.
        /// </summary>
        [Theory]
        [InlineData(4040u, true, 4060u)]    //  1.0 on the grid: +0.5 -> 1.5
        [InlineData(4048u, true, 4060u)]    //  1.2 off the grid: up to 1.5
        [InlineData(4048u, false, 4040u)]   //  1.2: down to 1.0
        [InlineData(3952u, true, 3960u)]    // -1.2: up to -1.0
        [InlineData(3952u, false, 3940u)]   // -1.2: down to -1.5
        [InlineData(0u, false, 0u)]         // -100.0 = UnitBase: stays
        [InlineData(65535u, true, 65535u)]  // top of the range: stays
        public void UpDownStepsSnapToTheStepGrid(uint uMag, bool bUp, uint uExpected)
        {
            // the step as the parameter buttons give it (CalculateData): +-Multiplicator_1 of the DP
            int nStep = Convert.ToInt32(cnDP.Multiplicator_1) * (bUp ? 1 : -1);
            Assert.True(ClassGlobalFunction.CalculateValueDisplayToPrmData(uMag, nStep, cnDP, cnURB, out uint uPrmData));
            // At both ends of the raw range the value stays: 0 going down, 65535 going up.
            Assert.Equal(uExpected, uPrmData);
        }

        [Fact]
        public void PreparedFrameCarriesChecksumEofAndInvertedAddress()
        {
            // REQ_PRM for parameter 7 to node 2, as the PC node library leaves it: [1] = node mask
            var frame = new byte[1, CMatrix.cnSendBuffSize];
            // [0] stays 0; N = 2 payload bytes, identifier 0x92 from node 2, parameter 7.
            frame[0, 1] = 0x04; frame[0, 2] = 2; frame[0, 3] = 0x92; frame[0, 4] = 7;
            // Worked: 0x04 ^ 0x5A = 0x5E; the negated sum 0xFF07 is stored low byte first; ~0x5E =
            // 0xA1.
            ClassGlobalFunction.PcPrepareFrame(ref frame);
            // SOF, address ^ SOF, N, id, payload, checksum low/high (sum of 1..N+3 is 0x00F9), EOF, ~address
            Assert.Equal(new byte[] { 0x5A, 0x5E, 2, 0x92, 7, 0, 0x07, 0xFF, 0xA5, 0xA1 }, Enumerable.Range(0, 10).Select(i => frame[0, i]));

            // The source node comes from the identifier's low bits, 0x92 giving Node2, both in
            // wire form and after the receiver's conversion.
            Assert.True(ClassGlobalFunction.GetSrcNodeNum(frame, out EnumNodeID enNode));   // wire form
            Assert.Equal(EnumNodeID.Node2, enNode);
            ClassGlobalFunction.PcPrepareFrameFromDevice(ref frame);                         // receiver: SOF cleared, address back
            Assert.True(ClassGlobalFunction.GetSrcNodeNum(frame, out enNode));
            Assert.Equal(EnumNodeID.Node2, enNode);
            // An all-zero receive buffer yields no node.
            Assert.False(ClassGlobalFunction.GetSrcNodeNum(new byte[CMatrix.cnRcvBuffSize], out enNode));

            // Identifier 0x92 decodes as REQ_PRM.
            Assert.Equal(EnumCMD.REQ_PRM, new ClassCmd(frame).M_enCMD);
            Assert.False(ClassCmd.GetCmd(new byte[,] { { 0x5A, 0x5E, 2 } }, out EnumCMD enCmd));   // cut before the identifier: no command
        }

        [Fact]
        public void InputCacheKeepsTheLastFramesAfterACutFrame()
        {
            var cache = new mdiMPI.ClassInputCache();
            // a frame cut short (5 payload bytes announced), then 40 frames with their number as payload: the ring keeps the last 20
            cache.Add(new byte[] { 0x5A, 0x5E, 5, 0x92, 1, 2 });
            // Each: SOF, address, N = 1, identifier, its number, checksum bytes 0 and 0, EOF,
            // inverted address; the checksum is not made to match.
            for (byte i = 1; i <= 40; i++) cache.Add(new byte[] { 0x5A, 0x5E, 1, 0x92, i, 0, 0, 0xA5, 0xA1 });
            cache.Add(new byte[] { 0x5A, 0x5E });   // the next frame's start closes the last one
            var listNum = new List<int>();
            while (cache.GetDataFrom(out byte[,] frame)) listNum.Add(frame[0, 4]);
            // The cut frame and frames 1 to 20 are gone; 21 to 40 come out oldest first.
            Assert.Equal(Enumerable.Range(21, 20), listNum);
        }

        [Fact]
        public void SerialLogWritesOnWhenAnotherLoggerIsCollectedOrDisposed()
        {
            // No assert: the test passes if neither Write throws after another logger was
            // finalized or disposed.
            var log = new mdiMPI.ClassSerialLog();
            // Created inside a lambda so no local of this method keeps it reachable when
            // GC.Collect runs.
            new Action(() => new mdiMPI.ClassSerialLog())();   // a logger nobody holds: its finalizer runs
            GC.Collect();
            // Waits until the finalizer has run before writing.
            GC.WaitForPendingFinalizers();
            log.Write("Collected", new byte[] { 0x5A });
            new mdiMPI.ClassSerialLog().Dispose();
            log.Write("Disposed", new byte[] { 0xA5 });
        }

        [Theory]
        [InlineData(0x65, EnumModeLevel.Setup, true, true, false, true, true)]        // Setup, editable, push-set, extended menu
        [InlineData(0x34, EnumModeLevel.Setup, true, true, true, false, false)]       // Setup, settable and editable
        [InlineData(0x34, EnumModeLevel.Adjust, false, false, false, false, false)]   // user level below the parameter's
        [InlineData(0x14, EnumModeLevel.Factory, true, false, false, false, false)]   // settable only
        public void AccessIdChecksAgainstUserLevel(byte uAccess, EnumModeLevel enUser, bool bShown, bool bEditable, bool bEditMode, bool bPushSet, bool bExtended)
        {
            var access = new StructAccessID(uAccess);
            // All four bytes carry the level Setup; the three checks set it against the user
            // level, and the last two flags depend on the byte alone.
            Assert.Equal(EnumModeLevel.Setup, access.M_enModusLevel);
            Assert.Equal(bShown, access.Check(enUser));
            Assert.Equal(bEditable, access.CheckEditable(enUser));
            Assert.Equal(bEditMode, access.CheckEditMode(enUser));
            Assert.Equal(bPushSet, access.IsPushSet);
            Assert.Equal(bExtended, access.IsExtendedMenu);
        }

        [Fact]
        public void NodeValueAndParameterNumbersSortAsTheTreeShowsThem()
        {
            // new() is the empty number; (1, 10) against (1, 2) checks that values compare as
            // numbers, not as text.
            var listVal = new List<StructNodeValueNum> { new(1, 10), new(2, 1), new(), new(1, 2), new(1, 0) };
            listVal.Sort();   // empty first, nodes descending, values ascending
            Assert.Equal(new[] { "[Empty,Empty]", "[2.1]", "[1.0]", "[1.2]", "[1.10]" }, listVal.Select(v => v.ToString()));
            // node paths: an empty path after a filled one, asked either way
            Assert.True(new StructNodePath().CompareTo(new StructNodePath(1, 2)) > 0 && new StructNodePath(1, 2).CompareTo(new StructNodePath()) < 0);

            var listPrm = new List<StructNodeParameterNum> { new(2, 1), new(1, 200), new(1, 3) };
            listPrm.Sort();   // nodes ascending, then parameter number
            // 200 after 3 shows a numeric compare within a node.
            Assert.Equal(new[] { "1.n.3", "1.n.200", "2.n.1" }, listPrm.Select(p => p.ToString()));

            // profiles of one value: extended menu last, else by parameter number
            var listPP = new List<ClassParameterProfile> {
                new(PrmPfl(3, 0x35, 0, 0, 1, "Ext")), new(PrmPfl(5, 0x34, 0, 0, 1, "Five")), new(PrmPfl(4, 0x34, 0, 0, 1, "Four")) };
            listPP.Sort();
            // Ext is parameter 3 yet comes last; 4 and 5 follow by number.
            Assert.Equal(new byte[] { 4, 5, 3 }, listPP.Select(p => p.M_ParameterNumber));
        }

        [Theory]
        [InlineData(0x01, StructLanguage.EnumLanguageCode.German, false, false)]
        [InlineData(0xC0, StructLanguage.EnumLanguageCode.English, true, true)]   // advanced texts, full profile length
        public void LanguageByteDecodes(byte uLanguage, StructLanguage.EnumLanguageCode enCode, bool bAdvanced, bool bFull)
        {
            var language = new StructLanguage(uLanguage);
            Assert.Equal(enCode, language.M_enLanguageCode);
            Assert.Equal(bAdvanced, language.IsAdvanced);
            Assert.Equal(bFull, language.IsProfileLengthFull);
            // Bits 0 to 3 and bit 7 of the byte are kept: 0xC0 gives 0x80.
            Assert.Equal((StructLanguage.EnumLanguage)(uLanguage & 0x8F), language.M_enLanguage);
            Assert.Equal(uLanguage, language.M_uData);
        }

        [Fact]
        public void MatrixKeepsProfilesAndGivesPathUnitAndBorders()
        {
            // Profiles go in as receive frames of node 1: device (value 0), value 1, value 2 and
            // parameter 3 of value 1.
            var cMatrix = new CMatrix();
            cMatrix.m_classVM.Update(Device());
            cMatrix.m_classVM.Update(Value());
            cMatrix.m_classVM.Update(ValPfl(2, 0x31, -1000, 16384, "(%)", 0x0203, "Share", 1));   // unit of source value 1
            cMatrix.m_classPM.Update(PrmPfl(3, 0x34, 3952, 8000, 0x0202, "Offset"));
            var prm = new StructNodeParameterNum(1, 3);

            // The device name comes from the device profile's unit field ("Gauge") and the module
            // from its name field ("Coat"), followed by value and parameter names.
            Assert.Equal(@"Gauge\Coat\Thickness layer1\Offset", cMatrix.GetFullPath(prm));
            Assert.True(cMatrix.m_classVM.GetData(new StructNodeValueNum(1, 1), out ClassValueProfile classVP));
            // 16 characters, sent as long text with length byte 0x80 | 9, and read back whole.
            Assert.Equal("Thickness layer1", classVP.M_ValueName);   // long name, not cut
            string strUnit = "";
            Assert.True(cMatrix.GetShowUnitName(new StructNodeValueNum(1, 2), ref strUnit));
            // Value 2 reports "mm", its source value's unit, not its own "(%)".
            Assert.Equal("mm", strUnit);

            // The borders are the raw lower and upper fields of the parameter profile.
            Assert.Equal(3952u, cMatrix.m_classPM.GetMinimum(prm));
            Assert.Equal(8000u, cMatrix.m_classPM.GetMaximum(prm));
            Assert.True(cMatrix.CalculatedData(prm, cMatrix.m_classPM.GetMinimum(prm), out StructShowData min));
            Assert.True(cMatrix.CalculatedData(prm, cMatrix.m_classPM.GetMaximum(prm), out StructShowData max));
            // 3952 / 4 - 1000 = -12, i.e. -1.2; 8000 / 4 - 1000 = 1000, i.e. 100.0, by the
            // parameter's DP 0x31, range and base.
            Assert.Equal("-1.2 mm", Invariant(min.ToString()));
            Assert.Equal("100.0 mm", Invariant(max.ToString()));

            // device rows (export, print) carry a device-level path
            DataRow rowDevice = cMatrix.GetDataSet(EnumModeLevel.Factory).Tables[EnumNodeTyp.Device.ToString()].Rows[0];
            // The row holds the StructNodePath boxed in the column named by the enum.
            var path = (StructNodePath)rowDevice[EnumTabDeviceName.StructNodePath.ToString()];
            Assert.Equal(StructNodePath.EnumDataLevel.Device, path.EnDataLevel);
            // A device path prints as its node alone in brackets.
            Assert.Equal(string.Format("[{0}]", EnumNodeID.Node1), path.ToString());
        }

        [Theory]
        [InlineData(null, 4048u)]     // exported text read back gives the raw value again
        [InlineData("-200", 0u)]      // edited below UnitBase: imported as 0, no overflow
        public void ParameterWrittenToXmlIsReadBackForImport(string strEdited, uint uImport)
        {
            // 4048 gives "1.2 mm" with cnDP and cnURB, used both as the value and as its default.
            ClassGlobalFunction.CalculateValuePrmDataToDisplay(cnDP, 4048u, cnURB, out StructShowData show, "mm");
            var structXml = new ClassXmlExport.StructXmlParameter {
                nModuleDesignator = 0x0101, nDesignator = 0x0202, uNodeNum = 1, uValNum = 1, uPrmNum = 3,
                enDataTyp = EnumDataTyp.Parameter, strFullPath = @"Gauge\Coat\Thickness layer1\Offset", enModeLevel = EnumModeLevel.Setup,
                structFormatID = new StructFormatID(0), classDP2 = cnDP, classUnitRangeBase2 = cnURB,
                structShowPrmData = strEdited == null ? show : new StructShowData(strEdited, "mm"), structShowDefPrmData = show, strHelp = "" };
            string strFile = Path.GetTempFileName();
            try
            {
                using (XmlWriter xw = XmlWriter.Create(strFile))
                {
                    // A root element around the parameter, since an XML document needs exactly
                    // one.
                    xw.WriteStartElement("Galviren");
                    ClassXmlExport.XWriterAppend(xw, structXml);
                    xw.WriteEndElement();
                }
                // Load must find exactly this one parameter again.
                ClassXmlExport.StructXmlParameter loaded = Assert.Single(ClassXmlExport.Load(strFile));
                // The path is rebuilt from node, value and parameter numbers 1, 1, 3.
                Assert.Equal("[1.1.3]", loaded.M_structNodePath.ToString());
                Assert.Equal(structXml.strFullPath, loaded.strFullPath);
                Assert.Equal("mm", loaded.structShowPrmData.M_strUnit);
                // "1.2" gives (12 + 1000) * 4 = 4048; "-200" gives (-2000 + 1000) * 4 = -4000,
                // which comes out as 0.
                Assert.Equal(uImport, ClassDataSetTrace.Calculate(loaded.structShowPrmData.M_strData, loaded.classDP2, loaded.classUnitRangeBase2));
            }
            finally
            {
                File.Delete(strFile);
            }
        }

        [Fact]
        public void ParameterTableOfAnImportHoldsEveryField()
        {
            var arr = new[] {
                new ClassXmlExport.StructXmlParameter { uNodeNum = 1, uValNum = 1, uPrmNum = 3, strFullPath = @"Gauge\Coat\Thickness layer1\Offset",
                    structFormatID = new StructFormatID(0), uPrmData = 7, uPrmMag = 4048 },
                new ClassXmlExport.StructXmlParameter { uNodeNum = 1, uValNum = 1, uPrmNum = 4, strFullPath = @"Gauge\Coat\Thickness layer1\Mode" } };  // Format element empty
            DataTable dataTable = ClassXmlExport.StructXmlParameter.GetTable(arr);
            // The uint fields land in the table as uint.
            Assert.Equal(new object[] { arr[0].strFullPath, 7u, 4048u }, new[] { "FullPath", "PrmData", "PrmMag" }.Select(c => dataTable.Rows[0][c]));
            Assert.Equal(DBNull.Value, dataTable.Rows[1]["FormatID"]);
        }

        [Fact]
        public void DataBaseEntryWithoutDisplayValueKeepsItsChoiceList()
        {
            // ClassInData is nested and non-public, so it is built by reflection from its
            // constructor's argument list.
            Type typeInData = typeof(ClassDataBase).GetNestedType("ClassInData", BindingFlags.NonPublic);
            object inData = Activator.CreateInstance(typeInData, new object[] {
                new StructNodeParameterNum(1, 4), (byte)1, 0u, cnURB, "", cnDP, EnumFormatID.IsTextList, null, "Off;On" });
            // The choice text is split at ';'.
            Assert.Equal(new[] { "Off", "On" }, typeInData.GetProperty("M_strArrParList").GetValue(inData));
            // With no display value the offset is -1.
            Assert.Equal(-1, typeInData.GetProperty("M_nOffset").GetValue(inData));
        }

        [Fact]
        public void DataSetIsSavedAsTablesWithColumnsAndRows()
        {
            var ds = new DataSet();
            DataTable dataTable = ds.Tables.Add("Device");
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("HelpID", typeof(int));
            dataTable.Rows.Add("Gauge", 4660);
            string strFile = Path.GetTempFileName();
            try
            {
                // For this one table with one row, Save1 writes Table/Col, with one Col2 per
                // column name and Row/Row2 for the cells.
                Assert.True(new CMatrix().Save1(strFile, ds));
                XElement xCol = XElement.Load(strFile).Element("Table").Element("Col");
                Assert.Equal(new[] { "Name", "HelpID" }, xCol.Elements("Col2").Select(x => x.Value));
                // The int 4660 is written as text.
                Assert.Equal(new[] { "Gauge", "4660" }, xCol.Element("Row").Elements("Row2").Select(x => x.Value));
            }
            finally
            {
                File.Delete(strFile);
                // Also deletes a .dat file with the same name.
                File.Delete(Path.ChangeExtension(strFile, "dat"));
            }
        }

        [Fact]
        public void PrintListsTheTreeAsTextAndTableWithChoiceLists()
        {
            // The device frame also serves as the module's profile; the module's name comes from
            // it.
            var classVPDevice = new ClassValueProfile(Device());
            IClassPrint iClassPrint = new ClassPrint3(StructLanguage.Default());
            iClassPrint.AddHeader(new StructExportHeader("SN42"), EnumModeLevel.Setup);
            iClassPrint.AddDevice(EnumNodeID.Node1, "Gauge", classVPDevice);
            iClassPrint.AddModule(EnumNodeID.Node1, @"Gauge\Coat", classVPDevice);
            iClassPrint.AddValuePrf(new StructNodeValueNum(1, 1), @"Gauge\Coat\Thickness layer1", new ClassValueProfile(Value()), "mm");
            iClassPrint.AddParameterPrfAndData(new ClassPrint.StructParameterPrfAndData {
                classParameterProfile = new ClassParameterProfile(PrmPfl(3, 0x34, 3952, 8000, 0x0202, "Offset")),
                structShowData = new StructShowData("1.2", "mm") });
            iClassPrint.AddParameterPrfAndData(new ClassPrint.StructParameterPrfAndData {
                classParameterProfile = new ClassParameterProfile(PrmPfl(4, 0x34, 0, 1, 0x0203, "Mode", 0x08)),
                structShowData = new StructShowData("On", ""),
                arrStructShowDataList = new[] { new StructShowData("Off", ""), new StructShowData("On", "") } });

            string strText = iClassPrint.ToShortString();
            Assert.Contains("Serial number:\tSN42\r\n", strText);
            // The device line shows UnitBase 0x1234 in five decimal digits, 04660; the other lines
            // show their help field: 0x0101 = 00257, 0x0201 = 00513, 0x0202 = 00514, 0x0203 =
            // 00515.
            Assert.Contains("\t04660\tGauge\r\n", strText);
            Assert.Contains("M\t00257\t|\tCoat\r\n", strText);
            Assert.Contains("M\t00513\t|\t|\tThickness layer1\r\n", strText);
            // One '|' per level above the entry; M marks module and value lines, S parameters; the
            // choice-list parameter shows its chosen text without a unit.
            Assert.Contains("S\t00514\t|\t|\t|\tOffset\t\t1.2\tmm\r\n", strText);
            Assert.Contains("S\t00515\t|\t|\t|\tMode\tOn\r\n", strText);

            DataTable dataTable = iClassPrint.M_dataTable;
            // Ebende holds the tree level, from 1 for the device to 4 for parameters.
            Assert.Equal(new[] { 1, 2, 3, 4, 4 }, dataTable.Rows.Cast<DataRow>().Select(r => (int)r[ClassPrint3.EnumTabName.Ebende.ToString()]));
            Assert.Equal(new[] { "Gauge", "Coat", "Thickness layer1", "Offset", "Mode" }, dataTable.Rows.Cast<DataRow>().Select(r => (string)r[ClassPrint3.EnumTabName.Name.ToString()]));
            // Only the parameter sent with a list gets a choice list in the print.
            Assert.Null(PrintedChoiceList(dataTable.Rows[3]));
            Assert.Equal(new[] { "Off", "On" }, PrintedChoiceList(dataTable.Rows[4]));
        }

        // the choice list of a table row as the table print (ClassPrinting.ClassPrintObject.GetClassShowData) reads it
        private static string[] PrintedChoiceList(DataRow row)
        {
            Type typePrint = typeof(ClassPrinting).GetNestedType("ClassPrintObject", BindingFlags.NonPublic);
            // After Invoke, arrArgs[1] holds the out argument.
            var arrArgs = new object[] { row, null };
            typePrint.GetMethod("GetClassShowData", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arrArgs);
            // The list is read from the result's field m_strDataList.
            return (string[])arrArgs[1].GetType().GetField("m_strDataList").GetValue(arrArgs[1]);
        }

        // Frames of node 1 as updateTree hands them to CMatrix: [0] = 0, [1] = address back from the wire
        private static byte[,] Device()
        {
            // Node 1 gives mask 0x02 = 1 << 1.
            return ValPfl(0, 0x02, 0x1234, 0, "Gauge", 0x0101, "Coat");   // DP = device mask, UnitBase = device designator
        }

        private static byte[,] Value()
        {
            // DP, base and range equal cnDP and cnURB.
            return ValPfl(1, 0x31, -1000, 16384, "mm", 0x0201, "Thickness layer1");
        }

        private static byte[,] ValPfl(byte uVal, byte uDP, int nBase, int nRange, string strUnit, int nHelp, string strName, byte uSrcVal = 0)
        {
            // Frame adds node 1 to identifier 0x08, giving 0x09.
            byte[,] frame = Frame(0x08, uVal);
            // [7] node 1, [8] source value, [9] DP.
            frame[0, 7] = 1; frame[0, 8] = uSrcVal; frame[0, 9] = uDP;
            // Base, then range, two bytes each with the high byte first: -1000 gives 0xFC, 0x18.
            Put(frame, 10, nBase, nRange);
            Put(frame, 14, strUnit);
            Put(frame, 19, nHelp);
            // names over 10 characters as long text: bit 7, half the characters + 1
            frame[0, 21] = (byte)(strName.Length > 10 ? 0x80 | (strName.Length / 2 + 1) : strName.Length + 1);
            Put(frame, 22, strName);
            return frame;
        }

        // parameter of value 1 with the DP, base, range and unit of the fields above
        private static byte[,] PrmPfl(byte uPrm, byte uAccess, int nLower, int nUpper, int nHelp, string strName, byte uFormat = 0)
        {
            // Frame makes the identifier 0x18 | 1 = 0x19.
            byte[,] frame = Frame(0x18, uPrm);
            // [5] value 1, [6] access byte, [7] format.
            frame[0, 5] = 1; frame[0, 6] = uAccess; frame[0, 7] = uFormat;
            Put(frame, 8, nLower, nUpper);
            frame[0, 12] = 0x31;
            // DP, base, range and unit copy value 1's, so parameter raw values convert as with
            // cnDP and cnURB.
            Put(frame, 13, -1000, 16384);
            Put(frame, 17, "mm");
            Put(frame, 22, nHelp);
            // Length + 1 with no long-text flag, so names here stay short.
            frame[0, 24] = (byte)(strName.Length + 1);
            Put(frame, 25, strName);
            return frame;
        }

        private static byte[,] Frame(byte uIdentifier, byte uNum)
        {
            // One row of cnRcvBuffSize bytes, as the receive path's frames are.
            var frame = new byte[1, CMatrix.cnRcvBuffSize];
            frame[0, 1] = 0x01;
            // The identifier's low bits name the sending node, here 1.
            frame[0, 3] = (byte)(uIdentifier | 1);
            frame[0, 4] = uNum;
            return frame;
        }

        private static void Put(byte[,] frame, int nOffs, params int[] arrWords)   // 16 bit, high byte first
        {
            foreach (int nWord in arrWords)
            {
                // >> keeps the sign of a negative word, and the byte cast keeps the low eight
                // bits.
                frame[0, nOffs++] = (byte)(nWord >> 8);
                frame[0, nOffs++] = (byte)nWord;
            }
        }

        private static void Put(byte[,] frame, int nOffs, string str)
        {
            // Each char becomes one byte, so only ASCII text maps as written.
            foreach (char ch in str) frame[0, nOffs++] = (byte)ch;
        }

        private static string Invariant(string str)
        {
            // A culture with ',' as decimal separator would otherwise fail the expected texts that
            // use '.'.
            return str.Replace(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, ".");
        }
    }
}
