/*
 * Receives and dispatches serial frames for the main MDI form, and handles its startup and
 * localized captions. Incoming frames enter updateTree on the UI thread. It routes them by
 * identifier to value, parameter, diagram and tree updates, queues DLL-built replies to requests,
 * and clears the wait-for-response state when the frame answers the last queued one. ListenToSC
 * reads and checks one frame straight from the port, dropping stuffed bytes, while ListenToSC2
 * checks a frame already held in a buffer; both test the inverted header byte and a 16-bit
 * two's-complement checksum. The Load handler reads the DLL parameter set, loads settings, opens
 * the port and enables the send-queue timer, and SetText fills captions through RmGetString.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using NamespaceUserCtrlTreeView;
using CALDAZA;
using static MPI.CMatrix;
using static MPI.CMatrix.ClassTransfer;

namespace MPI
{
	public partial class mdiMPI : Form
	{
		/// <summary>
		/// Entry point for every received frame. A call from another thread is re-dispatched
		/// through Invoke, so all tree, matrix and queue work below runs on the UI thread. Frames
		/// from a source node outside m_SrcNodeNum's mask are only logged, counted and passed to
		/// the data info form. Exceptions from the handlers are traced, not propagated. An
		/// ObjectDisposedException while showing values ends the call before the closing trace
		/// entry.
		/// </summary>
		public void updateTree(object sender, byte[,] DataFromSc)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new DelUpdateTree2(updateTree), sender, DataFromSc);
				return;
			}
			m_classTrace1.Add("updateTree()", "Start: ");
			// A leading SOFRM is cleared and XORed into byte 1, so the handlers see byte 0 as zero
			// and a changed byte 1; for example, a byte 1 equal to SOFRM becomes zero.
			if (DataFromSc[0, 0] == SOFRM)
			{
				DataFromSc[0, 0] = 0x00;
				DataFromSc[0, 1] ^= SOFRM;
			}
			
			// While the second data info form is open, it takes over the frame completely; nothing
			// below runs, including logging and response matching.
			if (m_formDataInfo2 != null)
			{
				m_formDataInfo2.updateTree(sender, DataFromSc);
				return;
			}
			// Reply buffer, sized like a receive buffer, that the DLL handler fills in the SET_PRM
			// and request cases.
			byte[,] XFRAME = new byte[1, CMatrix.cnRcvBuffSize];
			// A copy is logged, so the in-place changes made later to the frame don't alter the
			// logged bytes.
			if (m_classUartLog != null) m_classUartLog.Add("updateTree()", (byte[,])DataFromSc.Clone());
			try
			{
				if (Type.GetType("Mono.Runtime") == null) System.Windows.Forms.Application.DoEvents();	// Mono: DoEvents verschluckt das WM_QUIT eines darin geschlossenen Hauptfensters
				// An aborted serial session drops the frame before it is counted.
				if (m_classSerial.IsAbort) return;
				m_ulSerialInCounter++;
				if (m_classSimulatorFlag.IsClassVersuch) m_classVersuch.Write("updateTree()", DataFromSc);
				// The data info form gets every frame here, before the source node filter below.
				if (this.formDataInfo != null) this.formDataInfo.SetData(sender, DataFromSc);

				EnumNodeID enNodeID;   // identifier for source node 
				// Handlers run only when a source node can be read from the frame and its bit is
				// set in the node mask of m_SrcNodeNum.
				if (ClassGlobalFunction.GetSrcNodeNum(DataFromSc, out enNodeID) && Convert.ToBoolean(enNodeID & m_SrcNodeNum.M_enNodeID))
				{
					// Byte 3 carries both the identifier and the node number, and both are decoded
					// from it here; byte 4 is the value or parameter number.
					var structResultPing = new
					{
						enIdentifierID              = StructNode.GetIdentifierID(DataFromSc[0, 3]),
						uNode                       = StructNode.GetNodeID(DataFromSc[0, 3]).M_uNode,
						structNodeDest              = StructNode.GetNodeID(DataFromSc[0, 3]),
					};
					// Every accepted frame records its node in m_classWaiting2, whatever its
					// identifier.
					m_classWaiting2.SetPing(structResultPing.structNodeDest);
					Console.WriteLine("updateTree(34): {0} [{1}.{2}]", structResultPing.enIdentifierID, 
						structResultPing.uNode, DataFromSc[0, 4]);
					switch (structResultPing.enIdentifierID)
					{
						// Value profile: the value matrix is updated before any tree rebuild, and
						// value number 0 triggers a rebuild of the tree nodes.
						case EnumIdentifierID.DATA_VAL_PFL:
							{
								var structNodeValueNumberPfl = new
								{
									StructNodeValueDest     = structResultPing.structNodeDest,
									ValueNum                = DataFromSc[0, 4],
									StructNodeValueNum      = new StructNodeValueNum(structResultPing.structNodeDest, DataFromSc[0, 4])
								};
								m_cMatrix.m_classVM.Update(DataFromSc);
								if (structNodeValueNumberPfl.ValueNum == 0x00) OnCreateTreeNodes("updateTree(30)", DataFromSc);
								TreeNode selectedNode = this.treeViewNew.SelectedNode;
								// With a level-2 node selected, the unit name is refreshed. A
								// selected node whose tag is not StructValueNodes2, whose text has
								// no parenthesis and which is neither the add nor the sub entry
								// raises Error 5201. The outer catch traces it, so the rest of
								// this frame's handling, including response matching, is skipped.
								if (this.treeViewNew.IsNodeLevel2)
								{
									OnChangeUnitName("updateTree(11)", DataFromSc);
									object objectIn = this.treeViewNew.GetSelectedNode_Tag();
									if (objectIn is UserControlTreeView.StructValueNodes2) { }
									else if ((selectedNode.Text.IndexOf(cnstrParenthesis) == -1)
										&& (selectedNode.Text != cnstrAdd) && (selectedNode.Text != cnstrSub1))
									{
										string strMsg = "null";
										if (selectedNode != null)
										{
											strMsg = "SELECTED_VALUE_NODE.Tag == null";
											if (selectedNode.Tag != null)
											{
												strMsg = selectedNode.Tag.GetType() + "; " + selectedNode.Text;
											}
										}
										throw new System.ArgumentException("Error 5201: Wrong ParameterPrf!" + "\r\n" + strMsg);
									}
								}
								else if (this.treeViewNew.IsNodeLevelEmpty) { }
								else if (this.treeViewNew.IsNodeLevel0) { }
								else if (this.treeViewNew.IsNodeLevel1) { }
								// Apart from the level checks, the tree nodes are rebuilt when the
								// selected node's tag refers to the same node as the frame.
								object objectOut = this.treeViewNew.GetSelectedNode_Tag();
								if (objectOut is UserControlTreeView.IInterfaceTag_Level1_or_2_or_3)
								{
									var interfaceTag = (UserControlTreeView.IInterfaceTag_Level1_or_2_or_3)objectOut;
									if (interfaceTag.M_structNode.CompareTo(
										structNodeValueNumberPfl.StructNodeValueDest) == 0)
									{
										OnCreateTreeNodes("updateTree(7)", DataFromSc);
									}
								}
								break;
							}
						case EnumIdentifierID.DATA_VAL:
							try
							{
								OnShowValueData("updateTree(44)", DataFromSc);
								OnFillDataDiagramValue("updateTree(6)", DataFromSc);
							}
							catch (ObjectDisposedException excObjDisp)
							{
								// Einstellungen wurden im PC geändert und das FormDataGraph mit
								// dem während 'DataExchange.TransferData()' ausgeführten Form.Close() geschlossen.
								ClassLogFile.TraceException("updateTree(12)", excObjDisp);
								// Returning here also skips response matching and the closing
								// trace entry for this frame.
								return;
							}
							catch (System.Exception exc)
							{
								ClassLogFile.TraceException("updateTree(14)", exc);
								// The rethrown exception is traced again by the outer catch, and
								// response matching is skipped.
								throw exc;
							}
							break;
						// Parameter profile frames are copied before going to the parameter
						// matrix, so the matrix does not hold the caller's array.
						case EnumIdentifierID.DATA_PRM_PFL:
							byte[,] XFRAMEReceived = (byte[,])DataFromSc.Clone();
							m_cMatrix.m_classPM.Update(XFRAMEReceived);
							break;
						case EnumIdentifierID.DATA_PRM:
							{
								if (!m_classGraph.IsEmpty && m_formDiagram != null)
								{
									// an dieser Stelle wird SerienNo und ProfilNo von einem Modul automatisch vom Master abgefragt.
									OnFillDataModulSerienNo("updateTree(18)", DataFromSc);
								}
								// Parameter data is decoded once and reused for the counter
								// checks, the save event and the profile data list.
								CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterData =
									new CMatrix.ClassTransfer.ClassParameterCoding_ParameterData(DataFromSc);
								// The node number indexes m_classWaiting2.Node; the mask keeps
								// only the node number bits.
								int frmIndexNodeID = classParameterData.M_structNodeParameterNum.M_uNode & cnNodeNumMask;
								// A max-counter answer sets the length to M_uParData plus one; for
								// example, 15 gives 16 values. The length is set only while it is
								// still 0, so a later answer does not overwrite a length already
								// known.
								if ((classParameterData.IsMaxValueCounter) && (m_classWaiting2.Node[frmIndexNodeID].Values.M_uLength == 0)) { m_classWaiting2.Node[frmIndexNodeID].Values.M_uLength = Convert.ToInt32(classParameterData.M_uParData + 1); }
								if ((classParameterData.IsMaxParameterCounter) && (m_classWaiting2.Node[frmIndexNodeID].Parameters.M_uLength == 0)) { m_classWaiting2.Node[frmIndexNodeID].Parameters.M_uLength = Convert.ToInt32(classParameterData.M_uParData + 1); }
								if (EventSaveParameterNumAndData != null)
								{
									EventSaveParameterNumAndData("updateTree(55)", classParameterData);
								}
								m_classProfileData.Add(classParameterData);
								// The tree display is updated only when a node of level 1 to 3 is
								// selected. Counter frames refresh the counts, and all other
								// parameter frames fill the parameter view.
								if ((this.treeViewNew.IsNodeLevel1) || (this.treeViewNew.IsNodeLevel2) || (this.treeViewNew.IsNodeLevel3))
								{
									if (ClassParameterCoding_ParameterData.ISMaxValueCounter(DataFromSc) ||
										ClassParameterCoding_ParameterData.ISMaxParameterCounter(DataFromSc))
									{
										OnValuePrmsCount("updateTree(20)", DataFromSc);
									}
									else
									{
										OnFillData("updateTree()->DATA_PRM", DataFromSc);
									}
								}
							}
							break;
						case EnumIdentifierID.DATA_SET:
							OnFillDataGraph("updateTree(12)", DataFromSc);
							break;
						// The frame goes to OnSetPrmData and then, as in the request cases below,
						// to the DLL handler, which writes a reply into XFRAME. The prepared reply
						// is queued, and the send timer is enabled to send it.
						case EnumIdentifierID.SET_PRM:
							OnSetPrmData("updateTree(21)", DataFromSc);
							ClassDllApi.DllPrHandler(DataFromSc, XFRAME);
							ClassGlobalFunction.PcPrepareFrame(ref XFRAME);
							m_classQueue.SetData(XFRAME, this.treeViewNew, false);
							this.tm_SendFramesInQueue.Enabled = true;
							break;
						// Requests and commands addressed to this node get a reply built by the
						// DLL handler, which is queued and sent by the queue timer.
						case EnumIdentifierID.SET_VAL_PFL:
						case EnumIdentifierID.SET_RST_DFLT:
						case EnumIdentifierID.REQ_VAL:
						case EnumIdentifierID.REQ_VAL_PFL:
						case EnumIdentifierID.REQ_PRM:
						case EnumIdentifierID.REQ_PRM_PFL:
						case EnumIdentifierID.REQ_DATA_SET:
						case EnumIdentifierID.REQ_RST_DFLT:
						case EnumIdentifierID.EDIT_PRM:
						case EnumIdentifierID.MASK_INST_SUB_BITS:
							ClassDllApi.DllPrHandler(DataFromSc, XFRAME);
							ClassGlobalFunction.PcPrepareFrame(ref XFRAME);
							m_classQueue.SetData(XFRAME, this.treeViewNew, false);
							this.tm_SendFramesInQueue.Enabled = true;
							break;
					}
					// The frame answers the last queued frame only when all of these hold: its
					// node bit equals the source node, byte 4 and the subject bits of byte 3 match
					// the sent frame, and the mode bits of byte 3 are zero. For example, node
					// number 3 in byte 3 needs a source node value of 8. Exceptions here are
					// traced on their own and don't reach the outer catch.
					try
					{
						byte[,] XFRAME_SEND;
						EnumNodeID enSrcNodeID;
						if (m_classQueue.GetLastFrame(out XFRAME_SEND) &&
							ClassGlobalFunction.GetSrcNodeNum(DataFromSc, out enSrcNodeID) &&
							(((1 << (DataFromSc[0, 3] & cnNodeNumMask)) == (byte)enSrcNodeID) &&
							(DataFromSc[0, 4] == XFRAME_SEND[0, 4]) && ((DataFromSc[0, 3] & IDENTIFIER_SUBJECT_MASK) == (XFRAME_SEND[0, 3] & IDENTIFIER_SUBJECT_MASK)) &&
							((DataFromSc[0, 3] & IDENTIFIER_MODE_MASK) == 0)))
						{
							m_enWaitForResponse = EnumWaitForResponse.RecOk;
							M_bWaitForResponse = false;
						}
					}
					catch (System.Exception exc)
					{
						ClassLogFile.TraceException("frmMain.updateTree().lastSendFrame", exc);
					}
				}
			}
			catch (System.Exception exc)
			{
				ClassLogFile.TraceException("frmMain.updateTree()", exc);
			}
			m_classTrace1.Add("updateTree()", "End\r\n");
		}
		/// <summary>
		/// Reads the port byte by byte until a frame passes all checks, the session is aborted or
		/// an error occurs; it returns true only in the first case. An unopened port gives false at
		/// once. Bytes before a SOFRM are discarded. A frame failing the inverted-header or
		/// checksum test is dropped, and the search restarts at the next SOFRM, while a SOFRM in
		/// byte 1 ends the call with false. REQUEST needs at least extra length plus 8 bytes;
		/// otherwise the write throws, is traced and gives false.
		/// </summary>
		private bool ListenToSC(ref byte[,] REQUEST)
		{
			bool bResult = false;
			try
			{
				int m = 0;
				if (m_classSerial.IsOpen)
				{
					while (true)
					{
						if (Type.GetType("Mono.Runtime") == null) System.Windows.Forms.Application.DoEvents();	// Mono: DoEvents im Empfangs-Thread greift in die X11-Schleife des UI-Threads ein
						// Checked on every pass, so an abort request ends the search between
						// reads.
						if (m_classSerialFlags.IsAbort || m_classSerial.IsAbort) { return false; }

						if (m_classSerial.ReceivedBytesThreshold != 0)
						{
							byte bResponse = Convert.ToByte(m_classSerial.ReadByte());
							if (bResponse == SOFRM)
							{
								REQUEST[0, 0] = bResponse;
								REQUEST[0, 1] = Convert.ToByte(m_classSerial.ReadByte());
								if (REQUEST[0, 1] == SOFRM) break;
								REQUEST[0, 2] = Convert.ToByte(m_classSerial.ReadByte());
								if ((REQUEST[0, 2] == SOFRM) || (REQUEST[0, 2] == EOFRM))
								{
									// Management-Zeichen wird nicht benötigt und gelöscht.
									m_classSerial.ReadByte();
								}
								m = 3;
								// Reads indices 3 up to extra length plus 7; with an extra length
								// of 2, that is indices 3 to 9. m advances only for stored bytes,
								// so dropped stuffed bytes leave no gaps. Stuffed bytes are
								// removed only after indices 3 to extra length plus 5, and the
								// last two bytes are taken as they are.
								for (int i = 3; i <= REQUEST[0, 2] + 7; i++)
								{
									REQUEST[0, m] = Convert.ToByte(m_classSerial.ReadByte());
									// Management-Zeichen wird nicht benötigt und gelöscht.
									if (i < REQUEST[0, 2] + 7 - 1)
									{
										if ((REQUEST[0, m] == SOFRM) || (REQUEST[0, m] == EOFRM))
										{
											m_classSerial.ReadByte();
										}
									}
									++m;
								}
								// m is now extra length plus 8, so the last byte read must equal
								// the bitwise inverse of byte 1; for example, a byte 1 of 0x35
								// requires a last byte of 0xCA.
								if (Convert.ToByte((~REQUEST[0, 1]) & 0xFF) == REQUEST[0, m - 1])
								{
									int uEXTRA = Convert.ToInt32(REQUEST[0, 2]);
									uint uChecksumme = 0;
									// Bytes 1 to extra length plus 3 are summed in 16 bits and
									// then negated in 32 bits. The low byte must sit at extra
									// length plus 4 and the next byte at extra length plus 5. For
									// example, extra length 0 with bytes 0x10, 0x00 and 0x22 sums
									// to 0x32 and negates to 0xFFFFFFCE, so it needs 0xCE, then
									// 0xFF.
									for (int i = 1; i <= uEXTRA + 3; i++)
									{
										uChecksumme = Convert.ToUInt16(uChecksumme + Convert.ToUInt16(REQUEST[0, i]));
									}
									uChecksumme = (~(uChecksumme)) + 1;
									if (REQUEST[0, uEXTRA + 4] == Convert.ToByte(uChecksumme & 0xFF))
									{
										uint uChecksumme2 = (uChecksumme >> 8);
										if (REQUEST[0, uEXTRA + 5] == Convert.ToByte(uChecksumme2 & 0xFF))
										{
											bResult = true;
											break;
										}
										else
										{
											bResult = false;
										}
									}
									else
									{
										bResult = false;
									}
								}
								else
								{
									bResult = false;
								}
							}
						}
					}
				}
			}
			catch (System.Exception exc)
			{
				ClassLogFile.TraceException("frmMain.ListenToSC()", exc);
			}
			return bResult;
		}
		/// <summary>
		/// Applies the same inverted-byte and checksum tests as ListenToSC to a frame already held
		/// in RESPONSE, copying it into a newly allocated REQUEST. It removes no stuffed bytes and
		/// does not search, so it returns false at once when byte 0 is not SOFRM. REQUEST stays
		/// unchanged for a null RESPONSE and is set to null when byte 1 is SOFRM. Otherwise it
		/// keeps the copied bytes even when a test fails. A RESPONSE shorter than its length byte
		/// implies throws inside the try and gives false.
		/// </summary>
		private static bool ListenToSC2(byte[,] RESPONSE, ref byte[,] REQUEST)
		{
			bool bResult = false;
			try
			{
				int m = 0;
				byte bResponse;
				int i = 0;
				if (RESPONSE != null)
				{
					REQUEST = new byte[1, CMatrix.cnRcvBuffSize];
					bResponse = RESPONSE[0, i++];
					if (bResponse == SOFRM)
					{
						REQUEST[0, 0] = bResponse;
						REQUEST[0, 1] = RESPONSE[0, i++];
						if (REQUEST[0, 1] == SOFRM) { REQUEST = null; return false; }
						REQUEST[0, 2] = RESPONSE[0, i++];
						m = 3;
						for (int iTmp = 3; iTmp <= REQUEST[0, 2] + 7; iTmp++)
						{
							REQUEST[0, m] = RESPONSE[0, i++];
							++m;
						}
						if (Convert.ToByte((~REQUEST[0, 1]) & 0xFF) == REQUEST[0, m - 1])
						{
							int iEXTRA = Convert.ToInt32(REQUEST[0, 2]);
							uint uChecksumme = 0;
							for (uint iSum = 1; iSum <= iEXTRA + 3; iSum++)
							{
								uChecksumme = Convert.ToUInt16(uChecksumme + Convert.ToUInt16(REQUEST[0, iSum]));
							}
							uChecksumme = (~(uChecksumme)) + 1;
							if (REQUEST[0, iEXTRA + 4] == Convert.ToByte(uChecksumme & 0xFF))
							{
								uint uChecksumme2 = (uChecksumme >> 8);
								if (REQUEST[0, iEXTRA + 5] == Convert.ToByte(uChecksumme2 & 0xFF))
								{
									bResult = true;
									return true;
								}
								else
								{
									bResult = false;
								}
							}
							else
							{
								bResult = false;
							}
						}
						else
						{
							bResult = false;
						}
					}
				}
			}
			catch (System.Exception exc)
			{
				ClassLogFile.TraceException("frmMain.ListenToSC2()", exc);
			}
			return bResult;
		}
		/// <summary>
		/// Scans one value per tick while a scan runs, and the timer stops itself once its Tag is
		/// null or scanning has ended. Empty value numbers and values the matrix marks as
		/// self-timed are skipped. The data from a successful scan is shown as a value response.
		/// </summary>
		private void tmGalviren_Tick(object sender, System.EventArgs e)
		{
			if ((tmGalviren.Tag == null) || !m_classTmScan.IsScan) { tmGalviren.Stop(); return; }
			StructNodeValueNum? structNodeValueNum = m_classTmScan.GetNextStructNodeValueNum();
			StructNodeParameterNum? structNodeParameterNum = m_classTmScan.M_structNodeParameterNum;
			if (structNodeValueNum.HasValue)
			{
				byte[,] aData = null;
				StructNodeValueNum structValueNum = structNodeValueNum.Value;
				if ((!structValueNum.IsEmpty) && (!m_cMatrix.m_classVM.IsSelfTimed(structValueNum)) &&
					ScanValueData(structValueNum, out aData))
				{
					ShowValueData("tmGalviren_Tick()", aData);	// Antwort des PC-Nodes
				}
			}
		}
		public void SetPrmData(object sender, byte[,] DATA_FRAME)
		{
			try
			{
				throw new NotImplementedException("Error 905: SetPrmData");
			}
			catch (System.Exception e)
			{
				ClassLogFile.TraceException("SetPrmData()", e);
			}
		}
		private void ChangeUnitName(object sender, byte[,] DATA_FRAME)
		{
			m_cMatrix.m_classVM.Update(DATA_FRAME);
		}
		private void mnExit_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			this.Close();
		}
		private void mnHelp_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			ClassMessageBox.Show4(this, rm.GetString("No Help available"), msgBoxTitle + " (1)");
		}
		/// <summary>
		/// Startup order: the DLL parameter buffers are initialized before any parameter is read
		/// from them. Then the user levels and node lengths are set, the help file, reference file
		/// and settings are loaded, and the port is opened. The send-queue timer is enabled near
		/// the end.
		/// </summary>
		private void mdiGalviren_Load(System.Object sender, System.EventArgs e)
		{
			SetControlledVariablesOffset();
			ClassDllApi.DllInitPrmEditBuf();
			ClassDllApi.DllInitPrmAry();
			// Monitoring is the level just below Adjust; for example, an adjust parameter number
			// of 10 gives 9.
			m_structUserLevelId.m_uMonitoring = (byte)(m_StructDataBaseValues.PRM_NUM_PW_ADJUST - 1);
			m_structUserLevelId.m_uAdjust = m_StructDataBaseValues.PRM_NUM_PW_ADJUST;
			m_structUserLevelId.m_uSetup = m_StructDataBaseValues.PRM_NUM_PW_SETUP;
			m_structUserLevelId.m_uCalibration = m_StructDataBaseValues.PRM_NUM_PW_CALIBRATION;
			m_structUserLevelId.m_uSystem = m_StructDataBaseValues.PRM_NUM_PW_SYSTEM;
			int com_num = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_COM_NUM);
			// Bit 7 of the language byte flags text selection, so language 2 with text selection
			// on gives 130. Convert.ToByte throws when the combined value exceeds 255.
			StructLanguage enLanguage = new StructLanguage(Convert.ToByte(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_LANG) | ((ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_TEXT_SELECTION) > 0) ? 128 : 0)));
			byte text_sel_num = (ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_TEXT_SELECTION) > 0) ? (byte)0x01 : (byte)0x00;
			int ftdi_no = Convert.ToInt32(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_FTDI_NO));
			int mpi_usbPower = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PAR_MPI_POWER);
			int pc_node= Convert.ToInt32(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_NODE));
			int pc_node_num = Convert.ToInt32(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_NODE_NUMBER));
			int pc_node_type = Convert.ToInt32(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_NODE_TYPE));
			// One is added to each stored count, as for the max-counter frames in updateTree; for
			// example, a stored 15 gives 16.
			int par_count = Convert.ToInt32(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_PARAMETER_COUNT) + 1);
			int val_count = Convert.ToInt32(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_VALUE_COUNT) + 1);
			int retMP_WRITP = Convert.ToInt32(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_CONF));
			// Confirmation is Yes when the configuration parameter is 0 and No for any other
			// value.
			EnumConfirm confirm = (Convert.ToInt32(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_CONF)) == 0) ?
							EnumConfirm.Yes : EnumConfirm.No;
			var arg = new
			{
				ComNum          = com_num,
				enLanguage      = enLanguage,
				mylangSel       = (text_sel_num != 0),
				FtdiNo          = ftdi_no,
				mpiusbPower     = mpi_usbPower,
				pc_node         = pc_node,
				pc_node_num     = pc_node_num,
				pc_node_type    = pc_node_type,
				par_count       = par_count,
				val_count       = val_count,
				retMP_WRITP     = retMP_WRITP,
				confirm         = confirm,
				selfTimed       = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_SELF_TIMED_PERIOD)
			};
			// These lengths are indexed by the PC node number parameter and are written before the
			// settings file is loaded.
			int uSrcNode = (arg.pc_node_num & cnNodeNumMask);
			m_classWaiting2.Node[uSrcNode].Values.M_uLength = arg.val_count;
			m_classWaiting2.Node[uSrcNode].Parameters.M_uLength = arg.par_count;

			changeText(arg.enLanguage);
			try
			{
				ReadHelpFile();
			}
			catch (System.Exception exc)
			{
				ClassLogFile.TraceException("ReadHelpFile()", exc);
			}
			SetSliderData();
			m_classWaiting2.Reset("mdiGalviren_Load");
			string fileReferenceIni = "";
			// A reference file remembered in the registry is used only if it still exists;
			// otherwise it is ignored.
			if (ClassRegistry.GetRegData<string>(ClassRegistry.EnumKeyID.ReferenceFile, ref fileReferenceIni)
				&& !string.IsNullOrEmpty(fileReferenceIni))
			{
				if (File.Exists(fileReferenceIni))
				{
					m_structReferenceFile.M_strFilename = fileReferenceIni;
					SetMenuFilename(this.diagramFileToolStripMenuItem, Path.GetFileName(fileReferenceIni));
				}
			}
			// A .pcc file named at startup is tried first. The default settings file is loaded
			// only when that did not succeed, and loading it disables Save and clears the file
			// name.
			bool bPccFileOpened = false;
			if (!string.IsNullOrEmpty(m_strFileNameIni)
				&& (Path.GetExtension(m_strFileNameIni).ToLower() == ".pcc")
				&& File.Exists(m_strFileNameIni))
			{
				try
				{
					OpenSettingPccFile(m_strFileNameIni);
					this.saveToolStripMenuItem1.Enabled = true;
					bPccFileOpened = true;
				}
				catch (System.Exception exc)
				{
					ClassLogFile.TraceException("mdiGalviren_Load() (888)", exc);
				}
			}
			if (!bPccFileOpened && File.Exists(cnstrFilenameGalvirenPcc))
			{
				try
				{
					if (loadSettings())
					{
						this.saveToolStripMenuItem1.Enabled = false;
						m_strFileNameIni = "";
					}
				}
				catch (System.Exception exc)
				{
					ClassLogFile.TraceException("mdi_Galviren_Load(...)", exc);
				}
			}
			// The language is read again after the settings were loaded. This value, not
			// arg.enLanguage, is stored and used for tooltips and the final captions.
			StructLanguage enLang = new StructLanguage(Convert.ToByte(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_LANG) | ((ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_TEXT_SELECTION) > 0) ? 128 : 0)));
			m_enLanguage = enLang;
			SetTooltipUserControlParameter(m_enLanguage);
			// The source node mask that filters received frames in updateTree comes from the PC
			// node parameter, while the node lengths above use the PC node number parameter.
			m_SrcNodeNum = new StructNode((byte)(arg.pc_node & cnNodeNumMask));
			m_classSerialInit = GetComAndFtdiID();
			// The port is reopened with the settings from GetComAndFtdiID. The default port name
			// is set afterwards, so a stored 3 gives "COM3", and a second ReOpen is tried if the
			// port is not OK.
			m_classSerial.ReOpen(m_classSerialInit);
			this.m_classSerial.M_strDefaultPortName = "COM" + arg.ComNum;
			SetUsbPower();
			if (!m_classSerial.M_bISPORT_OK)
			{
				this.m_classSerial.ReOpen(m_classSerialInit);
			}
			SetStatusbarUart();
			changeText(enLang);
			getNodes();
			SetSelfTimed();
			// Debug mode from the command line starts at Setup level instead of the scanned user
			// level.
			SetUserLevelIcon(m_classCmdLine.IsDebug ? EnumModeLevel.Setup : ScanUserLevel());
			this.tm_SendFramesInQueue.Enabled = true;
			this.treeViewNew.Focus();
			GC.Collect();
		}

		/// <summary>
		/// Replaces everything from the first '(' onward with the current file name in parentheses.
		/// For example, a title "X  (a.pcc)" with file b.pcc becomes "X (b.pcc)", and with no file
		/// just "X". The title is assigned only when it changed.
		/// </summary>
		private void SetWindowText(string strText)
		{
			int idx = this.Text.IndexOf('(');
			string strOut = this.Text;
			if (idx != -1)
			{
				strOut = this.Text.Substring(0, idx).TrimEnd(' ');
			}
			string strFilename = Path.GetFileName(this.m_strFileNameIni);
			// ergänze Dateinamen an Überschrift
			if (!string.IsNullOrEmpty(strFilename))
			{
				strOut += " (" + strFilename + ")";
			}
			if (this.Text != strOut)
			{
				this.Text = strOut; 
			}
		}

		/// <summary>
		/// A period of 0 means manual sending: IsButtonTransmit is set, and the current simulator
		/// value is written once to the DLL. Any other period starts tm_SelfTransmit with that
		/// period as its interval in milliseconds and clears IsButtonTransmit.
		/// </summary>
		private void SetSelfTimed()
		{
			m_nSELF_TIMED = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_SELF_TIMED_PERIOD);
			if (m_nSELF_TIMED == 0x00)
			{
				this.userControlValueSimulator1.IsButtonTransmit = true;
				ClassDllApi.DllPrHApplnWriteValue(m_StructDataBaseValues.VAL_NUM_VALUE_SIM_SELF, userControlValueSimulator1.M_classSimulatorValue.M_nGalvirenValue, this.m_enSliderStatus);
				return;
			}
			this.tm_SelfTransmit.Enabled = true;
			this.tm_SelfTransmit.Interval = this.m_nSELF_TIMED;
			this.userControlValueSimulator1.IsButtonTransmit = false;
		}

		/// <summary>
		/// A stored value of 0 turns USB power on, and any other value turns it off; Convert.ToByte
		/// throws for values outside 0 to 255.
		/// </summary>
		private void SetUsbPower()
		{
			byte bInverse = Convert.ToByte(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PAR_MPI_POWER));
			this.m_classSerial.M_enUsbPower = (bInverse == 0) ? ClassSerial.EnumUsbPower.PowerOn : ClassSerial.EnumUsbPower.PowerOff;
		}

		/// <summary>
		/// Reads a zero-terminated string from row 0, starting at frmIndex, for at most nLen bytes
		/// and never past the array width. Each byte becomes the char with the same code, so bytes
		/// 'A', 'B', 0, 'C' with nLen 4 give "AB".
		/// </summary>
		private static string GetString2(byte[,] aData, int frmIndex, int nLen)
		{
			int nRow = 0;
			string strOut = "";
			char c;
			byte b;
			int iToIndexTo = (frmIndex + nLen);
			int iUnlen = aData.GetLength(1);
			if (iToIndexTo > iUnlen)
			{
				iToIndexTo = iUnlen;
			}
			for (int i = frmIndex; i < iToIndexTo; i++)
			{
				b = aData[nRow, i];
				if (b == 0)
				{
					break;
				}
				c = Convert.ToChar(b);
				strOut += c;
			}
			return strOut;
		}
		/// <summary>
		/// Decodes exactly nLen bytes as ASCII, with no stop at zero bytes and no clipping. Bytes
		/// above 0x7F become '?', and a range past the array end throws.
		/// </summary>
		private static string GetString2(byte[] aData, int frmIndex, int nLen)
		{
			string retStr = System.Text.Encoding.ASCII.GetString(aData, frmIndex, nLen);
			return retStr;
		}

		/// <summary>
		/// A missing or empty resource is written to the console and traced through a thrown and
		/// caught exception, and the key itself is then returned as the caption.
		/// </summary>
		private string RmGetString(string strText)
		{
			string strOut = rm.GetString(strText);
			try
			{
				if (string.IsNullOrEmpty(strOut))
				{
					System.Console.WriteLine(strText);
					throw new System.ArgumentException(string.Format("wrong: RmString() no found string: \"{0}\"", strText));
				}
			}
			catch (System.Exception e)
			{
				ClassLogFile.TraceException("RmGetString()", e);
				strOut = strText;
			}
			return strOut;
		}

		/// <summary>
		/// Sets the window title and the captions for the current resource culture. Menu texts keep
		/// their '&amp;' mnemonic markers, which are stripped where the same text feeds a tooltip
		/// or toolbar label.
		/// </summary>
		private void SetText()
		{
			string strOut = "";
			this.Text = "Quavania-Galviren-MPI";
			if (!string.IsNullOrEmpty(m_strFileNameIni))
			{
				// The two spaces before the parenthesis are trimmed again when SetWindowText
				// rewrites the file part.
				this.Text += string.Format("  ({0})", Path.GetFileName(m_strFileNameIni));
			}
			pcSetupToolStripMenuItem.Text = RmGetString("PC Setup");
			openToolStripMenuItem.Text = RmGetString("Open");
			saveToolStripMenuItem1.Text = RmGetString("Save");
			saveAsToolStripMenuItem.Text = RmGetString("Save as") + "...";
			parameterDataToolStripMenuItem.Text = RmGetString("Parameter Data");
			showDataTableToolStripMenuItem.Text = RmGetString("Show Data Table");
			shortPrintToolStripMenuItem.Text = RmGetString("Print");
			exportTxtfileToolStripMenuItem1.Text = RmGetString("Export") + " (*.txt)";
			exportXmlfileToolStripMenuItem.Text = RmGetString("Export Data File") + " (*.xml)";
			importXmlfileToolStripMenuItem.Text = RmGetString("Import Data File") + " (*.xml)";
			diagramFileToolStripMenuItem.Text = RmGetString("Load Diagram Reference");
			SetMenuFilename(diagramFileToolStripMenuItem, Path.GetFileName(m_structReferenceFile.M_strFilename));
			exportDiagramFileToolStripMenuItem.Text = RmGetString("Export Diagram File");
			removeDiagramFileToolStripMenuItem.Text = RmGetString("Remove Diagram File");
			detailsPrintToolStripMenuItem.Text = RmGetString("Details Print");
			exportLogFileDataToolStripMenuItem.Text = RmGetString("Export Logfile");
			removeLogFileDataToolStripMenuItem.Text = RmGetString("Remove Logfile");
			mnFile.Text = RmGetString("File");
			strOut = RmGetString("Parameter Data") + " - " + RmGetString("Import Data File");
			toolStripButtonFileOpen.ToolTipText = strOut.Replace("&", "");
			strOut = RmGetString("Save PC Setup");
			mnSavePCSetup.Text = strOut;
			strOut = RmGetString("Parameter Data") + " - " + RmGetString("Export Data File");
			toolStripButtonFileSave.ToolTipText = strOut.Replace("&", "");
			strOut = RmGetString("Parameter Data") + " - " + RmGetString("Print");
			toolStripButtonPrint.ToolTipText = strOut;
			mnExit.Text = RmGetString("Exit");
			mnExtras.Text = RmGetString("Extras");
			mnHelp.Text = RmGetString("Help");
			strOut = RmGetString("userLevelToolStripMenuItem.Text");
			userLevelToolStripMenuItem.Text = strOut;
			strOut = strOut.Replace("&", "");
			toolStripButtonUserLevel.Text = strOut;
			toolStripStatusLabelUserLevel.Text = strOut + ": ";
			// Levels not listed fall into the Monitoring text through the shared default label.
			switch (m_enModusLevel)
			{
				case EnumModeLevel.Monitoring:
				default:
					toolStripStatusLabelUserLevel.Text += RmGetString("Monitoring");
					break;
				case EnumModeLevel.Adjust:
					toolStripStatusLabelUserLevel.Text += RmGetString("Adjustment");
					break;
				case EnumModeLevel.Setup:
					toolStripStatusLabelUserLevel.Text += RmGetString("Setup");
					break;
				case EnumModeLevel.Calibration:
					toolStripStatusLabelUserLevel.Text += RmGetString("Calibration");
					break;
				case EnumModeLevel.Factory:
					toolStripStatusLabelUserLevel.Text += RmGetString(cnstrSystem);
					break;
			}
			this.userControlValueDef_ProcessValue.M_strGroupBoxText = RmGetString("Process Value");
			this.userControlParameter1.groupBoxParameter.Text = RmGetString("Parameter");
			this.userControlValueDef_SourceValue.M_strGroupBoxText = RmGetString("Source Value");
			msgBoxTitle = "Quavania-Galviren-MPI";
			strOut = RmGetString("Value Simulator");
			userControlValueSimulator1.M_lblValueSimulatorText = strOut;
			mnValueSimulator.Text = strOut;
			toolStripButtonValueSimulator.ToolTipText = strOut.Replace("&", "");
			userControlValueSimulator1.M_lblButtonTransmitText = RmGetString("Transmit");
			strOut = RmGetString("Master Reset");
			masterResetToolStripMenuItem.Text = strOut;
			toolStripButtonGeneralReset.ToolTipText = strOut.Replace("&", "");
			userControlValueSimulator1.M_lblRdbOkText = RmGetString("ok");
			userControlValueSimulator1.M_lblRdbOutOfSpecText = RmGetString("Outside Specification");
			userControlValueSimulator1.M_lblRdbNoMediaText = RmGetString("no Media");
			userControlValueSimulator1.M_lblRdbFailText = RmGetString("Fail");
			userControlValueSimulator1.M_lblGrbStatusText = RmGetString("Status");
			strOut = RmGetString("Reconnect") + "!";
			reconnectToolStripMenuItem.Text = strOut;
			toolStripButtonReconnect.ToolTipText = strOut;
			helpToolStripMenuItem.Text = RmGetString("Help");
			// Both value displays are reset to an empty status on each caption refresh.
			this.userControlValueDef_ProcessValue.M_enShowStatus = EnumShowStatus.Empty;
			this.userControlValueDef_SourceValue.M_enShowStatus = EnumShowStatus.Empty;

			strOut = RmGetString("Help Text");
			helpTextToolStripMenuItem.Text = strOut;
			toolStripButtonHelp.ToolTipText = strOut;
			
		}

		/// <summary>
		/// Only node numbers below 8 are scanned. For other nodes, for an empty response (byte 1 is
		/// 0) or when the selected node is not a parameter node, the node's own text is shown as
		/// the parameter name. A non-empty response also stops the edit timeout timer. Any
		/// exception is traced and shown in a message box.
		/// </summary>
		private void getParameterDetails(byte prmNum)
		{
			try
			{
				bool bIsset = false;
				bool bSupplementValue = false;
				this.masterResetToolStripMenuItem.Enabled = true;
				if (m_NodeNumber.M_uNode < 8)
				{
					var structNodeParameterNum = new StructNodeParameterNum(m_NodeNumber, prmNum);
					byte[,] aData = null;
					ScanParameterData(structNodeParameterNum, out aData);
					if (aData[0, 1] != 0x00)
					{
						if (treeViewNew.GetSelectedNode_Tag() is UserControlTreeView.StructParameterNodes)
						{
							fillData("getParameterDatails()", aData);
							bIsset = true;
						}
						tm_EditTimeout.Enabled = false;
					}
				}
				if (!bIsset && !bSupplementValue)
				{
					userControlParameter1.M_strParameterName = treeViewNew.SelectedNode.Text;
				}
			}
			catch (System.Exception exc)
			{
				ClassLogFile.TraceException("frmMain.getParameterDetails", exc);
				ClassMessageBox.Show4(this, exc.Message, msgBoxTitle + " (4)");
			}
		}


		/// <summary>
		/// The identifier is byte 3 masked with INST_SUB_BITS. Only DATA_PRM frames are decoded and
		/// passed to the overload taking ClassParameterCoding_ParameterData, and other identifiers
		/// are ignored. Exceptions are traced.
		/// </summary>
		private void fillData(object sender, byte[,] fillDataFrame)
		{
			try
			{
				var structTransfer = new
				{
					IsNotEmpty = (fillDataFrame[0, 1] != 0x00),
					enIdentifierID  = (EnumIdentifierID)(fillDataFrame[0, 3] & INST_SUB_BITS),
					structNodeParameterNum  = new StructNodeParameterNum((byte)(fillDataFrame[0, 3] & cnNodeNumMask), fillDataFrame[0, 4]),
					ParameterValue          = fillDataFrame[0, 5]
				};
				if (structTransfer.enIdentifierID == EnumIdentifierID.DATA_PRM)
				{
					fillData(sender, new ClassParameterCoding_ParameterData(fillDataFrame));
				}	
			}
			catch (System.Exception exc)
			{
				ClassLogFile.TraceException("fillData(67)", exc);
			}
		}		
	}
}
