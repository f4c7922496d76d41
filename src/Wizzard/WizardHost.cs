/*
 * A dialog that shows one wizard page at a time inside contentPanel and drives navigation through
 * a WizardPageCollection. The collection's WizardPageLocationChanged event is routed to
 * LoadNextPage, which swaps the displayed content, saves the previous page, loads the new one and
 * refreshes the buttons. Next validates the current page first and, when no page follows,
 * completes the wizard instead of moving. Closing the form cancels the current page and deletes
 * the shared temp folder through the Controller singleton.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SupportCollector;
using SupportCollector.Language;
using System.Reflection;

namespace SupportCollector.Wizzard
{
    public partial class WizardHost : Form
    {
        private SingleAssemblyComponentResourceManager m_resManager;

        public delegate void WizardCompletedEventHandler();
        public WizardPageCollection WizardPages { get; set; }
        /// <summary>
        /// The setter enables or disables both buttons together. UpdateNavigation later sets
        /// Enabled from page state and can override it.
        /// </summary>
        public bool NavigationEnabled
        {
            get
            {
                return m_navigationEnabled;
            }
            set
            {
                this.btn_next.Enabled = value;
                this.btn_prev.Enabled = value;
                m_navigationEnabled = value;
            }
        }
        public event WizardCompletedEventHandler WizardCompleted;
        private bool m_navigationEnabled = true;
        private const string VALIDATION_MESSAGE = "Error!";

        public WizardHost()
        {
            InitializeComponent();
            LocalizeTexts();

            WizardPages = new WizardPageCollection();
            // Routes the collection's page-location changes to LoadNextPage, always asking it to
            // save the previous page.
            WizardPages.WizardPageLocationChanged += new WizardPageCollection.WizardPageLocationChangedEventHandler(WizardPages_WizardPageLocationChanged);
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            // Runs on every close, including the close caused by finishing, so the temp folder is
            // removed each time. The zip is stored elsewhere and is kept.
            if (WizardPages.CurrentPage != null)
            {
                WizardPages.CurrentPage.Cancel();
            }
            Controller.GetInstance().deleteTempFiles();
        }

        void WizardPages_WizardPageLocationChanged(WizardPageLocationChangedEventArgs e)
        {
            this.LoadNextPage(e.PageIndex, e.PreviousPageIndex, true);
        }

        private void LocalizeTexts()
        {
            try
            {
                m_resManager = new SingleAssemblyComponentResourceManager("SupportCollector.Language.WizardLang", Assembly.GetExecutingAssembly());

                this.btn_next.Text = m_resManager.GetString("btn_next");
                this.btn_prev.Text = m_resManager.GetString("btn_prev");
            }
            catch (Exception)
            {
                Logger.WriteError("Error loading language resources");
                System.Windows.Forms.MessageBox.Show("Error loading language resources", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        private void NotifyWizardCompleted()
        {
            // With no subscriber nothing happens: the last page is not saved and the dialog stays
            // open.
            if (WizardCompleted != null)
            {
                OnWizardCompleted();
                WizardCompleted();
            }
        }

        private void OnWizardCompleted()
        {
            // The last page saves before the collection is reset. Setting DialogResult on a modal
            // form then closes it.
            this.WizardPages.LastPage.Save();
            this.WizardPages.Reset();
            this.DialogResult = DialogResult.OK;
        }

        public void UpdateNavigation()
        {
            this.btn_next.Visible = true;
            bool canMoveNext = this.WizardPages.CanMoveNext;
            bool canMovePrev = this.WizardPages.CanMovePrevious;

            // Previous is both hidden and disabled when the collection reports no earlier page.
            // Next becomes the localized finish button when no page follows.
            this.btn_prev.Enabled = canMovePrev;
            this.btn_prev.Visible = canMovePrev;


            if (canMoveNext)
            {
                this.btn_next.Text = m_resManager.GetString("btn_next");
                this.btn_next.Enabled = true;
            }
            else
            {
                this.btn_next.Text = m_resManager.GetString("btn_finish");
                // Fix for the finish button not being visible at the summery page
                this.btn_next.Visible = true;
            }
            // Runs last, so the current page's PageValid decides whether Next is enabled in both
            // branches, overriding the true set above and NavigationEnabled. CurrentPage must not
            // be null here.
            this.btn_next.Enabled = this.WizardPages.CurrentPage.PageValid;
        }

        //execute any prvalidation for the current page before moving on

        private bool CheckPageIsValid()
        {
            //returns true if the page passed the pre validation tests
            if (!this.WizardPages.CurrentPage.PageValid)
            {
                // The message is the fixed prefix, a blank line, then the page's
                // ValidationMessage. Returning false keeps the user on the current page.
                MessageBox.Show(VALIDATION_MESSAGE + Environment.NewLine + Environment.NewLine + WizardPages.CurrentPage.ValidationMessage, "Details Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        public void LoadWizard()
        {
            WizardPages.MovePageFirst();
            return;
        }

        public void LoadNextPage(int pageIndex, int previousPageIndex, bool savePreviousPage)
        {
            //this event triggers when the user tries to navigate

            //null index = user hit finish
            if (pageIndex != -1)
            {
                //clear the display
                this.contentPanel.Controls.Clear();
                // The new content is shown first, then the previous page's Save runs before the
                // new page's Load. An index of -1 skips that page's part of the sequence.
                this.contentPanel.Controls.Add(this.WizardPages[pageIndex].Content);

                //tell the previous page to save its data
                if (savePreviousPage && previousPageIndex != -1)
                {
                    this.WizardPages[previousPageIndex].Save();

                }

                //tell the new page to load its data
                WizardPages[pageIndex].Load();
                UpdateNavigation();
            }
        }

        //user navigated to next page using the back button
        private void btn_prev_Click(object sender, EventArgs e)
        {
            //start the event that will call LoadNextPage
            WizardPages.MovePagePrevious();
        }

        //user navigated to next page using the next button
        private void btn_next_Click(object sender, EventArgs e)
        {
            if (this.CheckPageIsValid() == false)
                return;

            //start the event that will call LoadNextPage
            if (WizardPages.CanMoveNext == true)
                WizardPages.MovePageNext();
            else
            {
                // When no page follows, Next completes the wizard instead of moving.
                NotifyWizardCompleted();
            }
        }

        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        private void WizardHost_Load(object sender, EventArgs e)
        {
        }

    }
}
