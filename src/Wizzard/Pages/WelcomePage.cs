/*
 * Builds the wizard's welcome page: a single label covering the whole 342 by 235 page. The
 * constructor replaces the label's placeholder text with the lbl_welcome string from the
 * WizardLang resources. Load, Save and Cancel do nothing, and the page always reports itself valid
 * and idle.
 */
using System;
using System.Windows.Forms;
using SupportCollector.Language;
namespace SupportCollector.Wizzard.Pages
{
    public class WelcomePage : UserControl, IWizardPage
    {
        private Label lbl_welcome;
        private SingleAssemblyComponentResourceManager m_resManager;

        public WelcomePage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it writes to the label created there.
            LocalizeTexts();
        }

        private void LocalizeTexts()
        {
            try
            {
                m_resManager = new SingleAssemblyComponentResourceManager("SupportCollector.Language.WizardLang", System.Reflection.Assembly.GetExecutingAssembly());
                lbl_welcome.Text = m_resManager.GetString("lbl_welcome");
            }
            catch (Exception)
            {
                // Any exception while loading the resource text shows this error and calls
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

        private void InitializeComponent()
        {
            this.lbl_welcome = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbl_welcome
            // 
            this.lbl_welcome.Location = new System.Drawing.Point(0, 0);
            this.lbl_welcome.Name = "lbl_welcome";
            this.lbl_welcome.Padding = new System.Windows.Forms.Padding(3);
            this.lbl_welcome.Size = new System.Drawing.Size(342, 235);
            this.lbl_welcome.TabIndex = 0;
            this.lbl_welcome.Text = "lbl_welcome";
            // 
            // WelcomePage
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.lbl_welcome);
            this.Name = "WelcomePage";
            this.Size = new System.Drawing.Size(342, 235);
            this.ResumeLayout(false);
        }
    }
}
