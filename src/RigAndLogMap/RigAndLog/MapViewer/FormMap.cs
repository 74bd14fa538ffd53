/*
 * Hosts a Chromium browser in a form that shows a page named in a data file and takes commands
 * sent to its window. The constructor detects Wine and initializes CEF once, picking command-line
 * switches by that flag. After Load, timer1 walks a startup sequence: read url.map, load that
 * address or a built-in error page, show the browser, then install the F5 key handler. WndProc
 * only acts on WM_COPYDATA and the private close and move messages once the browser is shown.
 * Resize, move and show queue a WM_SIZE to the browser so it repaints, and closing shuts CEF down
 * and deletes the data files.
 */
using CefSharp.WinForms;
using CefSharp;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Policy;
using RigAndLogMap.Properties;
using System.IO;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Reflection;
using RigAndLogMap;
using LANG;
using System.Text;

namespace RigAndLog.MapViewer
{
	public partial class FormMap : Form
	{
		/// <summary>
		/// Path of js.map. It stays empty until startup step 0 sets it, and FrameLoadEnd reads the
		/// file on every load.
		/// </summary>
		string javascriptFile = "";
		string initialUrl = "";
		string dataFolder = "";
		string dataFolderB = "";
		/// <summary>
		/// Set by startup step 2. Until then WndProc hands every message straight to the base
		/// class, so commands sent earlier are dropped.
		/// </summary>
		bool isInitialized = false;
		const int WM_COPYDATA = 0x004A; 
		/// <summary>
		/// Private message numbers above WM_APP that other windows send to this form's handle.
		/// </summary>
		const int WM_APP = 0x8000;
		const int WM_UPDATEURL = WM_APP + 1;
		const int WM_INJECTJS = WM_APP + 2;
		const int WM_CLOSEAPP = WM_APP + 3;
		const int WM_DELTA_MOVE = WM_APP + 4;

		/// <summary>
		/// Values of COPYDATASTRUCT.dwData: 1 loads the text as a URL, 2 runs it as script.
		/// </summary>
		const int CD_UPDATEURL = 1;
		const int CD_INJECTJS = 2;

		const int SWP_NOSIZE = 0x0001;
		const int SWP_NOZORDER = 0x0004;
		const int SWP_NOACTIVATE = 0x0010;
		const int SWP_FRAMECHANGED = 0x0020;

		/// <summary>
		/// WM_DELTA_MOVE offsets add up here until ProcessPendingMove applies them in one move.
		/// </summary>
		bool movePending;
		int moveDX, moveDY;
		/// <summary>
		/// Becomes true when the browser control gets its window handle. Every forced repaint
		/// checks it first.
		/// </summary>
		bool cefReady = false;

		int miniWidth = 350;
		int miniHeight = 300;

		/// <summary>
		/// Matches the Win32 COPYDATASTRUCT that WM_COPYDATA passes through LParam.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool SetWindowPos(
			IntPtr hWnd,
			IntPtr hWndInsertAfter,
			int X,
			int Y,
			int cx,
			int cy,
			uint uFlags);

		[DllImport("user32.dll")]
		static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		const int WM_SIZE = 0x0005;

