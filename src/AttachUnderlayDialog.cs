/*
 * Runs the modal dialog that attaches a DWF, PDF or DGN underlay. It lists the loaded underlay
 * definitions of the chosen type that are already in the drawing's dictionary, and adds a new
 * definition for the incoming file under a unique key. The user can then pick a sheet, a path
 * type, an insertion point, a scale and a rotation. All database work goes through the active
 * document's top transaction, which must stay open while the dialog runs. OnLoad fills the name
 * combo box, and its selection drives the sheet list, the path labels and the path type updates.
 * Settings reports the choices back, and GetSheets opens a file and reports load errors.
 */
#nullable disable
using System; 
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows.Forms;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Boolean = System.Boolean;
using Double = System.Double;
using Int16 = System.Int16;
using Int32 = System.Int32;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using String = System.String;
using HelpProvider = Autodesk.AutoCAD.Internal.Forms.HelpProvider;

using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.Underlay
{
    /// <summary>
    /// Summary description for AttachUnderlayDialog.
    /// </summary>
    /// 
    internal partial class AttachUnderlayDialog
 : Form
    {
        /// <summary>
        /// Designer container; it owns the two path tooltips and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelNameandBrowse;
        private System.Windows.Forms.Panel panelInsertionInfo;
        private System.Windows.Forms.Panel panelDetailsInfo;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Button btn_detail;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_help;
        private SheetsListBox sheetListBox;
        private System.Windows.Forms.GroupBox groupBoxPathType;
        private System.Windows.Forms.GroupBox groupBoxScale;
        private System.Windows.Forms.GroupBox groupBoxInsertionPoint;
        private System.Windows.Forms.GroupBox groupBoxRotation;
        private System.Windows.Forms.GroupBox ConversionUnitsGroup;
        private System.Windows.Forms.ComboBox comboBoxName;
        private System.Windows.Forms.ComboBox comboBoxPathType;
        private System.Windows.Forms.TextBox textBoxXpos;
        private System.Windows.Forms.TextBox textBoxYpos;
        private System.Windows.Forms.TextBox textBoxZpos;
        private System.Windows.Forms.TextBox textBoxScale;
        private System.Windows.Forms.TextBox textBoxRotation;
        private System.Windows.Forms.CheckBox checkBoxSpecifyInsertionPt;
        private System.Windows.Forms.CheckBox checkBoxSpecifyScale;
        private System.Windows.Forms.CheckBox checkBoxSpecifyRotation;
        private System.Windows.Forms.RadioButton MasterUnitsBtn;
        private System.Windows.Forms.RadioButton SubUnitsBtn;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Label labelListBox;
        private System.Windows.Forms.Label labelY;
        private System.Windows.Forms.Label labelZ;
        private System.Windows.Forms.Label labelX;
        private System.Windows.Forms.Label labelAngle;
        private System.Windows.Forms.Label labelFoundIn;
        private System.Windows.Forms.Label labelFoundInText;
        private System.Windows.Forms.Label labelSavedPath;
        private System.Windows.Forms.Label labelSavedPathText;
        private System.Windows.Forms.Label labelContentMessage;
        /// <summary>
        /// Underlay kind derived in the constructor from the definition type. It stays ekUnknow for
        /// any other type, which makes UpdateSheetListBox show an empty text list.
        /// </summary>
        private ValidateFileType.FileType m_FileType = ValidateFileType.FileType.ekUnknow;
        /// <summary>
        /// True until the sheet list has been filled once. UpdateSheetListBox uses it so that the
        /// full-size pass and the DGN layout change happen only on that first fill.
        /// </summary>
        private Boolean m_bSheetListBoxFirstShow = true;
        private System.Windows.Forms.ToolTip FoundInToolTip;
        private System.Windows.Forms.ToolTip SavedPathToolTip;

        /// <summary>
        /// Context help identifiers, registered per control in the constructor and passed to the
        /// help provider as they are.
        /// </summary>
        private const String HIDC_UNDERLAYATTACH_NAMECOMBOBOX = "HIDC_UNDERLAYATTACH_NAMECOMBOBOX";
        private const String HIDC_UNDERLAYATTACH_PATHTYPECOMBOBOX = "HIDC_UNDERLAYATTACH_PATHTYPECOMBOBOX";
        private const String HIDC_UNDERLAYATTACH_ITEMSLISTBOX = "HIDC_UNDERLAYATTACH_ITEMSLISTBOX";
        private const String HIDC_UNDERLAYATTACH_SAVEDPATHLABEL = "HIDC_UNDERLAYATTACH_SAVEDPATHLABEL";
        private const String HIDC_UNDERLAYATTACH_FOUNDINPATHLABEL = "HIDC_UNDERLAYATTACH_FOUNDINPATHLABEL";
        private const String HIDC_UNDERLAYATTACH_POSITIONGROUP = "HIDC_UNDERLAYATTACH_POSITIONGROUP";
        private const String HIDC_UNDERLAYATTACH_SCALEGROUP = "HIDC_UNDERLAYATTACH_SCALEGROUP";
        private const String HIDC_UNDERLAYATTACH_ROTATIONGROUP = "HIDC_UNDERLAYATTACH_ROTATIONGROUP";
        private const String HIDC_UNDERLAYATTACH_POSITIONXTEXT = "HIDC_UNDERLAYATTACH_POSITIONXTEXT";
        private const String HIDC_UNDERLAYATTACH_POSITIONYTEXT = "HIDC_UNDERLAYATTACH_POSITIONYTEXT";
        private const String HIDC_UNDERLAYATTACH_POSITIONZTEXT = "HIDC_UNDERLAYATTACH_POSITIONZTEXT";
        private const String HIDC_UNDERLAYATTACH_PATHTYPEGROUP = "HIDC_UNDERLAYATTACH_PATHTYPEGROUP";
        private const String HIDC_UNDERLAYATTACH_SCALECHECKBOX = "HIDC_UNDERLAYATTACH_SCALECHECKBOX";
        private const String HIDC_UNDERLAYATTACH_POSITIONCHECKBOX = "HIDC_UNDERLAYATTACH_POSITIONCHECKBOX";
        private const String HIDC_UNDERLAYATTACH_ROTATIONCHECKBOX = "HIDC_UNDERLAYATTACH_ROTATIONCHECKBOX";
        private const String HIDC_UNDERLAYATTACH_BTNBROWSE = "HIDC_UNDERLAYATTACH_BTNBROWSE";
        private const String HIDC_UNDERLAYATTACH_MASTERUNITS = "HIDC_UNDERLAYATTACH_MASTERUNITS";
        private const String HIDC_UNDERLAYATTACH_SUBUNITS = "HIDC_UNDERLAYATTACH_SUBUNITS";
        private const String HIDC_UNDERLAYATTACH_ROTAITONTEXT = "HIDC_UNDERLAYATTACH_ROTAITONTEXT";
        private const String HIDC_UNDERLAYATTACH_SCALETEXT = "HIDC_UNDERLAYATTACH_SCALETEXT";

        /// <summary>
        /// Index of the name combo entry whose sheets were last loaded. A value of -1 makes the
        /// next selection reload even if the index it selects is the same.
        /// </summary>
        private Int32 m_lastSelectedIndex = -1;
        
        // enum for the path types in the combobox
        internal enum PathTypes
        {
            /// <summary>
            /// Member order matches the items added to comboBoxPathType, so an enum value cast to
            /// int is the combo index, and an index cast back gives the enum.
            /// </summary>
            NoPath,
            RelativePath,
            FullPath
        }

        /// <summary>
        /// Stores the incoming file, host, preloaded sheets and descriptor, then builds the form.
        /// InitializeComponent must run before the help registrations below, because they refer to
        /// the controls it creates.
        /// </summary>
        public AttachUnderlayDialog(String file, UnderlayHost host, UnderlaySheets sheets, UnderlayFileDescriptor desc)
        {
            m_IncomingFile = file;
            m_host = host;
            m_IncomingSheets = sheets;
            m_underlayFileDesc = desc;
            m_underlayDefType = desc.DefinitionType;

            // Maps the definition type by exact type equality. For example, PdfDefinition yields
            // ekPdf, while any other type, even a subclass, leaves ekUnknow.
            if (m_underlayDefType == typeof(DwfDefinition))
                m_FileType = ValidateFileType.FileType.ekDwf;
            else if (m_underlayDefType == typeof(PdfDefinition))
                m_FileType = ValidateFileType.FileType.ekPdf;
            else if (m_underlayDefType == typeof(DgnDefinition))
                m_FileType = ValidateFileType.FileType.ekDgn;

            m_existingUnderlayDefs = new List<String>();
            m_SelectedSheetsKeys = new List<String>();
            // Master units start as the chosen conversion, matching MasterUnitsBtn being checked
            // in the designer.
            m_bOldUseMasterUnits = true;
            m_helpProvider = new HelpProvider();
            // Topic and prefix are built from the descriptor's display name, so each underlay kind
            // opens its own help topic.
            m_helpProvider.HelpTopic = desc.DisplayName + "ATTACHDIALOG";
            m_helpProvider.HelpPrefix = desc.DisplayName + "A";

            InitializeComponent();

            // add context help for each control
            m_helpProvider.Add(comboBoxName, HIDC_UNDERLAYATTACH_NAMECOMBOBOX);
            m_helpProvider.Add(comboBoxPathType, HIDC_UNDERLAYATTACH_PATHTYPECOMBOBOX);
            m_helpProvider.Add(sheetListBox, HIDC_UNDERLAYATTACH_ITEMSLISTBOX);
            m_helpProvider.Add(labelFoundIn, HIDC_UNDERLAYATTACH_FOUNDINPATHLABEL);
            m_helpProvider.Add(labelSavedPath, HIDC_UNDERLAYATTACH_SAVEDPATHLABEL);
            m_helpProvider.Add(groupBoxInsertionPoint, HIDC_UNDERLAYATTACH_POSITIONGROUP);
            m_helpProvider.Add(groupBoxScale, HIDC_UNDERLAYATTACH_SCALEGROUP);
            m_helpProvider.Add(groupBoxRotation, HIDC_UNDERLAYATTACH_ROTATIONGROUP);

            m_helpProvider.Add(textBoxXpos, HIDC_UNDERLAYATTACH_POSITIONXTEXT);
            m_helpProvider.Add(textBoxYpos, HIDC_UNDERLAYATTACH_POSITIONYTEXT);
            m_helpProvider.Add(textBoxZpos, HIDC_UNDERLAYATTACH_POSITIONZTEXT);
            m_helpProvider.Add(groupBoxPathType, HIDC_UNDERLAYATTACH_PATHTYPEGROUP);
            m_helpProvider.Add(checkBoxSpecifyScale, HIDC_UNDERLAYATTACH_SCALECHECKBOX);
            m_helpProvider.Add(checkBoxSpecifyInsertionPt, HIDC_UNDERLAYATTACH_POSITIONCHECKBOX);
            m_helpProvider.Add(checkBoxSpecifyRotation, HIDC_UNDERLAYATTACH_ROTATIONCHECKBOX);
            m_helpProvider.Add(buttonBrowse, HIDC_UNDERLAYATTACH_BTNBROWSE);
            m_helpProvider.Add(textBoxScale, HIDC_UNDERLAYATTACH_SCALETEXT);
            m_helpProvider.Add(textBoxRotation, HIDC_UNDERLAYATTACH_ROTAITONTEXT);
            m_helpProvider.Add(MasterUnitsBtn, HIDC_UNDERLAYATTACH_MASTERUNITS);
            m_helpProvider.Add(SubUnitsBtn, HIDC_UNDERLAYATTACH_SUBUNITS);
            m_helpProvider.Add(btn_ok, HelpProvider.HIDOK);
            m_helpProvider.Add(btn_cancel, HelpProvider.HIDCANCEL);
            m_helpProvider.Add(btn_help, HelpProvider.HIDHELP);

            // Only DWF sheet lists get hover tooltips, and they share the help provider's tooltip
            // object.
            if (ValidateFileType.FileType.ekDwf == m_FileType)
            {
                sheetListBox.ToolTipEnable = true;
                sheetListBox.Tooltip = m_helpProvider.ToolTip;
            }
            

            // localize labels that composed with two strings
            Text = String.Format(LocalResources.GetString("IDS_ATTACHDIALOGTITLE"), desc.DisplayName);
            // The resource key is itself built from the display name, so each descriptor needs a
            // matching IDS_<name>LISTBOXLABEL string.
            labelListBox.Text = LocalResources.GetString(String.Format("IDS_{0}LISTBOXLABEL", desc.DisplayName));
            labelContentMessage.Text = LocalResources.GetString("IDS_MIXEDCONTENT");

            // scale everything as per resolution
            Scale(new SizeF(1.0f, 1.0f));
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// 
        protected override void Dispose( bool disposing )
        {
            // Managed resources are released only on an explicit dispose; the finalizer path goes
            // straight to the base call.
            if( disposing )
            {
                this.sheetListBox.Dispose();
 							
                // clear the ComboBox to release all UnderlayInfo objects.
                foreach(Object info in comboBoxName.Items)
                {
                    // Entries that are not UnderlayFileInfo are skipped. Each info object bound to
                    // the combo box is disposed here along with the form.
                    UnderlayFileInfo fileInfo = info as UnderlayFileInfo;
                    if(fileInfo != null)
                    {
                        fileInfo.Dispose();
                    }
                }

                if(components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
            // After the base dispose, a full collection is forced and the thread waits for pending
            // finalizers before returning.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Runs the base scaling and then passes the same factor to OnScaleControl, so every
        /// scaling pass that goes through ScaleControl reaches it.
        /// </summary>
        protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            this.OnScaleControl(factor);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AttachUnderlayDialog));
            this.labelSavedPathText = new System.Windows.Forms.Label();
            this.labelFoundInText = new System.Windows.Forms.Label();
            this.labelSavedPath = new System.Windows.Forms.Label();
            this.labelFoundIn = new System.Windows.Forms.Label();
            this.btn_detail = new System.Windows.Forms.Button();
            this.btn_ok = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_help = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.sheetListBox = new Autodesk.AutoCAD.Underlay.SheetsListBox();
            this.groupBoxInsertionPoint = new System.Windows.Forms.GroupBox();
            this.textBoxZpos = new System.Windows.Forms.TextBox();
            this.textBoxYpos = new System.Windows.Forms.TextBox();
            this.textBoxXpos = new System.Windows.Forms.TextBox();
            this.labelY = new System.Windows.Forms.Label();
            this.labelZ = new System.Windows.Forms.Label();
            this.labelX = new System.Windows.Forms.Label();
            this.checkBoxSpecifyInsertionPt = new System.Windows.Forms.CheckBox();
            this.groupBoxRotation = new System.Windows.Forms.GroupBox();
            this.textBoxRotation = new System.Windows.Forms.TextBox();
            this.checkBoxSpecifyRotation = new System.Windows.Forms.CheckBox();
            this.labelAngle = new System.Windows.Forms.Label();
            this.groupBoxScale = new System.Windows.Forms.GroupBox();
            this.textBoxScale = new System.Windows.Forms.TextBox();
            this.checkBoxSpecifyScale = new System.Windows.Forms.CheckBox();
            this.groupBoxPathType = new System.Windows.Forms.GroupBox();
            this.comboBoxPathType = new System.Windows.Forms.ComboBox();
            this.labelListBox = new System.Windows.Forms.Label();
            this.comboBoxName = new System.Windows.Forms.ComboBox();
            this.labelName = new System.Windows.Forms.Label();
            this.panelInsertionInfo = new System.Windows.Forms.Panel();
            this.panelNameandBrowse = new System.Windows.Forms.Panel();
            this.SavedPathToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.FoundInToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.labelContentMessage = new System.Windows.Forms.Label();
            this.MasterUnitsBtn = new System.Windows.Forms.RadioButton();
            this.SubUnitsBtn = new System.Windows.Forms.RadioButton();
            this.ConversionUnitsGroup = new System.Windows.Forms.GroupBox();
            this.panelDetailsInfo = new System.Windows.Forms.Panel();
            this.groupBoxInsertionPoint.SuspendLayout();
            this.groupBoxRotation.SuspendLayout();
            this.groupBoxScale.SuspendLayout();
            this.groupBoxPathType.SuspendLayout();
            this.panelInsertionInfo.SuspendLayout();
            this.panelNameandBrowse.SuspendLayout();
            this.ConversionUnitsGroup.SuspendLayout();
            this.panelDetailsInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelSavedPathText
            // 
            this.labelSavedPathText.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelSavedPathText, "labelSavedPathText");
            this.labelSavedPathText.Name = "labelSavedPathText";
            // 
            // labelFoundInText
            // 
            this.labelFoundInText.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelFoundInText, "labelFoundInText");
            this.labelFoundInText.Name = "labelFoundInText";
            // 
            // labelSavedPath
            // 
            resources.ApplyResources(this.labelSavedPath, "labelSavedPath");
            this.labelSavedPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelSavedPath.Name = "labelSavedPath";
            // 
            // labelFoundIn
            // 
            resources.ApplyResources(this.labelFoundIn, "labelFoundIn");
            this.labelFoundIn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelFoundIn.Name = "labelFoundIn";
            // 
            // btn_detail
            // 
            resources.ApplyResources(this.btn_detail, "btn_detail");
            this.btn_detail.Name = "btn_detail";
            this.btn_detail.Click += new System.EventHandler(this.btn_detail_Click);
            // 
            // btn_ok
            // 
            resources.ApplyResources(this.btn_ok, "btn_ok");
            this.btn_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // btn_cancel
            // 
            resources.ApplyResources(this.btn_cancel, "btn_cancel");
            this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_cancel.Name = "btn_cancel";
            // 
            // btn_help
            // 
            resources.ApplyResources(this.btn_help, "btn_help");
            this.btn_help.Name = "btn_help";
            this.btn_help.Click += new System.EventHandler(this.btn_help_Click);
            // 
            // buttonBrowse
            // 
            resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // sheetListBox
            // 
            this.sheetListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.sheetListBox, "sheetListBox");
            this.sheetListBox.Name = "sheetListBox";
            this.sheetListBox.SelectedIndexChanged += new System.EventHandler(this.SheetListBox_SelectedIndexChanged);
            // 
            // groupBoxInsertionPoint
            // 
            this.groupBoxInsertionPoint.Controls.Add(this.textBoxZpos);
            this.groupBoxInsertionPoint.Controls.Add(this.textBoxYpos);
            this.groupBoxInsertionPoint.Controls.Add(this.textBoxXpos);
            this.groupBoxInsertionPoint.Controls.Add(this.labelY);
            this.groupBoxInsertionPoint.Controls.Add(this.labelZ);
            this.groupBoxInsertionPoint.Controls.Add(this.labelX);
            this.groupBoxInsertionPoint.Controls.Add(this.checkBoxSpecifyInsertionPt);
            this.groupBoxInsertionPoint.Cursor = System.Windows.Forms.Cursors.Default;
            this.groupBoxInsertionPoint.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxInsertionPoint.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.groupBoxInsertionPoint, "groupBoxInsertionPoint");
            this.groupBoxInsertionPoint.Name = "groupBoxInsertionPoint";
            this.groupBoxInsertionPoint.TabStop = false;
            // 
            // textBoxZpos
            // 
            resources.ApplyResources(this.textBoxZpos, "textBoxZpos");
            this.textBoxZpos.Name = "textBoxZpos";
            this.textBoxZpos.ReadOnly = true;
            this.textBoxZpos.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // textBoxYpos
            // 
            resources.ApplyResources(this.textBoxYpos, "textBoxYpos");
            this.textBoxYpos.Name = "textBoxYpos";
            this.textBoxYpos.ReadOnly = true;
            this.textBoxYpos.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // textBoxXpos
            // 
            resources.ApplyResources(this.textBoxXpos, "textBoxXpos");
            this.textBoxXpos.Name = "textBoxXpos";
            this.textBoxXpos.ReadOnly = true;
            this.textBoxXpos.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // labelY
            // 
            this.labelY.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelY, "labelY");
            this.labelY.Name = "labelY";
            // 
            // labelZ
            // 
            this.labelZ.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelZ, "labelZ");
            this.labelZ.Name = "labelZ";
            // 
            // labelX
            // 
            this.labelX.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelX, "labelX");
            this.labelX.Name = "labelX";
            // 
            // checkBoxSpecifyInsertionPt
            // 
            resources.ApplyResources(this.checkBoxSpecifyInsertionPt, "checkBoxSpecifyInsertionPt");
            this.checkBoxSpecifyInsertionPt.Checked = true;
            this.checkBoxSpecifyInsertionPt.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpecifyInsertionPt.ForeColor = System.Drawing.SystemColors.ControlText;
            this.checkBoxSpecifyInsertionPt.Name = "checkBoxSpecifyInsertionPt";
            this.checkBoxSpecifyInsertionPt.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // groupBoxRotation
            // 
            this.groupBoxRotation.BackColor = System.Drawing.SystemColors.Control;
            this.groupBoxRotation.Controls.Add(this.textBoxRotation);
            this.groupBoxRotation.Controls.Add(this.checkBoxSpecifyRotation);
            this.groupBoxRotation.Controls.Add(this.labelAngle);
            this.groupBoxRotation.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxRotation.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.groupBoxRotation, "groupBoxRotation");
            this.groupBoxRotation.Name = "groupBoxRotation";
            this.groupBoxRotation.TabStop = false;
            // 
            // textBoxRotation
            // 
            resources.ApplyResources(this.textBoxRotation, "textBoxRotation");
            this.textBoxRotation.Name = "textBoxRotation";
            this.textBoxRotation.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // checkBoxSpecifyRotation
            // 
            resources.ApplyResources(this.checkBoxSpecifyRotation, "checkBoxSpecifyRotation");
            this.checkBoxSpecifyRotation.ForeColor = System.Drawing.SystemColors.ControlText;
            this.checkBoxSpecifyRotation.Name = "checkBoxSpecifyRotation";
            this.checkBoxSpecifyRotation.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // labelAngle
            // 
            resources.ApplyResources(this.labelAngle, "labelAngle");
            this.labelAngle.BackColor = System.Drawing.SystemColors.Control;
            this.labelAngle.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelAngle.Name = "labelAngle";
            // 
            // groupBoxScale
            // 
            this.groupBoxScale.Controls.Add(this.textBoxScale);
            this.groupBoxScale.Controls.Add(this.checkBoxSpecifyScale);
            this.groupBoxScale.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxScale.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.groupBoxScale, "groupBoxScale");
            this.groupBoxScale.Name = "groupBoxScale";
            this.groupBoxScale.TabStop = false;
            // 
            // textBoxScale
            // 
            resources.ApplyResources(this.textBoxScale, "textBoxScale");
            this.textBoxScale.Name = "textBoxScale";
            this.textBoxScale.ReadOnly = true;
            this.textBoxScale.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // checkBoxSpecifyScale
            // 
            resources.ApplyResources(this.checkBoxSpecifyScale, "checkBoxSpecifyScale");
            this.checkBoxSpecifyScale.Checked = true;
            this.checkBoxSpecifyScale.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpecifyScale.ForeColor = System.Drawing.SystemColors.ControlText;
            this.checkBoxSpecifyScale.Name = "checkBoxSpecifyScale";
            this.checkBoxSpecifyScale.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // groupBoxPathType
            // 
            this.groupBoxPathType.Controls.Add(this.comboBoxPathType);
            this.groupBoxPathType.Cursor = System.Windows.Forms.Cursors.Default;
            this.groupBoxPathType.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxPathType.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.groupBoxPathType, "groupBoxPathType");
            this.groupBoxPathType.Name = "groupBoxPathType";
            this.groupBoxPathType.TabStop = false;
            // 
            // comboBoxPathType
            // 
            this.comboBoxPathType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxPathType, "comboBoxPathType");
            this.comboBoxPathType.Items.AddRange(new object[] {
            resources.GetString("comboBoxPathType.NoPath"),
            resources.GetString("comboBoxPathType.RelativePath"),
            resources.GetString("comboBoxPathType.FullPath")});
            this.comboBoxPathType.Name = "comboBoxPathType";
            this.comboBoxPathType.SelectedIndexChanged += new System.EventHandler(this.comboBoxPathType_SelectedIndexChanged);
            // 
            // labelListBox
            // 
            resources.ApplyResources(this.labelListBox, "labelListBox");
            this.labelListBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelListBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelListBox.Name = "labelListBox";
            // 
            // comboBoxName
            // 
            this.comboBoxName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxName, "comboBoxName");
            this.comboBoxName.Name = "comboBoxName";
            this.comboBoxName.SelectedIndexChanged += new System.EventHandler(this.comboBoxName_SelectedIndexChanged);
            // 
            // labelName
            // 
            this.labelName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelName, "labelName");
            this.labelName.Name = "labelName";
            // 
            // panelInsertionInfo
            // 
            resources.ApplyResources(this.panelInsertionInfo, "panelInsertionInfo");
            this.panelInsertionInfo.Controls.Add(this.groupBoxScale);
            this.panelInsertionInfo.Controls.Add(this.groupBoxPathType);
            this.panelInsertionInfo.Controls.Add(this.groupBoxInsertionPoint);
            this.panelInsertionInfo.Controls.Add(this.groupBoxRotation);
            this.panelInsertionInfo.Name = "panelInsertionInfo";
            // 
            // panelNameandBrowse
            // 
            resources.ApplyResources(this.panelNameandBrowse, "panelNameandBrowse");
            this.panelNameandBrowse.Controls.Add(this.comboBoxName);
            this.panelNameandBrowse.Controls.Add(this.buttonBrowse);
            this.panelNameandBrowse.Controls.Add(this.labelName);
            this.panelNameandBrowse.Name = "panelNameandBrowse";
            // 
            // SavedPathToolTip
            // 
            this.SavedPathToolTip.AutoPopDelay = 10000;
            this.SavedPathToolTip.InitialDelay = 500;
            this.SavedPathToolTip.ReshowDelay = 100;
            // 
            // FoundInToolTip
            // 
            this.FoundInToolTip.AutoPopDelay = 10000;
            this.FoundInToolTip.InitialDelay = 500;
            this.FoundInToolTip.ReshowDelay = 100;
            // 
            // labelContentMessage
            // 
            this.labelContentMessage.CausesValidation = false;
            this.labelContentMessage.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelContentMessage, "labelContentMessage");
            this.labelContentMessage.Name = "labelContentMessage";
            this.labelContentMessage.UseMnemonic = false;
            // 
            // MasterUnitsBtn
            // 
            resources.ApplyResources(this.MasterUnitsBtn, "MasterUnitsBtn");
            this.MasterUnitsBtn.Checked = true;
            this.MasterUnitsBtn.Name = "MasterUnitsBtn";
            this.MasterUnitsBtn.TabStop = true;
            this.MasterUnitsBtn.UseVisualStyleBackColor = true;
            this.MasterUnitsBtn.CheckedChanged += new System.EventHandler(this.MasterUnitsBtn_CheckedChanged);
            // 
            // SubUnitsBtn
            // 
            resources.ApplyResources(this.SubUnitsBtn, "SubUnitsBtn");
            this.SubUnitsBtn.Name = "SubUnitsBtn";
            this.SubUnitsBtn.TabStop = true;
            this.SubUnitsBtn.UseVisualStyleBackColor = true;
            // 
            // ConversionUnitsGroup
            // 
            this.ConversionUnitsGroup.Controls.Add(this.SubUnitsBtn);
            this.ConversionUnitsGroup.Controls.Add(this.MasterUnitsBtn);
            resources.ApplyResources(this.ConversionUnitsGroup, "ConversionUnitsGroup");
            this.ConversionUnitsGroup.Name = "ConversionUnitsGroup";
            this.ConversionUnitsGroup.TabStop = false;
            // 
            // panelDetailsInfo
            // 
            this.panelDetailsInfo.Controls.Add(this.labelSavedPath);
            this.panelDetailsInfo.Controls.Add(this.labelSavedPathText);
            this.panelDetailsInfo.Controls.Add(this.labelFoundIn);
            this.panelDetailsInfo.Controls.Add(this.labelFoundInText);
            resources.ApplyResources(this.panelDetailsInfo, "panelDetailsInfo");
            this.panelDetailsInfo.Name = "panelDetailsInfo";
            // 
            // AttachUnderlayDialog
            // 
            this.AcceptButton = this.btn_ok;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btn_cancel;
            this.Controls.Add(this.panelDetailsInfo);
            this.Controls.Add(this.btn_detail);
            this.Controls.Add(this.labelContentMessage);
            this.Controls.Add(this.panelNameandBrowse);
            this.Controls.Add(this.sheetListBox);
            this.Controls.Add(this.btn_help);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.panelInsertionInfo);
            this.Controls.Add(this.labelListBox);
            this.Controls.Add(this.ConversionUnitsGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AttachUnderlayDialog";
            this.ShowInTaskbar = false;
            this.EnableDefaultAutoScale(System.Windows.Forms.AutoScaleMode.Dpi, true);
            this.groupBoxInsertionPoint.ResumeLayout(false);
            this.groupBoxInsertionPoint.PerformLayout();
            this.groupBoxRotation.ResumeLayout(false);
            this.groupBoxRotation.PerformLayout();
            this.groupBoxScale.ResumeLayout(false);
            this.groupBoxScale.PerformLayout();
            this.groupBoxPathType.ResumeLayout(false);
            this.panelInsertionInfo.ResumeLayout(false);
            this.panelNameandBrowse.ResumeLayout(false);
            this.ConversionUnitsGroup.ResumeLayout(false);
            this.ConversionUnitsGroup.PerformLayout();
            this.panelDetailsInfo.ResumeLayout(false);
            this.panelDetailsInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Opens the underlay file and returns its sheets, or null when it cannot be loaded.
        /// </summary>
        public static UnderlaySheets GetSheets(String path, UnderlayHost host, UnderlayFileDescriptor desc, bool bThrowException, bool bDisplayMessageBox)
        {
            // Returns null on any failure unless bThrowException is set. In that case the original
            // exception is rethrown after the message has been shown or written.
            try
            {
                // The file type comes from the descriptor's display name, not from the extension
                // of the path.
                ValidateFileType.FileType fileType = ValidateFileType.GetFileTypeFromExt(desc.DisplayName);
                if (fileType == ValidateFileType.FileType.ekPdf || fileType == ValidateFileType.FileType.ekDwf)
                {
                    // the sheets keep the file open
                    UnderlayFile underlayFile = host.GetFile(path, null);
                    // A file with no items is treated like unreadable input and lands in the same
                    // catch block as a load failure. A file that did open is disposed first,
                    // because it will not be handed on.
                    if (underlayFile == null || underlayFile.Items.Count == 0)
                    {
                        if (underlayFile != null)
                            underlayFile.Dispose();
                        throw new AcException(ErrorStatus.InvalidInput);
                    }

                    // For PDF and DWF, the open UnderlayFile is handed to UnderlaySheets together
                    // with its item collection, so it is not disposed here.
                    return new UnderlaySheets(underlayFile, underlayFile.Items);
                }

                // Other types copy the items into an array and let the using block close the file,
                // so the returned sheets hold no open file.
                using (UnderlayFile underlayFile = host.GetFile(path, null))
                {
                    UnderlayItem[] items = new UnderlayItem[underlayFile.Items.Count];
                    underlayFile.Items.CopyTo(items, 0);
                    if (items.Length == 0)
                        throw new AcException(ErrorStatus.InvalidInput);

                    return new UnderlaySheets(items);
                }
            }
            catch (System.Exception ex)
            {
                // Only AutoCAD exceptions with one of four error statuses get a specific message.
                // Every other exception, AutoCAD or not, is handled as an unknown error.
                AcException acEx = ex as AcException;
                bool bShowTaskDlg = false;
                String msg = null;
                bool bKnownError = false;

                if (acEx != null)
                {
                    if (acEx.ErrorStatus == ErrorStatus.PasswordRequired)
                    {
                        // The title and description are loaded by these ids from AutoCAD's
                        // resource table and placed after the path and a blank line.
                        int nDescriptionId = 25726;
                        int nTitleId = 25728;
                        msg = path + "\n\n"
                            + UnmanagedResource.LoadString(UnmanagedResource.AcadResourceHandle, nTitleId) + "\n"
                            + UnmanagedResource.LoadString(UnmanagedResource.AcadResourceHandle, nDescriptionId);
                        bKnownError = true;
                    }
                    else if (acEx.ErrorStatus == ErrorStatus.FileNotFound)
                    {
                        msg = String.Format(LocalResources.GetString("ERR_FILENOTFOUND"), path);
                        bKnownError = true;
                    }
                    else if (acEx.ErrorStatus == ErrorStatus.InvalidDwgVersion)
                    {
                        msg = LocalResources.GetString("ERR_CANTOPENUNDERLAY_CMDLINE");
                        bKnownError = true;
                    }
                    else if (acEx.ErrorStatus == ErrorStatus.FileAccessErr)
                    {
                        msg = LocalResources.GetString("ERR_FILEACCESS");
                        bKnownError = true;
                    }
                }

                // For an unknown error, message box mode shows the invalid-file task dialog for
                // the current command's file type. Command-line mode falls back to the generic
                // cannot-open text instead.
                if (!bKnownError)
                {
                    if (bDisplayMessageBox)
                        bShowTaskDlg = true;
                    else
                        msg = LocalResources.GetString("ERR_CANTOPENUNDERLAY_CMDLINE");
                }

                // Example: a missing file with bDisplayMessageBox false writes the formatted
                // not-found text to the command line. With it true, the same text appears in a
                // warning box whose title leaves out the name for DGN.
                if (bDisplayMessageBox)
                {
                    if (bShowTaskDlg)
                        Commands.ShowInvalidFileTaskDlg(Commands.CurrentCmdFileType);
                    else
                        MessageBox.Show(null, msg, String.Format(LocalResources.GetString("IDS_ATTACHDIALOGTITLE"), (desc.DisplayName == "DGN" ? "" : desc.DisplayName)), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    // Command-line mode needs an active document, since its editor receives the
                    // message.
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(msg + "\n");
                }

                // The bare throw keeps the original exception and its stack; otherwise control
                // falls through to return null.
                if (bThrowException)
                    throw;
            }

            return null;
        }

        /// <summary>
        /// Top transaction of the active drawing. Every GetObject call in this form uses it, so a
        /// transaction must be running while the dialog is in use.
        /// </summary>
        private Transaction TopTransaction
        {
            get
            {
                return Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.TopTransaction;
            }
        }

        /// <summary>
        /// Packs the three check boxes and the file-control lock into one flag set, together with
        /// the path type index; SetInitialState reads the same flags back.
        /// </summary>
        public UnderlayAttachDlgSettings Settings
        {
            get
            {
                UnderlayAttachDlgSettings.AttachDlgStyle enumSettings = UnderlayAttachDlgSettings.AttachDlgStyle.None;

                if(checkBoxSpecifyScale.Checked)
                    enumSettings |= UnderlayAttachDlgSettings.AttachDlgStyle.ScaleCheck;

                if(checkBoxSpecifyInsertionPt.Checked)
                    enumSettings |= UnderlayAttachDlgSettings.AttachDlgStyle.InsertCheck;

                if(checkBoxSpecifyRotation.Checked)
                    enumSettings |= UnderlayAttachDlgSettings.AttachDlgStyle.RotationCheck;

                if(m_bDisableFileCtrls)
                    enumSettings |= UnderlayAttachDlgSettings.AttachDlgStyle.DisableFileCtrl;

                return new UnderlayAttachDlgSettings(enumSettings, comboBoxPathType.SelectedIndex);
            }
        }

        /// <summary>
        /// Builds the name list from the existing loaded definitions of this type, plus a new
        /// definition for the incoming file placed first. It then applies the path type from
        /// REFPATHTYPE, normalizes the text boxes and collapses the details panel.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Warnings stay off during setup, so that a relative-to-full path fallback triggered
            // here shows no message box.
            m_bDisplayMessages = false;
            ArrayList infos = new ArrayList();

            Transaction tr = TopTransaction;

            // Opened for write because the incoming file's definition may be added below. It is
            // null when the drawing has no dictionary for this type yet.
            DBDictionary underlayDefDict = GetUnderlayDefDict(false, OpenMode.ForWrite);
            if(underlayDefDict != null)
            {
                foreach (DBDictionaryEntry entry in underlayDefDict)
                {
                    DictionaryEntry de = (DictionaryEntry)entry;
                    UnderlayDefinition underlayDef = (UnderlayDefinition)tr.GetObject((ObjectId)de.Value, OpenMode.ForRead);
                    // Definitions of this type or a subtype count. Unloaded ones are recorded as
                    // existing keys but are not listed in the combo box.
                    if (m_underlayDefType.IsAssignableFrom(underlayDef.GetType()))
                    {
                        if (underlayDef.Loaded)
                        {
                            UnderlayFileInfo info = new UnderlayFileInfo(underlayDef.ActiveFileName,
                                                                         (String)de.Key, m_FileType);
                            infos.Add(info);
                        }
                        String key = (String)de.Key;
                        m_existingUnderlayDefs.Add(key);
                    }
                }
            }

            // GetUniqueKey may prompt for a new name and returns null when the user cancels. In
            // that case no definition is created and the incoming file does not appear in the
            // list.
            UnderlayFileInfo fileInfo = new UnderlayFileInfo(m_IncomingFile,
                                            GetUniqueKey(m_IncomingFile, infos),
                                            m_FileType,
                                            m_IncomingSheets);

            fileInfo.IncomingPath = m_IncomingFile;

            if(fileInfo.Key != null)
            {
                // The dictionary is created only when a definition actually has to be added to it.
                if(underlayDefDict == null)
                    underlayDefDict = GetUnderlayDefDict(true, OpenMode.ForWrite);

                UnderlayDefinition newDef = (UnderlayDefinition)Activator.CreateInstance(m_underlayDefType);
                newDef.SourceFileName = m_IncomingFile;
                // The new definition is stored under the unique key; GetSelectedUnderlay and
                // UpdateFilePathLabels later find it through that key.
                underlayDefDict.SetAt(fileInfo.Key, newDef);
                newDef.Load(null);       // Create UnderlayFile objects corresponding to the current file
                tr.AddNewlyCreatedDBObject(newDef, true);

                // Inserted at index 0 so the incoming file is the entry selected when the combo
                // box is bound.
                infos.Insert(0, fileInfo);

                // Remembered so that ReplaceCurrentUnderlayWith can drop this definition if the
                // user browses to another file.
                m_IncomingKey = fileInfo.Key;
            }
        
            // REFPATHTYPE maps 0 to no path, 1 to relative and any other value to full path. For
            // example, 2 selects FullPath, which is combo index 2.
            short nPathType = (short) Application.GetSystemVariable ("REFPATHTYPE");
            PathTypes eCurPathType = PathTypes.NoPath;
            switch (nPathType)
            {
                case 1:
                    eCurPathType = PathTypes.RelativePath;
                    break;
                case 0:
                    eCurPathType = PathTypes.NoPath;
                    break;
                default:
                    eCurPathType = PathTypes.FullPath;
                    break;

            }
            // Setting the index raises the path type handler while the name list is still empty,
            // so that call finds no entry and changes no path.
            comboBoxPathType.SelectedIndex = Convert.ToInt32(eCurPathType);

            // Binding the list and selecting index 0 trigger comboBoxName_SelectedIndexChanged,
            // which loads the first entry's sheets. DisplayMember shows each entry's key, and
            // m_lastSelectedIndex stops a repeated selection of the same index from reloading it.
            this.comboBoxName.DataSource = infos;
            this.comboBoxName.DisplayMember = "Key";
            this.comboBoxName.SelectedIndex = 0;

            // Run explicitly so that the ValueMember and the stored path match the path type now
            // that an entry is selected.
            updatePathToType();

            // normalize the initial values of the text boxes
            textBox_Leave(this.textBoxRotation, new System.EventArgs());
            // Each call parses the box's default text and writes it back in the drawing's format;
            // for example, a negative scale would come back as zero.
            textBox_Leave(this.textBoxScale, new System.EventArgs());
            textBox_Leave(this.textBoxXpos, new System.EventArgs());
            textBox_Leave(this.textBoxYpos, new System.EventArgs());
            textBox_Leave(this.textBoxZpos, new System.EventArgs());
            
            // From here on, warnings such as the relative path fallback message are shown.
            m_bDisplayMessages = true;
            // Setting the flag to true first makes btn_detail_Click take its hide branch. That
            // shrinks the form by the panel's height and leaves the flag false, so the dialog
            // opens with details hidden.
            m_bShowDetails = true;
            btn_detail_Click(null, null);

            base.OnLoad(e);
        }

        /// <summary>
        /// Applies caller-supplied settings. Setting Checked raises checkBox_CheckedChanged for
        /// each box whose state actually changes.
        /// </summary>
        public void SetInitialState(UnderlayAttachDlgSettings settings)
        {
            checkBoxSpecifyScale.Checked = settings.ScaleCheck;
            checkBoxSpecifyRotation.Checked = settings.RotationCheck;
            checkBoxSpecifyInsertionPt.Checked = settings.InsertionCheck;
            m_bDisableFileCtrls = settings.DisableFileControls;
            // Locking the file controls also forces the relative path type.
            if(m_bDisableFileCtrls)
            {
                comboBoxName.Enabled = false;
                buttonBrowse.Enabled = false;
                comboBoxPathType.Enabled = false;
                comboBoxPathType.SelectedIndex = Convert.ToInt32(PathTypes.RelativePath);
            }
        }

        /// <summary>
        /// Loads the sheets of the newly selected entry. When that entry has no sheets, its
        /// definition is removed from the dictionary and the sheet list shows empty.
        /// </summary>
        private void comboBoxName_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // if we have already selected this index (and thus Edited the details)
            // dont select again otherwise we lose the edits
            if (m_lastSelectedIndex == comboBoxName.SelectedIndex)
            {
                return;
            }

            // Path labels are refreshed before the sheets are loaded, so they update even when
            // loading fails below.
            UpdateFilePathLabels();

            try
            {
                // Entries without a full path get no sheet update and leave m_lastSelectedIndex
                // unchanged.
                if(comboBoxName.SelectedItem != null
                && ((UnderlayFileInfo)comboBoxName.SelectedItem).FullPath != null)
                {
                    UnderlaySheets cur = GetCurrentSheets();
                    // No preloaded sheets means the file could not be read, so the entry's
                    // definition is taken out of the dictionary. The entry itself stays in the
                    // combo box with an empty sheet list.
                    if(cur == null)
                    {
                        DBDictionary underlayDefsDict = GetUnderlayDefDict(false, OpenMode.ForWrite);
                        if(underlayDefsDict != null)
                        {
                            String removedKey = ((UnderlayFileInfo)comboBoxName.SelectedItem).Key;
                            // remove the def when the file cannot be loaded.
                            if(underlayDefsDict.Contains(removedKey))
                                underlayDefsDict.Remove(removedKey);
                        }
                    }

                    m_lastSelectedIndex = comboBoxName.SelectedIndex;
                    UpdateSheetListBox(cur);
                }
            }
            catch(AcException)
            {
                // With one entry or none left there is nothing else to show, so the dialog closes.
                if(comboBoxName.Items.Count <= 1)
                    this.Close();
                else
                {
                    UpdateSheetListBox(null);
                    m_lastSelectedIndex = -1;
                    // Example: with three entries and entry 1 failing, the list is rebound to
                    // entries 0 and 2 and index 0 is selected. Because of the reset index, that
                    // selection reloads and re-enters this handler.
                    if(comboBoxName.SelectedIndex != -1)
                    {
                        // the box is bound to its list: hand it a list without the entry
                        ArrayList infos = new ArrayList(comboBoxName.Items);
                        infos.RemoveAt(comboBoxName.SelectedIndex);
                        comboBoxName.DataSource = infos;
                    }
                    comboBoxName.SelectedIndex = 0;
                }

            }
        }

        /// <summary>
        /// Fills the saved-path label from the selected entry's bound value, which depends on the
        /// ValueMember chosen by updatePathToType. The found-in label comes from the definition's
        /// active file name.
        /// </summary>
        private void UpdateFilePathLabels()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AttachUnderlayDialog));

            // update the file path and found in labels.  ComboBoxName is empty when loaded from command line with a dwf
            if(comboBoxName.SelectedIndex >= 0)
            {
                // clear out old paths
                labelSavedPathText.Text = "";
                labelFoundInText.Text = "";

                // set file save path and found in path
                if (AddEllipsedText(labelSavedPathText, (String)comboBoxName.SelectedValue))
                {
                    // The tooltip carries the full text only when the label had to shorten it.
                    SavedPathToolTip.SetToolTip(labelSavedPathText,(String)comboBoxName.SelectedValue);
                    SavedPathToolTip.Active = true;
                }
                else
                {
                    SavedPathToolTip.Active = false;
                }

                string foundInPath = "";
                string key = ((UnderlayFileInfo)comboBoxName.SelectedItem).Key;
                Transaction tr = TopTransaction;

                DBDictionary underlayDefsDict = GetUnderlayDefDict(false, OpenMode.ForRead);
                // The found-in path stays empty when the key has no definition or the definition
                // is not loaded.
                if(underlayDefsDict != null && underlayDefsDict.Contains(key))
                {
                    ObjectId defId = underlayDefsDict.GetAt(key);
                    UnderlayDefinition def = (UnderlayDefinition)tr.GetObject(defId, OpenMode.ForRead);
                    if(def.Loaded)
                        foundInPath = def.ActiveFileName;
                }


                if(AddEllipsedText(labelFoundInText, foundInPath))
                {
                    FoundInToolTip.SetToolTip(labelFoundInText,foundInPath);
                    FoundInToolTip.Active = true;
                }
                else
                {
                    FoundInToolTip.Active = false;
                }
            }
        }

        /// <summary>
        /// Chooses the display by file type: thumbnails for DWF and PDF, text for DGN, and an empty
        /// text list for null sheets or any other type.
        /// </summary>
        private void UpdateSheetListBox(UnderlaySheets sheets)
        {
            if(sheets != null)
            {
                switch (m_FileType)
                {
                    case ValidateFileType.FileType.ekDwf:
                    case ValidateFileType.FileType.ekPdf:
                    {
                        AttachUnderlayDialog.PdfThumbnailModel thumbnailModel = null;
                        if (m_FileType == ValidateFileType.FileType.ekPdf)
                        {
                            // PDF thumbnails are requested for m_IncomingFile. A model whose task
                            // did not start is dropped and passed on as null.
                            thumbnailModel = new AttachUnderlayDialog.PdfThumbnailModel(m_IncomingFile);
                            if (!thumbnailModel.IsValid)
                                thumbnailModel = null;
                        }

                        sheetListBox.SetDataSource(SheetsListBox.ShowModes.ekThumbnail, sheets, thumbnailModel);
                        // The list is brought to full size only on the first fill.
                        if (m_bSheetListBoxFirstShow)
                        {
                            sheetListBox.FullSize();
                            m_bSheetListBoxFirstShow = false;
                        }
                        break;
                    }
                    case ValidateFileType.FileType.ekDgn:
                    {
                        // dgn sheets dont have thumbnail images, so show them as text.
                        if(m_bSheetListBoxFirstShow)
                        {
                            // dont display during the first load as these are visible that way in the dialog builder
                            ConversionUnitsGroup.Visible = true;
                            // On the first DGN fill, the units group is shown, the partial-content
                            // message is hidden and the list grows down to where the message
                            // ended. For example, a list bottom at 200 and a label bottom at 240
                            // add 40 pixels.
                            labelContentMessage.Visible = false;
                            sheetListBox.Height += (labelContentMessage.Bottom - sheetListBox.Bottom);

                            m_bSheetListBoxFirstShow = false;
                        }

                        sheetListBox.SetDataSource(SheetsListBox.ShowModes.ekText, sheets, null);
                        break;
                    }
                    default: sheetListBox.SetDataSource(SheetsListBox.ShowModes.ekText, null, null); break;
                }
            }
            else
                sheetListBox.SetDataSource(SheetsListBox.ShowModes.ekText, null, null);

            // Repaints at once so that the new data source is drawn.
            sheetListBox.Refresh();
        }

        /// <summary>
        /// Points the combo box's ValueMember at the property for the chosen path type and writes
        /// the matching path into the selected definition, then refreshes the labels.
        /// </summary>
        private void updatePathToType()
        {
            UnderlayDefinition underlayDef = GetSelectedUnderlay();
            UnderlayFileInfo currInfo = comboBoxName.SelectedItem as UnderlayFileInfo;

            String newPath = null;
            switch((PathTypes)comboBoxPathType.SelectedIndex)
            {
                case PathTypes.FullPath:
                    // Full path prefers the path the file was attached from, and otherwise uses
                    // the definition's active file name.
                    comboBoxName.ValueMember = "FullPath";
                    if(currInfo != null && underlayDef != null)
                        newPath = (currInfo.IncomingPath != null ? currInfo.IncomingPath : underlayDef.ActiveFileName);
                    break;
                case PathTypes.RelativePath:
                    comboBoxName.ValueMember = "RelPath";
                    // DWGTITLED is 1 once the drawing has a file name, and only then is a relative
                    // path used. In an untitled drawing, the relative choice writes the entry's
                    // full path instead, if it has one.
                    if((short)Application.GetSystemVariable("DWGTITLED") == 1)
                    {
                        // When the selected entry has no relative path, the type falls back to
                        // full path. Setting the index re-enters this method through the path type
                        // handler, which does the full path update, so this call just returns,
                        // warning only when messages are enabled.
                        if(comboBoxName.SelectedIndex >= 0 && comboBoxName.SelectedValue == null)
                        {
                            comboBoxPathType.SelectedIndex = Convert.ToInt32(PathTypes.FullPath);
                            if(m_bDisplayMessages)
                                MessageBox.Show( null, LocalResources.GetString("ERR_RELPATH"), String.Format(LocalResources.GetString("IDS_ATTACHDIALOGTITLE"), m_underlayFileDesc.DisplayName), MessageBoxButtons.OK, MessageBoxIcon.Warning );
                            return;
                        }
                        else if(currInfo != null)
                            newPath = currInfo.RelPath;
                    }
                    else if(currInfo != null && currInfo.FullPath.Length > 0)
                        newPath = currInfo.FullPath;
                    break;
                case PathTypes.NoPath:
                    comboBoxName.ValueMember = "NoPath";
                    if(currInfo != null)
                        newPath = currInfo.NoPath;
                    break;
            }

            // The definition is changed only when both a new path and a definition exist.
            if (null != newPath && underlayDef != null)
                updatePath(underlayDef, newPath);

            comboBoxName.Refresh();
            UpdateFilePathLabels();
        }
        
        /// <summary>
        /// Replaces the definition's file name with newPath while keeping its current item. A
        /// definition opened for read is upgraded for the change and downgraded afterward, so its
        /// open mode is left as it was found.
        /// </summary>
        private static void updatePath(UnderlayDefinition underlayDef, String newPath)
        {
            if(underlayDef == null || newPath == null)
                return;

            bool bChanged = false;
            if (!underlayDef.IsWriteEnabled)
            {
                underlayDef.UpgradeOpen();
                bChanged = true;
            }

            UnderlayItem item = underlayDef.UnderlayItem;
            String oldFileName = underlayDef.ActiveFileName;
            underlayDef.SetUnderlayItem(newPath, oldFileName, item);

            if (bChanged)
                underlayDef.DowngradeOpen();
        }

        /// <summary>
        /// Appends text to the label, shortened in the middle with a path ellipsis to fit the
        /// client width less the width of the label's current text on each side. Returns true when
        /// the appended text differs from the input, which callers use to enable a full-text
        /// tooltip.
        /// </summary>
        private static bool AddEllipsedText(Label label, String text)
        {
            StringBuilder str = new StringBuilder(text);
            // The existing text is measured so the new text fits beside it; UpdateFilePathLabels
            // clears the label first, so there the measured text is empty.
            Size szText = TextRenderer.MeasureText(label.Text, label.Font);
            Rectangle rect = label.ClientRectangle;
            rect.Inflate(-szText.Width, 0 );

            using (Graphics g = Graphics.FromHwnd(label.Handle))
                TextRenderer.DrawText(g, str.ToString(),
                                  label.Font, rect, Color.Black,
                                  TextFormatFlags.ModifyString /* for ellipsis*/|
                                  TextFormatFlags.PathEllipsis /* ellipsis at the middle */);
            // Appended rather than assigned, so the result keeps any text the label already held.
            label.Text += str.ToString();

            return (str.ToString() != text);
        }

        /// <summary>
        /// Parses and rewrites a box's text when focus leaves it: rotation is read as an angle, and
        /// scale and coordinates as distances in the drawing's formats. Text that cannot be parsed
        /// is replaced by the designer default, and focus returns to the box.
        /// </summary>
        private void textBox_Leave(object sender, System.EventArgs e)
        {
            // This is a fixer-upper.  It tries to convert the string that the user
            // typed into a valid distance or angle.  If that doesnt work, it punts, alerts
            // the user, and resets the text to some legal value.
            TextBox ctrl = (TextBox) sender;
          
            try 
            {
                if(ctrl == textBoxRotation)
                {
                    double ang = Converter.StringToAngle(ctrl.Text);
                    ctrl.Text = Converter.AngleToString(ang);
                }
                else
                {
                    double dist = Converter.StringToDistance(ctrl.Text);
                    // A negative scale is clamped, so -2 is stored as 0 before it is formatted.
                    if(ctrl == textBoxScale) // scale can only be a positive value
                        if(dist < 0.0)
                            dist = 0.0;

                    // when entering scale, use decimal not fractional
                    if (ctrl == textBoxScale)
                    {
                        // Scale is always written in decimal form, whatever the drawing's unit
                        // format, so a fractional format never applies to it.
                        ctrl.Text = Converter.DistanceToString(dist, DistanceUnitFormat.Decimal, -1);
                    }
                    else
                        ctrl.Text = Converter.DistanceToString(dist);
                }
            }
            catch(AcException)
            {
            
                System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AttachUnderlayDialog));
                String msg = "";
                String originalTextvalue = "";

                // Each box gets its own warning and is reset to its default text from the form's
                // resources; all three coordinate boxes use the X box's default.
                if(ctrl == textBoxRotation)
                {
                    msg = LocalResources.GetString("ERR_INVALIDROTATION");
                    originalTextvalue = resources.GetString("textBoxRotation.Text");
                }
                else if(ctrl == textBoxScale)
                {
                    msg = LocalResources.GetString("ERR_INVALIDSCALE");
                    originalTextvalue = resources.GetString("textBoxScale.Text");
                }
                else if(ctrl == textBoxXpos || ctrl == textBoxYpos || ctrl == textBoxZpos)
                {
                    msg = LocalResources.GetString("ERR_INVALIDINSERTION");
                    originalTextvalue = resources.GetString("textBoxXpos.Text");
                }

                // The warning is titled with the product name, and focus then returns to the
                // offending box.
                MessageBox.Show(this, msg, HostApplicationServices.Current.Product, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                ctrl.Text = originalTextvalue;
                ctrl.Focus();
            }
        }

        /// <summary>
        /// F1 opens help for the dialog's topic.
        /// </summary>
        private void AttachUnderlayDialog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if(e.KeyCode == Keys.F1)
                m_helpProvider.InvokeHelp();
        }

        #region Attributes

        /// <summary>
        /// Path of the file being attached; it is replaced when the user browses to another file.
        /// </summary>
        private string m_IncomingFile;
        /// <summary>
        /// Dictionary key of the definition created for the incoming file, or null when none was
        /// created.
        /// </summary>
        private string m_IncomingKey;
        private UnderlayHost m_host;
        /// <summary>
        /// Sheets read by the caller for the incoming file; they become the first entry's sheets in
        /// OnLoad.
        /// </summary>
        private UnderlaySheets m_IncomingSheets;
        
        private UnderlayFileDescriptor m_underlayFileDesc;
        private HelpProvider m_helpProvider;

        /// <summary>
        /// Definition class for this underlay kind, used for type tests, for creating new instances
        /// and for naming the dictionary.
        /// </summary>
        private Type m_underlayDefType;

        /// <summary>
        /// Keys of every definition of this type found in OnLoad, loaded or not.
        /// </summary>
        private List<String> m_existingUnderlayDefs;
        private List<String> m_SelectedSheetsKeys;

        private Boolean m_bOldUseMasterUnits;   // To save the state of master unit and conversion
        private Boolean m_bShowDetails;         // previous to clicking the Details button the first time.
        private Boolean m_bDisplayMessages;      // Used to hide non-fatal messages when the dialog is first opened
        /// <summary>
        /// Set by SetInitialState and reported back through Settings.
        /// </summary>
        private Boolean m_bDisableFileCtrls;

        #endregion

        /// <summary>
        /// Returns unique key which does not exist in the key list.
        /// </summary>
        /// <param name="file">file name</param>
        /// <returns>Unique DefinedNames key</returns>
        private String GetUniqueKey(String file, ArrayList undInfos)
        {
            // Builds a key from the file name without its extension, removes the sheet-key
            // separator and repairs the result into a valid symbol name, then checks it against
            // the listed entries.
            bool goodKey = false;
            String keyName = Path.GetFileNameWithoutExtension(file).Replace(LocalResources.GetString("IDS_SHEETKEYSEPARATOR"), "");
            keyName = SymbolUtilityServices.RepairSymbolName(keyName, false /*allowLeadingDigits*/);
            while (!goodKey)
            {
                UnderlayFileInfo info = new UnderlayFileInfo(file, keyName, m_FileType);
                // search one that does not exist in current x-refs and the current file.
                if (!undInfos.Contains(info))
                {
                    return keyName;
                }
                else
                {
                    // Key exists, add a number to the key and 
                    // continue searching until we find a unique number
                    int count = 0;
                    // On a clash, Plan is first extended to Plan_0, and the loop turns that into
                    // Plan_1 before the first check, then tries Plan_2 and so on.
                    keyName = keyName + "_" + count.ToString();
                    do
                    {
                        ++count;
                        // Each pass strips the underscore and the previous number, whose length
                        // can grow. From Plan_9 it strips two characters, and from Plan_10 three,
                        // before appending the next number.
                        keyName = keyName.Substring(0, keyName.Length - (1 + (count - 1).ToString().Length));
                        keyName = keyName + "_" + count.ToString();
                        // Contains compares with Equals, so whether a key clashes depends on how
                        // UnderlayFileInfo defines equality.
                        info = new UnderlayFileInfo(file, keyName, m_FileType);
                    } while (undInfos.Contains(info));

                    // The first free numbered key is offered in a dialog. OK takes the user's key,
                    // which the outer loop checks again, while Cancel returns null so that no
                    // definition is created.
                    using (AttachNewKeyDialog dlg = new AttachNewKeyDialog(keyName, file, m_underlayFileDesc.DisplayName))
                    {
                        DialogResult ret = Application.ShowModalDialog(this, dlg);
                        if (ret == DialogResult.Cancel)
                        {
                            // User pressed CANCEL, so forget it.
                            return null;
                        }
                        if (ret == DialogResult.OK)
                        {
                            keyName = dlg.Key;
                        }
                    }
                }
            }

            return null;
        }


        #region Event Handlers

        // handler for when the user wants to change the path type
        private void comboBoxPathType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Also reached when updatePathToType switches the path type to full path itself.
            updatePathToType();
        }


        /// <summary>
        /// Each change flips the read-only and enabled state of the boxes tied to that check box.
        /// It does not read Checked, so the result depends on the boxes' state before the change.
        /// </summary>
        private void checkBox_CheckedChanged(object sender, System.EventArgs e)
        {
            CheckBox checkBox = (CheckBox) sender;
          
            // Check boxes are matched by Name.
            if (checkBox.Name == checkBoxSpecifyInsertionPt.Name)
            {
                // normally should hide these controls but that breaks the table layout panel
                textBoxXpos.ReadOnly = !textBoxXpos.ReadOnly;
                textBoxYpos.ReadOnly = !textBoxYpos.ReadOnly;
                textBoxZpos.ReadOnly = !textBoxZpos.ReadOnly;

                textBoxXpos.Enabled = !textBoxXpos.Enabled;
                textBoxYpos.Enabled = !textBoxYpos.Enabled;
                textBoxZpos.Enabled = !textBoxZpos.Enabled;
            }
            else if (checkBox.Name == checkBoxSpecifyRotation.Name)
            {
                textBoxRotation.ReadOnly = !textBoxRotation.ReadOnly;
                textBoxRotation.Enabled = !textBoxRotation.Enabled;
            }
            else if (checkBox.Name == checkBoxSpecifyScale.Name)
            {
                textBoxScale.ReadOnly = !textBoxScale.ReadOnly;
                textBoxScale.Enabled = !textBoxScale.Enabled;
            }
        }

        /// <summary>
        /// Applies only to DGN sheets shown as text with a selection. It sets the scale from the
        /// sheet's units, shows or hides the partial-content message, and marks the selected sheet
        /// as the only chosen one.
        /// </summary>
        private void SheetListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // dgn doesn't have thumbnail data, if we add it at some point, remove the listcontrol check.
            if((sheetListBox.ShowMode != SheetsListBox.ShowModes.ekText)
             || (-1 == sheetListBox.SelectedIndex)
             || sheetListBox.SelectedItem == null)
                return;

            if(m_FileType != ValidateFileType.FileType.ekDgn)
                return;

            UnitsValue docUnits = Application.DocumentManager.MdiActiveDocument.Database.Insunits;
            UnderlaySheets curSheets = GetCurrentSheets();
            if(curSheets == null)
                return;

            // DgnItemChangeHelper runs before the selected item is read.
            DgnItemChangeHelper();

            UnderlayItem ui = curSheets[sheetListBox.SelectedIndex];
            UnitsValue curUnits = ui.Units;
            // An item with undefined units is treated as being in the drawing's INSUNITS, which
            // gives a factor of 1.
            if(curUnits == UnitsValue.Undefined)
                curUnits = docUnits;

            // With undefined drawing units no conversion is made and the scale is 1.
            double scale = (docUnits == UnitsValue.Undefined) ? 1.0 : UnitsConverter.GetConversionFactor(curUnits, docUnits);
            textBoxScale.Text = Converter.DistanceToString(scale, DistanceUnitFormat.Decimal, -1);

            // Handling Partial Content
            if(ui.UsingPartialContent)
            {
                // Showing the message ends the list at the label's top. Hiding it grows the list
                // to the label's bottom, less 10 pixels.
                if(!labelContentMessage.Visible)
                {
                    labelContentMessage.Visible = true;
                    sheetListBox.Height = labelContentMessage.Top - sheetListBox.Top;
                }
            }
            else // Non-partially loaded
            {
                if(labelContentMessage.Visible)
                {
                    labelContentMessage.Visible = false;
                    sheetListBox.Height += (labelContentMessage.Bottom - sheetListBox.Bottom) - 10;
                }
            }

            // Every flag is cleared and only the selected sheet is set, so a DGN attach has
            // exactly one chosen sheet.
            for(int i = 0; i < sheetListBox.SheetsSelectionStates.Length; i++)
                sheetListBox.SheetsSelectionStates[i] = false;
            sheetListBox.SheetsSelectionStates[sheetListBox.SelectedIndex] = true;
        }

        /// <summary>
        /// Raised for both check and uncheck of MasterUnitsBtn, so switching to SubUnitsBtn in the
        /// same group also lands here; SubUnitsBtn has no handler of its own.
        /// </summary>
        private void MasterUnitsBtn_CheckedChanged(object sender, System.EventArgs e)
        {
            if(ConversionUnitsGroup.Enabled)
            {
                UnderlaySheets curSheets = GetCurrentSheets();
                if(curSheets == null)
                    return;

                // SetUnitsInCurrentDefAndItem runs before the units are read below.
                SetUnitsInCurrentDefAndItem();

                UnitsValue docUnits = Application.DocumentManager.MdiActiveDocument.Database.Insunits;
                if(docUnits != UnitsValue.Undefined)
                {
                    // Indexes the sheets with sheetListBox.SelectedIndex, so a sheet must be
                    // selected.
                    UnitsValue curUnits = curSheets[sheetListBox.SelectedIndex].Units;
                    if(curUnits == UnitsValue.Undefined)
                        curUnits = docUnits;
                    textBoxScale.Text = Converter.DistanceToString(UnitsConverter.GetConversionFactor(curUnits, docUnits), DistanceUnitFormat.Decimal, -1);
                }
            }
        }

        /// <summary>
        /// Lets the user pick a replacement file and repeats the file dialog until a file loads,
        /// the user cancels, or the same file is picked.
        /// </summary>
        private void buttonBrowse_Click(object sender, System.EventArgs e)
        {
            short oldFileDia;
            oldFileDia = (short) Application.GetSystemVariable("FILEDIA");
            try
            {
                // FILEDIA is forced to 1 for the file dialog, and the finally block restores the
                // earlier value even if an exception occurs.
                Application.SetSystemVariable("FILEDIA", (short)1);
                
                UnderlaySheets newFile = null;
                String browsedUnderlay = null;
                ValidateFileType.FileType fileType = m_FileType;

                while(newFile == null)
                {
                    String[] fileNames = Commands.SelectFileDialog(false, ref fileType);

                    if (fileNames == null || fileNames.Length == 0)
                        break;

                    // check warning for current
                    browsedUnderlay = fileNames[0];
                    // Cancelling, or picking the file already being attached, ends the loop with
                    // no change. A file that fails to load is reported in a message box by
                    // GetSheets and returns null, so the loop asks again.
                    if (browsedUnderlay == null || browsedUnderlay == m_IncomingFile)
                        break;

                    // verify no error in new sheet, and attempt auto-aggregation
                    newFile = GetSheets(browsedUnderlay, m_host, m_underlayFileDesc, false, true);
                }

                if(newFile != null)
                    ReplaceCurrentUnderlayWith(browsedUnderlay, newFile);
            }
            catch(System.Exception)
            {
                // this should never occur
            }
            finally
            {
                Application.SetSystemVariable("FILEDIA", oldFileDia);
            }
        }

        /// <summary>
        /// Swaps the incoming entry for a new file. The old entry is dropped from the list, a
        /// definition is created under a fresh key and placed first, and the old incoming
        /// definition is removed from the dictionary when its key differs.
        /// </summary>
        private void ReplaceCurrentUnderlayWith(String replace, UnderlaySheets sheets)
        {
            // Avoid replacing with Self
            if (replace == m_IncomingFile)
                return;

            String oldIncomingFile = m_IncomingFile;
            String oldIncomingKey = m_IncomingKey;
            m_IncomingFile = replace;

            ArrayList infos = new ArrayList();
            foreach(UnderlayFileInfo fileInfo in comboBoxName.Items)
            {
                // An entry is dropped only when both its full path and its key match the old
                // incoming entry, so other definitions of the same file stay.
                if(fileInfo.FullPath != oldIncomingFile || fileInfo.Key != oldIncomingKey)
                    infos.Add(fileInfo);
            }

            if(m_IncomingFile != null)
            {
                UnderlayFileInfo fileInfo = new UnderlayFileInfo(m_IncomingFile,
                                                GetUniqueKey(m_IncomingFile, infos),
                                                m_FileType,
                                                sheets);
                
                fileInfo.IncomingPath = m_IncomingFile;

                // A cancelled key prompt leaves the old entry out of the list and creates nothing.
                if(fileInfo.Key != null)
                {
                    Transaction tr = TopTransaction;
                    UnderlayDefinition newDef = (UnderlayDefinition)Activator.CreateInstance(m_underlayDefType);
                    newDef.SourceFileName = m_IncomingFile;

                    DBDictionary underlayDefDict = GetUnderlayDefDict(true, OpenMode.ForWrite);
                    underlayDefDict.SetAt(fileInfo.Key, newDef);
                    newDef.Load(null);

                    // if a key was auto-generated, delete the default entry.
                    if(m_IncomingKey != null && m_IncomingKey != fileInfo.Key)
                        underlayDefDict.Remove(m_IncomingKey);
                    
                    tr.AddNewlyCreatedDBObject(newDef, true);

                    infos.Insert(0, fileInfo);

                    m_IncomingKey = fileInfo.Key;
                }
            }

            m_lastSelectedIndex = -1; // make sure we update information and sheet layout 
            comboBoxName.DataSource = infos;
            comboBoxName.SelectedIndex = 0;

            updatePathToType();
        }

        /// <summary>
        /// Hides or shows the details panel and resizes the form by the panel's height. For
        /// example, with a 60-pixel panel, hiding shrinks the form by 60 and showing grows it by
        /// 60.
        /// </summary>
        private void btn_detail_Click(object sender, System.EventArgs e)
        {
            int height = (m_bShowDetails) ? -panelDetailsInfo.Height : panelDetailsInfo.Height;

            Height += height;

            if(m_bShowDetails)
            {
                btn_detail.Text = LocalResources.GetString("IDS_SHOWDETAILS");
                panelDetailsInfo.Hide();
            }
            else
            {
                btn_detail.Text = LocalResources.GetString("IDS_HIDEDETAILS");
                panelDetailsInfo.Show();
            }

            m_bShowDetails = !m_bShowDetails;
        }

        private void btn_help_Click(object sender, System.EventArgs e)
        {
            m_helpProvider.InvokeHelp();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns the currently selected UnderlayDefinition or null
        /// if none are loaded.
        /// </summary>
        /// 
        private UnderlayDefinition GetSelectedUnderlay()
        {
            Transaction tr = TopTransaction;

            var selInf = comboBoxName.SelectedItem as UnderlayFileInfo;
            if (selInf == null) return null;

            // The dictionary and the definition are both opened for read; updatePath upgrades the
            // definition when it needs to write.
            DBDictionary defDict = GetUnderlayDefDict(false, OpenMode.ForRead);
            if (defDict == null) return null;

            if (selInf != null && defDict.Contains(selInf.Key))
            {
                ObjectId defId = defDict.GetAt(selInf.Key);
                return (UnderlayDefinition)tr.GetObject(defId, OpenMode.ForRead);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the sheets held by the selected entry, or null when nothing is selected or the
        /// item is not an UnderlayFileInfo.
        /// </summary>
        private UnderlaySheets GetCurrentSheets()
        {
            UnderlaySheets ret = null;

            int i = comboBoxName.SelectedIndex;
            if (-1 != i)
            {
                UnderlayFileInfo info = comboBoxName.SelectedItem as UnderlayFileInfo;
                if(info != null)
                    ret = info.Sheets;
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Gets the underlay definition dictionary, creating it when requested and not existing.
        /// Make sure the def is checked out for write.
        /// GetUnderlayDefDict( ).[Index] = UnderlayDef;
        /// tr.AddNewlyCreatedDBObject (UnderlayDef, true);
        /// </summary>
        private DBDictionary GetUnderlayDefDict(bool bCreateWhenNotExisted, OpenMode openMode)
        {
            // Any failure, such as having no active document or top transaction, turns into a null
            // result.
            try
            {
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                Transaction tr = db.TransactionManager.TopTransaction;
                // The named objects dictionary is opened for write every time, because a new
                // sub-dictionary may be added to it.
                DBDictionary namedObjs = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, 
                                                                    OpenMode.ForWrite);

                // The dictionary name comes from the definition type, so each underlay kind has
                // its own dictionary.
                String dictName = UnderlayDefinition.GetDictionaryKey(m_underlayDefType);
                DBDictionary underlayDefDict = null;
                if (namedObjs.Contains(dictName))
                {
                    underlayDefDict = (DBDictionary)tr.GetObject(namedObjs.GetAt(dictName), openMode);
                }
                else if(bCreateWhenNotExisted)
                {
                    // A new dictionary is added to the named objects dictionary, registered with
                    // the transaction, and then reopened in the requested mode.
                    using (DBDictionary newDefDict = new DBDictionary())
                    {
                        namedObjs.SetAt(dictName, newDefDict);
                        tr.AddNewlyCreatedDBObject(newDefDict, true);
                        underlayDefDict = (DBDictionary)tr.GetObject(
                            namedObjs.GetAt(dictName), openMode);
                    }
                }
                return underlayDefDict;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Supplies PDF page thumbnails to the sheet list as they arrive from an asynchronous page
        /// task; a page that has not yet arrived has a null thumbnail.
        /// </summary>
        private class PdfThumbnailModel : SheetsListBox.ICustomThumbnailModel, System.IDisposable
        {
            public event System.Action<int> ThumbnailChanged;

            /// <summary>
            /// False when no PDF host was available, or when the host returned no task.
            /// </summary>
            public bool IsValid { get { return mTask != null; } }

            public Bitmap GetThumbnail(int index)
            {
                Bitmap thumbnail;
                if (mBitmaps.TryGetValue(index, out thumbnail))
                    return thumbnail;
                return null;
            }

            private Dictionary<int, Bitmap> mBitmaps = new Dictionary<int, Bitmap>();
            private PdfServices.IGetPdfPagesTask mTask;

            public PdfThumbnailModel(string pdf)
            {
                var settings = new PdfImport.ImportModelGetPagesSettings
                {
                    FirstIndex = 0,
                    LargeThumbnailHeight = 0,
                    LastIndex = 0,
                    LoadThreshold = 0,
                    SmallThumbnailHeight = 170,
                };
                // The task is started through the PDF host when there is one; with no host, mTask
                // stays null.
                mTask = PdfServices.DwfMarkup.Host?.GetPdfPagesAsync(pdf, settings);
                if (mTask == null) 
                    return;
                
                // Pages are collected through PageReady as the task delivers them.
                mTask.PageReady += OnPageReady;
            }

            private void OnPageReady(PdfImport.PdfPage page)
            {
                if (page != null && page.SmallThumbnail != null)
                {
                    // Page numbers start at 1 and list indexes at 0, so page 3 is stored under
                    // index 2.
                    int index = (int)(page.PageNumber - 1);
                    mBitmaps.Add(index, page.SmallThumbnail);
                    // Raises ThumbnailChanged with that index so that a subscriber can redraw the
                    // item.
                    ThumbnailChanged.Invoke(index);
                }
            }

            /// <summary>
            /// Unsubscribes before disposing the task, so the task no longer calls OnPageReady.
            /// Since mTask is cleared, a second call does nothing.
            /// </summary>
            public void Dispose()
            {
                if (mTask != null)
                {
                    mTask.PageReady -= OnPageReady;
                    mTask.Dispose();
                    mTask = null;
                }
            }
        }
    }
}
