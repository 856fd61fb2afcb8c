/*
 * Drives the serial link to the MPI nodes from form timers and handles the form's menu, status bar
 * and reconnect actions. On each tick, the value timer takes the next node from the scan list in
 * turn. It checks whether the UART open state has changed, then advances that node's timeout
 * counter. If that node has timed out, the tick requests its values again or removes it from the
 * tree, the waiting list and both matrices. The edit-timeout, wait-for-response and send-queue
 * timers and the key handler all share _objectTimerLock, while the value timer uses
 * _objectTimerLockTM. Reconnect reads the PC configuration parameters, reopens the port when the
 * settings differ, resets the buffers and display, and rescans every node.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Resources;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Text;

using static MPI.CMatrix;
using static MPI.CMatrix.ClassTransfer;
using System.IO;
using System.IO.Ports;
using NamespaceUserCtrlTreeView;
using CALDAZA;


namespace MPI
    {
    public partial class mdiMPI
        {
        #region  Timer vom Tab-Level


        #region Live - Datenabfrage durch MPI-PC im Timer-Task
        /// <summary>
        /// Handles only one node per tick, in a fixed order: pick the node, note whether a frame
        /// was already sent this tick, check the port state (which may end the tick early), then do
        /// the timeout handling.
        /// </summary>
        private void tm_Value_Tick(object sender, System.EventArgs e)
            {
            // The trace counter goes up on every tick, so each trace entry for a tick carries its
            // own number.
            m_classTrace1.Add("tm_Value_Tick()", string.Format("Start: {0}", m_nCounterTrace2++));

            // Becomes true as soon as this tick has already caused a frame. The value request in
            // the timeout branch is skipped in that case.
            bool bSendFrame = false;

            // Round robin by post-increment modulo: with 3 scan entries and a counter of 4, index
            // 1 is used and the counter becomes 5. An empty scan array makes the modulo throw
            // DivideByZeroException.
            StructNode struNode = cnArrStructNodeScan[m_nScanEbenenCounter++ % cnArrStructNodeScan.Length];
            // Value number 0 of the node is used as a probe: its presence in the value matrix
            // decides whether the node already has scanned data.
            StructNodeValueNum struScanDataAddress = new StructNodeValueNum(struNode, 0);
            int node = struNode.M_uNode;

            byte[,] dataSC;

            ShowTraceFenster("tm_Value_Tick()", null);

            #region Get Baudrate-change

            EnumScanEbene enScanEbene = EnumScanEbene.Empty;
            bool bIsSelfTimedChange = false;
            // A self-timed change reported for this node counts as a frame already sent in this
            // tick.
            GetNextNodeInfo(struNode, out enScanEbene, out bIsSelfTimedChange);
            if (bIsSelfTimedChange)
                bSendFrame = true;
            // A node with no entry at value number 0 gets a full device scan queued as Direct, and
            // the tick counts as having sent a frame.
            if (!m_cMatrix.m_classVM.IsData(struScanDataAddress))
                {
                ScanDeviceData("tm_Value_Tick(41)", struNode, EnumQueueType.Direct);
                bSendFrame = true;
                }
            #endregion

            #region Timer for Reconnect to Uart

            // DateTime ticks are 100 ns units, so dividing by 10000 gives milliseconds.
            this.timeElapsed = DateTime.Now.Ticks / 10000;

            // Monitor.Enter with a ref flag sets bLock2 only once the lock is really held, so the
            // finally block releases it only then.
            Boolean bLock2 = false;
            object objTimer2 = _objectTimerLockTM;
            try
                {
                // Any exception inside this locked block is caught and ignored, and the tick goes
                // on to the timeout handling.
                Monitor.Enter(objTimer2, ref bLock2);

                // Uart Verbindungsunterbruch
                bool bIsPortOpen = m_classSerial.IsOpen;
                // On any change of open state (open to closed or closed to open), the new state is
                // cached, the reconnect handler runs and the status bar updates. The tick then
                // returns, so no timeout handling happens on that tick. If the state is unchanged
                // but closed, ReOpen is tried again on every tick with the current settings.
                if (m_bIsPortOpen != bIsPortOpen)
                    {
                    m_bIsPortOpen = bIsPortOpen;

                    // Uart Reconnect
                    OnReconnected onRecon = new OnReconnected(reconnectToolStripMenuItem_Click);
                    // Control.Invoke runs the reconnect handler synchronously on the form's
                    // thread, with the timer's sender and event args.
                    if (onRecon != null)
                        this.Invoke(onRecon, new object[] { sender, e });

                    SetStatusbarUart();
                    return;
                    }
                else
                    if (!bIsPortOpen)
                        m_classSerial.ReOpen(m_classSerialInit);
                }
            catch (Exception)
                {
                }
            finally
                {
                // Releases the lock only if Enter succeeded, so an exception before acquisition
                // does not cause an unmatched Exit.
                if (bLock2)
                    Monitor.Exit(objTimer2);
                }

            #endregion

            #region Process Value Scanning on UART (MPI)

            // Logs the node's alive counter and timeout status before Increment changes them.
            m_classTrace1.Add("tm_Value_Tick()", string.Format("Node: {0}; Counter: {1}; Timeout3 {2}"
                , node, m_classWaiting2.Node[node].GetAliveCounter(), m_classWaiting2.Node[node].GetTimeoutStatus));

            // Node Timer incrementieren im Multiplexing-Verfahren (nicht alle node, sondern jeweils der nächste in der Liste)
            var enTimeoutStatus = m_classWaiting2.Node[node].GetTimeoutStatus;
            // The status is read before Increment, so the decisions below use the state from
            // before this tick's step. Only this node's counter advances; the other nodes advance
            // on their own turns in the round robin.
            m_classWaiting2.Node[node].Increment();

            // A flag test: this branch runs if Timeout3 or Timeout9 (or both) is set in the status
            // read before Increment.
            if ((enTimeoutStatus & (ClassWaiting.EnumTimeoutStatus.Timeout3 | ClassWaiting.EnumTimeoutStatus.Timeout9)) > 0)
                {
                m_classTrace1.Add("frmMain.tm_Value_Tick()", string.Format("ScanValueData({0});{1};{2}"
                    , struScanDataAddress, m_classWaiting2.Node[node].M_enCounterStatus, m_classWaiting2.Node[node].M_nAliveCounter));

                // Here dataSC is only an out buffer for ScanValueData and is not read afterwards
                // in this method.
                if (!bSendFrame) // damit der SelftimedData-Puffer nicht überfüllt wird
                    ScanValueData(struScanDataAddress, out dataSC);

                // The trace tag carries bSendFrame, so the log shows whether the value request was
                // skipped.
                m_classTrace1.AddInData("tm_Value_Tick(" + bSendFrame.ToString() + ")", struScanDataAddress);

                // The node is removed only when Timeout9 is set and m_bTimeOut is true. Timeout3
                // alone leads at most to the value request above.
                if (((enTimeoutStatus & ClassWaiting.EnumTimeoutStatus.Timeout9) > 0) && m_bTimeOut)
                    {
                    // Writes the value matrix counter to the console before the node is removed.
                    System.Console.WriteLine("CMatrix(e): {0}; {1} -> RemoveTree()", m_cMatrix.m_classVM.M_uVCounter, m_bTimeOut);

                    // wenn diese Node vorher im Parameter-Editier-Modus war, dann deaktiviere diesen
                        {
                        // Compares the panel's parameter node with the timed-out node. On a match
                        // (CompareTo returns 0), reconnect is enabled, the tree and menus are
                        // unlocked, and the display is cleared, so the panel no longer shows a
                        // node that is about to disappear.
                        if (userControlParameter1.Tag is CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)
                            {
                            // editierter Node im Parameterpanel
                            CMatrix.ClassTransfer.ClassParameterCoding_ParameterData cUserCtrlParData = (CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)userControlParameter1.Tag;
                            if (cUserCtrlParData.M_structNodeParameterNum.M_structNode.CompareTo(struNode) == 0)
                                {
                                SetReconnectEnable(true);
                                SetEditModeSperre("tm_Value_Tick(36)", true);
                                reset("frmMain.tm_Value_Tick (IsTimeOut9s)", EnumUserControl.ClearDisplay);
                                }
                            }
                        }

                    // Conf-Baum update
                    treeViewNew.RemovedNode(struNode);
                    // Removes the node from the waiting list, then the value matrix, then the
                    // parameter matrix. If it stays in the scan list, its next turn finds no value
                    // data and queues a new device scan.
                    m_classWaiting2.Remove(struNode);
                    m_cMatrix.m_classVM.RemoveNode(struNode);
                    m_cMatrix.m_classPM.RemoveNode(struNode);
                    }
                }

            // The closing trace entry ends with CR LF, which separates ticks in the trace.
            m_classTrace1.Add("tm_Value_Tick()", "End\r\n");
            // Ende Timeout-Behandlung
            #endregion
            }

        /// <summary>
        /// Rechecks its own Enabled state on every tick: when m_nSELF_TIMED is 0 the timer switches
        /// itself off and no simulated self-timed values are sent.
        /// </summary>
        private void tm_SelfTransmit_Tick(object sender, System.EventArgs e)
            {
            tm_SelfTransmit.Enabled = (m_nSELF_TIMED != 0);
            if (tm_SelfTransmit.Enabled) Value_Sim_SelfTimed(userControlValueSimulator1.M_classSimulatorValue);
            }


        // Timeout-Routine für EDIT-Send-Modus im TimerTask
        private void tm_EditTimeout_Tick(object sender, System.EventArgs e)
            {
            // When the parameter panel is in edit mode, builds an edit-parameter frame and routes
            // it by source node. The PC's own node bits are handled in process by the DLL handler;
            // any other node bits are sent through PcRouter. Both branches run if both kinds of
            // bits are set.
            bool bLock = false;
            object objTimer = _objectTimerLock;
            try
                {
                Monitor.Enter(objTimer, ref bLock);

                if (userControlParameter1.Tag is CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)
                    {
                    // ist Panel1 im Edit-Modus
                    CMatrix.ClassTransfer.ClassParameterCoding_ParameterData cUserCtrlParData = (CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)userControlParameter1.Tag;

                    // Snapshots the edit flag and parameter address together, so both come from
                    // the same moment.
                    var editState = new { IsEditMode = userControlParameter1.IsEditMode, M_structNodeParameterNum = cUserCtrlParData.M_structNodeParameterNum };

                    if (editState.IsEditMode)
                        {
                        // Stores the edited node and parameter in a field, so later code can see
                        // which parameter the timed edit frame refers to.
                        EditTimeOut_NodeNumber1 = editState.M_structNodeParameterNum;
                        // One-row buffers sized by the CMatrix send and receive constants, as the
                        // DLL calls expect.
                        var outQueue = new byte[1, CMatrix.cnSendBuffSize];
                        var dataSC = new byte[1, CMatrix.cnRcvBuffSize];
                        // The DLL writes the edit frame for the value stored by bntEdit_Click into
                        // outQueue.
                        ClassDllApi.DllPrHApplnTrnsEdtPrm(EditTimeOut_NodeNumber1, m_uEditTimeOut_PrmData, outQueue);
                        // PcPrepareFrame changes its argument by ref, so it works on a clone and
                        // outQueue keeps the unprepared frame.
                        byte[,] dataCopy = (byte[,])outQueue.Clone();
                        ClassGlobalFunction.PcPrepareFrame(ref dataCopy);
                        EnumNodeID enSrcNode = (EnumNodeID)0;
                        // Nothing is sent unless the prepared frame yields its source node bits.
                        if (ClassGlobalFunction.GetSrcNodeNum(dataCopy, out enSrcNode))
                            {
                            // A non-zero bitwise AND with the PC's own node id means the frame
                            // addresses this PC, so the DLL handler answers directly into dataSC
                            // without using the port.
                            if (System.Convert.ToBoolean(enSrcNode & m_SrcNodeNum.M_enNodeID))
                                {
                                ClassDllApi.DllPrHandler(dataCopy, dataSC);

                                // Reply layout as read here: byte 1 is the send/receive byte and
                                // byte 3 the node byte.
                                byte uSndRcv = dataSC[0, 1];
                                byte uNode = dataSC[0, 3];              // Src-Node
                                // INST_SUB_BITS keeps only the command part of byte 3, and
                                // GET_TRNS_ND keeps only the node-number part.
                                byte uAdressComand = (byte)(dataSC[0, 3] & INST_SUB_BITS); // Adress is Komando
                                byte uAdressNum = (byte)(dataSC[0, 3] & GET_TRNS_ND);   // Adress Node-Number

                                var frameId = new { Snd_Rcv = uSndRcv, Node = uNode, uAdress = (EnumIdentifierID)uAdressComand, Timer1 = System.Convert.ToBoolean(0) };

                                // Only a reply with a non-zero command part is passed to fillData.
                                if (frameId.uAdress != 0)
                                    {
                                    fillData("tm_EditTimeout_Tick()", dataSC);
                                    // If the parameter coding is still in edit after fillData, the
                                    // edit timer stops and the wait flag is cleared, so this tick
                                    // does not resend.
                                    if (m_structParameterCoding.IsEdit)
                                        {
                                        tm_EditTimeout.Enabled = false;
                                        M_bWaitForResponse = false;
                                        }
                                    }
                                }

                            // The AND with the complement is non-zero when the frame names any
                            // node other than the PC's own, so those nodes are served over the
                            // serial router.
                            if (System.Convert.ToBoolean(enSrcNode & ~m_SrcNodeNum.M_enNodeID))
                                {
                                // Clears the wait flag and switches off the queued-send timer
                                // before the direct send. The send timer is not switched back on
                                // in this method.
                                M_bWaitForResponse = false;
                                tm_SendFramesInQueue.Enabled = false;
                                // PcRouter sends the prepared frame as Direct and fills dataSC
                                // with the reply. A false return skips fillData.
                                if (PcRouter("tm_EditTimeout_Tick()", ref dataCopy, ref dataSC, EnumQueueType.Direct))
                                    {
                                    var SndRcvAdr = dataSC[0, 1];
                                    // A reply whose send/receive byte is 0 is not passed on.
                                    if (SndRcvAdr != 0)
                                        fillData("tm_EditTimeout_Tick()", dataSC);
                                    }
                                }
                            }
                        }
                    }
                }
            finally
                {
                // Releases only if acquired, as in the other timer handlers.
                if (bLock)
                    Monitor.Exit(objTimer);
                }
            }

        /// <summary>
        /// Takes the same lock as the timer ticks, so the timer cannot be switched while an edit
        /// tick runs. Left and Right stop the edit timeout; any other key starts it again.
        /// </summary>
        private void lblPrmValue_KeyDown(object sender, KeyEventArgs e)
            {
            Boolean bLock = false;
            object objTimer = _objectTimerLock;
            try
                {
                Monitor.Enter(objTimer, ref bLock);

                if ((e.KeyCode == Keys.Left) || (e.KeyCode == Keys.Right))
                    tm_EditTimeout.Enabled = false;
                else
                    tm_EditTimeout.Enabled = true;
                }
            finally
                {
                if (bLock)
                    Monitor.Exit(objTimer);
                }
            }

        /// <summary>
        /// Marks the pending response as timed out by clearing the wait flag and setting TimeOut1.
        /// The tick does not disable its own timer.
        /// </summary>
        private void tm_WaitForResponse_Tick(object sender, System.EventArgs e)
            {
            Boolean bLock = false;
            object objTimer = _objectTimerLock;
            try
                {
                Monitor.Enter(objTimer, ref bLock);

                M_bWaitForResponse = false;
                m_enWaitForResponse = EnumWaitForResponse.TimeOut1;
                }
            finally
                {
                if (bLock)
                    Monitor.Exit(objTimer);
                }
            }



        /// <summary>
        /// Writes at most one queued frame per tick, and only while the port is open. It holds the
        /// shared lock, so it cannot interleave with an edit tick.
        /// </summary>
        private void tm_SendFramesInQueue_Tick(object sender, System.EventArgs e)
            {
            Boolean bLock = false;
            object objTimer = _objectTimerLock;
            try
                {
                Monitor.Enter(objTimer, ref bLock);
                byte[,] outQueue;
                if (m_classQueue.GetData(out outQueue) && m_classSerial.IsOpen)
                    {
                    byte[] dataOut;
                    // Converts the two-dimensional queue row into the byte stream actually
                    // written, including the doubled frame marker bytes.
                    int nLength = ConvertToUartOutputFrame(outQueue, out dataOut);
                    // The first argument is a trace tag; IsClassVersuch is passed through to Write
                    // unchanged.
                    m_classSerial.Write("tm_SendFramesInQueue_Tick()", dataOut, 0, nLength, m_classSimulatorFlag.IsClassVersuch);
                    }
                }
            finally
                {
                if (bLock)
                    Monitor.Exit(objTimer);
                }
            }
        #endregion

        #region ConvertToUartFrame
        /// <summary>
        /// Copies row 0 from index 0 to outQueue[0,2] + 7 inclusive and doubles each SOFRM or EOFRM
        /// byte found between index 2 and the third-last index. Example: a length byte of 3 gives
        /// last index 10, so 11 bytes are copied. If index 5 holds SOFRM, the result has 12 bytes.
        /// The return value is always the length of dataSC.
        /// </summary>
        private static int ConvertToUartOutputFrame(byte[,] outQueue, out byte[] dataSC)
            {
            int nLength = outQueue[0, 2] + 7;
            int nFrameSize = 0;
            List<Byte> arrDataSc = new List<Byte>();
            for (int ii = 0; ii <= nLength; ii++)
                {
                arrDataSc.Add(outQueue[0, ii]);

                // Indices 0 and 1 and the last two copied bytes are never doubled. The length byte
                // at index 2 is inside the checked range.
                if (ii > 1 && ii < nLength - 1)
                    {
                    if ((outQueue[0, ii] == SOFRM) || (outQueue[0, ii] == EOFRM))
                        {
                        arrDataSc.Add(outQueue[0, ii]);
                        }
                    }
                }
            dataSC = arrDataSc.ToArray();
            nFrameSize = arrDataSc.Count;
            return nFrameSize;
            }
        #endregion

        #region Statusbar on Form
        /// <summary>
        /// The status text shows the serial settings plus the port name when the port is open, or
        /// dashes when it is closed. The label is assigned only when the text actually differs.
        /// </summary>
        private void SetStatusbarUart()
            {
            string strLabelText;
            if (m_classSerial.IsOpen)
                {
                // Set the text of the statusbar.
                strLabelText = string.Format("{0}: {1}"
                    , m_classSerialInit.ToStatusString()
                    , m_classSerial.PortName
                    );
                }
            else
                {
                strLabelText = string.Format("{0}: ----",
                    m_classSerialInit.ToStatusString()
                    );
                }

            // Comparing first means repeated calls from timers leave the label alone when nothing
            // changed.
            if (toolStripStatusLabelUart.Text != strLabelText)
                toolStripStatusLabelUart.Text = strLabelText;
            }

        /// <summary>
        /// Shows the elapsed time since m_dtStart and keeps the waiting picture in front of the
        /// tree for as long as the tree reports waiting.
        /// </summary>
        private void timerStatusBar_Tick(object sender, System.EventArgs e)
            {
            toolStripStatusLabelTime.Text = ClassGlobalFunction.GetTimeDiff(m_dtStart);
            pbWaiting.Visible = treeViewNew.IsWaiting;   // Warte-Bild über dem Baum, solange ein Node gescannt wird
            pbWaiting.BringToFront();
            }

        /// <summary>
        /// Sets the abort flags, then loops until the flags object no longer reports an active
        /// data-received event. Each pass processes pending window messages and waits 10 ms. After
        /// the loop, the receive event is switched off and only then is the port closed. The loop
        /// has no other exit.
        /// </summary>
        private void SerialClose()
            {
            m_classSerial.IsAbort = true;
            m_classSerialFlags.IsAbort = true;
            while (true)
                {
                m_classSerial.IsAbort = true;
                m_classSerialFlags.IsAbort = true;
                // DoEvents lets work queued to the UI thread run while waiting, since this method
                // runs on that thread.
                Application.DoEvents();
                var bIsDataReceivedEvent = m_classSerialFlags.IsDataReceivedEvent;
                if (false == bIsDataReceivedEvent)
                    {
                    SetEventDataReceived(false);
                    break;
                    }

                System.Threading.Thread.Sleep(10);
                }

            m_classSerial.Close();
            SetStatusbarUart();
            }
        #endregion

        #region Reconnect to MPI-PC
        /// <summary>
        /// Called by the menu, by the value timer when the port state changes, and by the
        /// user-level dialog with a null sender. It reads the PC configuration from the DLL
        /// parameter store, reopens the port if needed, applies power and self-timed settings,
        /// resets all state, updates the language, and finally scans all nodes again.
        /// </summary>
        private void reconnectToolStripMenuItem_Click(object sender, EventArgs e)
            {
            m_classTrace1.Add("reconnectToolStripMenuItem_Click()", "Start");
                {
                var vSrlL0_PRM_NUM_PC_LANG = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_LANG);
                var vSrlL0_PRM_NUM_TEXT_SELECTION = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_TEXT_SELECTION);
                var vSrlL1_valPrm_NUM_PAR_MPI_POWER = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PAR_MPI_POWER);
                var vSrlL2_valPrm_NUM_PC_NODE = ClassDllApi.DllPrHApplnGetParameterDataMag (m_StructDataBaseValues.PRM_NUM_PC_NODE);
                var vSrlL3_valPrm_NUM_PC_NODE_NUMBER = ClassDllApi.DllPrHApplnGetParameterDataMag (m_StructDataBaseValues.PRM_NUM_PC_NODE_NUMBER);
                var vSrlL4_valPrm_NUM_PC_NODE_TYPE = ClassDllApi.DllPrHApplnGetParameterDataMag (m_StructDataBaseValues.PRM_NUM_PC_NODE_TYPE);
                // One is added to the stored parameter and value counts before they become the
                // lengths for the PC's node entry.
                var vSrlL5_valPrm_NUM_PC_PARAMETER_COUNT = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_PARAMETER_COUNT) + 1;
                var vSrlL6_valPrm_NUM_PC_VALUE_COUNT = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_VALUE_COUNT) + 1;
                var vSrlL7_valPrm_NUM_COM_NUM = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_COM_NUM);
                var vSrlL8_valPrm_NUM_FTDI_NO = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_FTDI_NO);
                var vSrlL8_valPrm_NUM_SELF_TIMED_PERIOD = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_SELF_TIMED_PERIOD);

                var pcNodeConfig = new
                    {
                    enLanguage = new StructLanguage((byte)(vSrlL0_PRM_NUM_PC_LANG | (vSrlL0_PRM_NUM_TEXT_SELECTION > 0 ? 0x80 : 0x00))),
                    bIsTextSelection = vSrlL0_PRM_NUM_TEXT_SELECTION > 0,
                    mpi_power = vSrlL1_valPrm_NUM_PAR_MPI_POWER,
                    node_num = vSrlL2_valPrm_NUM_PC_NODE,
                    pc_node_num = vSrlL3_valPrm_NUM_PC_NODE_NUMBER,
                    pc_node = vSrlL4_valPrm_NUM_PC_NODE_TYPE,
                    par_count = vSrlL5_valPrm_NUM_PC_PARAMETER_COUNT,
                    val_count = vSrlL6_valPrm_NUM_PC_VALUE_COUNT,
                    com_num = vSrlL7_valPrm_NUM_COM_NUM,
                    dev_no = vSrlL8_valPrm_NUM_FTDI_NO,
                    iSelfTimedPeriod = vSrlL8_valPrm_NUM_SELF_TIMED_PERIOD,
                    };

                // Keeps only the low three bits, so the index is 0 to 7: a stored 0x0D gives node
                // 5.
                int nNodeS = (pcNodeConfig.pc_node_num & 0x07);
                m_classWaiting2.Node[nNodeS].Values.M_uLength = pcNodeConfig.val_count;
                m_classWaiting2.Node[nNodeS].Parameters.M_uLength = pcNodeConfig.par_count;

                ClassSerialInit classSerialInitNew = GetComAndFtdiID();
                m_strCurrentTree = "";

                // The scan timer is stopped and the scan list emptied before the port may be
                // reopened.
                tmGalviren.Stop();
                m_classTmScan.Clear();

                // CompareTo returning anything other than 0 means the new COM/FTDI settings differ
                // from those in use.
                bool bIsSerialInitDiffer = (0 != m_classSerialInit.CompareTo(classSerialInitNew));

                // Use the com-Port
                if (bIsSerialInitDiffer || (false == m_classSerialFlags.IsEvenOn) || (false == m_classSerial.IsOpen))
                    {
                    m_classSerialInit = classSerialInitNew;

                    // Order matters here: the receive event is switched on, an open port is closed
                    // through SerialClose, and after a 10 ms pause with message pumping the port
                    // is reopened with the new settings.
                    if (false == m_classSerialFlags.IsEvenOn)
                        SetEventDataReceived(true);

                    if (m_classSerial.IsOpen)
                        SerialClose();

                    SetStatusbarUart();
                    Application.DoEvents();
                    Thread.Sleep(10);
                    m_classSerial.ReOpen(m_classSerialInit);
                    Application.DoEvents();
                    SetStatusbarUart();
                    }

                SetUsbPower();
                SetSelfTimed();

                // The PC's own node from the low three bits; tm_EditTimeout_Tick tests frame
                // source bits against it.
                m_SrcNodeNum = new StructNode((byte)(pcNodeConfig.node_num & 0x07));

                // Clears the abort flags that SerialClose set, so reception can resume, and marks
                // this pass as a reconnect.
                m_classSerial.IsAbort = false;
                m_classSerialFlags.IsAbort = false;
                m_classSerialFlags.IsReconnect = true;
                m_classSerialFlags.IsImpact = false;

                if (null != m_formDiagram)
                    m_formDiagram.M_nModulSerienNo = null;

                m_trNodeSelect = null;
                // Clears all buffers, the display and the tree before the nodes are fetched again.
                reset("reconnectToolStripMenuItem_Click()", EnumUserControl.AllBufferAndDisplayAndTreeView );

                // The sender text only serves as the trace tag; true unlocks the tree, toolbar and
                // menus.
                SetEditModeSperre(sender != null ? sender.ToString() : "->reconnectToolStripMenuItem_Click(40)",true);

                // language change?                
                if (pcNodeConfig.enLanguage.M_enLanguage != m_enLanguage.M_enLanguage)
                    changeText(pcNodeConfig.enLanguage);
                SetTooltipUserControlParameter(m_enLanguage);

                // getNodes runs first, then ScanAllDeviceData requests the data of every node.
                getNodes();
                ScanAllDeviceData();

                // Forces a garbage collection after the full reset.
                GC.Collect();
                }
            }

        /// <summary>
        /// Looks up the six parameter-panel tooltips by their English key text in the given
        /// language.
        /// </summary>
        private void SetTooltipUserControlParameter(StructLanguage structLanguage)
            {
            userControlParameter1.M_ToolTipBtnSelectDefault = ClassLanguageString.GetLanguageString(structLanguage, "Select Default (F9)");
            userControlParameter1.M_ToolTipBtnSelectSource = ClassLanguageString.GetLanguageString(structLanguage, "Auto-Select (F10)");
            userControlParameter1.M_ToolTipBtnSave = ClassLanguageString.GetLanguageString(structLanguage, "Save (F11)");
            userControlParameter1.M_ToolTipBtnUndo = ClassLanguageString.GetLanguageString(structLanguage, "Cancel (Esc or F12)");
            userControlParameter1.M_ToolTipBtnEdit = ClassLanguageString.GetLanguageString(structLanguage, "Edit Mode");
            userControlParameter1.M_ToolTipInputUserData = ClassLanguageString.GetLanguageString(structLanguage, "change edit data");
            
        }

        #endregion


        #region Menu1
        // Browser help
        private void helpTextToolStripMenuItem_Click(object sender, EventArgs e)
            {
            // The help box size is read before any change, so the form grows or shrinks by exactly
            // that height.
            Size szHelp = txtHelp.Size;
            // A call with EventArgs.Empty reapplies the current help state without toggling it and
            // without resizing the form. Any other args toggle the state and resize.
            if (e != EventArgs.Empty)
                m_bHelp = !m_bHelp;
            
            txtHelp.Visible = m_bHelp;
            if (m_bHelp)
                {
                helpTextToolStripMenuItem.CheckState = CheckState.Checked;
                toolStripButtonHelp.Image = Properties.Resources.BHelp2;
                if (e != EventArgs.Empty)
                    Size = new Size(Size.Width, Size.Height + szHelp.Height);
                }
            else
                {
                helpTextToolStripMenuItem.CheckState = CheckState.Unchecked;
                toolStripButtonHelp.Image = Properties.Resources.BHelp;

                if (e != EventArgs.Empty)
                    Size = new Size(Size.Width, Size.Height - szHelp.Height);
                }
            }

        /// <summary>
        /// Stores the level, updates its icon and text, and shows the diagnostic, diagram, log,
        /// FTDI-test, simulator and data-table menu entries only at Factory level.
        /// </summary>
        private void SetUserLevelIcon(EnumModeLevel enUserLevel)
            {
            m_enModusLevel = enUserLevel;
            UpdateUserLevelIcon(m_enModusLevel);
            bool bVisible = m_enModusLevel == EnumModeLevel.Factory;
            toolStripSeparator11.Visible = bVisible;
            diagramFileToolStripMenuItem.Visible = bVisible;
            exportDiagramFileToolStripMenuItem.Visible = bVisible;
            removeDiagramFileToolStripMenuItem.Visible = bVisible;
            toolStripSeparator12.Visible = bVisible;
            exportLogFileDataToolStripMenuItem.Visible = bVisible;
            removeLogFileDataToolStripMenuItem.Visible = bVisible;

            toolStripSeparatorTestFtdi.Visible = bVisible;
            testFTDIToolStripMenuItem.Visible = bVisible;

            mnValueSimulator.Visible = bVisible;
            toolStripButtonValueSimulator.Visible = bVisible;

            toolStripSeparator9.Visible = bVisible;
            diagramToolStripMenuItem.Visible = bVisible;
            toolStripButtonDiagram.Visible = bVisible;
            showDataTableToolStripMenuItem.Visible = bVisible;
            toolStripSeparator16.Visible = bVisible;
            }

        /// <summary>
        /// The status text is the localized "Mode: " followed by the level name. Any unlisted level
        /// falls back to the Monitoring image and text. The icons do not follow enum order: Setup
        /// uses UserLevel3 and Adjust uses UserLevel2.
        /// </summary>
        private void UpdateUserLevelIcon(EnumModeLevel enUserLevel)
            {
            toolStripStatusLabelUserLevel.Text = rm.GetString("Mode") + ": ";
            switch (enUserLevel)
                {
                case EnumModeLevel.Monitoring:
                default:
                    toolStripButtonUserLevel.Image = Properties.Resources.UserLevel1;
                    toolStripStatusLabelUserLevel.Text += rm.GetString("Monitoring");
                    break;
                case EnumModeLevel.Setup:
                    toolStripButtonUserLevel.Image = Properties.Resources.UserLevel3;
                    toolStripStatusLabelUserLevel.Text += rm.GetString("Setup");
                    break;
                case EnumModeLevel.Adjust:
                    toolStripButtonUserLevel.Image = Properties.Resources.UserLevel2;
                    toolStripStatusLabelUserLevel.Text += rm.GetString("Adjustment");
                    break;
                case EnumModeLevel.Calibration:
                    toolStripButtonUserLevel.Image = Properties.Resources.UserLevel4;
                    toolStripStatusLabelUserLevel.Text += rm.GetString("Calibration");
                    break;
                case EnumModeLevel.Factory:
                    toolStripButtonUserLevel.Image = Properties.Resources.UserLevel5;
                    // Factory shows the resource text under the cnstrSystem key, not a fixed level
                    // name.
                    toolStripStatusLabelUserLevel.Text += rm.GetString(cnstrSystem);
                    break;
                }
            }
        #region Menu1.1. datei
        #region Menu1.1.4 UserLevel Status anzeigen
        /// <summary>
        /// On OK, the chosen level is applied, the tree and menus are unlocked, and a full
        /// reconnect runs with a null sender and EventArgs.Empty. The dialog is disposed whether or
        /// not OK was pressed.
        /// </summary>
        private void userLevelToolStripMenuItem_Click(object sender, EventArgs e)
            {
            FormModusLevel dlg = new FormModusLevel(m_enModusLevel, m_StructDataBaseValues.MONITORING_NUM, m_structUserLevelId, m_bRadiaoButtonSystem, new ResourceManager("MPI.LanguagueResource", typeof(mdiMPI).Assembly));
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                m_enModusLevel = dlg.M_enMode;
                SetReconnectEnable(true);
                m_bUserLevelChange = true;
                SetUserLevelIcon(dlg.M_enMode);
                SetEditModeSperre("userLevelToolStripMenuItem_Click(39)", true);
                SetReconnectEnable(true);
                m_bUserLevelChange = true;
                reconnectToolStripMenuItem_Click(null, EventArgs.Empty);
                treeViewNew.Focus();
                }
            dlg.Dispose();
            }
        #endregion
        #endregion
        #region Menu1.2 Edit
        #region Menu1.2.1 Edit
        /// <summary>
        /// Acts only when the parameter panel holds parameter data. The edit timeout is stopped
        /// while the value is stored for tm_EditTimeout_Tick and EDIT_DATA runs, then it is
        /// restarted. The selected tree node is remembered.
        /// </summary>
        private void bntEdit_Click(object sender, EventArgs e)
            {
            if (userControlParameter1.Tag is CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)
                {
                tm_EditTimeout.Enabled = false;
                var parData = (CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)userControlParameter1.Tag;
                // Clear not displayed frames in dataGridViewCommunicationAnalyse
                m_classSerialFlags.ClearCheckFrame();

                m_uEditTimeOut_PrmData = parData.M_uParData;
                EDIT_DATA(parData.M_uParData, parData);

                tm_EditTimeout.Enabled = true;
                m_trNodeSelect = treeViewNew.SelectedNode;
                }
            }
        #endregion
        #region Test Button
        /// <summary>
        /// Only beeps and shows a placeholder message.
        /// </summary>
        private void testButtonToolStripMenuItem_Click(object sender, EventArgs e)
            {
            Console.Beep();
            MessageBox.Show("nichts implementiert!");
            }
        #endregion
        #region FormClosing
        /// <summary>
        /// The trace is disposed and the log saved before the edit-mode check, so they happen even
        /// when the close is then cancelled. Otherwise the serial abort is set, the receive event
        /// is switched off and all six timers are stopped.
        /// </summary>
        private void mdiGalviren_FormClosing(object sender, FormClosingEventArgs e)
            {
            m_classTrace1.Dispose();
            bool bIsProtokol = m_classSimulatorFlag.IsProtokol_Deb;
            if (bIsProtokol)
                {
                userControlParameter1.Trace(true, true);
                DumpTree("mdiGalviren_FormClosing()");
                }

            if (m_classUartLog != null)
                m_classUartLog.Save();

            // Edit-Modus noch aktiv
            if (userControlParameter1.IsEditMode)
                {
                ClassMessageBox.Show4(this, rm.GetString("Please close edit mode!"), rm.GetString("Edit Mode is active"));
                // Cancelling keeps the form open until the user leaves edit mode.
                e.Cancel = true;
                return;
                }

            m_classSerial.IsAbort = true;
            SetEventDataReceived(false);
            tmGalviren.Stop();
            tm_Value.Stop();
            tm_SelfTransmit.Stop();
            tm_EditTimeout.Stop();
            tm_WaitForResponse.Stop();
            tm_SendFramesInQueue.Stop();
            e.Cancel = false;
            }
        #endregion
        #region Menu1.6 Extras
        #region Menu1.6.8 xml file Parameter speichern
        private void vMPMSpeichernToolStripMenuItem_Click(object sender, EventArgs e)
            {
            }
        #endregion
        #region mnTreeSpeichern
        /// <summary>
        /// Builds the tree info text and shows it in a message box.
        /// </summary>
        private void treeSpeichernToolStripMenuItem1_Click(object sender, EventArgs e)
            {
            string info = GetAllTreeInfo(treeViewNew);
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.InitialDirectory = GetMPIWorkPath().Trim('\\');
            dlg.FileName = "Dump_TreeInfo.txt";

            ClassMessageBox.Show4(this, info, "Entwicklerinfo (807)");
            }
        #endregion
        #region mnTreeEigeneNodes
            #endregion
        #region mnInfoAccessLevel
        /// <summary>
        /// Shows the current mode, the monitoring number and m_NodeNumber.
        /// </summary>
        private void infoAccessLevelToolStripMenuItem1_Click(object sender, EventArgs e)
            {
            string info = string.Format("{0}\r\n{1}\r\n", m_enModusLevel, m_StructDataBaseValues.MONITORING_NUM);

            info += string.Format("m_NodeNumber: {0}\r\n", m_NodeNumber);

            ClassMessageBox.Show4(this, info, "Info (808)");
            }
        #endregion
        #region mnUartInfo
        /// <summary>
        /// Shows the port name and whether it is open.
        /// </summary>
        private void uartInfoToolStripMenuItem1_Click(object sender, EventArgs e)
            {
            StringBuilder info = new StringBuilder();
            info.AppendFormat("Port: {0} is {1}", m_classSerial.PortName, m_classSerial.IsOpen);

            ClassMessageBox.Show4(this, info.ToString(), "Info (809)");
            }

        #endregion
        #region mnVMPMSave
        private void vMPMAktuelleInfoToolStripMenuItem1_Click(object sender, EventArgs e)
            {
            AuswerttungVMPMAktuelleInfo();
            }
        #endregion
        #endregion
        #region Menu1.9 Test
        /// <summary>
        /// Sender is used only as the trace tag. True enables the tree, toolbar and menus; false
        /// locks them. Save stays disabled while m_strFileNameIni is empty, whatever the flag says.
        /// </summary>
        private void SetEditModeSperre(object Sender, bool bTreeEnabled)
            {
            m_classTrace1.Add("SetEditModeSperre(" + Sender.ToString() + ")", bTreeEnabled.ToString());
            treeViewNew.Enabled = bTreeEnabled;
            toolStrip1.Enabled = bTreeEnabled;

            mnExtras.Enabled = bTreeEnabled;
            mnSavePCSetup.Enabled = bTreeEnabled;

            openToolStripMenuItem.Enabled = bTreeEnabled;
            saveToolStripMenuItem1.Enabled = m_strFileNameIni == "" ? false : bTreeEnabled;
            saveAsToolStripMenuItem.Enabled = bTreeEnabled;

            testFTDIToolStripMenuItem.Enabled = bTreeEnabled;

            compareParameterDataToolStripMenuItem.Enabled = bTreeEnabled;

            diagramFileToolStripMenuItem.Enabled = bTreeEnabled;

            showDataTableToolStripMenuItem.Enabled = bTreeEnabled;

            shortPrintToolStripMenuItem.Enabled = bTreeEnabled;
            exportTxtfileToolStripMenuItem1.Enabled = bTreeEnabled;

            detailsPrintToolStripMenuItem.Enabled = bTreeEnabled;
            exportXmlfileToolStripMenuItem.Enabled = bTreeEnabled;
            importXmlfileToolStripMenuItem.Enabled = bTreeEnabled;

            // A diagram menu is enabled only if its file exists and bTreeEnabled is true.
            bool bDiagramEnabled = File.Exists(FormDiagramData.cnstrFilename) ? bTreeEnabled : false;
            bool bValueDiagramEnabled = File.Exists(FormDiagramValue.cnstrFilename) ? bTreeEnabled : false;
            SetMenuDiagramFile(bDiagramEnabled);
            SetMenuDiagramValueFile(bValueDiagramEnabled);
            }
        #region memtmer
        private void traceUmschaltenToolStripMenuItem_Click(object sender, EventArgs e)
            {
            }
        #endregion
        #endregion
        #region Menu1.91 Test
        /// <summary>
        /// The trace toggle entry is hidden every time the menu opens.
        /// </summary>
        private void testToolStripMenuItem1_DropDownOpening(object sender, EventArgs e)
            {
            traceUmschaltenToolStripMenuItem.Visible = false;
            }
        #endregion
        #region Menu1.92 Info
        /// <summary>
        /// Shows the about box modally and disposes it afterwards.
        /// </summary>
        private void infoToolStripMenuItem_Click(object sender, EventArgs e)
            {
            AboutBox1 ab1 = new AboutBox1();
            ab1.ShowDialog();
            ab1.Dispose();
            }
        #endregion
        #region Menu1.93 Tool
        /// <summary>
        /// Collects a text dump of the tree, the waiting list, every value and parameter profile,
        /// the value and parameter controls, and the fill log. The first snapshot in a session
        /// overwrites both files; later ones append.
        /// </summary>
        private void snapshootToolStripMenuItem_Click(object sender, EventArgs e)
            {
            StringBuilder strContent = new StringBuilder(1024)
                .AppendLine("treeViewNew:")
                .AppendLine(treeViewNew.GetTreeInfo())
                .AppendLine()
                ;

            // The trial data goes to its own file on every snapshot.
            m_classVersuch.Save("VersuchDaten.txt");

            var dtNow = DateTime.Now;
            strContent.AppendFormat("--- ;{0};---\r\n", dtNow.ToString("dd.MM.yyyy HH:mm:ss"));

            strContent.AppendFormat("---  m_classWaiting2 ---");
            strContent.Append(m_classWaiting2.ToString());
            strContent.AppendLine();

            strContent.AppendLine("--- ValueProfile ---");
            CMatrix.ClassTransfer.ClassValueProfile cValueProfile = null;

            strContent.AppendFormat("VM;{0};{1};{2}\r\n", "nNodeNumber", "nPrnNum", CMatrix.ClassTransfer.ClassValueProfile.ToHeaderString());
            // Probes node addresses 0 to 7 and numbers 0 to 254, which is 2040 lookups per matrix.
            // Only entries that exist and can be read are written.
            for (byte SlaveadrS = 0; SlaveadrS < 8; SlaveadrS++)
                {
                for (int PrnumberS = 0; PrnumberS < 255; PrnumberS++)
                    {
                    StructNodeValueNum structVMQ = new StructNodeValueNum(SlaveadrS, PrnumberS);
                    if (m_cMatrix.m_classVM.IsData(structVMQ))
                        {
                        if (m_cMatrix.m_classVM.GetData(structVMQ, out cValueProfile))
                            strContent.AppendFormat("VM;{0};{1};\r\n", structVMQ, cValueProfile.ToString());
                        }
                    }
                }

            CMatrix.ClassTransfer.ClassParameterProfile cParameterProfile = null;
            strContent.AppendLine("\r\n--- ParameterProfile ---");
            strContent.AppendFormat("PM;{0};{1};{2}\r\n", "nNodeNumber", "nPrnNum", CMatrix.ClassTransfer.ClassParameterProfile.ToHeaderString());
            for (byte SlaveadrS = 0; SlaveadrS < 8; SlaveadrS++)
                {
                for (int PrnumberS = 0; PrnumberS < 255; PrnumberS++)
                    {
                    StructNodeParameterNum structPMQ = new StructNodeParameterNum(SlaveadrS, PrnumberS);
                    if (m_cMatrix.m_classPM.IsData(structPMQ))
                        {
                        if (m_cMatrix.m_classPM.GetData(structPMQ, out cParameterProfile))
                            strContent.AppendFormat("PM;{0};{1};\r\n", structPMQ, cParameterProfile.ToString());
                        }
                    }
                }

            strContent.AppendLine("\r\n--- ProcessValue ----");
            strContent.AppendLine(userControlValueDef_ProcessValue.ToString());
            strContent.AppendLine("\r\n--- SourceValue ---");
            strContent.AppendLine(userControlValueDef_SourceValue.ToString());

            strContent.AppendLine("\r\n--- ParameterPrf ---");
            strContent.AppendFormat("m_structParameterData_Info: {0}\r\n", m_objParameterData_Info);
            strContent.AppendLine(userControlParameter1.ToString());
            strContent.AppendLine("\r\n\r\n");

            string strFillLog = "\r\n------------------------\r\n" + m_sBuilderFill.ToString();
            // The fill log is copied into strFillLog and the builder emptied, so each snapshot
            // contains only what was logged since the previous one.
            m_sBuilderFill.Length = 0;

            // m_bSnapshoot switches from overwriting to appending after the first snapshot.
            if (false == m_bSnapshoot)
                {
                m_bSnapshoot = true;
                System.IO.File.WriteAllText(cnstrFilname1, strContent.ToString());
                System.IO.File.WriteAllText(cnstrFilname2, m_sBuilderFill.ToString());
                System.IO.File.WriteAllText(cnstrFilname2, strFillLog);
                }
            else
                {
                System.IO.File.AppendAllText(cnstrFilname1, strContent.ToString());
                System.IO.File.AppendAllText(cnstrFilname2, strFillLog);
                }

            Console.Beep();
            string strPfad = "Folgende Datei wurde upgedatet:\r\n";

            strPfad += cnstrFilname1 + "\r\n";
            strPfad += cnstrFilname2 + "\r\n";
            MessageBox.Show(strPfad);
            }
        #endregion
        #region ContextMenu

        // Aufruf vom Context-Menu des Baum-Menu-Strip
        private void contextMenu_ToolStripMenuItem_Click(object sender, EventArgs e)
            {
            // Shows the selected node's help ID, if its tag implements the tag interface, followed
            // by the tag's text. Nothing is shown for a node without a tag.
            if (treeViewNew != null)
                {
                m_classTrace1.Add("contextMenu_ToolStripMenuItem_Click(A)", "Start");
                TreeNode trNode = treeViewNew.SelectedNode;
                if ((trNode != null) && (trNode.Tag != null))
                    {
                    string strTemp = "";
                    if (trNode.Tag is NamespaceUserCtrlTreeView.UserControlTreeView.IInterfaceTagNew)
                        strTemp += string.Format("ID: {0}\r\n", (trNode.Tag as NamespaceUserCtrlTreeView.UserControlTreeView.IInterfaceTagNew).M_nHelpCode);

                    strTemp += trNode.Tag.ToString();

                    ClassMessageBox.Show4(this, strTemp.ToString(), "Info");
                    }
                m_classTrace1.Add("contextMenu_ToolStripMenuItem_Click(A)", "End\r\n");
                }
            }
        #endregion
        #endregion
        #endregion





        #endregion

        #region ******** Converted to CMatrix ********



        #endregion
        #region ******** replaced with CMatrix.ClassEigenesMapping ********
        #endregion
        }
    }
