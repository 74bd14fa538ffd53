// Stand-in for the embedded Chromium browser (CefSharp.WinForms.ChromiumWebBrowser): it fetches pages but renders
// none and runs no JavaScript; it paints the address, the page's <title> and the last script it was given.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
	public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser
	{
		Func<string> lastLoad;

		public ChromiumWebBrowser()
		{
			BackColor = Color.White;
			ForeColor = Color.Black;
			SetStyle(ControlStyles.Selectable, true);
		}

		public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
		public event EventHandler<LoadErrorEventArgs> LoadError;

		public bool ActivateBrowserOnCreation { get; set; }
		public IKeyboardHandler KeyboardHandler { get; set; }
		/// <summary>
		/// True here once the window handle exists; in CefSharp only after the Chromium browser
		/// behind it is created.
		/// </summary>
		public bool IsBrowserInitialized => IsHandleCreated;
		public string Address { get; private set; } = "";
		public string Title { get; private set; } = "";
		public string LastScript { get; private set; } = "";

		public void Load(string url)
		{
			Open(url, () =>
			{
				var uri = new Uri(url);
				if (uri.IsFile) return File.ReadAllText(uri.LocalPath);
				using (var client = new WebClient()) return client.DownloadString(uri);
			});
		}

		public void LoadHtml(string html, string url) => Open(url, () => html);

		public void Reload()
		{
			if (lastLoad != null) Open(Address, lastLoad);
		}

		public void ExecuteScriptAsync(string script)
		{
			LastScript = script;
			Invalidate();
		}

		// Fetches off the UI thread and raises the outcome back on it.
		void Open(string url, Func<string> fetch)
		{
			Address = url;
			lastLoad = fetch;
			var ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
			Task.Run(() =>
			{
				string page = null, error = null;
				try { page = fetch(); }
				catch (Exception e) { error = e.Message; }
				ui.Post(_ =>
				{
					if (error != null)
					{
						LoadError?.Invoke(this, new LoadErrorEventArgs(error));
						return;
					}
					var title = Regex.Match(page, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
					Title = title.Success ? title.Groups[1].Value.Trim() : "";
					Invalidate();
					FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs());
				}, null);
			});
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// The handler gets 0 for the native key code and no modifiers, where CefSharp passes
			// the real ones.
			KeyboardHandler?.OnKeyEvent(this, this, KeyType.RawKeyDown, (int)e.KeyCode, 0, CefEventFlags.None, false);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			TextRenderer.DrawText(e.Graphics, Address + "\n" + Title + "\n" + LastScript, Font, ClientRectangle, ForeColor,
				TextFormatFlags.WordBreak);
		}
	}
}
