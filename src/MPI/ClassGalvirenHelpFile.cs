using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MPI
{
    /// <summary>
    /// Liest die Hilfetexte aus der Datei HTD.H (Help Text Data, C-Header der Nodes).
    /// Ein Eintrag pro Zeile:  { Hilfecode, Sprachcode, "Text" },
    /// Sprachcode: 00 = Englisch, 01 = Deutsch (StructLanguage.EnumLanguageCode).
    /// Ein '\' im Text ist ein Zeilenumbruch im Hilfefenster; steht er am Zeilenende,
    /// geht der Text in der nächsten Zeile weiter.
    /// Kommentare (/* */, //) und Präprozessorzeilen (#) werden überlesen.
    /// </summary>
    public static class ClassGalvirenHelpFile
    {
        #region struct StructHelpData
        public struct StructHelpData
        {
            public StructHelpData(int nHelpID, string strLangID, string strHelpText)
                : this()
            {
                M_nHelpID = nHelpID;
                M_strLangID = strLangID;
                M_strHelpText = strHelpText;
            }

            /// <summary>Hilfecode (Designator im Value-/Parameterprofil)</summary>
            public int M_nHelpID { get; private set; }
            /// <summary>Sprachcode zweistellig ("00", "01")</summary>
            public string M_strLangID { get; private set; }
            /// <summary>Hilfetext wie in der Datei (mit Anführungszeichen und '\')</summary>
            public string M_strHelpText { get; private set; }

            public bool IsEmpty { get { return string.IsNullOrEmpty(M_strLangID) || M_strHelpText == null; } }

            public override string ToString()
            {
                return string.Format("{0};{1};{2}", M_nHelpID, M_strLangID, M_strHelpText);
            }
        }
        #endregion

        #region GetData
        /// <summary>
        /// Alle Hilfetexte der Datei; Zeilen ohne Eintrag werden leere Einträge (IsEmpty).
        /// </summary>
        public static StructHelpData[] GetData(string strFilename)
        {
            List<StructHelpData> list = new List<StructHelpData>();
            string[] arrLines = File.ReadAllLines(strFilename, Encoding.Default);
            bool bComment = false;
            for (int nLine = 0; nLine < arrLines.Length; nLine++)
            {
                string strLine = arrLines[nLine];

                // Fortsetzungszeilen anhängen (der '\' bleibt als Zeilenumbruch stehen)
                while (strLine.TrimEnd().EndsWith("\\") && nLine + 1 < arrLines.Length)
                {
                    strLine = strLine.TrimEnd() + arrLines[++nLine].Trim();
                }

                strLine = RemoveComment(strLine, ref bComment);
                list.Add(GetLine(strLine));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Entfernt Kommentare außerhalb der Anführungszeichen
        /// </summary>
        private static string RemoveComment(string strLine, ref bool bComment)
        {
            StringBuilder sBuilder = new StringBuilder(strLine.Length);
            bool bString = false;
            for (int n = 0; n < strLine.Length; n++)
            {
                char c = strLine[n];
                char cNext = n + 1 < strLine.Length ? strLine[n + 1] : '\0';
                if (bComment)
                {
                    if (c == '*' && cNext == '/')
                    {
                        bComment = false;
                        n++;
                    }
                    continue;
                }
                if (!bString && c == '/' && cNext == '*')
                {
                    bComment = true;
                    n++;
                    continue;
                }
                if (!bString && c == '/' && cNext == '/')
                {
                    break;
                }
                if (c == '"')
                {
                    bString = !bString;
                }
                sBuilder.Append(c);
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// { Hilfecode, Sprachcode, "Text" },  ->  StructHelpData
        /// </summary>
        private static StructHelpData GetLine(string strLine)
        {
            string str = strLine.Trim();
            if (str.Length == 0 || str.StartsWith("#"))
            {
                return new StructHelpData();
            }
            if (str.StartsWith("{"))
            {
                str = str.Substring(1);
            }
            str = str.TrimEnd(' ', '\t', ',', ';');
            if (str.EndsWith("}"))
            {
                str = str.Substring(0, str.Length - 1);
            }

            string[] arrParts = str.Split(new char[] { ',' }, 3);
            int nHelpID;
            byte uLangID;
            if (arrParts.Length == 3
                && int.TryParse(arrParts[0].Trim(), out nHelpID)
                && byte.TryParse(arrParts[1].Trim(), out uLangID))
            {
                return new StructHelpData(nHelpID, uLangID.ToString("00"), arrParts[2].Trim());
            }
            return new StructHelpData();
        }
        #endregion
    }
}
