using System;
using System.Windows.Forms;

using NamespaceUserCtrlTreeView;
using CALDAZA;

namespace MPI
{
    public partial class mdiMPI
    {
        #region class ClassNameUnit...
        /// <summary>
        /// Name und Einheit eines Wertes für die Anzeige (Prozesswert / Quellwert)
        /// mit dem Prozesswert (Dest) und seinem Quellwert (Src) für den Scan im tmGalviren.
        /// </summary>
        public class ClassNameUnit
        {
            /// <summary>
            /// Both ClassNameUnit objects built by GetProcessValueAndSourceValue() carry the same
            /// Dest and Src pair. Only name and unit differ between them, and for the source value
            /// they stay "" when there is no source or its profile cannot be read.
            /// </summary>
            public string m_ValueName = "";
            public string m_ValueUnit = "";
            public StructNodeValueNum m_structDestNodeValueNum = new StructNodeValueNum();
            public StructNodeValueNum m_structSrcNodeValueNum = new StructNodeValueNum();

            public override string ToString()
            {
                return string.Format("{0} [{1}]; Dest: {2}; Src: {3}", m_ValueName, m_ValueUnit, m_structDestNodeValueNum, m_structSrcNodeValueNum);
            }
        }
        #endregion ... class ClassNameUnit

        #region struct StructParameterCoding_Value...
        /// <summary>
        /// Roher Parameterwert (z.B. Sliderstellung), der in die Anzeige umgerechnet wird
        /// </summary>
        internal struct StructParameterCoding_Value
        {
            /// <summary>
            /// The ": this()" zeroes the struct first. Older C# compilers require every field,
            /// including the hidden backing field of M_nPrgVal, to be assigned before a property
            /// setter may be called in a struct constructor.
            /// </summary>
            public StructParameterCoding_Value(int nPrgVal) : this()
            {
                M_nPrgVal = nPrgVal;
            }
            public int M_nPrgVal { get; private set; }
        }
        #endregion ... struct StructParameterCoding_Value

        #region GetProcessValueAndSourceValue
        /// <summary>
        /// Ermittelt Name und Einheit des Prozesswertes und seines Quellwertes aus dem Werte-Profil (m_classVM).
        /// Beide Ergebnisse enthalten den Prozesswert als Dest und den Quellwert als Src (leer, wenn es keinen gibt).
        /// </summary>
        private bool GetProcessValueAndSourceValue(StructNodeValueNum structNodeValueNum, out ClassNameUnit classProcessValue, out ClassNameUnit classSourceValue)
        {
            classProcessValue = new ClassNameUnit();
            classSourceValue = new ClassNameUnit();

            CMatrix.ClassTransfer.ClassValueProfile classVP = null;
            // false only when the process value itself has no profile. The out objects are then
            // fresh, empty ClassNameUnit instances, never null.
            if (!m_cMatrix.m_classVM.GetData(structNodeValueNum, out classVP))
                return false;

            // A source that is not a value number is replaced by an empty StructNodeValueNum, so
            // Src is empty in both results and the source lookup below is skipped.
            StructNodeValueNum structNodeValueNumSrc = classVP.M_structSourceNodeValNum.IsValueNum
                                                        ? classVP.M_structSourceNodeValNum
                                                        : new StructNodeValueNum();

            string strUnit = classVP.M_strUnitName;
            // The profile unit is only the starting value; GetShowUnitName may replace it through
            // ref.
            m_cMatrix.GetShowUnitName(structNodeValueNum, ref strUnit);

            classProcessValue.m_ValueName = classVP.M_ValueName;
            classProcessValue.m_ValueUnit = strUnit;
            classProcessValue.m_structDestNodeValueNum = structNodeValueNum;
            classProcessValue.m_structSrcNodeValueNum = structNodeValueNumSrc;

            classSourceValue.m_structDestNodeValueNum = structNodeValueNum;
            classSourceValue.m_structSrcNodeValueNum = structNodeValueNumSrc;

            CMatrix.ClassTransfer.ClassValueProfile classVPSrc = null;
            if (!structNodeValueNumSrc.IsEmpty && !m_cMatrix.m_classVM.IsData(structNodeValueNumSrc))
                ScanValueProfile("GetProcessValueAndSourceValue()", structNodeValueNumSrc, EnumQueueType.WithCache);   // z.B. der PC-Node: sofort da
            if (!structNodeValueNumSrc.IsEmpty && m_cMatrix.m_classVM.GetData(structNodeValueNumSrc, out classVPSrc))
            {
                string strUnitSrc = classVPSrc.M_strUnitName;
                m_cMatrix.GetShowUnitName(structNodeValueNumSrc, ref strUnitSrc);
                classSourceValue.m_ValueName = classVPSrc.M_ValueName;
                classSourceValue.m_ValueUnit = strUnitSrc;
            }
            ClassLogFile.WriteFunctionData("GetProcessValueAndSourceValue()", classProcessValue + "; " + classSourceValue);
            return true;
        }
        #endregion

