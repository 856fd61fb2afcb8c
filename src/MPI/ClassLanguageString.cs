/*
 * Translates fixed English UI texts to German using a two-column table whose English column is
 * also the lookup key. A nested helper, created once through a static field, maps each English
 * string to its row index. Every public GetLanguageString overload hands off to that helper,
 * passing either the instance's current language or a caller-supplied one. Text not found in the
 * table comes back unchanged, so any string may be passed and at worst returns untranslated.
 */
using System.Collections.Generic;
using CALDAZA;

namespace MPI
{
    public class ClassLanguageString
    {
        /// <summary>
        /// Langauge data class
        /// </summary>
        private class ClassLanguageData
        {
            /// <summary>
            /// Static, so every helper instance shares it; it is filled by the constructor. It uses
            /// the default case-sensitive ordinal comparison, so "Tag" and "TAG number" are
            /// separate keys and "tag" would not match.
            /// </summary>
            private static Dictionary<string, int> m_dicLang = new Dictionary<string, int>();

            /// <summary>
            /// The values coincide with the column indexes of cnstrLanguage: 0 for English and 1
            /// for German.
            /// </summary>
            private enum EnumLangID
            {
                English = 0,
                German = 1,
            }

            public ClassLanguageData()
            {
                // GetLength(0) is the row count; column 0 of each row is the English key and
                // column 1 is its German text.
                int nCnt = cnstrLanguage.GetLength(0);
                for (int i = 0; i < nCnt; i++)
                {
                    string strKey = cnstrLanguage[i, 0];
                    // The first occurrence wins: "Language" appears at rows 3 and 24, so the key
                    // maps to 3. Because the dictionary is static, a second construction would
                    // find every key present and change nothing.
                    if ( ! m_dicLang.ContainsKey( strKey ) ) 
                    {
                        m_dicLang[strKey] = i;
                    }
                }
            }

            /// <summary>
            /// A known key selects the row and the language code selects the column. Example:
            /// German with "Cancel" finds row 20 and returns "Abbruch"; English returns column 0,
            /// which is "Cancel" itself.
            /// </summary>
            public string GetLanguageString(StructLanguage enLanguage, string strLangString)
            {
                // Unknown text, misspellings included, skips this block and is returned as given.
                // A null strLangString makes Dictionary.ContainsKey throw ArgumentNullException.
                if(m_dicLang.ContainsKey( strLangString ) )
                {
                    int nIndex = m_dicLang[ strLangString ] ;
                    switch( enLanguage.M_enLanguageCode )
                    {
                      case StructLanguage.EnumLanguageCode.German:
                        return cnstrLanguage[nIndex, 1];
                      case StructLanguage.EnumLanguageCode.English:
                      // Any code other than German, English included, gets column 0, which is the
                      // key's own text.
                      default:
                        return cnstrLanguage[nIndex,0];
                    }
                }
                return strLangString;
            }
        }

        #region Filter
        /// <summary>
        /// These are file-dialog filters made of pipe-separated description|pattern pairs. They are
        /// also keys in cnstrLanguage, so the German column supplies a translated filter with the
        /// same pair layout.
        /// </summary>
        public const string cnstrFilter_TxtAndAll= "Text File (*.txt)|*.txt|All Files (*.*)|*.*";
        public const string cnstrFileExportFilter = "GalvirenData (*.xml)|*.xml|All Files (*.*)|*.*";
        public const string cnstrFileFilterPCC = "PCCfiles(*.pcc)|*.pcc";
        public const string cnstrFileFilterReference = "Reference diagram (*.ref)|*.ref|All Files (*.*)|*.*";
        #endregion

