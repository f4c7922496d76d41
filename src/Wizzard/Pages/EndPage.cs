/*
 * Final wizard page. It shows a localized closing text, part of which is turned into a clickable
 * link, and a button that asks the Controller to open Explorer at the created zip file. It has no
 * state to load, save or validate, so it is never busy and always valid.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using SupportCollector.Language;
namespace SupportCollector.Wizzard.Pages
{
    public class EndPage : UserControl, IWizardPage
    {
        private Button btn_showZip;
        private LinkLabel lbl_endPage;
        private SingleAssemblyComponentResourceManager m_resManager;

        public EndPage()
        {
            InitializeComponent();
            LocalizeTexts();
            String linkText = "https://vendor.example/support/";
            // The link region starts wherever "https" first appears in the localized text and is
            // as long as linkText. For example, if "https" starts at character 40, characters 40
            // up to 40 plus linkText's length become clickable. If the translation does not
            // contain "https", no link is added.
            int linkTextPosition = this.lbl_endPage.Text.IndexOf("https");
            if (linkTextPosition >= 0)
            {
                this.lbl_endPage.Links.Add(linkTextPosition, linkText.Length, linkText);
            }
        }

        /// <summary>
        /// On failure it shows a fixed English message and asks the application to exit. The label
        /// and button keep their designer placeholder texts.
        /// </summary>
        private void LocalizeTexts()
        {
            try
            {
                m_resManager = new SingleAssemblyComponentResourceManager("SupportCollector.Language.WizardLang", System.Reflection.Assembly.GetExecutingAssembly());
                btn_showZip.Text = m_resManager.GetString("btn_showZip");
                lbl_endPage.Text = m_resManager.GetString("lbl_endPage");
            }
            catch (Exception)
            {
                MessageBox.Show("Error loading language resources", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
        }

        #region IWizardPage Members

        public UserControl Content
        {
            get { return this; }
        }

        #endregion

        private void InitializeComponent()
        {
            this.btn_showZip = new System.Windows.Forms.Button();
            this.lbl_endPage = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // btn_showZip
            // 
            this.btn_showZip.AutoSize = true;
            this.btn_showZip.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btn_showZip.Location = new System.Drawing.Point(95, 146);
            this.btn_showZip.Name = "btn_showZip";
            this.btn_showZip.Size = new System.Drawing.Size(132, 32);
            this.btn_showZip.TabIndex = 1;
            this.btn_showZip.Text = "button1";
            this.btn_showZip.UseVisualStyleBackColor = false;
            this.btn_showZip.Click += new System.EventHandler(this.btn_showZip_Click);
            // 
            // lbl_endPage
            // 
            this.lbl_endPage.Location = new System.Drawing.Point(0, 0);
            this.lbl_endPage.Name = "lbl_endPage";
            this.lbl_endPage.Padding = new System.Windows.Forms.Padding(3);
            this.lbl_endPage.Size = new System.Drawing.Size(342, 127);
            this.lbl_endPage.TabIndex = 2;
            this.lbl_endPage.TabStop = true;
            this.lbl_endPage.Text = "linkLabel1";
            this.lbl_endPage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_endPage_LinkClicked);
            // 
            // EndPage
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.lbl_endPage);
            this.Controls.Add(this.btn_showZip);
            this.Name = "EndPage";
            this.Size = new System.Drawing.Size(342, 235);
            this.ResumeLayout(false);
            this.PerformLayout();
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

        private void btn_showZip_Click(object sender, EventArgs e)
        {
            Controller.GetInstance().OpenExplorerAtZipfile();
        }

        private void lbl_endPage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Process.Start with the link's URL opens it with the shell's default handler. If that
            // fails, the error is logged and a localized message is shown.
            try
            {
                Process.Start(e.Link.LinkData.ToString());
            }
            catch (Exception ex)
            {
                Logger.WriteError(String.Format("Failed to open browser: {0}", ex.Message));

                MessageBox.Show(
                    this,
                    m_resManager.GetString("no_browser_found_error"),
                    m_resManager.GetString("no_browser_found_error_caption"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
    }
}
