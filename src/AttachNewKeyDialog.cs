/*
 * A modal Windows Forms dialog that asks for a replacement key name. The constructor stores the
 * incoming key, sets help topics from displayName, builds the controls, registers context help and
 * fills the label and title texts. On Load the text box is seeded from Key. OK copies the edited
 * text back into Key and closes the dialog, so callers read Key after it returns. Otherwise Key
 * keeps its earlier value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.Internal.Forms;

namespace Autodesk.AutoCAD.Underlay
{
    /// <summary>
    /// This dialog is used to query for alternate name when one is about to
    /// create a new key for an underlay that has been previously attached.
    /// </summary>
    internal class AttachNewKeyDialog : System.Windows.Forms.Form
    {
        private Label labelDescription; // key label.
        private TextBox textBoxNewName;
        private Label labelNewDWFName; // "new key name:"
        private Label labelFileName; // key to be ...
        private Button btn_OK;
        private Button btn_Cancel;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Holds the key shown when the dialog loads, and is replaced by the text box value when OK
        /// is clicked.
        /// </summary>
        private System.String m_key; // copy of the key passed to constructor.

        // control names 
        private const string HIDC_UNDERLAYNEWKEY_NEWNAMETEXTBOX = "HIDC_UNDERLAYNEWKEY_NEWNAMETEXTBOX";
        private const string HIDC_UNDERLAYNEWKEY_DWFPATHLABEL = "HIDC_UNDERLAYNEWKEY_DWFPATHLABEL";

        Autodesk.AutoCAD.Internal.Forms.HelpProvider m_helpProvider;

        public AttachNewKeyDialog(System.String key, System.String fullPath, System.String displayName)
        {
            m_key = key;
            m_helpProvider = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();
            // Topic and prefix both come from displayName; for example, "X" gives the topic
            // "XATTACHNEWKEY" and the prefix "XA".
            m_helpProvider.HelpTopic = displayName + "ATTACHNEWKEY";
            m_helpProvider.HelpPrefix = displayName + "A";
            // Must run before the Add calls below, because the controls stay null until this
            // creates them.
            InitializeComponent();
            // register context help
            m_helpProvider.Add(textBoxNewName, HIDC_UNDERLAYNEWKEY_NEWNAMETEXTBOX);
            m_helpProvider.Add(labelNewDWFName, HIDC_UNDERLAYNEWKEY_DWFPATHLABEL);
            m_helpProvider.Add(btn_OK, Autodesk.AutoCAD.Internal.Forms.HelpProvider.HIDOK);
            m_helpProvider.Add(btn_Cancel, Autodesk.AutoCAD.Internal.Forms.HelpProvider.HIDCANCEL);
            labelFileName.Text = fullPath;
            // displayName is inserted into each localized format string, so the labels and title
            // differ per name.
            labelDescription.Text = System.String.Format(LocalResources.GetString("IDS_NEWKEYLABEL"), displayName);
            labelNewDWFName.Text = System.String.Format(LocalResources.GetString("IDS_NEWKEYTEXTLABEL"), displayName);
            this.Text = System.String.Format(LocalResources.GetString("IDS_NEWKEYTITLE"), displayName);
        }

        public System.String Key
        {
            get
            {
                return this.m_key;
            }
            set
            {
                this.m_key = value;
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // Base scaling runs first, then the extension adjusts the already scaled form.
            base.ScaleControl(factor, specified);

            //
            // This is a Win8 only issue.  It does not impact Win7 or other OSes.
            // Once we get to support only Win8 and greater then this function should
            // not be needed.
            //
            Autodesk.Windows.Forms.ContainerExtensions.OnScaleControl(this, factor); //calling in OnBoundsChanged my cause GDI-Hang in multi screen scenario while dragging the dialog from one screen to other
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Windows Forms designer generated methods can have high coupling.")]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AttachNewKeyDialog));
            this.labelDescription = new System.Windows.Forms.Label();
            this.textBoxNewName = new System.Windows.Forms.TextBox();
            this.labelNewDWFName = new System.Windows.Forms.Label();
            this.labelFileName = new System.Windows.Forms.Label();
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // textBoxNewName
            // 
            resources.ApplyResources(this.textBoxNewName, "textBoxNewName");
            this.textBoxNewName.Name = "textBoxNewName";
            // 
            // labelNewDWFName
            // 
            resources.ApplyResources(this.labelNewDWFName, "labelNewDWFName");
            this.labelNewDWFName.Name = "labelNewDWFName";
            // 
            // labelFileName
            // 
            this.labelFileName.AutoEllipsis = true;
            resources.ApplyResources(this.labelFileName, "labelFileName");
            this.labelFileName.Name = "labelFileName";
            // 
            // btn_OK
            // 
            this.btn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btn_OK, "btn_OK");
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btn_Cancel, "btn_Cancel");
            this.btn_Cancel.Name = "btn_Cancel";
            // 
            // AttachNewKeyDialog
            // 
            this.AcceptButton = this.btn_OK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btn_Cancel;
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.labelFileName);
            this.Controls.Add(this.textBoxNewName);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelNewDWFName);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AttachNewKeyDialog";
            this.ShowInTaskbar = false;
            Autodesk.Windows.Forms.FormExtensions.EnableDefaultAutoScale(this, System.Windows.Forms.AutoScaleMode.Dpi, true);
            this.Load += new System.EventHandler(this.AttachNewKeyDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// The button's DialogResult is OK, so after Close a ShowDialog caller gets OK together
        /// with the updated Key.
        /// </summary>
        private void btn_OK_Click(object sender, System.EventArgs e)
        {
            this.Key = textBoxNewName.Text;
            this.Close();
        }

        /// <summary>
        /// Load fires after construction, so a Key the caller sets before showing the dialog is the
        /// one displayed.
        /// </summary>
        private void AttachNewKeyDialog_Load(object sender, System.EventArgs e)
        {
            textBoxNewName.Text = this.Key;
        }

        /// <summary>
        /// Only F1 opens help through the provider; other keys are ignored.
        /// </summary>
        private void AttachNewKeyDialog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                m_helpProvider.InvokeHelp();
            }
        }
    }
}