        /// <summary>
        /// This must stay declared above m_classLanguageData. Static field initializers run in
        /// textual order, and the helper's constructor reads this array, which would still be null
        /// if it were declared later. Entries referring to const fields are compile-time constants
        /// and are unaffected by that order.
        /// </summary>
        private readonly static string[,] cnstrLanguage =
        {
             //English                             German
             { "Mode",                               "Modus"},
             { "Modes",                              "Modi"},
             { "Date",                              "Datum"},
             { "Language",                           "Sprache"},
             { "P-No",                                "P-Nr"},
             {"Tag",                                   "Tag"},
             { "Serial number",                       "Seriennummer"},
             { "Mounting unit",                        "Anlage"},
             { "Measuring point",                      "Messstelle"},
              { "TAG number",                         "TAG Nummer"},
             { "Parameters changed by",          "Werte geändert durch"},
             { "Parameters change date",         "Werte geändert am"},
             { cnstrExtendedPrint,                   "Ausführliches Drucken"},
             { cnBasicAdjustment,              "Allgemeine Einstellungen"},
             { "Monitoring",                           "Beobachtung"},
             { "Adjust",                               "Einstellung"},
             { "Setup",                                "Setup"},
             { "Calibration",                          "Kalibrierung"},
             { "Factory",                              "Firma"},
             { "OK",                                   "OK"},
             { "Cancel",                               "Abbruch"},
             { "Yes",                                  "Ja"},
             { "No",                                  "Nein"},
             { "Data",                                 "Daten"},
             { "Language",                            "Sprache"},
             { cnstrEnglish,                         "Englisch"},
             { cnstrGerman,                           "Deutsch"},
             { "Printer",                             "Drucker"},
             { "Document",                          "Dokument"},
             { "Option",                              "Option"},
             { "Parameter Table",                  "Parametertabelle"},
             { "Legend",                              "Legende"},
             { "Default setting",                   "Grundeinstellung"},
             { "Actual setting",                   "Vorliegende Einstellung"},
             { "Selectable item",                   "Auswählbare Einstellung"},
             { "Power: M12",                           "Stromversg.: M12"},
             { "Power: PC",                            "Stromversg.: PC"},
             { cnstrParameterData,                    "Parameter Daten"},
             { cnstrPrint,                             "drucken"},
             { cnstrExport,                             "exportieren"},
             { cnstrExportDataFile, "Daten exportieren"},
             { cnstrWindowsTextDataProcessing,              "Datenverarbeitung"},
             { cnstrTooltipSelectDefault,                   "Standardeinstellung (F9)"},
             { cnstrTooltipSelectSource,                    "System-Vorschlag (F10)"},
             { cnstrTooltipSave,                            "Speichern (F11)"},
             {cnstrTooltipUndo,                            "Abbruch (Esc or F12)"},
             {cnstrTooltipEdit,                              "Änderungsmodus"},
             {cnstrTooltipInputUserData,                     "Ausgabedten ändern"},
             {cnstrMandatoryField,                          "benötigte Eingabe"},
             {cnstrScanLength,                               "Länge einlesen"},
             {cnstrScanProfile,                              "Profile einlesen"},
             {cnstrScanPrmData ,                             "Parameter-Daten einlesen"},
             {cnstrScanDefaultPrmData,                       "Standard Parameter-Daten einlesen"},
             {cnstrScanListPrmData,                          "Liste der Parameter-Daten einlesen"},
             {cnstrScanOK ,                                  "Einlesen erfolgreich"},
             {"Error", "Fehler"},
             {cnstrCompare, "Vergleichen"},
             {"Import Parameter Data", "Import Parameter Daten"},
             {"Import Error", "Import Fehler"},
             {"Set prameter data", "Parameter-Daten setzten"},
             {"check result data", "Parameter-Daten prüfen"},
             {"Scan Matrix", "Matrix einlesen"},
             {"Calculated Data","Daten werden berechnet"},
             {"Import XML-file Result","Import XML-Datei Auswertung"},
             {"The XML-file can't not import!", "Die Daten konnten nicht eingelesen werden!"},
             {"The prameter data can't not import!","Es konnten nicht alle Parameter-Daten gesetzt werden!"},
             {cnstrFilter_TxtAndAll,                        "Text-Datei (*.txt)|*.txt|Alle Dateien (*.*)|*.*" },
             {cnstrFileExportFilter,                        "Galviren-Daten (*.xml)|*.xml|Alle Dateien (*.*)|*.*" },
             {cnstrFileFilterPCC,                           cnstrFileFilterPCC} ,
             { cnstrFileFilterReference, "Reference-Diagram (*.ref)|*.ref|Alle Dateien (*.*)|*.*"}
        };

