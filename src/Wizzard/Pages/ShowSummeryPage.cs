/*
 * Builds a wizard page with a summary label and a button, creates both controls first, and then
 * replaces their placeholder texts with WizardLang resource strings. Clicking the button asks the
 * Controller singleton to open the HTML summary. The page keeps no state of its own: Load, Save
 * and Cancel do nothing, and it always reports itself valid and idle.
 */
using System;
using System.Windows.Forms;
using SupportCollector.Language;
namespace SupportCollector.Wizzard.Pages
{
    public class ShowSummeryPage : UserControl, IWizardPage
    {
        private Label lbl_summary;
        private Button btn_showSummary;
        private SingleAssemblyComponentResourceManager m_resManager;

        public ShowSummeryPage()
        {
            InitializeComponent();
            LocalizeTexts();
        }

        private void LocalizeTexts()
        {
            try
            {
                m_resManager = new SingleAssemblyComponentResourceManager("SupportCollector.Language.WizardLang", System.Reflection.Assembly.GetExecutingAssembly());
                lbl_summary.Text = m_resManager.GetString("lbl_summary");
                btn_showSummary.Text = m_resManager.GetString("btn_showSummary");
            }
            catch (Exception)
            {
                // Any exception while loading or applying the texts shows this error and calls
                // Application.Exit.
                MessageBox.Show("Error loading language resources", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
        }

        #region IWizardPage Members

        public UserControl Content
        {
            get { return this; }
        }

        public void Load() { }

        public void Save() { }

        public void Cancel() { }

        public bool isBusy
        {
            get { return false; }
        }

        public bool PageValid
        {
            get { return true; }
        }

        public string ValidationMessage
        {
            get { return String.Empty; }
        }

        #endregion

        /// <summary>
        /// The button is AutoSize, so a longer localized text can widen it. The closing
        /// PerformLayout applies the layout that ResumeLayout(false) left pending.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbl_summary = new System.Windows.Forms.Label();
            this.btn_showSummary = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbl_summary
            // 
            this.lbl_summary.Location = new System.Drawing.Point(0, 0);
            this.lbl_summary.Name = "lbl_summary";
            this.lbl_summary.Padding = new System.Windows.Forms.Padding(3);
            this.lbl_summary.Size = new System.Drawing.Size(342, 127);
            this.lbl_summary.TabIndex = 0;
            this.lbl_summary.Text = "lbl_summary";
            // 
            // btn_showSummary
            // 
            this.btn_showSummary.AutoSize = true;
            this.btn_showSummary.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btn_showSummary.Location = new System.Drawing.Point(95, 146);
            this.btn_showSummary.Name = "btn_showSummary";
            this.btn_showSummary.Size = new System.Drawing.Size(132, 32);
            this.btn_showSummary.TabIndex = 1;
            this.btn_showSummary.Text = "btn_showSummary";
            this.btn_showSummary.UseVisualStyleBackColor = false;
            this.btn_showSummary.Click += new System.EventHandler(this.btn_showSummary_Click);
            // 
            // ShowSummeryPage
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.lbl_summary);
            this.Controls.Add(this.btn_showSummary);
            this.Name = "ShowSummeryPage";
            this.Size = new System.Drawing.Size(342, 235);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btn_showSummary_Click(object sender, EventArgs e)
        {
            Controller.GetInstance().OpenHtmlSummary();
        }
    }
}
