namespace TORREBEX.WPF.UpdateManager
{
    partial class WaitWindowGUI
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitWindowGUI));
            this.hsPanelMain = new System.Windows.Forms.Panel();
            this.hsPanelContent = new System.Windows.Forms.Panel();
            this.pbWait = new System.Windows.Forms.PictureBox();
            this.lblPrompt = new System.Windows.Forms.Label();
            this.hsPicClose = new System.Windows.Forms.PictureBox();
            this.hsPanelMain.SuspendLayout();
            this.hsPanelContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbWait)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hsPicClose)).BeginInit();
            this.SuspendLayout();
            // 
            // hsPanelMain
            // 
            this.hsPanelMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.hsPanelMain.Controls.Add(this.hsPanelContent);
            resources.ApplyResources(this.hsPanelMain, "hsPanelMain");
            this.hsPanelMain.Name = "hsPanelMain";
            // 
            // hsPanelContent
            // 
            this.hsPanelContent.Controls.Add(this.hsPicClose);
            this.hsPanelContent.Controls.Add(this.pbWait);
            this.hsPanelContent.Controls.Add(this.lblPrompt);
            resources.ApplyResources(this.hsPanelContent, "hsPanelContent");
            this.hsPanelContent.Name = "hsPanelContent";
            // 
            // pbWait
            // 
            resources.ApplyResources(this.pbWait, "pbWait");
            this.pbWait.BackColor = System.Drawing.Color.Transparent;
            this.pbWait.Name = "pbWait";
            this.pbWait.TabStop = false;
            // 
            // lblPrompt
            // 
            this.lblPrompt.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblPrompt, "lblPrompt");
            this.lblPrompt.ForeColor = System.Drawing.Color.Black;
            this.lblPrompt.Name = "lblPrompt";
            // 
            // hsPicClose
            // 
            resources.ApplyResources(this.hsPicClose, "hsPicClose");
            this.hsPicClose.BackColor = System.Drawing.Color.Transparent;
            this.hsPicClose.Name = "hsPicClose";
            this.hsPicClose.TabStop = false;
            this.hsPicClose.Click += new System.EventHandler(this.hsPicClose_Click);
            this.hsPicClose.MouseEnter += new System.EventHandler(this.hsPicClose_MouseEnter);
            this.hsPicClose.MouseLeave += new System.EventHandler(this.hsPicClose_MouseLeave);
            // 
            // WaitWindowGUI
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ControlBox = false;
            this.Controls.Add(this.hsPanelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitWindowGUI";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.WaitWindowGUI_FormClosed);
            this.Load += new System.EventHandler(this.WaitWindowGUI_Load);
            this.hsPanelMain.ResumeLayout(false);
            this.hsPanelContent.ResumeLayout(false);
            this.hsPanelContent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbWait)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hsPicClose)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel hsPanelMain;
        private System.Windows.Forms.Panel hsPanelContent;
        internal System.Windows.Forms.PictureBox pbWait;
        internal System.Windows.Forms.Label lblPrompt;
        private System.Windows.Forms.PictureBox hsPicClose;
    }
}
