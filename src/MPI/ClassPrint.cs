/*
 * Builds printable parameter reports in two forms: ClassPrint writes fixed-width plain text, and
 * ClassPrint3 writes tab-separated text and also fills a DataTable with one row per added item. A
 * caller first adds a header, then walks its tree and calls AddDevice, AddModule, AddValuePrf,
 * AddParenthesis and AddParameterPrfAndData in tree order, because each call appends straight to
 * the builder and the rows come out in call order. The finished text is read back through ToString
 * or ToShortString. Labels are translated through ClassLanguageString for the language chosen at
 * construction, and the finished text or file can be sent to a printer through a print dialog or
 * the shell's printto verb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Data;
using System.Diagnostics;
using static MPI.CMatrix.ClassTransfer;
using MPI;
using System.Text;
using CALDAZA;

namespace MPI
{
	public static class ClassPrintFkt
	{
		/// <summary>
		/// Pads strSrc with trailing spaces to a width of nCharNum characters. For example,
		/// SetSpace(6, "ab") gives "ab" plus four spaces. A source longer than the width comes back
		/// unchanged, not cut, and an empty source with a negative width gives "".
		/// </summary>
		public static string SetSpace(int nCharNum, string strSrc = "")
		{

			if (!string.IsNullOrEmpty(strSrc)) {
				nCharNum -= strSrc.Length;
				if (nCharNum < 0) {
					return strSrc;
				}

				return strSrc + new String(' ', nCharNum);
			} else {
				if (nCharNum < 0) {
					return "";
				}

				return new String(' ', nCharNum);
			}
		}

        /// <summary>
        /// Each header loop casts the index of an entry to StructExportHeader.EnumDataID to fetch
        /// its value. The order of these six labels must therefore match that enum. The labels are
        /// also used as lookup keys for translation.
        /// </summary>
        public static readonly string[] cnstrArrPrnHeader2 = new string[6] {
            "Serial number",
            "Mounting unit",
            "Measuring point",
            "TAG number",
            "Parameters changed by",
            "Parameters change date" };
	}

	public class ClassPrint : IClassPrint
	{

		/// <summary>
		/// Width that every header label is padded to, so that the header values line up in one
		/// column.
		/// </summary>
		private const int cnCol1Len = 30;
		/// <summary>
		/// Character offsets where AddParameterPrfAndData inserts the column bars. They are
		/// inserted in ascending order, so each offset already counts the bars inserted before it.
		/// </summary>
		private const int cnLineOffs0 = 10;
		private const int cnLineOffs1 = (cnLineOffs0 + 3);
		private const int cnLineOffs2 = (cnLineOffs1 + 3);

		protected const string cnstrLine = "|";
        /// <summary>
        /// Always returns null here. ClassPrint3 declares its own M_dataTable, which hides this
        /// one, so the table a caller gets depends on the static type it uses.
        /// </summary>
        public DataTable M_dataTable {
           get {
               return null;
           }
		}


		/// <summary>
		/// Holds the whole report as it is built. Every Add method appends to it and never clears
		/// it.
		/// </summary>
		private System.Text.StringBuilder m_sBuilder = new System.Text.StringBuilder(1024);
		protected ClassLanguageString m_classLanguage = new ClassLanguageString();
		/// <summary>
		/// Taken once at construction, so every header written by this instance shows the date on
		/// which the object was made.
		/// </summary>
		protected readonly DateTime m_dt = DateTime.Now;
		public string m_strPrintername = "";

		private PrinterSettings m_printerSettings = new PrinterSettings();

		public ClassPrint(StructLanguage enLanguage)
		{
			M_enLanguage = enLanguage;
			IsExtendedMenu = false;
			m_classLanguage = new ClassLanguageString(enLanguage);
		}
		/// <summary>
		/// Copies the language, the menu flag and the printer name. The printer settings and any
		/// text already built are not copied, so the new object starts with an empty report.
		/// </summary>
		public ClassPrint(ClassPrint classPrint)
		{
			M_enLanguage = classPrint.M_enLanguage;
			IsExtendedMenu = classPrint.IsExtendedMenu;
			M_strPrintername = classPrint.M_strPrintername;

			m_classLanguage = new ClassLanguageString(M_enLanguage);
		}

		public bool IsExtendedMenu { get; set; }
		public StructLanguage M_enLanguage {
			get {
				return m_classLanguage.M_enLanguage;
			}
			// Replacing the language object is the only way the language changes. Later lookups
			// use the new language, but text already appended stays in the old one.
			set {
				m_classLanguage = new ClassLanguageString(value);
			}
		}


		public string M_strPrintername {
			get { return m_strPrintername; }
			set { m_strPrintername = value; }
		}

		public PrinterSettings M_printerSettings {
			get { return m_printerSettings; }
			set { m_printerSettings = value; }
		}

		/// <summary>
		/// Set only by AddHeader. It holds just the header text from the last call, even when the
		/// builder already held other text.
		/// </summary>
		public string M_strHeader { get; private set; }


		public static string SetSpace(int nCharNum, string strSrc = "")
		{

			if (!string.IsNullOrEmpty(strSrc)) {
				nCharNum -= strSrc.Length;
				if (nCharNum < 0) {
					return strSrc;
				}

				return strSrc + new String(' ', nCharNum);
			} else {
				if (nCharNum < 0) {
					return "";
				}

				return new String(' ', nCharNum);
			}
		}

		// sends a string unchanged to the printer chosen in a print dialog
		public void printdoc2_wrong(IWin32Window owner, string documentData)
		{
            using PrintDialog printdlg1 = new PrintDialog();
            printdlg1.PrinterSettings = new PrinterSettings();
            // Sends the text only when the user confirms the dialog. Cancelling sends nothing.
            if (DialogResult.OK == printdlg1.ShowDialog(owner))
            {
                RawPrinterHelper.SendStringToPrinter(printdlg1.PrinterSettings.PrinterName, documentData);
            }
		}
		
		/// <summary>
		/// Has the shell print the file at path document with its registered printto handler. When
		/// a printer name is given, it is passed quoted so that names with spaces stay one
		/// argument. Start returns without waiting for printing to finish. ErrorDialog makes the
		/// shell show its own dialog if the file cannot be opened.
		/// </summary>
		public virtual void printdoc(string document, string strPrinterName = null)
		{
			using Process p = new Process();
			
			p.StartInfo.FileName = document;
			p.StartInfo.UseShellExecute = true;
			p.StartInfo.Verb = "printto";
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
			
			if (strPrinterName != null) {
				p.StartInfo.Arguments = "\"" + strPrinterName + "\"";
			}
			
			p.StartInfo.ErrorDialog = true;
			p.Start();
		}


		public virtual void AddHeader(StructExportHeader structExportHeader, EnumModeLevel enModusLevel)
		{
			string strItem = m_classLanguage.GetLanguageString("Date");
			string strLabel = "";
			string strData = "";
		    // Records where the header begins, so that M_strHeader can be cut from the builder
		    // afterwards without any earlier content.
		    int nHeaderStart = m_sBuilder.Length;
		    m_sBuilder.AppendFormat("{0} {1}\r\n", ClassPrintFkt.SetSpace(cnCol1Len, strItem + ":"), m_dt.ToShortDateString());
			for (int n = 0; n < ClassPrintFkt.cnstrArrPrnHeader2.Length; n++) {
				strItem = m_classLanguage.GetLanguageString(ClassPrintFkt.cnstrArrPrnHeader2[n]);

				strLabel = ClassPrintFkt.SetSpace(cnCol1Len, strItem + ":");
				strData = structExportHeader.GetData((StructExportHeader.EnumDataID)n);
				m_sBuilder.AppendFormat("{0} {1}\r\n", strLabel, strData);
			}
			strItem = m_classLanguage.GetLanguageString("Mode");
			m_sBuilder.AppendFormat("{0} {1}\r\n", ClassPrintFkt.SetSpace(cnCol1Len, strItem + ":"), m_classLanguage.GetLanguageString(enModusLevel.ToString()));

			m_sBuilder.AppendLine();
			m_sBuilder.AppendFormat("{0}:\r\n", m_classLanguage.GetLanguageString("Modes"));
			// Enum.GetNames lists the members in order of their values. The legend shows each mode
			// as its first letter plus its name, for example "Abc" gives "A: Abc". It stops after
			// the chosen mode, so only that mode and those before it are listed.
			foreach(string strMode in Enum.GetNames(typeof(EnumModeLevel)))
			{
				strItem = strMode[0].ToString() + ": " + strMode;
				// English needs no translation column, because the legend already shows the
				// English member names.
				if (M_enLanguage.M_enLanguageCode == StructLanguage.EnumLanguageCode.English) {
					m_sBuilder.AppendFormat("{0}\r\n", strItem);
				} else {
					m_sBuilder.AppendFormat("{0} {1}\r\n", ClassPrintFkt.SetSpace(cnCol1Len, strItem), m_classLanguage.GetLanguageString(strMode));
				}
				
				if (strMode == enModusLevel.ToString()) {
					break;
				}
			}
			m_sBuilder.AppendFormat("\r\n{0}\r\n", new String('-', 70));
			m_sBuilder.AppendLine();
		    // Takes everything appended since nHeaderStart, including the separator line and the
		    // blank line after it.
		    M_strHeader = m_sBuilder.ToString().Substring(nHeaderStart);
		}


		public virtual void AddDevice(EnumNodeID enNodeIdMask, string strDeviceName, CMatrix.ClassTransfer.ClassValueProfile classValueProfileDevice, string strHelp=null)
		{
			string strValName = "";
			int nDesignator = 0;
			EnumNodeID enNodeId = new EnumNodeID();
		    
			m_sBuilder.AppendLine();
			classValueProfileDevice.GetDeviceName(out strValName, out enNodeId, out nDesignator);
			// Indents the device line by three spaces and pads the designator to five digits, so
			// that 42 prints as "00042".
			m_sBuilder.AppendFormat("   {0:00000} {1}\r\n", nDesignator, strValName);
		}


		public virtual void AddModule(EnumNodeID enNodeIdMask, string strFullPath, CMatrix.ClassTransfer.ClassValueProfile classValueProfileModule, string strHelp = null)
		{
			string strValName = "";
			int nDesignator = 0;

			m_sBuilder.AppendLine();
			classValueProfileModule.GetValueName(out strValName, out nDesignator);
			// Adds one bar after the designator to show the module level, one step deeper than the
			// device.
			m_sBuilder.AppendFormat("   {0:00000}  | {1}\r\n", nDesignator, strValName);
		}


		public virtual void AddValuePrf(StructNodeValueNum structNodeValueNum, string strFullPathVal, CMatrix.ClassTransfer.ClassValueProfile classValueProfileModule, string strUnitName, string strHelp = null)
		{
			// Profiles that report IsEmpty write nothing, not even the blank line.
			if (!(classValueProfileModule.IsEmpty)) {
				// The first letter of the access mode level marks the line, matching the letters
				// in the header legend.
				char chLevel = classValueProfileModule.M_structAccessID.M_enModusLevel.ToString().First();
				string strValName = "";
				int nDesignator = 0;
				m_sBuilder.AppendLine();
				classValueProfileModule.GetValueName(out strValName, out nDesignator);
				m_sBuilder.AppendFormat("{0}  {1:00000}  |  | {2}\r\n", chLevel, nDesignator, strValName);
			}
		}


		public virtual void AddParenthesis(StructNodeValueNum structNodeValueNumM0, string strFullPathVal, string strHelp = null)
		{
			// no check if parenthesis need to be set
				m_sBuilder.AppendLine();
				// Written at value level with designator 0, using the translated label for basic
				// adjustment.
				m_sBuilder.AppendFormat("   {0:00000}  |  | {1} {2}\r\n", 0, "(#)", ClassLanguageString.GetLanguageString(M_enLanguage, "Basic adjustment"));
		}
		
		/// <summary>
		/// Builds one parameter line as text with two bars for the level, then inserts three bars
		/// at fixed offsets. For designator 42, mode letter A and name N, the line becomes "A 00042
		/// |  |  | N". The text is then padded to 40 characters before the bars go in, so the data
		/// starts at column 44 unless the name is longer.
		/// </summary>
		public virtual void AddParameterPrfAndData(StructParameterPrfAndData structParameterPrfAndData)
		{
			string strData = structParameterPrfAndData.structShowData != null ? string.Format("{0}", structParameterPrfAndData.structShowData) : "";
			string strName = structParameterPrfAndData.classParameterProfile.M_strParameterName;
			EnumModeLevel enModusLevel = structParameterPrfAndData.classParameterProfile.M_enModusLevel;
			int nDesignator = structParameterPrfAndData.classParameterProfile != null ? structParameterPrfAndData.classParameterProfile.M_Designator : 0;

			string strDes = string.Format("{0:00000} ", nDesignator);
			// Pads the designator and its trailing space to 12 characters. A designator with more
			// than five digits makes the text longer and moves the later columns to the right.
			string strBlank = ClassPrintFkt.SetSpace(12 - strDes.Length, "");

			string strMode = enModusLevel.ToString().Substring(0, 1);
			strDes = string.Format("{0} {1} {2}", strMode, strDes + strBlank, strName);
			// A negative width here gives an empty pad, so a long name pushes the data further
			// right instead of being cut.
			strBlank = ClassPrintFkt.SetSpace(40 - strDes.Length, "");
			string strLine = string.Format("{0} {1}\r\n", strDes + strBlank, strData);


			strLine = strLine.Insert(cnLineOffs0, cnstrLine);
			strLine = strLine.Insert(cnLineOffs1, cnstrLine);
			strLine = strLine.Insert(cnLineOffs2, cnstrLine);

			m_sBuilder.Append(strLine);

		}
		
		/// <summary>
		/// Returns the same text as ToString. Nothing is shortened.
		/// </summary>
		public string ToShortString()
		{
			return m_sBuilder.ToString();
		}
		
		public override string ToString()
		{
			return m_sBuilder.ToString();
		}

		/// <summary>
		/// Carries everything known about one parameter into AddParameterPrfAndData. ClassPrint
		/// uses only structShowData and classParameterProfile. ClassPrint3 also stores the default,
		/// the list, help, minimum, maximum and nDiff in its table.
		/// </summary>
		public struct StructParameterPrfAndData
		{
			public StructNodePath structNodePath;
			public string strFullPathName;
			public CMatrix.ClassTransfer.ClassParameterProfile classParameterProfile;
			public CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding_ParameterData;
			public StructShowData? structShowData;
			public string strHelp;
			public StructShowData? structShowDataDefault;
			public StructShowData[] arrStructShowDataList;
			public StructShowData? structShowDataMin;
			public StructShowData? structShowDataMax;
			public int? nDiff;
		}
	}
	
	
	
	/// <summary>
	/// Builds the same report as ClassPrint, but with tabs as separators, and records each item as
	/// a row of m_dtab. The Ebende column holds the EnumPrintTreeLvl level of the row. Every Add
	/// method is overridden, so ClassPrint's own builder stays empty and all the text collects in
	/// the private builder declared here.
	/// </summary>
	public class ClassPrint3 : ClassPrint, IClassPrint
	{
		private string m_strHeader = "";
		private List<object> m_listObjData = new List<object>();

		private DataTable m_dtab = new DataTable("Print");

		/// <summary>
		/// A separate private builder that hides the base one. ToString and ToShortString here read
		/// this builder.
		/// </summary>
		private System.Text.StringBuilder m_sBuilder = new System.Text.StringBuilder(1024);


		/// <summary>
		/// ToString of each member becomes the name of a table column. Renaming a member renames
		/// its column, and any code that reads the table by name must change with it.
		/// </summary>
		public enum EnumTabName
		{
			Mode,
			Ebende,
			Designator,
			FullPath,
			Name,
			Data,
			DataDef,
			DataList,
			Min,
			Max,
			Diff,
			UnitName,
			Help
		}


		public ClassPrint3(StructLanguage enLanguage) : base(enLanguage)
		{
			
			// Columns not set by a given Add method stay DBNull in that row.
			m_dtab.Columns.Add(EnumTabName.Mode.ToString(), typeof(char));
			m_dtab.Columns.Add(EnumTabName.Ebende.ToString(), typeof(int));
			m_dtab.Columns.Add(EnumTabName.Designator.ToString(), typeof(int));
			m_dtab.Columns.Add(EnumTabName.FullPath.ToString(), typeof(string));
			m_dtab.Columns.Add(EnumTabName.Name.ToString(), typeof(string));
			m_dtab.Columns.Add(EnumTabName.Data.ToString(), typeof(object));
			m_dtab.Columns.Add(EnumTabName.DataDef.ToString(), typeof(object));
			m_dtab.Columns.Add(EnumTabName.DataList.ToString(), typeof(object));
			m_dtab.Columns.Add(EnumTabName.Min.ToString(), typeof(object));
			m_dtab.Columns.Add(EnumTabName.Max.ToString(), typeof(object));
			m_dtab.Columns.Add(EnumTabName.Diff.ToString(), typeof(object));
			m_dtab.Columns.Add(EnumTabName.UnitName.ToString(), typeof(string));
			m_dtab.Columns.Add(EnumTabName.Help.ToString(), typeof(string));
		}
		
		public string M_strHeader { get { return m_strHeader; } }


		public DataTable M_dataTable { get { return m_dtab; } }


		/// <summary>
		/// Builds the header in a local builder, so that m_strHeader holds only the header. It then
		/// appends the header to the report followed by a line of 110 dashes. No table row is added
		/// for the header. A second call replaces m_strHeader but appends the header to the report
		/// again.
		/// </summary>
		public override void AddHeader(StructExportHeader structExportHeader, EnumModeLevel enModusLevel)
		{
			string strItem = m_classLanguage.GetLanguageString("Date");
			string strData = "";
			System.Text.StringBuilder sB = new System.Text.StringBuilder();
			sB.AppendFormat("{0}:\t{1}\r\n", strItem, m_dt.ToShortDateString());
			for (int n = 0; n < ClassPrintFkt.cnstrArrPrnHeader2.Length; n++) {
				strItem = m_classLanguage.GetLanguageString(ClassPrintFkt.cnstrArrPrnHeader2[n]);
				strData = structExportHeader.GetData((StructExportHeader.EnumDataID)n);
				sB.AppendFormat("{0}:\t{1}\r\n", strItem, strData);
			}
			strItem = m_classLanguage.GetLanguageString("Mode");
			sB.AppendFormat("{0}:\t{1}\r\n", strItem, m_classLanguage.GetLanguageString(enModusLevel.ToString()));
			sB.AppendLine();

			sB.AppendFormat("{0}:\r\n", m_classLanguage.GetLanguageString("Modes"));
			foreach(string strMode in Enum.GetNames(typeof(EnumModeLevel)))
			{
				strItem = strMode[0].ToString() + ": " + strMode;
				if (M_enLanguage.M_enLanguageCode == StructLanguage.EnumLanguageCode.English) {
					sB.AppendFormat("{0}\r\n", strItem);
				} else {
					sB.AppendFormat("{0}:\t{1}\r\n", strItem, m_classLanguage.GetLanguageString(strMode));
				}
				if (strMode == enModusLevel.ToString()) {
					break;
				}
			}
			sB.AppendLine();
			m_strHeader = sB.ToString();
			
			m_sBuilder.Append(m_strHeader);
			m_sBuilder.AppendLine();
			m_sBuilder.Append(new String('-', 110));
			m_sBuilder.AppendLine();
		}
		
		public override void AddDevice(EnumNodeID enNodeIdMask, string strDeviceName, ClassValueProfile classValueProfileDevice, string strHelp=null)
		{
			string strValName = "";
			int nDesignator = 0;
			EnumNodeID enNodeId = new EnumNodeID();
			
			classValueProfileDevice.GetDeviceName(out strValName, out enNodeId, out nDesignator);
			m_sBuilder.AppendLine();
			// Two blank lines set each device apart from the item before it in the tab text.
			m_sBuilder.AppendLine();
			m_sBuilder.AppendFormat("\t{0:00000}\t{1}\r\n", nDesignator, strValName);
			
			DataRow rowNew = m_dtab.Rows.Add();
			rowNew[EnumTabName.Ebende.ToString()] = (int)EnumPrintTreeLvl.Device;
			rowNew[EnumTabName.Designator.ToString()] = nDesignator;
			rowNew[EnumTabName.Name.ToString()] = strValName;
			// For a device, the full path column gets the device name. Other levels leave FullPath
			// empty.
			rowNew[EnumTabName.FullPath.ToString()] = strValName;
			if (!string.IsNullOrEmpty(strHelp)) {
				rowNew[EnumTabName.Help.ToString()] = strHelp;
			}
		}
		
		public override void AddModule(EnumNodeID enNodeIdMask, string strFullPath, ClassValueProfile classValueProfileModule, string strHelp = null)
		{
			// The first letter of the access mode level becomes both the text prefix and the Mode
			// cell, matching the header legend.
			char chLevel = classValueProfileModule.M_structAccessID.M_enModusLevel.ToString().First();
			string strValName = "";
			int nDesignator = 0;
			classValueProfileModule.GetValueName(out strValName, out nDesignator);
			m_sBuilder.AppendLine();
			m_sBuilder.AppendFormat("{0}\t{1:00000}\t|\t{2}\r\n", chLevel, nDesignator, strValName);
			
			DataRow rowNew = m_dtab.Rows.Add();
			rowNew[EnumTabName.Ebende.ToString()] = (int)EnumPrintTreeLvl.Module;
			rowNew[EnumTabName.Mode.ToString()] = chLevel;
			rowNew[EnumTabName.Designator.ToString()] = nDesignator;
			rowNew[EnumTabName.Name.ToString()] = strValName;
			if (!string.IsNullOrEmpty(strHelp)) {
				rowNew[EnumTabName.Help.ToString()] = strHelp;
			}
		}
		
		public override void AddValuePrf(StructNodeValueNum structNodeValueNum, string strFullPathVal, ClassValueProfile classValueProfileModule, string strUnitName, string strHelp = null)
		{
			// Empty profiles add neither text nor a table row.
			if (!(classValueProfileModule.IsEmpty)) {
				char chLevel = classValueProfileModule.M_structAccessID.M_enModusLevel.ToString().First();
				string strValName = "";
				int nDesignator = 0;
				classValueProfileModule.GetValueName(out strValName, out nDesignator);
				m_sBuilder.AppendLine();
				m_sBuilder.AppendFormat("{0}\t{1:00000}\t|\t|\t{2}\r\n", chLevel, nDesignator, strValName);
				
				DataRow rowNew = m_dtab.Rows.Add();
				rowNew[EnumTabName.Mode.ToString()] = chLevel;
				rowNew[EnumTabName.Ebende.ToString()] = (int)EnumPrintTreeLvl.ValuePrf;
				rowNew[EnumTabName.Designator.ToString()] = nDesignator;
				rowNew[EnumTabName.Name.ToString()] = strValName;
				rowNew[EnumTabName.UnitName.ToString()] = strUnitName;
				if (!string.IsNullOrEmpty(strHelp)) {
					rowNew[EnumTabName.Help.ToString()] = strHelp;
				}
				// The Data cell holds a StructShowData with empty data and the profile's unit, so
				// readers of the table can see the unit on value rows.
				rowNew[EnumTabName.Data.ToString()] = new StructShowData("", classValueProfileModule.M_strUnitName);
			}
		}
		
		public override void AddParenthesis(StructNodeValueNum structNodeValueNumM0, string strFullPathVal, string strHelp = null)
		{
			// no check if parenthesis need to be set
			string strValueName = string.Format("{0} {1}", "(#)", ClassLanguageString.GetLanguageString(M_enLanguage, "Basic adjustment"));
			m_sBuilder.AppendLine();
			m_sBuilder.AppendFormat("\t{0:00000}\t|\t|\t{1} {2}\r\n", 0, "(#)", ClassLanguageString.GetLanguageString(M_enLanguage, "Basic adjustment"));
			
			DataRow rowNew = m_dtab.Rows.Add();
			rowNew[EnumTabName.Ebende.ToString()] = (int)EnumPrintTreeLvl.ValuePrf;
			rowNew[EnumTabName.Designator.ToString()] = 0;
			rowNew[EnumTabName.Name.ToString()] = strValueName;
			if (!string.IsNullOrEmpty(strHelp)) {
				rowNew[EnumTabName.Help.ToString()] = strHelp;
			}
		}
		
		public override void AddParameterPrfAndData(StructParameterPrfAndData structParameterPrfAndData)
		{
			string strData = structParameterPrfAndData.structShowData != null ? string.Format("{0}", structParameterPrfAndData.structShowData) : "";
			string strName = structParameterPrfAndData.classParameterProfile.M_strParameterName;
			EnumModeLevel enModusLevel = structParameterPrfAndData.classParameterProfile.M_enModusLevel;
			if (structParameterPrfAndData.structShowData != null) {
				StructShowData structShowData = (StructShowData)structParameterPrfAndData.structShowData;
				StructFormatID structFormatID = structParameterPrfAndData.classParameterProfile.M_structFormatID;
				// List values start without a leading tab, while other values get one. In the tab
				// text, non-list data therefore sits one column further right. A unit, when there
				// is one, follows after one more tab.
				if (structFormatID.IsList) {
					strData = string.Format("{0}", structShowData.M_strData);
					if (!string.IsNullOrEmpty(structShowData.M_strUnit)) {
						strData += string.Format("\t{0}", structShowData.M_strUnit);
					}
				} else {
					strData = string.Format("\t{0}", structShowData.M_strData);
					if (!string.IsNullOrEmpty(structShowData.M_strUnit)) {
						strData += string.Format("\t{0}", structShowData.M_strUnit);
					}
				}
			}
			int nDesignator = structParameterPrfAndData.classParameterProfile != null ? structParameterPrfAndData.classParameterProfile.M_Designator : 0;
			string strMode = enModusLevel.ToString().Substring(0, 1);
			// Three bars mark the parameter level, one deeper than the value level written by
			// AddValuePrf.
			string strTxt = string.Format("{0}\t{1:00000}\t|\t|\t|\t{2}\t{3}\r\n", strMode, nDesignator, strName, strData);
			m_sBuilder.Append(strTxt);
			
			DataRow rowNew = m_dtab.Rows.Add();
			rowNew[EnumTabName.Mode.ToString()] = strMode;
			rowNew[EnumTabName.Ebende.ToString()] = (int)EnumPrintTreeLvl.ParameterPrfData;
			rowNew[EnumTabName.Designator.ToString()] = nDesignator;
			rowNew[EnumTabName.Name.ToString()] = strName;
			rowNew[EnumTabName.Data.ToString()] = structParameterPrfAndData.structShowData;
			// Optional details are stored only when present, so a DBNull cell means the caller
			// gave no value for it.
			if (structParameterPrfAndData.structShowDataDefault != null) {
				rowNew[EnumTabName.DataDef.ToString()] = structParameterPrfAndData.structShowDataDefault;
			}
			if (structParameterPrfAndData.arrStructShowDataList != null && structParameterPrfAndData.arrStructShowDataList.Length > 0) {
				rowNew[EnumTabName.DataList.ToString()] = structParameterPrfAndData.arrStructShowDataList;
			}
			if (!string.IsNullOrEmpty(structParameterPrfAndData.strHelp)) {
				rowNew[EnumTabName.Help.ToString()] = structParameterPrfAndData.strHelp;
			}
			if (structParameterPrfAndData.structShowDataMin != null) {
				rowNew[EnumTabName.Min.ToString()] = structParameterPrfAndData.structShowDataMin;
			}
			if (structParameterPrfAndData.structShowDataMax != null) {
				rowNew[EnumTabName.Max.ToString()] = structParameterPrfAndData.structShowDataMax;
			}
			if (structParameterPrfAndData.nDiff != null) {
				rowNew[EnumTabName.Diff.ToString()] = structParameterPrfAndData.nDiff;
			}
		}
		
		/// <summary>
		/// Joins the list entries, ending each with ";\n". For the entries a and b it gives
		/// "a;\nb;\n". An empty list gives "", and a null list makes the foreach throw a
		/// NullReferenceException.
		/// </summary>
		private static string GetListInfoStructShowData(ref StructParameterPrfAndData structParameterPrfAndData)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(512);
			foreach(var structShowData in structParameterPrfAndData.arrStructShowDataList)
			{
				sb.AppendFormat("{0};\n", structShowData);
			}
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Returns the same full text as ToString. It hides the base method, so a caller holding a
		/// ClassPrint reference reads the base builder, which stays empty for this class.
		/// </summary>
		public string ToShortString()
		{
			return m_sBuilder.ToString();
		}
		
		public override string ToString()
		{
			return m_sBuilder.ToString();
		}
	}
}
// Namespace MPI
