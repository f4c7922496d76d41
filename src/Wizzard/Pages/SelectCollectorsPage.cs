/*
 * Builds a wizard page with a heading and one check box per entry of m_collectorKeys, all checked
 * at start. The constructor creates the controls, then swaps their placeholder texts for
 * WizardLang resource strings, using each check box's Name as its key. Save passes each box's name
 * and checked state to the ActiveCollectors object given to the constructor. The page always
 * reports itself valid and idle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SupportCollector.Language;
namespace SupportCollector.Wizzard.Pages
{
    public class SelectCollectorsPage : UserControl, IWizardPage
    {
        /// <summary>
        /// The resource keys CollectionManager reads; each names one check box and its text.
        /// </summary>
        private static readonly string[] m_collectorKeys = { "chk_fenneto", "chk_blizz", "chk_itMonitoring", "chk_itBackup", "chk_itAntiMalware", "chk_msInfo", "chk_sys", "chk_net", "chk_proxy", "chk_software", "chk_sysInternal" };

        private Label lbl_selectCollectors;
        private List<CheckBox> m_checkBoxes = new List<CheckBox>();
        private ActiveCollectors m_activeCollectors;
        private SingleAssemblyComponentResourceManager m_resManager;

        public SelectCollectorsPage(ActiveCollectors activeCollectors)
        {
            m_activeCollectors = activeCollectors;
            // InitializeComponent must run before LocalizeTexts, because it creates the label and
            // fills m_checkBoxes, which LocalizeTexts then reads.
            InitializeComponent();
            LocalizeTexts();
        }

        private void LocalizeTexts()
        {
            try
            {
                m_resManager = new SingleAssemblyComponentResourceManager("SupportCollector.Language.WizardLang", System.Reflection.Assembly.GetExecutingAssembly());
                lbl_selectCollectors.Text = m_resManager.GetString("lbl_selectCollectors");
                foreach (CheckBox checkBox in m_checkBoxes)
                {
                    checkBox.Text = m_resManager.GetString(checkBox.Name);
                }
            }
            catch (Exception)
            {
                // Any exception while loading or applying the texts ends here, with an error box
                // and then a call to Application.Exit.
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

        /// <summary>
        /// Hands the state of every check box to the collectors' settings.
        /// </summary>
        public void Save()
        {
            foreach (CheckBox checkBox in m_checkBoxes)
            {
                m_activeCollectors.Add(checkBox.Name, checkBox.Checked);
            }
        }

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
        /// Check box i goes to column i % 2 and row i / 2. For example, i = 5 lands at x = 173, y =
        /// 96, and the last box, i = 10, sits at y = 195 and ends at 225, inside the 235-pixel-high
        /// page.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbl_selectCollectors = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbl_selectCollectors
            // 
            this.lbl_selectCollectors.Location = new System.Drawing.Point(3, 3);
            this.lbl_selectCollectors.Name = "lbl_selectCollectors";
            this.lbl_selectCollectors.Size = new System.Drawing.Size(336, 25);
            this.lbl_selectCollectors.TabIndex = 0;
            this.lbl_selectCollectors.Text = "lbl_selectCollectors";
            this.Controls.Add(this.lbl_selectCollectors);
            // 
            // one check box per collector, in two columns
            // 
            for (int i = 0; i < m_collectorKeys.Length; i++)
            {
                CheckBox checkBox = new System.Windows.Forms.CheckBox();
                checkBox.Checked = true;
                checkBox.Location = new System.Drawing.Point(3 + (i % 2) * 170, 30 + (i / 2) * 33);
                checkBox.Name = m_collectorKeys[i];
                checkBox.Size = new System.Drawing.Size(168, 30);
                checkBox.TabIndex = i + 1;
                checkBox.Text = m_collectorKeys[i];
                m_checkBoxes.Add(checkBox);
                this.Controls.Add(checkBox);
            }
            // 
            // SelectCollectorsPage
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Name = "SelectCollectorsPage";
            this.Size = new System.Drawing.Size(342, 235);
            this.ResumeLayout(false);
        }
    }
}