        #region const string
        /// <summary>
        /// Each constant in this region also has a row in cnstrLanguage, so passing it to
        /// GetLanguageString always finds a translation.
        /// </summary>
        public const string cnstrEnglish = "English";
        public const string cnstrGerman = "German";
        public const string cnBasicAdjustment = "Basic adjustment";
        public const string cnstrParameterData = "Parameter Data";
        public const string cnstrPrint = "Print";
        public const string cnstrExport = "Export";
        public const string cnstrExportDataFile = "Export Data File";
        public const string cnstrMandatoryField = "mandatory field";
        public const string cnstrWindowsTextDataProcessing = "Data Processing";
        public const string cnstrScanLength   = "Scan Length";
        public const string cnstrScanProfile  = "Scan Profile";
        public const string cnstrScanPrmData  = "Scan Parameter Data";
        public const string cnstrScanDefaultPrmData  = "Scan Default Parameter Data";
        public const string cnstrScanListPrmData  = "Scan List Parameter Data";
        public const string cnstrScanOK       = "Scan: OK";
        public const string cnstrTooltipSelectDefault           = "Select Default (F9)";
        public const string cnstrTooltipSelectSource            = "Auto-Select (F10)";
        public const string cnstrTooltipSave                    = "Save (F11)";
        public const string cnstrTooltipUndo                    = "Cancel (Esc or F12)";
        public const string cnstrTooltipEdit                    = "Edit Mode";
        public const string cnstrTooltipInputUserData           = "change edit data";
        public const string cnstrCompare = "Compare";
        public const string cnstrExtendedPrint = "Extended Print";
       #endregion

       /// <summary>
       /// little language class
       /// </summary>
        private static ClassLanguageData m_classLanguageData = new ClassLanguageData();
        /// <summary>
        /// This is the language used by the instance overloads; it can be replaced later through
        /// M_enLanguage.
        /// </summary>
        private StructLanguage m_enLanguage = StructLanguage.Default();

        /// <summary>
        /// constructor
        /// </summary>
        public ClassLanguageString()
        {
            m_enLanguage = StructLanguage.Default();
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="enLanguage"></param>
        public ClassLanguageString(StructLanguage enLanguage) : this()
        {
            // This runs after this() has applied the default, so the passed language replaces it.
            m_enLanguage = enLanguage;
        }

        /// <summary>
        /// language code property
        /// </summary>
        public StructLanguage M_enLanguage
        {
            get { return m_enLanguage; }
            // Setting this changes only later calls made through this instance; the shared table
            // and the static overload are not affected.
            set { m_enLanguage = value; }
        }

        /// <summary>
        /// to retrieve language string
        /// </summary>
        /// <param name="enModeLevel"></param>
        /// <returns></returns>
        public string GetLanguageString(EnumModeLevel enModeLevel)
        {
            // The enum member's name is used as the key, so a member is translated only if its
            // name exactly matches an English entry; otherwise the name itself is returned.
            return GetLanguageString(enModeLevel.ToString());
        }


        /// <summary>
        /// GetLanguageString(string - MPI.ClassLanguageString)
        /// </summary>
        /// <param name="strLangString"></param>
        /// <returns></returns>
        public string GetLanguageString(string strLangString)
        {
            // This delegates with the instance's current language, so one shared table serves
            // every instance.
            return m_classLanguageData.GetLanguageString(m_enLanguage, strLangString) ;    
        }

        /// <summary>
        /// GetLanguageString(StructLanguage - MPI.ClassLanguageString)
        /// </summary>
        /// <param name="enLanguage"></param>
        /// <param name="strLangString"></param>
        /// <returns></returns>
        public static string GetLanguageString(StructLanguage enLanguage, string strLangString)
        {
            // No instance state is used here; the caller picks the language for this single call.
            return m_classLanguageData.GetLanguageString(enLanguage, strLangString);
        }
    }
}
