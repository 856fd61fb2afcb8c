#region
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using MPI.Properties;
using NamespaceUserCtrlTreeView;
using CALDAZA;

#endregion

namespace MPI
{
    public partial class mdiMPI : System.Windows.Forms.Form
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(mdiMPI));
            this.mnGalviren = new System.Windows.Forms.MenuStrip();
            this.mnFile = new System.Windows.Forms.ToolStripMenuItem();
            this.parameterDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showDataTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
            this.shortPrintToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportTxtfileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator17 = new System.Windows.Forms.ToolStripSeparator();
            this.detailsPrintToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.exportXmlfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importXmlfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.pcSetupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.saveToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.compareParameterDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.diagramFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportDiagramFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeDiagramFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.exportLogFileDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeLogFileDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.mnExit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnExtras = new System.Windows.Forms.ToolStripMenuItem();
            this.reconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.masterResetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorTestFtdi = new System.Windows.Forms.ToolStripSeparator();
            this.testFTDIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.userLevelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.helpTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnValueSimulator = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.diagramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.testToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.testButtonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vMPMSpeichernToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.treeSpeichernToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.infoAccessLevelToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.uartInfoToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.vMPMAktuelleInfoToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.traceUmschaltenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.infoToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.snapshootToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeEntryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.testDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnSavePCSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.tmGalviren = new System.Windows.Forms.Timer(this.components);
            this.tm_Value = new System.Windows.Forms.Timer(this.components);
            this.tm_SelfTransmit = new System.Windows.Forms.Timer(this.components);
            this.tm_EditTimeout = new System.Windows.Forms.Timer(this.components);
            this.tm_WaitForResponse = new System.Windows.Forms.Timer(this.components);
            this.tm_SendFramesInQueue = new System.Windows.Forms.Timer(this.components);
            this.txtHelp = new System.Windows.Forms.TextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonFileOpen = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonFileSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPrint = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonReconnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonGeneralReset = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonUserLevel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonHelp = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonValueSimulator = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDiagram = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelTime = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelPower = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelUserLevel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelUart = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelLogWrite = new System.Windows.Forms.ToolStripStatusLabel();
            this.timerStatusBar = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pbWaiting = new System.Windows.Forms.PictureBox();
            this.contextMenuStripLogFunction = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.logFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.addLogFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tm_DiagramGraph = new System.Windows.Forms.Timer(this.components);
            this.tm_LogWriteGraph = new System.Windows.Forms.Timer(this.components);
            this.tmReconnect = new System.Windows.Forms.Timer(this.components);
            this.tmUserControlValueSimulator = new System.Windows.Forms.Timer(this.components);
            this.tmScanNode = new System.Windows.Forms.Timer(this.components);
            this.timerGC = new System.Windows.Forms.Timer(this.components);
            this.tmPower = new System.Windows.Forms.Timer(this.components);
            this.tmUartLog = new System.Windows.Forms.Timer(this.components);
            this.treeViewNew = new NamespaceUserCtrlTreeView.UserControlTreeView();
            this.userControlValueDef_SourceValue = new UserControlValueDef();
            this.userControlValueDef_ProcessValue = new UserControlValueDef();
            this.userControlValueSimulator1 = new UserControlValueSimulator();
            this.userControlParameter1 = new UserControlParameter();
            this.mnGalviren.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbWaiting)).BeginInit();
            this.contextMenuStripLogFunction.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnGalviren
            // 
            this.mnGalviren.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.mnGalviren, "mnGalviren");
            this.mnGalviren.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnFile,
            this.mnExtras,
            this.mnHelp,
            this.testToolStripMenuItem1,
            this.helpToolStripMenuItem,
            this.snapshootToolStripMenuItem,
            this.removeEntryToolStripMenuItem,
            this.testDataToolStripMenuItem});
            this.mnGalviren.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.mnGalviren.Name = "mnGalviren";
            // 
            // mnFile
            // 
            this.mnFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.parameterDataToolStripMenuItem,
            this.toolStripSeparator10,
            this.pcSetupToolStripMenuItem,
            this.toolStripSeparator13,
            this.compareParameterDataToolStripMenuItem,
            this.toolStripSeparator11,
            this.diagramFileToolStripMenuItem,
            this.exportDiagramFileToolStripMenuItem,
            this.removeDiagramFileToolStripMenuItem,
            this.toolStripSeparator12,
            this.exportLogFileDataToolStripMenuItem,
            this.removeLogFileDataToolStripMenuItem,
            this.toolStripSeparator7,
            this.mnExit});
            this.mnFile.Name = "mnFile";
            resources.ApplyResources(this.mnFile, "mnFile");
            // 
            // parameterDataToolStripMenuItem
            // 
            this.parameterDataToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showDataTableToolStripMenuItem,
            this.toolStripSeparator16,
            this.shortPrintToolStripMenuItem,
            this.exportTxtfileToolStripMenuItem1,
            this.toolStripSeparator17,
            this.detailsPrintToolStripMenuItem,
            this.toolStripSeparator15,
            this.exportXmlfileToolStripMenuItem,
            this.importXmlfileToolStripMenuItem});
            this.parameterDataToolStripMenuItem.Name = "parameterDataToolStripMenuItem";
            resources.ApplyResources(this.parameterDataToolStripMenuItem, "parameterDataToolStripMenuItem");
            // 
            // showDataTableToolStripMenuItem
            // 
            this.showDataTableToolStripMenuItem.Name = "showDataTableToolStripMenuItem";
            resources.ApplyResources(this.showDataTableToolStripMenuItem, "showDataTableToolStripMenuItem");
            this.showDataTableToolStripMenuItem.Click += new System.EventHandler(this.showDataTableToolStripMenuItem_Click);
            // 
            // toolStripSeparator16
            // 
            this.toolStripSeparator16.Name = "toolStripSeparator16";
            resources.ApplyResources(this.toolStripSeparator16, "toolStripSeparator16");
            // 
            // shortPrintToolStripMenuItem
            // 
            this.shortPrintToolStripMenuItem.Name = "shortPrintToolStripMenuItem";
            resources.ApplyResources(this.shortPrintToolStripMenuItem, "shortPrintToolStripMenuItem");
            this.shortPrintToolStripMenuItem.Click += new System.EventHandler(this.shortPrintToolStripMenuItem_Click);
            // 
            // exportTxtfileToolStripMenuItem1
            // 
            this.exportTxtfileToolStripMenuItem1.Name = "exportTxtfileToolStripMenuItem1";
            resources.ApplyResources(this.exportTxtfileToolStripMenuItem1, "exportTxtfileToolStripMenuItem1");
            this.exportTxtfileToolStripMenuItem1.Click += new System.EventHandler(this.exportTxtfileToolStripMenuItem1_Click);
            // 
            // toolStripSeparator17
            // 
            this.toolStripSeparator17.Name = "toolStripSeparator17";
            resources.ApplyResources(this.toolStripSeparator17, "toolStripSeparator17");
            // 
            // detailsPrintToolStripMenuItem
            // 
            this.detailsPrintToolStripMenuItem.Name = "detailsPrintToolStripMenuItem";
            resources.ApplyResources(this.detailsPrintToolStripMenuItem, "detailsPrintToolStripMenuItem");
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            resources.ApplyResources(this.toolStripSeparator15, "toolStripSeparator15");
            // 
            // exportXmlfileToolStripMenuItem
            // 
            this.exportXmlfileToolStripMenuItem.Name = "exportXmlfileToolStripMenuItem";
            resources.ApplyResources(this.exportXmlfileToolStripMenuItem, "exportXmlfileToolStripMenuItem");
            this.exportXmlfileToolStripMenuItem.Click += new System.EventHandler(this.exportXmlfileToolStripMenuItem_Click);
            // 
            // importXmlfileToolStripMenuItem
            // 
            this.importXmlfileToolStripMenuItem.Name = "importXmlfileToolStripMenuItem";
            resources.ApplyResources(this.importXmlfileToolStripMenuItem, "importXmlfileToolStripMenuItem");
            this.importXmlfileToolStripMenuItem.Click += new System.EventHandler(this.importXmlfileToolStripMenuItem_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            resources.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
            // 
            // pcSetupToolStripMenuItem
            // 
            this.pcSetupToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.toolStripSeparator14,
            this.saveToolStripMenuItem1,
            this.saveAsToolStripMenuItem});
            this.pcSetupToolStripMenuItem.Name = "pcSetupToolStripMenuItem";
            resources.ApplyResources(this.pcSetupToolStripMenuItem, "pcSetupToolStripMenuItem");
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            resources.ApplyResources(this.toolStripSeparator14, "toolStripSeparator14");
            // 
            // saveToolStripMenuItem1
            // 
            this.saveToolStripMenuItem1.Name = "saveToolStripMenuItem1";
            resources.ApplyResources(this.saveToolStripMenuItem1, "saveToolStripMenuItem1");
            this.saveToolStripMenuItem1.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.mnSavePCSetup_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            resources.ApplyResources(this.toolStripSeparator13, "toolStripSeparator13");
            // 
            // compareParameterDataToolStripMenuItem
            // 
            this.compareParameterDataToolStripMenuItem.Name = "compareParameterDataToolStripMenuItem";
            resources.ApplyResources(this.compareParameterDataToolStripMenuItem, "compareParameterDataToolStripMenuItem");
            this.compareParameterDataToolStripMenuItem.Click += new System.EventHandler(this.compareParameterDataToolStripMenuItem_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            resources.ApplyResources(this.toolStripSeparator11, "toolStripSeparator11");
            // 
            // diagramFileToolStripMenuItem
            // 
            this.diagramFileToolStripMenuItem.Name = "diagramFileToolStripMenuItem";
            resources.ApplyResources(this.diagramFileToolStripMenuItem, "diagramFileToolStripMenuItem");
            this.diagramFileToolStripMenuItem.Click += new System.EventHandler(this.diagramFileToolStripMenuItem_Click);
            // 
            // exportDiagramFileToolStripMenuItem
            // 
            resources.ApplyResources(this.exportDiagramFileToolStripMenuItem, "exportDiagramFileToolStripMenuItem");
            this.exportDiagramFileToolStripMenuItem.Name = "exportDiagramFileToolStripMenuItem";
            this.exportDiagramFileToolStripMenuItem.Click += new System.EventHandler(this.exportDiagramToolStripMenuItem_Click);
            // 
            // removeDiagramFileToolStripMenuItem
            // 
            resources.ApplyResources(this.removeDiagramFileToolStripMenuItem, "removeDiagramFileToolStripMenuItem");
            this.removeDiagramFileToolStripMenuItem.Name = "removeDiagramFileToolStripMenuItem";
            this.removeDiagramFileToolStripMenuItem.Click += new System.EventHandler(this.removeDiagramFileToolStripMenuItem_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            resources.ApplyResources(this.toolStripSeparator12, "toolStripSeparator12");
            // 
            // exportLogFileDataToolStripMenuItem
            // 
            resources.ApplyResources(this.exportLogFileDataToolStripMenuItem, "exportLogFileDataToolStripMenuItem");
            this.exportLogFileDataToolStripMenuItem.Name = "exportLogFileDataToolStripMenuItem";
            this.exportLogFileDataToolStripMenuItem.Click += new System.EventHandler(this.exportLogFileDataToolStripMenuItem_Click);
            // 
            // removeLogFileDataToolStripMenuItem
            // 
            resources.ApplyResources(this.removeLogFileDataToolStripMenuItem, "removeLogFileDataToolStripMenuItem");
            this.removeLogFileDataToolStripMenuItem.Name = "removeLogFileDataToolStripMenuItem";
            this.removeLogFileDataToolStripMenuItem.Click += new System.EventHandler(this.removeLogFileDataToolStripMenuItem_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            // 
            // mnExit
            // 
            this.mnExit.Name = "mnExit";
            resources.ApplyResources(this.mnExit, "mnExit");
            this.mnExit.Click += new System.EventHandler(this.mnExit_Click);
            // 
            // mnExtras
            // 
            this.mnExtras.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.reconnectToolStripMenuItem,
            this.masterResetToolStripMenuItem,
            this.toolStripSeparatorTestFtdi,
            this.testFTDIToolStripMenuItem,
            this.toolStripSeparator5,
            this.userLevelToolStripMenuItem,
            this.toolStripSeparator6,
            this.helpTextToolStripMenuItem,
            this.mnValueSimulator,
            this.toolStripSeparator9,
            this.diagramToolStripMenuItem});
            this.mnExtras.Name = "mnExtras";
            resources.ApplyResources(this.mnExtras, "mnExtras");
            // 
            // reconnectToolStripMenuItem
            // 
            this.reconnectToolStripMenuItem.Name = "reconnectToolStripMenuItem";
            resources.ApplyResources(this.reconnectToolStripMenuItem, "reconnectToolStripMenuItem");
            this.reconnectToolStripMenuItem.Click += new System.EventHandler(this.reconnectToolStripMenuItem_Click);
            // 
            // masterResetToolStripMenuItem
            // 
            this.masterResetToolStripMenuItem.Name = "masterResetToolStripMenuItem";
            resources.ApplyResources(this.masterResetToolStripMenuItem, "masterResetToolStripMenuItem");
            this.masterResetToolStripMenuItem.Click += new System.EventHandler(this.masterResetToolStripMenuItem_Click);
            // 
            // toolStripSeparatorTestFtdi
            // 
            this.toolStripSeparatorTestFtdi.Name = "toolStripSeparatorTestFtdi";
            resources.ApplyResources(this.toolStripSeparatorTestFtdi, "toolStripSeparatorTestFtdi");
            // 
            // testFTDIToolStripMenuItem
            // 
            this.testFTDIToolStripMenuItem.Name = "testFTDIToolStripMenuItem";
            resources.ApplyResources(this.testFTDIToolStripMenuItem, "testFTDIToolStripMenuItem");
            this.testFTDIToolStripMenuItem.Click += new System.EventHandler(this.testFTDIToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // userLevelToolStripMenuItem
            // 
            this.userLevelToolStripMenuItem.Name = "userLevelToolStripMenuItem";
            resources.ApplyResources(this.userLevelToolStripMenuItem, "userLevelToolStripMenuItem");
            this.userLevelToolStripMenuItem.Click += new System.EventHandler(this.userLevelToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // helpTextToolStripMenuItem
            // 
            this.helpTextToolStripMenuItem.Name = "helpTextToolStripMenuItem";
            resources.ApplyResources(this.helpTextToolStripMenuItem, "helpTextToolStripMenuItem");
            this.helpTextToolStripMenuItem.Click += new System.EventHandler(this.helpTextToolStripMenuItem_Click);
            // 
            // mnValueSimulator
            // 
            this.mnValueSimulator.Name = "mnValueSimulator";
            resources.ApplyResources(this.mnValueSimulator, "mnValueSimulator");
            this.mnValueSimulator.Click += new System.EventHandler(this.mnValueSimulator_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            // 
            // diagramToolStripMenuItem
            // 
            this.diagramToolStripMenuItem.Name = "diagramToolStripMenuItem";
            resources.ApplyResources(this.diagramToolStripMenuItem, "diagramToolStripMenuItem");
            this.diagramToolStripMenuItem.Click += new System.EventHandler(this.diagramToolStripMenuItem_Click);
            // 
            // mnHelp
            // 
            this.mnHelp.Name = "mnHelp";
            resources.ApplyResources(this.mnHelp, "mnHelp");
            this.mnHelp.Click += new System.EventHandler(this.mnHelp_Click);
            // 
            // testToolStripMenuItem1
            // 
            this.testToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.testButtonToolStripMenuItem,
            this.vMPMSpeichernToolStripMenuItem,
            this.treeSpeichernToolStripMenuItem1,
            this.infoAccessLevelToolStripMenuItem1,
            this.uartInfoToolStripMenuItem1,
            this.vMPMAktuelleInfoToolStripMenuItem1,
            this.toolStripSeparator3,
            this.traceUmschaltenToolStripMenuItem});
            this.testToolStripMenuItem1.Name = "testToolStripMenuItem1";
            resources.ApplyResources(this.testToolStripMenuItem1, "testToolStripMenuItem1");
            this.testToolStripMenuItem1.DropDownOpening += new System.EventHandler(this.testToolStripMenuItem1_DropDownOpening);
            // 
            // testButtonToolStripMenuItem
            // 
            this.testButtonToolStripMenuItem.Name = "testButtonToolStripMenuItem";
            resources.ApplyResources(this.testButtonToolStripMenuItem, "testButtonToolStripMenuItem");
            this.testButtonToolStripMenuItem.Click += new System.EventHandler(this.testButtonToolStripMenuItem_Click);
            // 
            // vMPMSpeichernToolStripMenuItem
            // 
            this.vMPMSpeichernToolStripMenuItem.Name = "vMPMSpeichernToolStripMenuItem";
            resources.ApplyResources(this.vMPMSpeichernToolStripMenuItem, "vMPMSpeichernToolStripMenuItem");
            this.vMPMSpeichernToolStripMenuItem.Click += new System.EventHandler(this.vMPMSpeichernToolStripMenuItem_Click);
            // 
            // treeSpeichernToolStripMenuItem1
            // 
            this.treeSpeichernToolStripMenuItem1.Name = "treeSpeichernToolStripMenuItem1";
            resources.ApplyResources(this.treeSpeichernToolStripMenuItem1, "treeSpeichernToolStripMenuItem1");
            this.treeSpeichernToolStripMenuItem1.Click += new System.EventHandler(this.treeSpeichernToolStripMenuItem1_Click);
            // 
            // infoAccessLevelToolStripMenuItem1
            // 
            this.infoAccessLevelToolStripMenuItem1.Name = "infoAccessLevelToolStripMenuItem1";
            resources.ApplyResources(this.infoAccessLevelToolStripMenuItem1, "infoAccessLevelToolStripMenuItem1");
            this.infoAccessLevelToolStripMenuItem1.Click += new System.EventHandler(this.infoAccessLevelToolStripMenuItem1_Click);
            // 
            // uartInfoToolStripMenuItem1
            // 
            this.uartInfoToolStripMenuItem1.Name = "uartInfoToolStripMenuItem1";
            resources.ApplyResources(this.uartInfoToolStripMenuItem1, "uartInfoToolStripMenuItem1");
            this.uartInfoToolStripMenuItem1.Click += new System.EventHandler(this.uartInfoToolStripMenuItem1_Click);
            // 
            // vMPMAktuelleInfoToolStripMenuItem1
            // 
            this.vMPMAktuelleInfoToolStripMenuItem1.Name = "vMPMAktuelleInfoToolStripMenuItem1";
            resources.ApplyResources(this.vMPMAktuelleInfoToolStripMenuItem1, "vMPMAktuelleInfoToolStripMenuItem1");
            this.vMPMAktuelleInfoToolStripMenuItem1.Click += new System.EventHandler(this.vMPMAktuelleInfoToolStripMenuItem1_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // traceUmschaltenToolStripMenuItem
            // 
            this.traceUmschaltenToolStripMenuItem.Name = "traceUmschaltenToolStripMenuItem";
            resources.ApplyResources(this.traceUmschaltenToolStripMenuItem, "traceUmschaltenToolStripMenuItem");
            this.traceUmschaltenToolStripMenuItem.Click += new System.EventHandler(this.traceUmschaltenToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.infoToolStripMenuItem1});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // infoToolStripMenuItem1
            // 
            this.infoToolStripMenuItem1.Name = "infoToolStripMenuItem1";
            resources.ApplyResources(this.infoToolStripMenuItem1, "infoToolStripMenuItem1");
            this.infoToolStripMenuItem1.Click += new System.EventHandler(this.infoToolStripMenuItem_Click);
            // 
            // snapshootToolStripMenuItem
            // 
            this.snapshootToolStripMenuItem.Name = "snapshootToolStripMenuItem";
            resources.ApplyResources(this.snapshootToolStripMenuItem, "snapshootToolStripMenuItem");
            this.snapshootToolStripMenuItem.Click += new System.EventHandler(this.snapshootToolStripMenuItem_Click);
            // 
            // removeEntryToolStripMenuItem
            // 
            this.removeEntryToolStripMenuItem.Name = "removeEntryToolStripMenuItem";
            resources.ApplyResources(this.removeEntryToolStripMenuItem, "removeEntryToolStripMenuItem");
            this.removeEntryToolStripMenuItem.Click += new System.EventHandler(this.removeEntryToolStripMenuItem_Click);
            // 
            // testDataToolStripMenuItem
            // 
            this.testDataToolStripMenuItem.Name = "testDataToolStripMenuItem";
            resources.ApplyResources(this.testDataToolStripMenuItem, "testDataToolStripMenuItem");
            this.testDataToolStripMenuItem.Click += new System.EventHandler(this.testDataToolStripMenuItem_Click);
            // 
            // mnSavePCSetup
            // 
            this.mnSavePCSetup.Name = "mnSavePCSetup";
            resources.ApplyResources(this.mnSavePCSetup, "mnSavePCSetup");
            this.mnSavePCSetup.Click += new System.EventHandler(this.mnSavePCSetup_Click);
            // 
            // tmGalviren
            // 
            this.tmGalviren.Interval = 300;
            this.tmGalviren.Tick += new System.EventHandler(this.tmGalviren_Tick);
            // 
            // tm_Value
            // 
            this.tm_Value.Enabled = true;
            this.tm_Value.Interval = TIME_SCAN_NODES;
            this.tm_Value.Tick += new System.EventHandler(this.tm_Value_Tick);
            // 
            // tm_SelfTransmit
            // 
            this.tm_SelfTransmit.Enabled = true;
            this.tm_SelfTransmit.Tick += new System.EventHandler(this.tm_SelfTransmit_Tick);
            // 
            // tm_EditTimeout
            // 
            this.tm_EditTimeout.Enabled = true;
            this.tm_EditTimeout.Interval = 1000;
            this.tm_EditTimeout.Tick += new System.EventHandler(this.tm_EditTimeout_Tick);
            // 
            // tm_WaitForResponse
            // 
            this.tm_WaitForResponse.Interval = WRITE_TIMEOUT;
            this.tm_WaitForResponse.Tick += new System.EventHandler(this.tm_WaitForResponse_Tick);
            // 
            // tm_SendFramesInQueue
            // 
            this.tm_SendFramesInQueue.Interval = 20;
            this.tm_SendFramesInQueue.Tick += new System.EventHandler(this.tm_SendFramesInQueue_Tick);
            // 
            // txtHelp
            // 
            this.txtHelp.BackColor = System.Drawing.SystemColors.Info;
            resources.ApplyResources(this.txtHelp, "txtHelp");
            this.txtHelp.Name = "txtHelp";
            this.txtHelp.ReadOnly = true;
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonFileOpen,
            this.toolStripButtonFileSave,
            this.toolStripButtonPrint,
            this.toolStripSeparator4,
            this.toolStripButtonReconnect,
            this.toolStripButtonGeneralReset,
            this.toolStripSeparator1,
            this.toolStripButtonUserLevel,
            this.toolStripSeparator2,
            this.toolStripButtonHelp,
            this.toolStripButtonValueSimulator,
            this.toolStripButtonDiagram});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripButtonFileOpen
            // 
            this.toolStripButtonFileOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonFileOpen.Image = global::MPI.Properties.Resources.DateiOpen;
            resources.ApplyResources(this.toolStripButtonFileOpen, "toolStripButtonFileOpen");
            this.toolStripButtonFileOpen.Name = "toolStripButtonFileOpen";
            this.toolStripButtonFileOpen.Click += new System.EventHandler(this.importXmlfileToolStripMenuItem_Click);
            // 
            // toolStripButtonFileSave
            // 
            this.toolStripButtonFileSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonFileSave.Image = global::MPI.Properties.Resources.speichern;
            resources.ApplyResources(this.toolStripButtonFileSave, "toolStripButtonFileSave");
            this.toolStripButtonFileSave.Name = "toolStripButtonFileSave";
            this.toolStripButtonFileSave.Click += new System.EventHandler(this.exportXmlfileToolStripMenuItem_Click);
            // 
            // toolStripButtonPrint
            // 
            this.toolStripButtonPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonPrint, "toolStripButtonPrint");
            this.toolStripButtonPrint.Name = "toolStripButtonPrint";
            this.toolStripButtonPrint.Click += new System.EventHandler(this.shortPrintToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // toolStripButtonReconnect
            // 
            this.toolStripButtonReconnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonReconnect, "toolStripButtonReconnect");
            this.toolStripButtonReconnect.Name = "toolStripButtonReconnect";
            this.toolStripButtonReconnect.Click += new System.EventHandler(this.reconnectToolStripMenuItem_Click);
            // 
            // toolStripButtonGeneralReset
            // 
            this.toolStripButtonGeneralReset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonGeneralReset.Image = global::MPI.Properties.Resources.GeneralReset;
            resources.ApplyResources(this.toolStripButtonGeneralReset, "toolStripButtonGeneralReset");
            this.toolStripButtonGeneralReset.Name = "toolStripButtonGeneralReset";
            this.toolStripButtonGeneralReset.Click += new System.EventHandler(this.masterResetToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolStripButtonUserLevel
            // 
            this.toolStripButtonUserLevel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonUserLevel.Image = global::MPI.Properties.Resources.UserLevel1;
            resources.ApplyResources(this.toolStripButtonUserLevel, "toolStripButtonUserLevel");
            this.toolStripButtonUserLevel.Name = "toolStripButtonUserLevel";
            this.toolStripButtonUserLevel.Click += new System.EventHandler(this.userLevelToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStripButtonHelp
            // 
            this.toolStripButtonHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonHelp.Image = global::MPI.Properties.Resources.BHelp;
            resources.ApplyResources(this.toolStripButtonHelp, "toolStripButtonHelp");
            this.toolStripButtonHelp.Name = "toolStripButtonHelp";
            this.toolStripButtonHelp.Click += new System.EventHandler(this.helpTextToolStripMenuItem_Click);
            // 
            // toolStripButtonValueSimulator
            // 
            this.toolStripButtonValueSimulator.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonValueSimulator.Image = global::MPI.Properties.Resources.ValueSimulator2;
            resources.ApplyResources(this.toolStripButtonValueSimulator, "toolStripButtonValueSimulator");
            this.toolStripButtonValueSimulator.Name = "toolStripButtonValueSimulator";
            this.toolStripButtonValueSimulator.Click += new System.EventHandler(this.mnValueSimulator_Click);
            // 
            // toolStripButtonDiagram
            // 
            this.toolStripButtonDiagram.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDiagram.Image = global::MPI.Properties.Resources.FormDiagram;
            resources.ApplyResources(this.toolStripButtonDiagram, "toolStripButtonDiagram");
            this.toolStripButtonDiagram.Name = "toolStripButtonDiagram";
            this.toolStripButtonDiagram.Click += new System.EventHandler(this.diagramToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelTime,
            this.toolStripStatusLabelPower,
            this.toolStripStatusLabelUserLevel,
            this.toolStripStatusLabelUart,
            this.toolStripStatusLabelStatus,
            this.toolStripStatusLabelLogWrite});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.statusStrip1.SizingGrip = false;
            // 
            // toolStripStatusLabelTime
            // 
            this.toolStripStatusLabelTime.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | (System.Windows.Forms.ToolStripStatusLabelBorderSides.Top | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom))));
            this.toolStripStatusLabelTime.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.toolStripStatusLabelTime.Name = "toolStripStatusLabelTime";
            resources.ApplyResources(this.toolStripStatusLabelTime, "toolStripStatusLabelTime");
            // 
            // toolStripStatusLabelPower
            // 
            this.toolStripStatusLabelPower.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | (System.Windows.Forms.ToolStripStatusLabelBorderSides.Top | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom))));
            this.toolStripStatusLabelPower.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.toolStripStatusLabelPower.Name = "toolStripStatusLabelPower";
            resources.ApplyResources(this.toolStripStatusLabelPower, "toolStripStatusLabelPower");
            // 
            // toolStripStatusLabelUserLevel
            // 
            this.toolStripStatusLabelUserLevel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | (System.Windows.Forms.ToolStripStatusLabelBorderSides.Top | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom))));
            this.toolStripStatusLabelUserLevel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.toolStripStatusLabelUserLevel.Name = "toolStripStatusLabelUserLevel";
            resources.ApplyResources(this.toolStripStatusLabelUserLevel, "toolStripStatusLabelUserLevel");
            // 
            // toolStripStatusLabelUart
            // 
            this.toolStripStatusLabelUart.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | (System.Windows.Forms.ToolStripStatusLabelBorderSides.Top | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom))));
            this.toolStripStatusLabelUart.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.toolStripStatusLabelUart.Name = "toolStripStatusLabelUart";
            resources.ApplyResources(this.toolStripStatusLabelUart, "toolStripStatusLabelUart");
            // 
            // toolStripStatusLabelStatus
            // 
            this.toolStripStatusLabelStatus.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | (System.Windows.Forms.ToolStripStatusLabelBorderSides.Top | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom))));
            this.toolStripStatusLabelStatus.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.toolStripStatusLabelStatus.Name = "toolStripStatusLabelStatus";
            resources.ApplyResources(this.toolStripStatusLabelStatus, "toolStripStatusLabelStatus");
            // 
            // toolStripStatusLabelLogWrite
            // 
            this.toolStripStatusLabelLogWrite.Name = "toolStripStatusLabelLogWrite";
            resources.ApplyResources(this.toolStripStatusLabelLogWrite, "toolStripStatusLabelLogWrite");
            // 
            // timerStatusBar
            // 
            this.timerStatusBar.Enabled = true;
            this.timerStatusBar.Interval = 1000;
            this.timerStatusBar.Tick += new System.EventHandler(this.timerStatusBar_Tick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::MPI.Properties.Resources.quavania_galviren_sub_lines_256px;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // pbWaiting
            // 
            this.pbWaiting.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.pbWaiting, "pbWaiting");
            this.pbWaiting.Image = global::MPI.Properties.Resources.transparent_loading;
            this.pbWaiting.InitialImage = global::MPI.Properties.Resources.transparent_loading;
            this.pbWaiting.Name = "pbWaiting";
            this.pbWaiting.TabStop = false;
            // 
            // contextMenuStripLogFunction
            // 
            this.contextMenuStripLogFunction.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.logFileToolStripMenuItem,
            this.toolStripSeparator8,
            this.addLogFileToolStripMenuItem,
            this.showGraphToolStripMenuItem});
            this.contextMenuStripLogFunction.Name = "contextMenuStripLogFunction";
            resources.ApplyResources(this.contextMenuStripLogFunction, "contextMenuStripLogFunction");
            this.contextMenuStripLogFunction.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripLogFunction_Opening);
            // 
            // logFileToolStripMenuItem
            // 
            this.logFileToolStripMenuItem.Name = "logFileToolStripMenuItem";
            resources.ApplyResources(this.logFileToolStripMenuItem, "logFileToolStripMenuItem");
            this.logFileToolStripMenuItem.Click += new System.EventHandler(this.contextMenu_ToolStripMenuItem_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            // 
            // addLogFileToolStripMenuItem
            // 
            resources.ApplyResources(this.addLogFileToolStripMenuItem, "addLogFileToolStripMenuItem");
            this.addLogFileToolStripMenuItem.Name = "addLogFileToolStripMenuItem";
            this.addLogFileToolStripMenuItem.Click += new System.EventHandler(this.addLogFileToolStripMenuItem_Click);
            // 
            // showGraphToolStripMenuItem
            // 
            this.showGraphToolStripMenuItem.Name = "showGraphToolStripMenuItem";
            resources.ApplyResources(this.showGraphToolStripMenuItem, "showGraphToolStripMenuItem");
            this.showGraphToolStripMenuItem.Click += new System.EventHandler(this.showGraphToolStripMenuItem_Click);
            // 
            // tm_DiagramGraph
            // 
            this.tm_DiagramGraph.Interval = TIME_SCAN_NODES;
            this.tm_DiagramGraph.Tick += new System.EventHandler(this.timerGraph_Tick);
            // 
            // tm_LogWriteGraph
            // 
            this.tm_LogWriteGraph.Tick += new System.EventHandler(this.tm_LogWriteGraph_Tick);
            // 
            // tmReconnect
            // 
            this.tmReconnect.Interval = 1000;
            this.tmReconnect.Tick += new System.EventHandler(this.tmReconnect_Tick);
            // 
            // tmUserControlValueSimulator
            // 
            this.tmUserControlValueSimulator.Enabled = true;
            this.tmUserControlValueSimulator.Interval = cntmReconnectTimeout_default;
            this.tmUserControlValueSimulator.Tick += new System.EventHandler(this.tmUserControlValueSimulator_Tick);
            // 
            // tmScanNode
            // 
            this.tmScanNode.Interval = WRITE_TIMEOUT;
            this.tmScanNode.Tick += new System.EventHandler(this.tmScanNode_Tick);
            // 
            // timerGC
            // 
            this.timerGC.Enabled = true;
            this.timerGC.Interval = 10000;
            this.timerGC.Tick += new System.EventHandler(this.timerGC_Tick);
            // 
            // tmPower
            // 
            this.tmPower.Enabled = true;
            this.tmPower.Interval = 1000;
            this.tmPower.Tick += new System.EventHandler(this.tmPower_Tick);
            // 
            // tmUartLog
            // 
            this.tmUartLog.Interval = 10000;
            this.tmUartLog.Tick += new System.EventHandler(this.tmUartLog_Tick);
            // 
            // treeViewNew
            // 
            resources.ApplyResources(this.treeViewNew, "treeViewNew");
            this.treeViewNew.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeViewNew.ContextMenuStrip = this.contextMenuStripLogFunction;
            this.treeViewNew.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.treeViewNew.IsWaiting = false;
            this.treeViewNew.Name = "treeViewNew";
            this.treeViewNew.SelectedNode = null;
            this.treeViewNew.EventAfterSelect += new NamespaceUserCtrlTreeView.UserControlTreeView.EventAfterSelectHandler(this.treeViewNew_EventAfterSelect);
            // 
            // userControlValueDef_SourceValue
            // 
            resources.ApplyResources(this.userControlValueDef_SourceValue, "userControlValueDef_SourceValue");
            this.userControlValueDef_SourceValue.M_enShowStatus = EnumShowStatus.Empty;
            this.userControlValueDef_SourceValue.M_strGroupBoxText = "Source ValuePrf";
            this.userControlValueDef_SourceValue.M_strInfo = null;
            this.userControlValueDef_SourceValue.M_strName = LanguagueResource.StringEmpty;
            this.userControlValueDef_SourceValue.M_strUnit = LanguagueResource.StringEmpty;
            this.userControlValueDef_SourceValue.M_strValue = LanguagueResource.StringEmpty;
            this.userControlValueDef_SourceValue.M_strValueStatus = "";
            this.userControlValueDef_SourceValue.Name = "userControlValueDef_SourceValue";
            // 
            // userControlValueDef_ProcessValue
            // 
            resources.ApplyResources(this.userControlValueDef_ProcessValue, "userControlValueDef_ProcessValue");
            this.userControlValueDef_ProcessValue.M_enShowStatus = EnumShowStatus.Empty;
            this.userControlValueDef_ProcessValue.M_strGroupBoxText = "Process ValuePrf";
            this.userControlValueDef_ProcessValue.M_strInfo = null;
            this.userControlValueDef_ProcessValue.M_strName = LanguagueResource.StringEmpty;
            this.userControlValueDef_ProcessValue.M_strUnit = LanguagueResource.StringEmpty;
            this.userControlValueDef_ProcessValue.M_strValue = LanguagueResource.StringEmpty;
            this.userControlValueDef_ProcessValue.M_strValueStatus = "";
            this.userControlValueDef_ProcessValue.Name = "userControlValueDef_ProcessValue";
            // 
            // userControlValueSimulator1
            // 
            this.userControlValueSimulator1.IsButtonTransmit = true;
            resources.ApplyResources(this.userControlValueSimulator1, "userControlValueSimulator1");
            this.userControlValueSimulator1.M_lblButtonTransmitText = "Transmit";
            this.userControlValueSimulator1.M_lblGrbStatusText = "Status";
            this.userControlValueSimulator1.M_lblRdbFailText = "Fail";
            this.userControlValueSimulator1.M_lblRdbNoMediaText = "no Media";
            this.userControlValueSimulator1.M_lblRdbOkText = "Ok";
            this.userControlValueSimulator1.M_lblRdbOutOfSpecText = "Out of Specification";
            this.userControlValueSimulator1.M_lblValueSimulatorText = "Value Simulator";
            this.userControlValueSimulator1.Name = "userControlValueSimulator1";
            // 
            // userControlParameter1
            // 
            resources.ApplyResources(this.userControlParameter1, "userControlParameter1");
            this.userControlParameter1.M_enParameterCurrentValue_TextAlign = UserControlParameter.EnumTextAlign.Left;
            this.userControlParameter1.M_nSliderValue = 0;
            this.userControlParameter1.M_strParameterCurrentValue = "";
            this.userControlParameter1.M_strParameterMax = "";
            this.userControlParameter1.M_strParameterMin = "";
            this.userControlParameter1.M_strParameterName = "";
            this.userControlParameter1.M_strParameterUserInput = "";
            this.userControlParameter1.M_ToolTipBtnEdit = "Edit-Mode";
            this.userControlParameter1.M_ToolTipBtnSave = "Save (F11)";
            this.userControlParameter1.M_ToolTipBtnSelectDefault = "Select Default (F9)";
            this.userControlParameter1.M_ToolTipBtnSelectSource = "Select Source (F10)";
            this.userControlParameter1.M_ToolTipBtnUndo = "Cancel (Esc or F12)";
            this.userControlParameter1.M_ToolTipInputUserData = "change edit data";
            this.userControlParameter1.Name = "userControlParameter1";
            // 
            // mdiMPI
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.treeViewNew);
            this.Controls.Add(this.userControlValueDef_SourceValue);
            this.Controls.Add(this.userControlValueDef_ProcessValue);
            this.Controls.Add(this.userControlValueSimulator1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.userControlParameter1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.txtHelp);
            this.Controls.Add(this.pbWaiting);
            this.Controls.Add(this.mnGalviren);
            this.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.mnGalviren;
            this.MaximizeBox = false;
            this.Name = "mdiMPI";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.mdiGalviren_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.mdiGalviren_FormClosed);
            this.Load += new System.EventHandler(this.mdiGalviren_Load);
            this.mnGalviren.ResumeLayout(false);
            this.mnGalviren.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbWaiting)).EndInit();
            this.contextMenuStripLogFunction.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