		public FormMap()
		{
		
			
			Application.ThreadException += Program.Application_ThreadException;
		
			isWine = false;
			try
			{
				// Any exception during detection leaves isWine false.
				if (Environment.OSVersion.Platform == PlatformID.Unix) isWine = true;
				isWine |= WineHelper.CheckIfRunningUnderWine();
			}
			catch { ;}

			// isWine must be known before InitializeCEF, which chooses Wine-only switches from it.
			InitializeComponent();
			InitializeCEF();

			// set language
			try
			{
				Lang.setLanguage(this, components);
			}
			catch (Exception e)
			{
				Log.AddException(e);
			}

			// Program sets TopMostMode from the /TOPMOST argument before it creates this form.
			if (TopMostMode)
			{
				this.TopMost = true;
				PROCKI.SetWindowTop(this);
			}

			if (!isWine)
			{ 
					this.SetStyle(
					  ControlStyles.UserPaint |
					  ControlStyles.AllPaintingInWmPaint |
					  ControlStyles.DoubleBuffer,
					  true);

					this.UpdateStyles();
			}

			// BeginInvoke puts the first repaint after handle creation has finished, rather than
			// inside the handler.
			chromiumWebBrowser1.HandleCreated += (s, e) =>
			{
				cefReady = true;

				// wymuszenie pierwszego paintu po utworzeniu HWND
				this.BeginInvoke((Action)(() =>
				{
					ForceCefRepaintSafe();
				}));
			};
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// With WS_EX_COMPOSITED, Windows paints the form and all its child windows bottom
				// to top with double buffering.
				cp.ExStyle |= 0x02000000; // WS_EX_COMPOSITED
				return cp;
			}
		}

		/// <summary>
		/// Logs each CEF command-line switch, then adds it. The Wine switches pass an empty value.
		/// </summary>
		void setSettings(CefSharp.WinForms.CefSettings settings, string key, string value)
		{
			Log.Add("Add cef settings. \t" + key + "=" + value);
			settings.CefCommandLineArgs.Add(key, value);
		}

		private void InitializeCEF()
		{

			if (isWine)
				Log.Add("Cef Init under Wine ...");
			else
				Log.Add("Cef Init under Windows ...");


			// CEF can be initialized only once per process, so a second call skips all settings
			// below.
			if (Cef.IsInitialized)
			{
				Log.Add("Was initialized skip ...");
				return;
			}


			var settings = new CefSharp.WinForms.CefSettings();

			
			string subprocess = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CefSharp.BrowserSubprocess.exe");
			if(File.Exists(subprocess))
				settings.BrowserSubprocessPath = subprocess;
			Log.Add("Subproces found at:"+ subprocess); 
					  

			// Cache folder next to the executable, created if missing, used as both the root cache
			// and the cache path.
			string cache = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache");
			if (!Directory.Exists(cache))
				Directory.CreateDirectory(cache);
			settings.RootCachePath = cache;
			settings.CachePath = cache;
			Log.Add("Cache dir found at:" + cache);

			settings.WindowlessRenderingEnabled = false;
			setSettings(settings, "disable-features", "DirectComposition,UseOzonePlatform");


			// CEF runs its own message loop thread, so Application.Run's loop serves only
			// WinForms.
			settings.MultiThreadedMessageLoop = true;

			
			
			// Only Wine gets these switches. On Windows, CEF keeps only the disable-features
			// switch.
			if (isWine)
			{
				// KLUCZOWE: Wyłączenie odrysowywania przez akcelerację GPU (które zostawia czarne ramki w Wine)
				setSettings(settings, "disable-gpu", "");
				setSettings(settings, "disable-gpu-compositing", "");

				// Wyłączenie sandboxa i prosty magazyn haseł (ułatwia działanie w Wine)
				setSettings(settings, "no-sandbox", "");
				setSettings(settings, "password-store", "basic");
				Log.Add("End WINE environment - applying compatibility settings.");
			}
			else
			{
				Log.Add("Nothing to do - End Windows Config");
			}

			Cef.Initialize(settings);
		}


		private void InitializeBrowser()
		{
			// If the folder can't be created, the error is only logged and startup goes on.
			dataFolder =  PROCKI.exePathB + "DATA";
			try
			{
				if (!System.IO.Directory.Exists(dataFolder)) System.IO.Directory.CreateDirectory(dataFolder);
			}
			catch (Exception e) {
				Log.AddException(e);	
			}
			dataFolderB = PROCKI.addFolderSeparator(dataFolder);

			// Only the first line of url.map counts, and CRs are stripped first. For example,
			// "A\r\nB" gives "A", while a file whose first line is blank gives "".
			string url = dataFolderB + "url.map";
			javascriptFile = dataFolderB + "js.map";
			initialUrl = "";
			if (File.Exists(url))
			{
				try
				{
					var lines = PROCKI.Split(File.ReadAllText(url).Replace("\r", ""), "\n");
					initialUrl = lines.Length > 0 && !string.IsNullOrWhiteSpace(lines[0]) ? lines[0] : "";
				}
				catch (Exception e) {
					Log.AddException(e);
					initialUrl="";
				}
			}
		}

		/// <summary>
		/// Passes the current Left and Top with no-size, no-z-order, no-activate and frame-changed
		/// flags. The window stays in place but recomputes its frame.
		/// </summary>
		void SyncWineHitTest()
		{
			// Wymusza ponowne przeliczenie pozycji okna
			SetWindowPos(Handle, IntPtr.Zero, Left, Top, 0, 0,
				SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED);
		}
		private bool isWine = false;


		public static bool TopMostMode
		{ get; internal set; }

		protected override void WndProc(ref Message m)
		{
			if (!isInitialized)
			{
				base.WndProc(ref m);
				return;
			}

			if (m.Msg == WM_COPYDATA)
			{
				// Windows keeps the sender's data valid only while the message is being handled,
				// so the bytes are copied before decoding them as UTF-8. Zero length, a null
				// pointer or an unknown dwData does nothing. The message never reaches
				// base.WndProc.
				var cds = (COPYDATASTRUCT)Marshal.PtrToStructure(
					m.LParam,
					typeof(COPYDATASTRUCT));

				if (cds.cbData > 0 && cds.lpData != IntPtr.Zero)
				{
					byte[] buffer = new byte[cds.cbData];
					Marshal.Copy(cds.lpData, buffer, 0, cds.cbData);
					string text = System.Text.Encoding.UTF8.GetString(buffer);

					switch ((int)cds.dwData)
					{
						case CD_UPDATEURL:
							chromiumWebBrowser1.Load(text);
							break;

						case CD_INJECTJS:
							chromiumWebBrowser1.ExecuteScriptAsync(text);
							break;
					}
				}
				return;
			}

			switch (m.Msg)
			{
				case WM_CLOSEAPP:
					Close();
					break;

				case WM_DELTA_MOVE:
					// Low 16 bits are dx and high 16 bits are dy, each a signed short. For
					// example, 0xFFFE0005 gives dx = 5, dy = -2. Several messages can queue before
					// one runs: the first ProcessPendingMove applies their sum, and the later
					// calls find movePending false and return.
					int packed = m.LParam.ToInt32();
					moveDX += unchecked((short)(packed & 0xFFFF));
					moveDY += unchecked((short)((packed >> 16) & 0xFFFF));
					movePending = true;
					BeginInvoke(new Action(ProcessPendingMove));
					break;
			}

			base.WndProc(ref m);

			// Zabezpieczenie na WM_MOVE / WM_SIZE
			if (m.Msg == 0x3 || m.Msg == WM_SIZE)
			{
				BeginInvoke((MethodInvoker)(() =>
				{
					ForceCefRepaintSafe();
				}));
			}
		}
		/// <summary>
		/// Runs on the UI thread through BeginInvoke. It applies the summed offsets, zeroes them,
		/// and under Wine also repaints and refreshes the frame.
		/// </summary>
		private void ProcessPendingMove()
		{
			if (!movePending) return;

			movePending = false;

			// faktyczne przesunięcie okna WinForms
			this.Left += moveDX;
			this.Top += moveDY;
			moveDX = moveDY = 0;

			if (isWine)
			{
				REPAINT();
				SyncWineHitTest();
				ForceCefRepaintSafe();
			}

		}
		/// <summary>
		/// Does nothing until CEF and both window handles exist, or while minimized. A WM_SIZE with
		/// zero parameters makes the browser child redo its layout and repaint.
		/// </summary>
		private void ForceCefRepaintSafe()
		{
			if (!cefReady) return;
			if (!IsHandleCreated) return;
			if (WindowState == FormWindowState.Minimized) return;
			if (chromiumWebBrowser1 == null) return;
			if (!chromiumWebBrowser1.IsHandleCreated) return;

			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)ForceCefRepaintSafe);
				return;
			}

			SendMessage(chromiumWebBrowser1.Handle, WM_SIZE, IntPtr.Zero, IntPtr.Zero);
		}

		/// <summary>
		/// Queued with BeginInvoke so the repaint runs after the resize has finished.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			if (cefReady)
			{
				BeginInvoke((MethodInvoker)(() =>
				{
					ForceCefRepaintSafe();
				}));
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// If the browser handle doesn't exist yet, a 100 ms timer polls cefReady and stops
			// once the deferred repaint is queued.
			if (!cefReady)
			{
				var t = new Timer { Interval = 100 };
				t.Tick += (ts, te) =>
				{
					if (cefReady)
					{
						t.Stop();
						this.BeginInvoke((Action)(() =>
						{
							ForceCefRepaintSafe();
						}));
					}
				};
				t.Start();
				return;
			}
		
			BeginInvoke((Action)(() =>
			{
				ForceCefRepaintSafe();
			}));
		}

		/// <summary>
		/// Refresh paints the form at once. The browser control is only invalidated.
		/// </summary>
		void REPAINT()
		{
			this.Invalidate();
			this.Refresh();

			chromiumWebBrowser1?.Invalidate();
		}

		/// <summary>
		/// Reload errors are swallowed. Under Wine, a window at or below its minimum grows by one
		/// pixel, for example Width 350 becomes 351, so it resizes and redraws.
		/// </summary>
		private void buttonRefresh_Click(object sender, EventArgs e)
		{
			try 
			{ 
				chromiumWebBrowser1.Reload();
			}
			catch{;}

			if (!WineHelper.runInWine) return;

			if (this.Width <= miniWidth) this.Width = miniWidth + 1;
			if (this.Height <= miniHeight) this.Height = miniHeight + 1;
			this.Invalidate();

		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
		}

		/// <summary>
		/// Restores the saved form size, centers the "Running maps" label and starts timer1. timer1
		/// has no interval set, so it keeps the WinForms default of 100 ms and drives startup.
		/// </summary>
		private void FormMap_Load(object sender, EventArgs e)
		{

			PROCKI.loadFormSizeAndLog(this, Log.Event.Application_start, "", null);

			this.MinimumSize = new Size(miniWidth, miniHeight);

			labelMaps.Left = (this.ClientSize.Width - labelMaps.Width) / 2;
			labelMaps.Top = (this.ClientSize.Height - labelMaps.Height) / 2;

			timer1.Start();
		}

		private void FormMap_FormClosing(object sender, FormClosingEventArgs e)
		{
			PROCKI.saveFormSizeAndLog(this, Log.Event.Application_stop);

			// The browser is disposed before Cef.Shutdown, as CefSharp requires. Then both data
			// files are deleted, so a later start without a new url.map shows the error page.
			chromiumWebBrowser1?.Dispose();
			Cef.Shutdown();

			INIT.UNLOAD();

			if (File.Exists(dataFolderB + "url.map")) File.Delete(dataFolderB + "url.map");
			if (File.Exists(dataFolderB + "js.map")) File.Delete(dataFolderB + "js.map");



		}

		/// <summary>
		/// js.map is read again on each frame load, so edits apply on the next load.
		/// Whitespace-only content is skipped.
		/// </summary>
		private void chromiumWebBrowser1_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
		{
			if (System.IO.File.Exists(javascriptFile))
			{
				string js =System.IO.File.ReadAllText(javascriptFile);
				if (!string.IsNullOrWhiteSpace(js))
				{
					chromiumWebBrowser1?.ExecuteScriptAsync(js);
				}
			}
		}

		private void chromiumWebBrowser1_LoadError(object sender, LoadErrorEventArgs e)
		{
			if (e != null) Log.Add(e.ErrorText);
			showError();
		}

		/// <summary>
		/// Centers the error label in the client area. Clicking the label hides it.
		/// </summary>
		void showError()
		{
			labelError.Visible = true;
			labelError.Top = (this.ClientRectangle.Height - labelError.Height) / 2;
			labelError.Left = (this.ClientRectangle.Width - labelError.Width) / 2;
		}

		private void labelError_Click(object sender, EventArgs e)
		{
			labelError.Visible = false;
		}

		/// <summary>
		/// step is the index of the startup stage timer1 runs next. errsteps counts how often stage
		/// 3 found the browser not yet initialized.
		/// </summary>
		int step = 0;
		int errsteps = 0;
		private void panelRefresh_MouseEnter(object sender, EventArgs e)
		{
			panelRefresh.BackColor = Color.FromArgb(244, 244, 244);
		}

		private void panelRefresh_MouseLeave(object sender, EventArgs e)
		{
			panelRefresh.BackColor = Color.FromArgb(224, 224, 224);
		}

		private void panelRefresh_MouseDown(object sender, MouseEventArgs e)
		{
			panelRefresh.BackColor = Color.FromArgb(214, 214, 214);
		}

		private void panelRefresh_MouseUp(object sender, MouseEventArgs e)
		{
			panelRefresh.BackColor = Color.FromArgb(244, 244, 244);
		}

		/// <summary>
		/// The warning resource is embedded as a base64 PNG data URI, so the page needs no outside
		/// files. Title, text and code label come from Lang with English fallbacks, and errorCode
		/// goes into the page as given. Doubled braces are literal CSS braces in the interpolated
		/// string.
		/// </summary>
		internal string GetMapErrorPage(string errorCode)
		{
			string base64;
			using (var ms = new MemoryStream())
			{
				RigAndLogMap.Properties.Resources.warning.Save(ms, ImageFormat.Png);
				base64 = Convert.ToBase64String(ms.ToArray());
			}

			var imgTag = $"<img src=\"data:image/png;base64,{base64}\">";


			return
$@"<!DOCTYPE html>
<html lang='pl'>
<head>
<meta charset='UTF-8'>
<title>" + Lang.getText(this, "Err1", "Error loading page", "")+$@"</title>
<style>
    html, body {{height: 100%;
        margin: 0;
        padding: 0;
    }}

    body {{background: #f0f0f0;
        font-family: Segoe UI, Tahoma, sans-serif;
        display: flex;
        justify-content: center;
        align-items: center;
        color: #333;
    }}

    .box {{background: #fff;
        padding: 18px 24px;
        border-radius: 6px;
        max-width: 460px;
        text-align: center;
        box-shadow: 0 3px 8px rgba(0,0,0,0.12);
        border: 1px solid #ccc;
    }}

    .icon {{font-size: 38px;      /* mniejsza ikona */
        color: #d9534f;
        margin-bottom: 4px;
        user-select: none;
    }}

    h1 {{margin: 0;
        margin-bottom: 8px;
        font-size: 22px;      /* mniejszy nagłówek */
        font-weight: 600;
        color: #d9534f;
    }}

    p {{font-size: 10pt;      /* mniejsza treść */
        line-height: 1.35;
        margin: 6px 0 10px;
        color: #444;
    }}

    .error-code {{font-size: 10pt;      /* mniejszy kod */
        color: #777;
        margin-top: 10px;
        font-family: Consolas, monospace;
    }}
</style>
</head>
<body>
    <div class='box'>
        <div class='icon'>{imgTag}</div>
        <h1>File Not Found</h1>
        <p>
            " + Lang.getText(this, "Err2", "The requested page could not be loaded.<br>The resource may have been removed, moved,<br>or is currently unavailable.", "") + @"
        </p>
        <div class='error-code'> "+ Lang.getText(this, "Err3", "Error code:","")+$@" <b>{errorCode}</b></div>
    </div>
</body>
</html>
";
		}

		/// <summary>
		/// Each tick stops the timer, runs one stage, then advances step and restarts. Stage 3
		/// returns without advancing: it installs KeyHandler, or rechecks up to three more times
		/// (errsteps 1–3 restart, 4 stops). An exception skips the failed stage, and the timer
		/// restarts only while step &lt; 4. A null browser shows the error label and ends the
		/// sequence.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{

			timer1.Stop();

			try
			{
				if (chromiumWebBrowser1 == null)
				{
					Log.Add("ERROR chromium Web Browser is null");
					showError();
					return;
				}

				switch (step)
				{
					case 0: 
						InitializeBrowser(); 
						break;
					case 1:
						if (!string.IsNullOrWhiteSpace(initialUrl))
						{
							chromiumWebBrowser1.Load(initialUrl);
						}
						else
						{
							// With no URL, the generated error page is loaded under a fixed base
							// address.
							var errorHtml = GetMapErrorPage("404. FILE NOT FOUND");
							chromiumWebBrowser1?.LoadHtml(errorHtml, "http://error/");
						}
						break;
					case 2:
						labelMaps.Visible = false;
						
						chromiumWebBrowser1.Visible = true;
						// From here on, WndProc acts on incoming commands.
						isInitialized = true;
						break;
					case 3:
						if (chromiumWebBrowser1.IsBrowserInitialized)
						{
							chromiumWebBrowser1.KeyboardHandler = new KeyHandler();
						}
						else
						{
							errsteps++;
							if (errsteps < 4) timer1.Start();
						}
						return;
				}
				step++;
				timer1.Start();
			}
			catch (Exception exp)
			{
				Log.AddException(exp);

				step++;
				if (step< 4) timer1.Start();
			}
		}

		/// <summary>
		/// KeyPreview is set on the form, so F5 reaches here even when a child control has focus.
		/// </summary>
		private void FormMap_KeyUp(object sender, KeyEventArgs e)
		{
			// przykładowo F5
			if (e.KeyCode == Keys.F5)
			{
				buttonRefresh_Click(null, null);
			}
		}
	}
}
