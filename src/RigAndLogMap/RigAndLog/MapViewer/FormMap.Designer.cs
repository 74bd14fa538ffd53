namespace RigAndLog.MapViewer
{
	partial class FormMap
	{
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelError = new System.Windows.Forms.Label();
			this.chromiumWebBrowser1 = new CefSharp.WinForms.ChromiumWebBrowser();
			this.panelRefresh = new System.Windows.Forms.Panel();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.labelMaps = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelError
			// 
			this.labelError.BackColor = System.Drawing.Color.FromArgb(64, 0, 0);
			this.labelError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.labelError.Font = new System.Drawing.Font("Arial Unicode MS", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.labelError.ForeColor = System.Drawing.Color.FromArgb(255, 192, 192);
			this.labelError.Location = new System.Drawing.Point(24, 66);
			this.labelError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.labelError.Name = "labelError";
			this.labelError.Size = new System.Drawing.Size(336, 89);
			this.labelError.TabIndex = 308;
			this.labelError.Text = "Error while loading page";
			this.labelError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.labelError.Visible = false;
			this.labelError.Click += new System.EventHandler(this.labelError_Click);
			// 
			// chromiumWebBrowser1
			// 
			this.chromiumWebBrowser1.ActivateBrowserOnCreation = false;
			this.chromiumWebBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chromiumWebBrowser1.Location = new System.Drawing.Point(0, 0);
			this.chromiumWebBrowser1.Name = "chromiumWebBrowser1";
			this.chromiumWebBrowser1.Size = new System.Drawing.Size(382, 303);
			this.chromiumWebBrowser1.TabIndex = 310;
			this.chromiumWebBrowser1.Visible = false;
			this.chromiumWebBrowser1.LoadError += new System.EventHandler<CefSharp.LoadErrorEventArgs>(this.chromiumWebBrowser1_LoadError);
			this.chromiumWebBrowser1.FrameLoadEnd += new System.EventHandler<CefSharp.FrameLoadEndEventArgs>(this.chromiumWebBrowser1_FrameLoadEnd);
			// 
			// panelRefresh
			// 
			this.panelRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.panelRefresh.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.panelRefresh.BackgroundImage = global::RigAndLogMap.Properties.Resources.refresh;
			this.panelRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.panelRefresh.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelRefresh.Location = new System.Drawing.Point(346, 1);
			this.panelRefresh.Name = "panelRefresh";
			this.panelRefresh.Size = new System.Drawing.Size(35, 35);
			this.panelRefresh.TabIndex = 311;
			this.panelRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
			this.panelRefresh.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelRefresh_MouseDown);
			this.panelRefresh.MouseEnter += new System.EventHandler(this.panelRefresh_MouseEnter);
			this.panelRefresh.MouseLeave += new System.EventHandler(this.panelRefresh_MouseLeave);
			this.panelRefresh.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelRefresh_MouseUp);
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// labelMaps
			// 
			this.labelMaps.BackColor = System.Drawing.Color.FromArgb(0, 32, 0);
			this.labelMaps.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.labelMaps.Font = new System.Drawing.Font("Arial Unicode MS", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.labelMaps.ForeColor = System.Drawing.Color.Lime;
			this.labelMaps.Location = new System.Drawing.Point(24, 109);
			this.labelMaps.Name = "labelMaps";
			this.labelMaps.Size = new System.Drawing.Size(336, 98);
			this.labelMaps.TabIndex = 312;
			this.labelMaps.Text = "Running maps ...";
			this.labelMaps.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FormMap
			// 
			this.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
			this.ClientSize = new System.Drawing.Size(382, 303);
			this.Controls.Add(this.labelMaps);
			this.Controls.Add(this.panelRefresh);
			this.Controls.Add(this.labelError);
			this.Controls.Add(this.chromiumWebBrowser1);
			this.KeyPreview = true;
			this.Name = "FormMap";
			this.Text = "RigAndLog Map";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMap_FormClosing);
			this.Load += new System.EventHandler(this.FormMap_Load);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormMap_KeyUp);
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.Label labelError;
		private CefSharp.WinForms.ChromiumWebBrowser chromiumWebBrowser1;
		private System.Windows.Forms.Panel panelRefresh;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label labelMaps;
	}
}