        #region SendPrHApplnTrnsEdtPrm
        /// <summary>
        /// Sendet EDIT_PRM mit dem Wert uPrmData an den Parameter.
        /// PC-Node: die DLL antwortet sofort, abMsgOut enthält dann die Antwort (DATA_PRM) und es wird true zurückgegeben.
        /// Andere Nodes: abMsgOut ist der gesendete Frame, die Antwort kommt über updateTree(); Rückgabe false.
        /// </summary>
        private bool SendPrHApplnTrnsEdtPrm(StructNodeParameterNum structNodeParameterNum, uint uPrmData, out byte[,] abMsgOut)
        {
            // Allocated before the try so the out parameter is assigned even when the DLL call
            // throws.
            abMsgOut = new byte[1, CMatrix.cnSendBuffSize];
            var abMsgIn = new byte[1, CMatrix.cnRcvBuffSize];
            try
            {
                ClassDllApi.DllPrHApplnTrnsEdtPrm(structNodeParameterNum, uPrmData, abMsgOut);
                ClassGlobalFunction.PcPrepareFrame(ref abMsgOut);

                EnumNodeID enDestNodeID;
                if (!ClassGlobalFunction.GetSrcNodeNum(abMsgOut, out enDestNodeID))
                    return false;

                // Node IDs are bit flags. Any shared bit with the own node means the frame is
                // handled locally by DllPrHandler instead of being routed.
                if ((enDestNodeID & m_SrcNodeNum.M_enNodeID) > 0)
                {
                    // der Parameter gehört dem PC-Node
                    ClassDllApi.DllPrHandler(abMsgOut, abMsgIn);
                    // A reply of type DATA_FRAME is not taken as the answer: false is returned and
                    // abMsgOut still holds the sent frame.
                    if (abMsgIn[0, 1] == DATA_FRAME)
                        return false;
                    // Only on this path does abMsgOut become the reply, which is what a true
                    // result promises the caller.
                    abMsgOut = abMsgIn;
                    return true;
                }
                // Routed frames are answered later, so this path always ends with false.
                PcRouter("SendPrHApplnTrnsEdtPrm()", ref abMsgOut, ref abMsgIn, EnumQueueType.Direct);
            }
            catch (Exception exception)
            {
                ClassLogFile.TraceException("frmMain.SendPrHApplnTrnsEdtPrm()", exception);
            }
            return false;
        }
        #endregion

        #region OnSaveParameterNumAndData
        /// <summary>
        /// Antwort (DATA_PRM) auf das SET_PRM aus savePrmData(): beendet die Prüfung des Speicherns
        /// und übernimmt den Parameter-Status des Nodes.
        /// </summary>
        private void OnSaveParameterNumAndData(object sender, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding)
        {
            // Invoke blocks until the UI thread has run the handler, so the checks below never
            // race with tree or flag changes.
            if (InvokeRequired)
            {
                Invoke(new DelOnSaveParameterNumAndData(OnSaveParameterNumAndData), sender, classParameterCoding);
                return;
            }
            try
            {
                // Ignored replies return before the handler is removed, so it stays subscribed and
                // waits for the matching answer.
                if (classParameterCoding == null || classParameterCoding.IsEditModusActive ||
                    classParameterCoding.IsMaxValueCounter || classParameterCoding.IsMaxParameterCounter)
                    return;

                object objTag = treeViewNew.GetSelectedNode_Tag();
                if (!(objTag is UserControlTreeView.StructParameterNodes))
                    return;
                var structParameterNodes = (UserControlTreeView.StructParameterNodes)objTag;
                if (structParameterNodes.M_structNodeParameterNum.CompareTo(classParameterCoding.M_structNodeParameterNum) != 0)
                    return;     // nicht die Antwort auf das Speichern

                EventSaveParameterNumAndDataHandler handler = OnSaveParameterNumAndData;
                // "-=" removes only one copy per call, so the loop runs until no subscription of
                // this handler is left in the invocation list.
                while (EventSaveParameterNumAndData != null && Array.IndexOf(EventSaveParameterNumAndData.GetInvocationList(), handler) >= 0)
                    EventSaveParameterNumAndData -= OnSaveParameterNumAndData;

                m_classSerialFlags.ClearCheckFrame();
                m_editPrmStatus = (EnumParStatus)classParameterCoding.M_uParStatus;

                string strText = string.Format("{0}; sent: {1}; received: {2}", classParameterCoding.M_structNodeParameterNum, m_uEditTimeOut_PrmData, classParameterCoding.M_uParData);
                // A read-back value that differs from the value sent is only logged; the status is
                // taken over anyway.
                if (classParameterCoding.M_uParData != m_uEditTimeOut_PrmData)
                    strText = "Exception 2000: The parameter is different! " + strText;
                ClassLogFile.WriteFunctionData("OnSaveParameterNumAndData()", strText);
            }
            catch (Exception exception)
            {
                ClassLogFile.TraceException("frmMain.OnSaveParameterNumAndData()", exception);
            }
        }
        #endregion

        #region IsEditMode
        /// <summary>
        /// true, solange ein Parameter im Edit-Modus ist (Anzeige oder Status des Nodes).
        /// </summary>
        private bool IsEditMode()
        {
            // Edit mode holds if either the parameter control is editing or the node reported the
            // IsEdit status flag.
            bool bEditMode = userControlParameter1.IsEditMode || (m_editPrmStatus & EnumParStatus.IsEdit) != 0;
            if (bEditMode)
                ClassLogFile.WriteFunctionData("IsEditMode()", string.Format("edit mode active: {0}", m_editPrmStatus));
            return bEditMode;
        }
        #endregion
    }
}
