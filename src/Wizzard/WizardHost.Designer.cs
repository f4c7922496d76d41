namespace SupportCollector.Wizzard
{
    partial class WizardHost
    {
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardHost));
            this.btn_next = new System.Windows.Forms.Button();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lbl_supportCollector = new System.Windows.Forms.Label();
            this.btn_prev = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_next
            // 
            this.btn_next.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btn_next.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.btn_next.Location = new System.Drawing.Point(230, 313);
            this.btn_next.Name = "btn_next";
            this.btn_next.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.btn_next.Size = new System.Drawing.Size(100, 32);
            this.btn_next.TabIndex = 1;
            this.btn_next.Text = "btn_next";
            this.btn_next.UseVisualStyleBackColor = false;
            this.btn_next.Click += new System.EventHandler(this.btn_next_Click);
            // 
            // contentPanel
            // 
            this.contentPanel.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.contentPanel.Location = new System.Drawing.Point(0, 71);
            this.contentPanel.Margin = new System.Windows.Forms.Padding(0);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(342, 235);
            this.contentPanel.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(0, 100, 200);
            this.panel1.BackgroundImage = global::SupportCollector.Properties.Resources.SupCol;
            this.panel1.Controls.Add(this.lbl_supportCollector);
            this.panel1.Location = new System.Drawing.Point(0, -1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(344, 89);
            this.panel1.TabIndex = 9;
            // 
            // lbl_supportCollector
            // 
            this.lbl_supportCollector.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.lbl_supportCollector.AutoSize = true;
            this.lbl_supportCollector.BackColor = System.Drawing.Color.Transparent;
            this.lbl_supportCollector.Font = new System.Drawing.Font("Segoe UI Semibold", 21.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_supportCollector.ForeColor = System.Drawing.Color.White;
            this.lbl_supportCollector.Location = new System.Drawing.Point(74, 19);
            this.lbl_supportCollector.Name = "lbl_supportCollector";
            this.lbl_supportCollector.Size = new System.Drawing.Size(233, 40);
            this.lbl_supportCollector.TabIndex = 7;
            this.lbl_supportCollector.Text = "SupportCollector";
            // 
            // btn_prev
            // 
            this.btn_prev.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btn_prev.Location = new System.Drawing.Point(12, 313);
            this.btn_prev.Name = "btn_prev";
            this.btn_prev.Size = new System.Drawing.Size(100, 32);
            this.btn_prev.TabIndex = 0;
            this.btn_prev.Text = "btn_prev";
            this.btn_prev.UseVisualStyleBackColor = false;
            this.btn_prev.Click += new System.EventHandler(this.btn_prev_Click);
            // 
            // WizardHost
            // 
            this.BackColor = System.Drawing.Color.FromArgb(0, 100, 200);
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(342, 356);
            this.Controls.Add(this.btn_next);
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.btn_prev);
            this.Controls.Add(this.panel1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "WizardHost";
            this.Text = "SupportCollector";
            this.Load += new System.EventHandler(this.WizardHost_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btn_next;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lbl_supportCollector;
        private System.Windows.Forms.Button btn_prev;
    }
}
