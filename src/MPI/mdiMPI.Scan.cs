/*
 * Sends node requests and feeds back any answer that comes straight from the DLL. Each scan method
 * has ClassDllApi write a request into a send-size buffer and passes it to SendFrame. SendFrame
 * either hands the frame to the DLL, when its source bit matches the PC node, or passes it to
 * PcRouter. Only a DLL answer is returned at once and handed to updateTree through SetFrameData.
 * The On... handlers run tree and panel updates on the UI thread, and the timers repeat node scans
 * for up to 100 ticks, reconnect, collect garbage, show the power source and save the UART log.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    public partial class mdiMPI
    {
        #region Anfragen an die Nodes
        /// <summary>
        /// Frame vervollständigen und senden. Ist der PC-Node das Ziel, antwortet die DLL sofort:
        /// dann steht die Antwort in frResp und es wird true zurückgegeben.
        /// </summary>
        private bool SendFrame(object sender, byte[,] frReq, out byte[,] frResp, EnumQueueType enQueueType)
        {
            // This runs before GetSrcNodeNum, so the node check reads the frame as prepared; frReq
            // is passed by ref and may be changed in place.
            ClassGlobalFunction.PcPrepareFrame(ref frReq);
            // The out parameter needs a value on both paths; the buffer has receive size because
            // DllPrHandler writes its answer into it, and on the router path it is passed to
            // PcRouter by ref.
            frResp = new byte[1, CMatrix.cnRcvBuffSize];
            EnumNodeID enNodeID;
            // EnumNodeID has one bit per node, so the AND tests whether the frame's source bit is
            // the PC node's bit; for example Node3 gives 0x08 & 0x08, which is not 0. If
            // GetSrcNodeNum fails, the frame goes to the router.
            if (ClassGlobalFunction.GetSrcNodeNum(frReq, out enNodeID) && (enNodeID & m_SrcNodeNum.M_enNodeID) != 0)
            {
                m_classWaiting2.SetPing(m_SrcNodeNum);
                ClassDllApi.DllPrHandler(frReq, frResp);
                // True only if byte 1 of the answer is not 0; a buffer the DLL left zeroed gives
                // false, and callers then skip SetFrameData.
                return frResp[0, 1] != 0;
            }
            // Frames for other nodes go to PcRouter with the caller's queue type; this path always
            // reports false.
            PcRouter(sender, ref frReq, ref frResp, enQueueType);
            return false;
        }

        /// <summary>
        /// Eine Antwort (z.B. des PC-Nodes) wie einen empfangenen Frame auswerten
        /// </summary>
        private void SetFrameData(object sender, byte[,] frameData)
        {
            // Runs updateTree on the calling thread, not through OnInvoke.
            updateTree(sender, frameData);
        }

        private byte ScanValueProfile(object sender, StructNodeValueNum structNodeValueNum, out byte[,] frameData, EnumQueueType enQueueType)
        {
            byte[,] frReq = new byte[1, CMatrix.cnSendBuffSize];
            ClassDllApi.DllPrHApplnTrnsReqValPfl(structNodeValueNum, m_enLanguage, frReq);
            // Returns the node ID as a byte when an answer came at once, else 0; a node ID of NONE
            // (0) would also return 0 and look like no answer.
            return SendFrame(sender, frReq, out frameData, enQueueType) ? (byte)structNodeValueNum.M_enNodeID : (byte)0;
        }

        private EnumNodeID ScanValueProfile(object sender, StructNodeValueNum structNodeValueNum, EnumQueueType enQueueType)
        {
            byte[,] frameData;
            if (ScanValueProfile(sender, structNodeValueNum, out frameData, enQueueType) > 0) SetFrameData(sender, frameData);
            // Returns the node ID whether or not an answer came, so the return value does not show
            // whether the tree was updated.
            return structNodeValueNum.M_enNodeID;
        }

        private EnumNodeID ScanParameterProfile(StructNodeParameterNum structNodeParameterNum, EnumQueueType enQueueType)
        {
            byte[,] frReq = new byte[1, CMatrix.cnSendBuffSize];
            byte[,] frameData;
            ClassDllApi.DllPrHApplnTrnsReqPrmPfl(structNodeParameterNum, m_enLanguage, frReq);
            if (SendFrame("ScanParameterProfile()", frReq, out frameData, enQueueType)) SetFrameData("ScanParameterProfile()", frameData);
            return structNodeParameterNum.M_enNodeID;
        }

        /// <summary>
        /// Geräteprofil (Wert 0) eines Nodes anfragen
        /// </summary>
        private EnumNodeID ScanDeviceData(object sender, StructNode structNode, EnumQueueType enQueueType)
        {
            return ScanValueProfile(sender, new StructNodeValueNum(structNode, 0), enQueueType);
        }

        private void ScanAllDeviceData()
        {
            foreach (StructNode structNode in cnArrStructNodeScan)
            {
                // Each node in cnArrStructNodeScan is asked in turn on the Direct queue; only the
                // PC node's answer is handled before the next request.
                ScanDeviceData("ScanAllDeviceData()", structNode, EnumQueueType.Direct);
            }
        }

        /// <summary>
        /// Anzahl der Werte (Parameter 1) bzw. Parameter (Parameter 2) eines Nodes anfragen
        /// </summary>
        private void ScanMaxValueNum(StructNode structNode)
        {
            byte[,] frameData;
            if (ScanParameterData(new StructNodeParameterNum(structNode, 1), out frameData)) SetFrameData("ScanMaxValueNum()", frameData);
        }

        private void ScanMaxParameterNum(StructNode structNode)
        {
            byte[,] frameData;
            if (ScanParameterData(new StructNodeParameterNum(structNode, 2), out frameData)) SetFrameData("ScanMaxParameterNum()", frameData);
        }

        private bool ScanValueData(StructNodeValueNum structNodeValueNum, out byte[,] frameData)
        {
            byte[,] frReq = new byte[1, CMatrix.cnSendBuffSize];
            ClassDllApi.DllPrHApplnTrnsReqValData(structNodeValueNum, frReq);
            // Value and parameter data requests always use the Direct queue.
            return SendFrame("ScanValueData()", frReq, out frameData, EnumQueueType.Direct);
        }

        private bool ScanParameterData(StructNodeParameterNum structNodeParameterNum, out byte[,] frameData)
        {
            byte[,] frReq = new byte[1, CMatrix.cnSendBuffSize];
            ClassDllApi.DllPrHApplnTrnsReqPrmData(structNodeParameterNum, m_enLanguage, frReq);
            return SendFrame("ScanParameterData()", frReq, out frameData, EnumQueueType.Direct);
        }
        #endregion

        #region On...: Aufrufe im UI-Thread
        private void OnInvoke(Delegate del, params object[] args)
        {
            // Invoke blocks until the UI thread has run the delegate; on the UI thread
            // DynamicInvoke runs it at once and wraps any exception in a
            // TargetInvocationException.
            if (InvokeRequired) Invoke(del, args);
            else del.DynamicInvoke(args);
        }

        /// <summary>
        /// Geräteprofil eines Nodes ist da: Gerät und Modul im Baum anlegen
        /// </summary>
        private void OnCreateTreeNodes(object sender, byte[,] DATA_FRAME)
        {
            CMatrix.ClassTransfer.ClassValueProfile classValueProfile;
            // The key is built from byte 3 of the frame with value number 0; if no device profile
            // is stored for it, no tree nodes are created.
            if (m_cMatrix.m_classVM.GetData(new StructNodeValueNum(StructNode.GetNodeID(DATA_FRAME[0, 3]), 0), out classValueProfile))
            {
                OnCreateTree(sender, new List<object> { classValueProfile });
            }
        }
        /// <summary>
        /// Each handler wraps its method in a delegate and runs it on the UI thread through
        /// OnInvoke.
        /// </summary>
        private void OnChangeUnitName(object sender, byte[,] DATA_FRAME) { OnInvoke(new DelUpdateTreePrms2(ChangeUnitName), sender, DATA_FRAME); }
        private void OnShowValueData(object sender, byte[,] DATA_FRAME) { OnInvoke(new DelShowValueData2(ShowValueData), sender, DATA_FRAME); }
        private void OnValuePrmsCount(object sender, byte[,] DATA_FRAME) { OnInvoke(new ValuePrmsCnt2(ValuePrmsCount), sender, DATA_FRAME); }
        private void OnFillData(object sender, byte[,] DATA_FRAME) { OnInvoke(new DelUpdateFillData(fillData), sender, DATA_FRAME); }
        private void OnSetPrmData(object sender, byte[,] DATA_FRAME) { OnInvoke(new DelPrmSet(SetPrmData), sender, DATA_FRAME); }
        private void OnUpdateData(object sender, byte[,] DATA_FRAME) { OnInvoke(new DelUpdateTree2(updateTree), sender, DATA_FRAME); }
        private void OnCreateTree(object sender, List<object> objArrProfile) { OnInvoke(new DelCreateTree3(CreateTree), sender, objArrProfile); }
        #endregion

        #region Timer
        /// <summary>
        /// Nach OnEventScanValue: fehlende Profile des Nodes weiter abfragen, bis der Baum des Nodes steht
        /// </summary>
        private void tmScanNode_Tick(object sender, EventArgs e)
        {
            // Stopping first means each tick runs its work once; this handler never restarts the
            // timer.
            tmScanNode.Stop();
            // The counter is only raised when a node is set, because of the short-circuit.
            // Starting from 0, ticks 1 to 100 pass and tick 101 ends the scan and clears the
            // waiting state.
            if (!m_structNodeScanNode.HasValue || ++m_nTmScanNodeCounter > 100)
            {
                treeViewNew.IsWaiting = false;
                return;
            }
            OnEventUpdateTree("tmScanNode_Tick()", new ChangeValue0EventArgs(m_structNodeScanNode.Value));
        }

        /// <summary>
        /// Nach dem Speichern eines Parameters mit Wirkung auf den Baum (Impact) neu verbinden
        /// </summary>
        private void tmReconnect_Tick(object sender, EventArgs e)
        {
            tmReconnect.Stop();
            // One-shot: the reconnect runs only if the flag is still set when the timer fires.
            if (m_classSerialFlags.IsReconnect) reconnectToolStripMenuItem_Click(sender, e);
        }

        private void timerGC_Tick(object sender, EventArgs e)
        {
            // Forces a full collection on every tick.
            GC.Collect();
        }

        private void tmPower_Tick(object sender, EventArgs e)
        {
            toolStripStatusLabelPower.Text = ClassLanguageString.GetLanguageString(m_enLanguage,
                (m_classSerial.M_enUsbPower == ClassSerial.EnumUsbPower.PowerOn) ? "Power: PC" : "Power: M12");
        }

        private void tmUartLog_Tick(object sender, EventArgs e)
        {
            if (m_classUartLog != null) m_classUartLog.Save();
        }
        #endregion

        /// <summary>
        /// Menü "Remove Entry" freigeben; gibt den vorherigen Zustand zurück
        /// </summary>
        private bool SetEnabledRemoveNode(bool bEnabled)
        {
            // From another thread the method calls itself on the UI thread and unboxes the result.
            // The previous state is returned so a caller can restore it.
            if (InvokeRequired) return (bool)Invoke(new Func<bool, bool>(SetEnabledRemoveNode), bEnabled);   // auch aus dem Import-Thread
            bool bEnabledOld = removeEntryToolStripMenuItem.Enabled;
            removeEntryToolStripMenuItem.Enabled = bEnabled;
            return bEnabledOld;
        }
    }
}
