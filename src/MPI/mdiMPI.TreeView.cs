/*
 * Builds and drives the tree of device nodes, values and parameters, and fills the value,
 * parameter and help controls when a tree entry is selected. Profiles come from the value cache
 * m_cMatrix.m_classVM and the parameter cache m_cMatrix.m_classPM; profiles missing from them are
 * requested through the Scan* calls, either at once (Direct) or queued (WithCache). Loops over a
 * node's entries are bounded by the lengths kept per node in m_classWaiting2. Where a length is
 * zero, several handlers first call ScanMaxValueNum or ScanMaxParameterNum and then read it again.
 * A selection that needs live data fills m_classTmScan and starts tmGalviren, and reset clears
 * controls and buffers chosen by flag bits.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms.DataVisualization.Charting;
using static MPI.CMatrix;
using static MPI.CMatrix.ClassTransfer;
using NamespaceUserCtrlTreeView;
using MPI.Properties;
using System;
using System.Windows.Forms;

using System.Data;
using System.Linq;
using System.Collections;
using CALDAZA;

namespace MPI
{
	public partial class mdiMPI : Form
	{
		/// <summary>
		/// Adds a child to the selected tree node for each named parameter of node m_NodeNumber
		/// that belongs to the selected value number and passes the access check at m_enModusLevel.
		/// Extended-menu parameters are collected under m_extNode instead, and a single cnstrAdd
		/// entry stands for them in the visible tree.
		/// </summary>
		private void LoadTreeParameters()
		{
			try
			{
				// This flag only controls whether the intermediate profile lists are written out
				// through SaveTest.
				bool isLoadTreeParameters = this.m_classSimulatorFlag.IsLoadTreeParameters;
				List<object> listDebug = new List<object>();
				StructNode structNode_Current = new StructNode(this.m_NodeNumber);
				// The length is not rescanned here, so a zero length leaves the loop empty and no
				// children are added.
				int parameterLength = this.m_classWaiting2.Node[structNode_Current.M_uNode].Parameters.M_uLength;
				TreeNode selectedNode = this.treeViewNew.SelectedNode;
				// selectedNode is dereferenced without a check, so a null selection ends in the
				// catch block below.
				string strLog = string.Format("selectedNode: {0}; {1}; ", selectedNode.Level, selectedNode.Text);
				ClassLogFile.WriteFunctionData("frmMain.LoadTreeParameters()", strLog);
				// A fresh m_extNode is made on each call, so extended-menu children from the
				// previous selection are dropped.
				this.m_extNode = new TreeNode();
				// Old children are removed only when the tree reports level 2. At other levels the
				// new children are appended to those already present.
				if (this.treeViewNew.IsNodeLevel2)
				{
					selectedNode.Nodes.Clear();
				}
				object selectedNode_Tag = this.treeViewNew.GetSelectedNode_Tag();
				// Only tags of this interface carry a value number, and other tags leave the node
				// unchanged.
				if (selectedNode_Tag is UserControlTreeView.IInterfaceTag_Level2_or_3)
				{
					StructNodeValueNum structNodeValueNum_Current = ((UserControlTreeView.IInterfaceTag_Level2_or_3)selectedNode_Tag).M_structNodeValueNum;
					List<ClassParameterProfile> listParameterProfiles = new List<ClassParameterProfile>();
					List<StructNodeParameterNum> listMissingParameterNums = new List<StructNodeParameterNum>();
					for (int i = 0; i < parameterLength; i++)
					{
						StructNodeParameterNum structNodeParameterNum = new StructNodeParameterNum(this.m_NodeNumber, i);
						ClassParameterProfile classParameterProfile;
						// Only profiles already cached are used. Numbers not found are collected
						// but are not requested from the device here.
						if (this.m_cMatrix.m_classPM.GetData(structNodeParameterNum, out classParameterProfile))
						{
							listParameterProfiles.Add(classParameterProfile);
						}
						else
						{
							listMissingParameterNums.Add(structNodeParameterNum);
						}
					}
					ClassParameterProfile[] allProfiles = listParameterProfiles.ToArray();
					// Keeps profiles of the current node that belong to the selected value number
					// and excludes parameter number 0.
					IEnumerable<ClassParameterProfile> nodeProfiles = allProfiles
						.Where(p => p.M_structNodeParameterNum.M_structNode.CompareTo(structNode_Current) == 0)
						.Where(p => p.M_structNodeValueNum.M_uValNum == structNodeValueNum_Current.M_uValNum)
						.Where(p => p.M_structNodeParameterNum.M_uParNum != 0);
					// The second OrderBy is stable, so the result is grouped by IsExtendedMenu
					// (false first) and ordered by parameter number inside each group. Example: 5
					// (extended), 2, 7 (extended), 3 becomes 2, 3, 5, 7.
					ClassParameterProfile[] sortedProfiles = nodeProfiles.Where(p => !string.IsNullOrEmpty(p.M_strParameterName)).OrderBy(p => p.M_structNodeParameterNum.M_uParNum).OrderBy(p => p.M_structAccessID.IsExtendedMenu).ToArray<ClassParameterProfile>();
					// Same ordering as above, further filtered by the access check for the current
					// mode level.
					ClassParameterProfile[] userLevelProfiles = sortedProfiles.Where(p => p.M_structAccessID.Check(this.m_enModusLevel)).OrderBy(p => p.M_structNodeParameterNum.M_uParNum).OrderBy(p => p.M_structAccessID.IsExtendedMenu).ToArray<ClassParameterProfile>();
					// Ensures that at most one cnstrAdd entry is added per call.
					bool isExtendedMenuNodeAdded = false;
					if (isLoadTreeParameters)
					{
						listDebug.Add("LoadTreeParameter() -> listExtendedMenu_all_with_UserLevel -> all");
						listDebug.AddRange(allProfiles);
						listDebug.Add("LoadTreeParameter() -> listExtendedMenu_all_with_UserLevel -> ungefiltert");
						listDebug.AddRange(sortedProfiles);
						listDebug.Add("LoadTreeParameter() -> listExtendedMenu_all_with_UserLevel -> gefilter: " + this.m_enModusLevel.ToString());
						listDebug.AddRange(userLevelProfiles);
						this.SaveTest("LoadTreeParameter()", listDebug, null);
					}
					// Because of the sort, all normal parameters are added first, and the cnstrAdd
					// entry follows after them.
					for (int j = 0; j < userLevelProfiles.Length; j++)
					{
						ClassParameterProfile classParameterProfile = userLevelProfiles[j];
						UserControlTreeView.StructParameterNodes structParameterNodes = new UserControlTreeView.StructParameterNodes(classParameterProfile.M_structNodeParameterNum, classParameterProfile.M_structNodeValueNum.M_uValNum, classParameterProfile.M_strParameterName, classParameterProfile.M_Designator, classParameterProfile.M_structAccessID, classParameterProfile.M_structFormatID);
						if (!classParameterProfile.M_structAccessID.IsExtendedMenu)
						{
							TreeNode treeNodeParameter = new TreeNode();
							treeNodeParameter.Text = structParameterNodes.M_strTitle;
							treeNodeParameter.Tag = structParameterNodes;
							treeNodeParameter.Name = structParameterNodes.GetTreeName();
							treeNodeParameter.ForeColor = ClassColorMpi.cnColorGreen;
							selectedNode.Nodes.Add(treeNodeParameter);
						}
						else
						{
							if (!isExtendedMenuNodeAdded)
							{
								// The entry's tag uses parameter number 0 of the same node, access
								// ID 2, title cnstrAdd and the profile's value number.
								UserControlTreeView.StructParameterNodes structParameterNodes_ExtendedMenu = new UserControlTreeView.StructParameterNodes(new StructNodeParameterNum(classParameterProfile.M_structNodeParameterNum.M_structNode, 0), classParameterProfile.M_structNodeValueNum.M_uValNum, cnstrAdd, 0, new StructAccessID(2), default(StructFormatID));
								TreeNode treeNodeExtendedMenu = new TreeNode();
								treeNodeExtendedMenu.Text = cnstrAdd;
								treeNodeExtendedMenu.Tag = structParameterNodes_ExtendedMenu;
								treeNodeExtendedMenu.Name = structParameterNodes_ExtendedMenu.GetTreeName();
								treeNodeExtendedMenu.ForeColor = ClassColorMpi.cnColorGreen;
								selectedNode.Nodes.Add(treeNodeExtendedMenu);
								isExtendedMenuNodeAdded = true;
							}
							TreeNode treeNodeExtendedParameter = new TreeNode();
							treeNodeExtendedParameter.Text = structParameterNodes.M_strTitle;
							treeNodeExtendedParameter.Tag = structParameterNodes;
							treeNodeExtendedParameter.Name = structParameterNodes.GetTreeName();
							treeNodeExtendedParameter.ForeColor = ClassColorMpi.cnColorGreen;
							// Extended parameters go into the detached m_extNode, not into the
							// visible tree.
							this.m_extNode.Nodes.Add(treeNodeExtendedParameter);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception is only logged, and children added before it stay in the tree.
				ClassLogFile.TraceException("frmMain.LoadTreeParameters()", ex);
			}
		}

		/// <summary>
		/// Clears each part whose flag bit is set in enUserControl, so a combined value such as
		/// ClearDisplay clears several parts in one call. Parts are handled in a fixed order, and
		/// focus returns to the tree if it had focus before.
		/// </summary>
		private void reset(object sender, mdiMPI.EnumUserControl enUserControl)
		{
			// Focus state is read before anything is cleared so that it can be restored at the
			// end.
			bool focused = this.treeViewNew.Focused;
			if ((enUserControl & mdiMPI.EnumUserControl.ProcessValue) != 0)
			{
				this.userControlValueDef_ProcessValue.Clear(sender.ToString() + "reset()", false);
			}
			if ((enUserControl & mdiMPI.EnumUserControl.SourceValue) != 0)
			{
				this.userControlValueDef_SourceValue.Clear(sender.ToString() + "reset()", false);
			}
			if ((enUserControl & mdiMPI.EnumUserControl.Parameter) != 0)
			{
				this.userControlParameter1.Clear(sender.ToString() + "reset()");
				// Clearing the parameter control also switches the edit lock on.
				this.SetEditModeSperre((sender != null) ? sender.ToString() : "->reset()", true);
			}
			if ((enUserControl & mdiMPI.EnumUserControl.TreeView) != 0)
			{
				this.treeViewNew.Clear((sender != null) ? sender.ToString() : "reset()");
			}
			if ((enUserControl & mdiMPI.EnumUserControl.Queue) != 0)
			{
				// A new ClassQueue replaces the old one, and ClearBuffer is then called on the new
				// instance.
				this.m_classQueue = new mdiMPI.ClassQueue();
				this.m_classQueue.ClearBuffer(sender.ToString() + "reset()");
			}
			if ((enUserControl & mdiMPI.EnumUserControl.TextHelp) != 0)
			{
				this.txtHelp.Text = "";
			}
			if ((enUserControl & mdiMPI.EnumUserControl.ResetBuffer) != 0)
			{
				// Clears the per-node wait state and both profile caches in one step.
				this.m_classWaiting2.Reset(sender.ToString() + "reset()");
				this.m_cMatrix.m_classVM.ClearDataBuffer(sender.ToString() + "reset()");
				this.m_cMatrix.m_classPM.ClearDataBuffer(sender.ToString() + "reset()");
			}
			if (focused)
			{
				this.treeViewNew.Focus();
			}
		}

		/// <summary>
		/// For each node whose flag is set, checks whether the device entry (value 0) is cached.
		/// Known nodes have their value and parameter profiles checked and missing ones requested
		/// directly; unknown nodes get a device-data request instead. result is never changed, so
		/// the method returns false on every path.
		/// </summary>
		private bool ShowAfterSelect(object sender, EnumNodeID enNodeID_Show)
		{
			bool result = false;
			// The array index serves as the node number. A node is processed when its flag shares
			// a bit with enNodeID_Show; for example, Node0 and Node3 set means only numbers 0 and
			// 3 are processed.
			EnumNodeID[] nodes = new EnumNodeID[]
			{
				EnumNodeID.Node0,
				EnumNodeID.Node1,
				EnumNodeID.Node2,
				EnumNodeID.Node3,
				EnumNodeID.Node4,
				EnumNodeID.Node5,
				EnumNodeID.Node6,
				EnumNodeID.Node7
			};
			List<object> listMissing = new List<object>();
			// A byte counter is enough for the eight entries.
			for (byte uNode = 0; uNode < nodes.Length; uNode += 1)
			{
				if ((nodes[uNode] & enNodeID_Show) != 0)
				{
					// Groups the current user level with the keys of the node's device entry,
					// which is value number 0.
					var entry = new
					{
						enUserLevel = this.m_enModusLevel,
						nNodeNumber = uNode,
						structNodeValueNum_Device = new StructNodeValueNum(uNode, 0),
						structNodeDevice = new StructNode(uNode)
					};
					// A cached device entry is taken as the sign that the node is known; otherwise
					// only device data is requested.
					if (this.m_cMatrix.m_classVM.IsData(entry.structNodeValueNum_Device))
					{
						int valueLength = this.m_classWaiting2.Node[entry.nNodeNumber].Values.M_uLength;
						int parameterLength = this.m_classWaiting2.Node[entry.nNodeNumber].Parameters.M_uLength;
						if (valueLength == 0)
						{
							this.ScanMaxValueNum(entry.structNodeDevice);
							valueLength = this.m_classWaiting2.Node[entry.nNodeNumber].Values.M_uLength;
						}
						if (parameterLength == 0)
						{
							this.ScanMaxParameterNum(entry.structNodeDevice);
							parameterLength = this.m_classWaiting2.Node[entry.nNodeNumber].Parameters.M_uLength;
						}
						List<object> listProfiles = new List<object>();
						for (int i = 0; i < valueLength; i++)
						{
							StructNodeValueNum structNodeValueNum = new StructNodeValueNum(entry.nNodeNumber, (ushort)i);
							ClassValueProfile classValueProfile;
							if (this.m_cMatrix.m_classVM.GetData(structNodeValueNum, out classValueProfile))
							{
								if (classValueProfile.M_structAccessID.Check(entry.enUserLevel))
								{
									// The device profile is kept even without a name, while other
									// values need a non-empty name.
									if (classValueProfile.IsDevice)
									{
										listProfiles.Add(classValueProfile);
									}
									else if (!string.IsNullOrEmpty(classValueProfile.M_ValueName))
									{
										listProfiles.Add(classValueProfile);
									}
								}
							}
							else
							{
								listMissing.Add(structNodeValueNum);
								byte[,] framedata = null;
								// A missing value profile is requested directly. A positive return
								// means frame data came back, and it is applied at once through
								// SetFrameData.
								if (this.ScanValueProfile("ShowAfterSelect()", structNodeValueNum, out framedata, mdiMPI.EnumQueueType.Direct) > 0)
								{
									this.SetFrameData(sender.ToString() + "->ShowAfterSelect(35)", framedata);
								}
							}
						}
						for (int j = 0; j < parameterLength; j++)
						{
							StructNodeParameterNum structNodeParameterNum = new StructNodeParameterNum(entry.nNodeNumber, j);
							ClassParameterProfile classParameterProfile;
							if (this.m_cMatrix.m_classPM.GetData(structNodeParameterNum, out classParameterProfile))
							{
								if (classParameterProfile.M_structAccessID.Check(entry.enUserLevel))
								{
									// Parameter 0 is kept even without a name, while other
									// parameters need one.
									if (classParameterProfile.M_structNodeParameterNum.M_uParNum == 0)
									{
										listProfiles.Add(classParameterProfile);
									}
									else if (!string.IsNullOrEmpty(classParameterProfile.M_strParameterName))
									{
										listProfiles.Add(classParameterProfile);
									}
								}
							}
							else
							{
								listMissing.Add(structNodeParameterNum);
								// A missing parameter profile is requested directly, but its reply
								// is not applied here.
								this.ScanParameterProfile(structNodeParameterNum, mdiMPI.EnumQueueType.Direct);
							}
						}
					}
					else
					{
						listMissing.Add(entry.structNodeDevice);
						this.ScanDeviceData("ShowAfterSelect(40)", entry.structNodeDevice, mdiMPI.EnumQueueType.Direct);
					}
				}
			}
			// Only the count of missing entries is reported, on the console.
			if (listMissing.Count > 0)
			{
				Console.WriteLine(listMissing.Count);
			}
			return result;
		}

		/// <summary>
		/// Requests every value and parameter profile of a node that is not yet cached, using the
		/// WithCache queue. The node scan timer is stopped and node removal is disabled while this
		/// runs, and the tree is marked as waiting. The timer restarts and the removal state is
		/// restored at the end.
		/// </summary>
		private void OnEventScanValue(object sender, mdiMPI.ChangeValue0EventArgs e)
		{
			string str = (sender != null) ? sender.ToString() : "";
			mdiMPI.m_classTrace1.Add(str + "->OnEventScanValue()", "Start");
			StructNode structNode = e.M_structNode;
			byte uNode = structNode.M_uNode;
			// The previous enable state is kept so it can be restored at the end.
			bool setEnabledRemoveNode_S = this.SetEnabledRemoveNode(false);
			this.m_nTmScanNodeCounter = 0;
			this.tmScanNode.Stop();
			// The node being scanned is remembered in m_structNodeScanNode.
			this.m_structNodeScanNode = new StructNode?(structNode);
			this.treeViewNew.IsWaiting = true;
			int valueLength = this.m_classWaiting2.Node[uNode].Values.M_uLength;
			int parameterLength = this.m_classWaiting2.Node[uNode].Parameters.M_uLength;
			if (valueLength == 0)
			{
				this.ScanMaxValueNum(structNode);
				// This blocks the UI thread for READ_TIMEOUT, then processes pending messages
				// before the length is read again. If no answer has arrived, the length stays zero
				// and the loop below does nothing.
				Thread.Sleep(READ_TIMEOUT);
				Application.DoEvents();
				valueLength = this.m_classWaiting2.Node[uNode].Values.M_uLength;
			}
			if (parameterLength == 0)
			{
				this.ScanMaxParameterNum(structNode);
				Thread.Sleep(READ_TIMEOUT);
				Application.DoEvents();
				parameterLength = this.m_classWaiting2.Node[uNode].Parameters.M_uLength;
			}
			for (int i = 0; i < valueLength; i++)
			{
				StructNodeValueNum structNodeValueNum = new StructNodeValueNum(uNode, (ushort)i);
				// Only uncached profiles are requested, and the returned frame data is not used
				// here.
				if (!this.m_cMatrix.m_classVM.IsData(structNodeValueNum))
				{
					byte[,] framedata = null;
					this.ScanValueProfile(str + "->OnEventScanValue()", structNodeValueNum, out framedata, mdiMPI.EnumQueueType.WithCache);
				}
			}
			for (int j = 0; j < parameterLength; j++)
			{
				StructNodeParameterNum structNodeParameterNum = new StructNodeParameterNum(uNode, j);
				if (!this.m_cMatrix.m_classPM.IsData(structNodeParameterNum))
				{
					this.ScanParameterProfile(structNodeParameterNum, mdiMPI.EnumQueueType.WithCache);
				}
			}
			Application.DoEvents();
			this.tmScanNode.Start();
			this.SetEnabledRemoveNode(setEnabledRemoveNode_S);
			mdiMPI.m_classTrace1.Add(str + "->OnEventScanValue()", "End\r\n");
		}

		/// <summary>
		/// Returns the node's value profiles followed by its parameter profiles, filtered by
		/// enUserLevel inside the caches' GetData overloads. The lengths are taken as stored and
		/// are not rescanned.
		/// </summary>
		private object[] GetProfileEntry(StructNode structNode, EnumModeLevel enUserLevel)
		{
			List<object> listProfiles = new List<object>();
			int valueLength = this.m_classWaiting2.Node[structNode.M_uNode].Values.M_uLength;
			int parameterLength = this.m_classWaiting2.Node[structNode.M_uNode].Parameters.M_uLength;
			ClassValueProfile[] valueProfiles = null;
			this.m_cMatrix.m_classVM.GetData(structNode, enUserLevel, valueLength, out valueProfiles);
			listProfiles.AddRange(valueProfiles);
			ClassParameterProfile[] parameterProfiles = null;
			this.m_cMatrix.m_classPM.GetData(structNode, enUserLevel, parameterLength, out parameterProfiles);
			listProfiles.AddRange(parameterProfiles);
			return listProfiles.ToArray();
		}

		/// <summary>
		/// Invokes itself synchronously on the UI thread when called from another thread. It then
		/// builds the tree for the node only when both caches hold as many entries as the stored
		/// lengths; otherwise it asks GetNextNodeInfo for the next step and restarts tmScanNode so
		/// the check runs again later.
		/// </summary>
		private void OnEventUpdateTree(object sender, mdiMPI.ChangeValue0EventArgs e)
		{
			if (base.InvokeRequired)
			{
				base.Invoke(new mdiMPI.DelOnEventUpdateTree(this.OnEventUpdateTree), new object[]
				{
					sender,
					e
				});
				return;
			}
			StructNode structNode = e.M_structNode;
			int nNode = structNode.M_uNode;
			bool bScan = false;
			if (!structNode.IsEmpty)
			{
				int valueLength = this.m_classWaiting2.Node[nNode].Values.M_uLength;
				int parameterLength = this.m_classWaiting2.Node[nNode].Parameters.M_uLength;
				if (valueLength == 0)
				{
					this.ScanMaxValueNum(structNode);
					valueLength = this.m_classWaiting2.Node[nNode].Values.M_uLength;
				}
				if (parameterLength == 0)
				{
					this.ScanMaxParameterNum(structNode);
					parameterLength = this.m_classWaiting2.Node[nNode].Parameters.M_uLength;
				}
				// Example: a stored value length of 12 with only 10 cached value entries means the
				// node is incomplete, so the tree is not built yet.
				if (valueLength == 0 || parameterLength == 0 || this.m_cMatrix.m_classVM.GetNodeLen(structNode) != valueLength || this.m_cMatrix.m_classPM.GetNodeLen(structNode) != parameterLength)
				{
					mdiMPI.EnumScanEbene enumScanEbene = mdiMPI.EnumScanEbene.Empty;
					this.GetNextNodeInfo(structNode, out enumScanEbene, out bScan);
					this.tmScanNode.Start();
					return;
				}
				List<object> listProfiles = new List<object>(this.GetProfileEntry(structNode, this.m_enModusLevel));
				this.OnCreateTree("OnEventUpdateTree(3)", listProfiles);
				// IsWaiting, set by OnEventScanValue, is cleared only once the tree has been
				// built.
				this.treeViewNew.IsWaiting = false;
			}
		}

		/// <summary>
		/// Has no body, so events routed to this handler do nothing.
		/// </summary>
		private void trLevelNodes_AfterSelect(object sender, TreeViewEventArgs e)
		{
		}

		/// <summary>
		/// Acts only on user actions (keyboard, mouse, collapse, expand). A selection whose
		/// path-and-tag key equals the last one only re-enables node removal and restores focus. A
		/// new selection clears the display and sets the help text, then handles the entry by tag
		/// type: a value group, a value with its source, or a parameter. Afterwards it may start
		/// tmGalviren with the collected scan list.
		/// </summary>
		private void trLevelNodes_AfterSelect_fkt(object sender, TreeViewEventArgs e)
		{
			Console.WriteLine("trLevelNodes_AfterSelect_fkt: {0}; {1};", e.Node, e.Action);
			if (e.Action == TreeViewAction.ByKeyboard || e.Action == TreeViewAction.ByMouse || e.Action == TreeViewAction.Collapse || e.Action == TreeViewAction.Expand)
			{
				string str = (sender != null) ? sender.ToString() : "";
				TreeView treeView = sender as TreeView;
				if (treeView != null)
				{
					TreeNode selectedNode = treeView.SelectedNode;
					bool focused = treeView.Focused;
					if (selectedNode != null)
					{
						// The key includes the tag's text, so two entries on the same path with
						// different tags count as different selections.
						string strTree = (selectedNode.Tag != null) ? string.Format("{0};{1};", selectedNode.FullPath, selectedNode.Tag) : string.Format("{0};", selectedNode.FullPath);
						bool setEnabledRemoveNode_S = this.SetEnabledRemoveNode(false);
						if (this.m_strCurrentTree != strTree)
						{
							bool bStartScan = false;
							this.m_strCurrentTree = strTree;
							// The timer is stopped and its Tag detached before the scan list is
							// cleared. It is reattached further down only when something was added
							// to scan.
							this.tmGalviren.Stop();
							this.tmGalviren.Tag = null;
							this.m_classTmScan.Clear();
							this.reset("trLevelNode_AfterSelect_fkt(1)", mdiMPI.EnumUserControl.ClearDisplay);
							if (selectedNode.Tag is UserControlTreeView.IInterfaceTagNew)
							{
								int helpCode = ((UserControlTreeView.IInterfaceTagNew)selectedNode.Tag).M_nHelpCode;
								this.SetHelpCode(helpCode);
							}
							if (selectedNode.Tag is UserControlTreeView.StructValueNodes1)
							{
								// A value group is scanned only when it has no children yet; it is
								// expanded either way.
								if (selectedNode.Nodes.Count == 0)
								{
									UserControlTreeView.StructValueNodes1 structValueNodes = (UserControlTreeView.StructValueNodes1)selectedNode.Tag;
									this.OnEventScanValue("trLevelNodes_AfterSelect_fkt()", new mdiMPI.ChangeValue0EventArgs(structValueNodes.M_structNode));
								}
								this.treeViewNew.Expand(selectedNode);
							}
							else
							{
								if (selectedNode.Tag is UserControlTreeView.IInterfaceTag_Level2_or_3)
								{
									UserControlTreeView.IInterfaceTag_Level2_or_3 interfaceTag = (UserControlTreeView.IInterfaceTag_Level2_or_3)selectedNode.Tag;
									List<StructNodeValueNum> listScan = new List<StructNodeValueNum>();
									var processValueEntry = new
									{
										M_structNodeValueNum_ProcessValue = interfaceTag.M_structNodeValueNum,
										interfaceTag.M_strTitle
									};
									StructNodeValueNum structNodeValueNum_ProcessValue = processValueEntry.M_structNodeValueNum_ProcessValue;
									// Value number 0 is the device entry, so only higher numbers
									// are treated as process values.
									if (structNodeValueNum_ProcessValue.M_uValNum > 0)
									{
										mdiMPI.ClassNameUnit classProcessValue = new mdiMPI.ClassNameUnit();
										mdiMPI.ClassNameUnit classSourceValue = new mdiMPI.ClassNameUnit();
										ClassValueProfile classValueProfile = null;
										// A leaf gets its profiles requested and its current data
										// read. An entry that already has children only reads
										// names and the profile from the cache.
										if (selectedNode.Nodes.Count == 0)
										{
											this.ScanValueProfile(str + "trLevelNodes_AfterSelect_fkt(31)", processValueEntry.M_structNodeValueNum_ProcessValue, mdiMPI.EnumQueueType.WithCache);
											if (this.m_cMatrix.m_classVM.GetData(processValueEntry.M_structNodeValueNum_ProcessValue, out classValueProfile))
											{
												this.ScanValueProfile(str + "trLevelNodes_AfterSelect_fkt(32)", classValueProfile.M_structSourceNodeValNum, mdiMPI.EnumQueueType.WithCache);
											}
											this.GetProcessValueAndSourceValue(processValueEntry.M_structNodeValueNum_ProcessValue, out classProcessValue, out classSourceValue);
											byte[,] framedata = null;
											// Values flagged self-timed are not read here, whether
											// process or destination values.
											if (!this.m_cMatrix.m_classVM.IsSelfTimed(processValueEntry.M_structNodeValueNum_ProcessValue) && this.ScanValueData(processValueEntry.M_structNodeValueNum_ProcessValue, out framedata))
											{
												this.ShowValueData("trLevel_AfterSelect(51)", framedata);
											}
											List<StructNodeValueNum> scanList = new List<StructNodeValueNum>();
											scanList.Add(classSourceValue.m_structDestNodeValueNum);
											if (!classSourceValue.m_structSrcNodeValueNum.IsEmpty)
											{
												scanList.Add(classSourceValue.m_structSrcNodeValueNum);
											}
											// The destination and, when present, the source become
											// the scan list; a non-empty listScan below replaces
											// this list.
											this.m_classTmScan.SetData(scanList.ToArray());
											bStartScan = true;
											if (!classSourceValue.m_structDestNodeValueNum.IsEmpty && !this.m_cMatrix.m_classVM.IsSelfTimed(classSourceValue.m_structDestNodeValueNum) && this.ScanValueData(classSourceValue.m_structDestNodeValueNum, out framedata))
											{
												this.ShowValueData("trLevel_AfterSelect(52)", framedata);
											}
										}
										else
										{
											this.GetProcessValueAndSourceValue(processValueEntry.M_structNodeValueNum_ProcessValue, out classProcessValue, out classSourceValue);
											this.m_cMatrix.m_classVM.GetData(processValueEntry.M_structNodeValueNum_ProcessValue, out classValueProfile);
										}
										bool bHideSourceValue = true;
										// The source value is shown only if the profile is known
										// and its source passes the access check at the current
										// mode level.
										if (classValueProfile != null && this.m_cMatrix.m_classVM.IsAccess(classValueProfile.M_structSourceNodeValNum, this.m_enModusLevel))
										{
											bHideSourceValue = false;
										}
										this.userControlValueDef_ProcessValue.M_strName = classProcessValue.m_ValueName;
										this.userControlValueDef_ProcessValue.M_strUnit = classProcessValue.m_ValueUnit;
										if (bHideSourceValue)
										{
											this.userControlValueDef_SourceValue.M_strName = "";
											this.userControlValueDef_SourceValue.M_strUnit = "";
											this.userControlValueDef_SourceValue.Clear("trLevelNode_AfterSelect_fkt(45)", false);
										}
										else
										{
											this.userControlValueDef_SourceValue.M_strName = classSourceValue.m_ValueName;
											this.userControlValueDef_SourceValue.M_strUnit = classSourceValue.m_ValueUnit;
										}
										// Builds listScan from the destination (when not
										// self-timed) and the shown source (when its profile is
										// cached and not self-timed). Example: a self-timed
										// destination with a hidden source leaves listScan empty,
										// so the earlier list stays.
										if (classValueProfile != null)
										{
											if (!classValueProfile.M_structDestinationNodeValNum.IsEmpty)
											{
												if (!classValueProfile.M_structFormatID.IsSelfTimed)
												{
													listScan.Add(classValueProfile.M_structDestinationNodeValNum);
												}
											}
											if (!bHideSourceValue)
											{
												if (!classValueProfile.M_structSourceNodeValNum.IsEmpty)
												{
													ClassValueProfile classValueProfile_Source;
													if (this.m_cMatrix.m_classVM.GetData(classValueProfile.M_structSourceNodeValNum, out classValueProfile_Source))
													{
														if (!classValueProfile_Source.M_structFormatID.IsSelfTimed)
														{
															listScan.Add(classValueProfile.M_structSourceNodeValNum);
														}
													}
												}
											}
										}
										if (listScan.Count > 0)
										{
											this.m_classTmScan.SetData(listScan.ToArray());
											bStartScan = true;
										}
									}
								}
								// Only parameter leaves are loaded; parameter entries that have
								// children are just expanded.
								if (selectedNode.Tag is UserControlTreeView.StructParameterNodes && selectedNode.Nodes.Count == 0)
								{
									UserControlTreeView.StructParameterNodes structParameterNodes = (UserControlTreeView.StructParameterNodes)selectedNode.Tag;
									var parameterEntry = new
									{
										structParameterNodes.M_structNodeParameterNum,
										structParameterNodes.M_structNodeValueNum,
										strParameterName = structParameterNodes.M_strTitle
									};
									// The cnstrAdd and cnstrSub1 placeholder titles are not shown
									// as parameter names.
									if (parameterEntry.strParameterName != cnstrAdd && parameterEntry.strParameterName != cnstrSub1)
									{
										this.userControlParameter1.M_strParameterName = parameterEntry.strParameterName;
									}
									this.ScanParameterProfile(parameterEntry.M_structNodeParameterNum, mdiMPI.EnumQueueType.WithCache);
									ClassParameterProfile classParameterProfile = null;
									if (this.m_cMatrix.m_classPM.GetData(parameterEntry.M_structNodeParameterNum, out classParameterProfile))
									{
										byte[,] framedata = null;
										bool bSelfTimed = classParameterProfile.M_structFormatID.IsSelfTimed;
										ClassValueProfile classValueProfile;
										if (this.m_cMatrix.m_classVM.GetData(parameterEntry.M_structNodeValueNum, out classValueProfile))
										{
											// When the value profile is cached, its source value's
											// profile is requested; otherwise the value's own
											// profile is requested.
											if (this.ScanValueProfile(str + "->trLevelNodes_AfterSelect_fkt(1)", classValueProfile.M_structSourceNodeValNum, out framedata, mdiMPI.EnumQueueType.WithCache) > 0)
											{
												this.SetFrameData("trLevelNodes_AfterSelect(34)", framedata);
											}
										}
										else if (this.ScanValueProfile(str + "->trLevelNodes_AfterSelect_fkt(2)", parameterEntry.M_structNodeValueNum, out framedata, mdiMPI.EnumQueueType.WithCache) > 0)
										{
											this.SetFrameData("trLevelNodes_AfterSelect(34)", framedata);
										}
										// Only parameters that are not self-timed are put on the
										// periodic scan.
										if (!bSelfTimed)
										{
											this.m_classTmScan.SetData(parameterEntry.M_structNodeParameterNum);
											bStartScan = true;
										}
									}
									byte[,] framedataParameter = null;
									// Parameter data is read even when no parameter profile was
									// found in the cache.
									if (this.ScanParameterData(parameterEntry.M_structNodeParameterNum, out framedataParameter))
									{
										this.fillData("trLevelNodes_AfterSelect", framedataParameter);
									}
								}
								this.treeViewNew.Expand(selectedNode);
							}
							if (bStartScan)
							{
								this.tmGalviren.Tag = this.m_classTmScan;
								this.tmGalviren.Start();
								// Calling the tick handler directly updates the display now
								// instead of after the first timer interval.
								this.tmGalviren_Tick(this, mdiMPI.AfterSelectEventArgs.AfterSelect);
							}
						}
						this.SetEnabledRemoveNode(setEnabledRemoveNode_S);
					}
					else
					{
						this.reset("trLevelNode_AfterSelect_fkt(1)", mdiMPI.EnumUserControl.ClearDisplay);
						this.treeViewNew.Expand(selectedNode);
					}
					// Focus is given back to the tree only if it had focus when the handler
					// started.
					if (focused)
					{
						treeView.Focus();
					}
				}
			}
		}

		private void SetHelpCode(int HelpCode)
		{
			this.txtHelp.Text = this.GetHelpText(HelpCode, mdiMPI.m_enLanguage);
		}

		/// <summary>
		/// Looks up help text by help code and two-digit language code. For example, help code 105
		/// with language code 7 gives the filter "HelpCode = '105' and LngCode = '07'". The first
		/// matching row is used, with backslashes turned into line breaks and double quotes
		/// removed. Without a match the resource text "No Help available" is returned, and without
		/// data or columns an empty string is returned.
		/// </summary>
		private string GetHelpText(int HelpCode, StructLanguage enLanguage)
		{
			string result = "";
			if (this.myDataSet != null && this.myDataSet.Tables["HelpData"].Columns.Count != 0)
			{
				string strFilter = "HelpCode = '" + string.Format("{0}", HelpCode) + "' and LngCode = '" + string.Format("{0:00}", (byte)enLanguage.M_enLanguageCode) + "'";
				DataRow[] rows = this.myDataSet.Tables["HelpData"].Select(strFilter);
				string strLog = string.Format("rowLen: {0}={1}; Rows.M_uLength: {2}; ", rows.Length, (rows.Length == 0) ? "(Empty)" : "(Found)", this.myDataSet.Tables["HelpData"].Rows.Count);
				strLog += strFilter;
				ClassLogFile.WriteFunctionData("trLevelNodes_AfterSelect()->HelpCode.4", strLog);
				if (rows.Length > 0)
				{
					string strHelpText = Convert.ToString(rows[0]["HelpText"]);
					strHelpText = strHelpText.Replace("\\", "\r\n");
					strHelpText = strHelpText.Replace("\"", "");
					result = strHelpText;
				}
				else
				{
					result = this.rm.GetString("No Help available");
				}
			}
			return result;
		}

		/// <summary>
		/// Loads the help data set that GetHelpText queries and writes it out through Dump. Until
		/// this runs, myDataSet is whatever it was before, and GetHelpText returns an empty string
		/// while it is null.
		/// </summary>
		private void ReadHelpFile()
		{
			ClassLogFile.WriteFunctionData("ReadHelpFile()", "");
			this.myDataSet = this.GetData();
			this.Dump(this.myDataSet);
		}
	}
}
