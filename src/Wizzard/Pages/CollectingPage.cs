/*
 * Runs data collection in the background from a wizard page and shows its progress as lines in a
 * list box. The Start button locks the host's navigation and starts a BackgroundWorker. Its DoWork
 * runs collecting and zipping on a separate thread and polls for cancellation while that thread is
 * alive. Lines reach the list either as resource keys through ProgressChanged, or as ready text
 * through the static addListbox1. When the worker completes, the page records OK or cancelled,
 * restores its buttons and re-enables navigation. PageValid lets the host move on only after a run
 * that was not cancelled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SupportCollector.Language;

namespace SupportCollector.Wizzard.Pages
{
    internal class CollectingPage : UserControl, IWizardPage
    {
        /// <summary>
        /// Static so that the static addListbox1 can reach the one list from code that holds no
        /// page instance; every CollectingPage shares it.
        /// </summary>
        public static ListBox listBox1 = new ListBox();

        private Button btn_start;
        private Button btn_stop;
        private BackgroundWorker m_bgWorker;
        /// <summary>
        /// Starts as NOK in the constructor and is set only by finished_CollectingCallBack, to OK
        /// or CANCELD; PageValid is true only for OK.
        /// </summary>
        private pageState m_state;
        private ProgressBar progressBar1;

        private SingleAssemblyComponentResourceManager m_resManager;

        /// <summary>
        /// Constructor
        /// </summary>
        public CollectingPage(String additionalTvVersionName, ActiveCollectors activeCollectors)
        {
            this.additionalTvVersionName = additionalTvVersionName;
            this.activeCollectors = activeCollectors;

            InitializeComponent();
            LocalizeTexts();
            m_state = pageState.NOK;

            m_bgWorker = new BackgroundWorker();
            m_bgWorker.WorkerReportsProgress = true;
            m_bgWorker.WorkerSupportsCancellation = true;
            m_bgWorker.DoWork += new DoWorkEventHandler(backgroundworker_doWork);
            m_bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(finished_CollectingCallBack);
            m_bgWorker.ProgressChanged += new ProgressChangedEventHandler(progress_ChangedCallBack);

            // Variable owner-draw makes the list raise MeasureItem for each item, so long lines
            // can wrap over several rows instead of being clipped.
            listBox1.DrawMode = DrawMode.OwnerDrawVariable;
            listBox1.MeasureItem += new MeasureItemEventHandler(lst_MeasureItem);
            listBox1.DrawItem += new DrawItemEventHandler(lst_DrawItem);
        }

        /// <summary>
        /// On any failure it logs, shows a fixed English message and asks the application to exit;
        /// the button texts then keep the designer's placeholder names.
        /// </summary>
        private void LocalizeTexts()
        {
            try{
                this.m_resManager = new SingleAssemblyComponentResourceManager("SupportCollector.Language.WizardLang", System.Reflection.Assembly.GetExecutingAssembly());
                this.btn_start.Text = this.m_resManager.GetString("btn_start");
                this.btn_stop.Text = this.m_resManager.GetString("btn_stop");
            } catch (Exception){
                Logger.WriteError("Error loading language resources");
                MessageBox.Show("Error loading language resources", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Sizes each item to the height its text needs when wrapped at the list's inner width,
        /// which is the list width minus the vertical scrollbar and 2 pixels. ScrollAlwaysVisible
        /// reserves that scrollbar space. For example, with a 17 px scrollbar the text wraps at 336
        /// - 19 = 317 px.
        /// </summary>
        private void lst_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
        {
            e.ItemHeight = (int)e.Graphics.MeasureString(listBox1.Items[e.Index].ToString(), listBox1.Font, listBox1.Width - (System.Windows.Forms.SystemInformation.VerticalScrollBarWidth + 2)).Height;
        }

        private void lst_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            // The list can raise DrawItem with index -1, for example when it has no items, and
            // there is no text to draw then.
            if (e.Index < 0)
            {
                return;
            }
            e.DrawBackground();
            e.DrawFocusRectangle();
            using (SolidBrush brush = new SolidBrush(e.ForeColor))
            {
                // Drawing into e.Bounds as a rectangle wraps the text the same way MeasureString
                // measured it, so it fits the height set in lst_MeasureItem.
                e.Graphics.DrawString(listBox1.Items[e.Index].ToString(), e.Font, brush, e.Bounds);
            }
        }

        #region IWizardPage Members

        public UserControl Content
        {
            get { return this; }
        }

        public void Load() { }

        public void Save() { }

        /// <summary>
        /// Requests cancellation, then blocks until the worker has stopped. DoEvents keeps the UI
        /// thread processing messages while it waits, so the completion callback, which runs on
        /// this thread, can still execute.
        /// </summary>
        public void Cancel()
        {
            m_bgWorker.CancelAsync();

            while (m_bgWorker.IsBusy)
            {
                System.Threading.Thread.SpinWait(1);
                System.Windows.Forms.Application.DoEvents();
            }
        }

        public bool isBusy
        {
            get { return m_bgWorker.IsBusy; }
        }

        public bool PageValid
        {
            get { return m_state == pageState.OK; }
        }

        public string ValidationMessage
        {
            get { return "Data no collected yet!"; }
        }

        #endregion

        private void InitializeComponent()
        {
            this.btn_start = new System.Windows.Forms.Button();
            this.btn_stop = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // btn_start
            // 
            this.btn_start.Cursor = System.Windows.Forms.Cursors.Default;
            this.btn_start.Location = new System.Drawing.Point(3, 3);
            this.btn_start.Name = "btn_start";
            this.btn_start.Size = new System.Drawing.Size(136, 37);
            this.btn_start.TabIndex = 0;
            this.btn_start.Text = "btn_start";
            this.btn_start.UseVisualStyleBackColor = true;
            this.btn_start.Click += new System.EventHandler(this.btn_start_Click);
            // 
            // btn_stop
            // 
            this.btn_stop.Cursor = System.Windows.Forms.Cursors.Default;
            this.btn_stop.Location = new System.Drawing.Point(203, 3);
            this.btn_stop.Name = "btn_stop";
            this.btn_stop.Size = new System.Drawing.Size(136, 37);
            this.btn_stop.TabIndex = 1;
            this.btn_stop.Text = "btn_stop";
            this.btn_stop.UseVisualStyleBackColor = true;
            this.btn_stop.Visible = false;
            this.btn_stop.Click += new System.EventHandler(this.btn_stop_Click);
            // 
            // listBox1
            // 
            listBox1.FormattingEnabled = true;
            listBox1.Location = new System.Drawing.Point(3, 44);
            listBox1.Name = "listBox1";
            listBox1.ScrollAlwaysVisible = true;
            listBox1.Size = new System.Drawing.Size(336, 160);
            listBox1.TabIndex = 15;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(3, 208);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(336, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 16;
            this.progressBar1.Visible = false;
            // 
            // CollectingPage
            // 
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(listBox1);
            this.Controls.Add(this.btn_stop);
            this.Controls.Add(this.btn_start);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "CollectingPage";
            this.Size = new System.Drawing.Size(342, 235);
            this.ResumeLayout(false);

        }

        private delegate void addListbox1Delegate(String text);
        private String additionalTvVersionName;
        private ActiveCollectors activeCollectors;

        private void btn_start_Click(object sender, EventArgs e)
        {
            // The Stop button becomes usable only while a run is active. It is hidden again in
            // finished_CollectingCallBack.
            btn_start.Enabled = false;
            btn_stop.Visible = true;
            btn_stop.Enabled = true;
            progressBar1.Visible = true;
            listBox1.Items.Clear();
            // The page must be hosted in a WizardHost, or this cast fails. Navigation is refreshed
            // and then switched off for the whole run.
            WizardHost host = (WizardHost)this.ParentForm;
            host.UpdateNavigation();
            host.NavigationEnabled = false;
            m_bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker's thread. Collecting and zipping run on their own thread so that this
        /// loop can keep watching CancellationPending. When cancellation is requested, it aborts
        /// and joins that thread, marks the result cancelled, and ends the listed external tools by
        /// process name. The loop ends once the thread is no longer alive.
        /// </summary>
        private void backgroundworker_doWork(Object o, DoWorkEventArgs e)
        {
            BackgroundWorker bgw = o as BackgroundWorker;
            Thread CollectingThread = new Thread(() =>
            {
                // The worker itself is passed along as the sender. Any ProgressChanged raised on
                // it is handled by progress_ChangedCallBack.
                Controller.GetInstance().DoCollect(
            	    o,
            	    this.additionalTvVersionName,
            	    this.activeCollectors
            	);
                Controller.GetInstance().CreateZip("");
            });
            CollectingThread.Start();

            while (CollectingThread.IsAlive)
            {
                if (bgw.CancellationPending)
                {
                    try
                    {
                        CollectingThread.Abort();
                        // make sure, that the zipping thread has stopped before continuing
                        CollectingThread.Join();
                        e.Cancel = true;
                        // Since abort handling is only avaliable for .NET Code, kill all child processes manually:
                        String[] processNames = {
                            "msinfo32",
                            "ipconfig",
                            "tracert",
                            "route",
                            "nslookup",
                            "autoruns",
                            "wmic"
                        };
                        foreach(String processName in processNames) {
                            // Matching is by name alone, so every running process with one of
                            // these names is ended, whoever started it.
                            foreach(Process proc in Process.GetProcessesByName(processName))
                            {
                                try
                                {
                                    proc.Kill();
                                }
                                catch (Exception)
                                {
                                    // already exited; the other processes are still ended
                                }
                            }
                        }
                    } catch (Exception) {
                        // does not matter, if an exception occurs
                        // it means the the thread was finish before it could be aborted
                    }
                }
                // A short spin between polls of the cancellation flag and the thread state.
                System.Threading.Thread.SpinWait(1);
            }
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread it calls itself again through Invoke,
        /// which waits until the text has been added on the UI thread.
        /// </summary>
        public static void addListbox1(String text)
        {
            if (CollectingPage.listBox1.InvokeRequired)
            {
                CollectingPage.listBox1.Invoke(new addListbox1Delegate(CollectingPage.addListbox1), new object[] { text });
            }
            else
            {
                CollectingPage.listBox1.Items.Add(text);
                // Selecting the new last item scrolls it into view. Resetting the selection to -1
                // afterwards leaves nothing highlighted.
                CollectingPage.listBox1.SelectedIndex = CollectingPage.listBox1.Items.Count - 1;
                CollectingPage.listBox1.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Runs on the UI thread when the worker ends. A cancelled run leaves PageValid false; any
        /// other ending sets OK. Navigation is enabled before UpdateNavigation, so the host
        /// recalculates with the page's new state.
        /// </summary>
        private void finished_CollectingCallBack(Object o, RunWorkerCompletedEventArgs e)
        {
            lock (CollectingPage.listBox1)
            {
                if (e.Cancelled)
                {
                    m_state = pageState.CANCELD;
                    CollectingPage.listBox1.Items.Add(m_resManager.GetString("list_cancled"));
                    CollectingPage.listBox1.SelectedIndex = CollectingPage.listBox1.Items.Count - 1;
                }
                else
                {
                    CollectingPage.listBox1.Items.Add(m_resManager.GetString("list_finished"));
                    CollectingPage.listBox1.SelectedIndex = CollectingPage.listBox1.Items.Count - 1;
                    m_state = pageState.OK;
                }
                btn_stop.Enabled = false;
                btn_stop.Visible = false;
                btn_start.Enabled = true;
                progressBar1.Visible = false;
                WizardHost host = (WizardHost)this.ParentForm;
                host.NavigationEnabled = true;
                host.UpdateNavigation();
            }
        }

        private void progress_ChangedCallBack(Object o, ProgressChangedEventArgs e)
        {
            lock (CollectingPage.listBox1)
            {
                // UserState is treated as a resource key, and its localized text is the line that
                // gets added.
                String tmpKey = e.UserState.ToString();
                String tmpValue = m_resManager.GetString(tmpKey);
                CollectingPage.listBox1.Items.Add(tmpValue);
                CollectingPage.listBox1.SelectedIndex = CollectingPage.listBox1.Items.Count - 1;
                CollectingPage.listBox1.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Disabled at once so the request cannot be repeated. CancelAsync only sets the flag that
        /// backgroundworker_doWork polls.
        /// </summary>
        private void btn_stop_Click(object sender, EventArgs e)
        {
            btn_stop.Enabled = false;
            m_bgWorker.CancelAsync();
        }
    }
}
