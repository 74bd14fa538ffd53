/*
 * Tests drive the viewer end to end through Run, which waits for the FormMap window and its
 * browser's keyboard handler before the test's action and rethrows any failure with its original
 * stack. They prepare the map files in DATA, pages with known titles, config, language or registry
 * values, then check the window, the browser's Address, Title and LastScript, the log and the
 * config file. Parallel runs are off because the tests share static fields and files.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using LANG;
using RigAndLog.MapViewer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the program's own Main on the test thread; a timer inside its message loop acts on the window, then closes it.
public class ViewerTests
{
	static readonly string ConfigFile = PROCKI.exePath(@"CONFIGS\Config_MapViewer.ini");
	static readonly string LogFolder = PROCKI.exePath(@"LOGS\LOG_MapViewer");

	internal static void Run(Action<FormMap> act, params string[] args)
	{
		Exception failure = null;
		var timer = new System.Windows.Forms.Timer { Interval = 50 };
		timer.Tick += (s, e) =>
		{
			// The tick does nothing until Main has shown the window, and stops the timer before
			// acting so act runs once.
			var form = Application.OpenForms.OfType<FormMap>().FirstOrDefault();
			if (form == null) return;
			timer.Stop();
			try
			{
				// Before act, waits up to Wait's 10 seconds for the form to give the browser its
				// keyboard handler.
				Wait(() => Browser(form).KeyboardHandler != null);
				act(form);
			}
			catch (Exception x) { failure = x; }
			// Run relies on closing the window to end Main, or the Invoke below would not return.
			if (!form.IsDisposed) form.Close();
		};
		timer.Start();
		Lang.subFolder = "LANG\\";
		// Main is non-public, so reflection reaches it; the call returns only when the program
		// ends.
		typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
		timer.Dispose();
		if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
	}

	internal static bool Wait(Func<bool> done)
	{
		// Pumps the message loop while polling, so posted browser callbacks and timers still run;
		// after 10 seconds it returns the last check for the caller to assert.
		var end = DateTime.Now.AddSeconds(10);
		while (!done() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		return done();
	}

	static ChromiumWebBrowser Browser(Form form) => (ChromiumWebBrowser)form.Controls["chromiumWebBrowser1"];

	static string Data(string name)
	{
		Directory.CreateDirectory(PROCKI.exePathB + "DATA");
		return Path.Combine(PROCKI.exePathB + "DATA", name);
	}

	static string Page(string name, string title)
	{
		Directory.CreateDirectory(PROCKI.exePathB + "pages");
		string path = Path.Combine(PROCKI.exePathB + "pages", name + ".html");
		File.WriteAllText(path, "<html><head><title>" + title + "</title></head><body></body></html>");
		return path;
	}

	static string LogText() =>
		Directory.Exists(LogFolder) ? string.Concat(Directory.GetFiles(LogFolder).Select(File.ReadAllText)) : "";

	static void Raise(object target, string method, EventArgs e) =>
		target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });

	[Fact]
	public void StartShowsTheFirstLineOfUrlMap_AndLogsStartAndStop()
	{
		if (Directory.Exists(LogFolder)) Directory.Delete(LogFolder, true);
		string page = Page("start", "Start page");
		File.WriteAllText(Data("url.map"), page + "\r\nhttp://second.line/");
		Run(form =>
		{
			Assert.Equal("RigAndLog Map", form.Text);
			Assert.Equal("Running maps ...", form.Controls["labelMaps"].Text);
			// Title is set only after the fetch posts back, so it is awaited.
			Assert.True(Wait(() => Browser(form).Title == "Start page"));
			Assert.Equal(page, Browser(form).Address);
			Assert.True(Browser(form).Visible);
			Assert.False(form.Controls["labelMaps"].Visible);
			Assert.False(form.TopMost);
		});
		Assert.Contains("[FormMap]", File.ReadAllText(ConfigFile));
		// [\s\S]* spans line breaks, requiring start to be logged before stop.
		Assert.Matches(@"\d\d:\d\d:\d\d\.\d{3}\tApplication_start[\s\S]*Application_stop", LogText());
	}

	[Fact]
	public void ABlankFirstLineShowsTheBuiltInErrorPage()
	{
		File.WriteAllText(Data("url.map"), "  \r\nhttp://second.line/");
		Run(form =>
		{
			Assert.True(Wait(() => Browser(form).Title == "Error loading page"));
			Assert.Equal("http://error/", Browser(form).Address);
			string html = form.GetMapErrorPage("404. FILE NOT FOUND");
			Assert.Contains("<b>404. FILE NOT FOUND</b>", html);
			Assert.Contains("<img src=\"data:image/png;base64,iVBORw0KGgo", html);
		});
	}

	[Fact]
	public void JsMapRunsAfterEveryLoad_UnlessBlank()
	{
		string page = Page("script", "First");
		File.WriteAllText(Data("url.map"), page);
		File.WriteAllText(Data("js.map"), "map.setZoom(5);");
		Run(form =>
		{
			Assert.True(Wait(() => Browser(form).LastScript == "map.setZoom(5);"));
			File.WriteAllText(Data("js.map"), " \r\n");
			Page("script", "Second");
			Browser(form).Reload();
			Assert.True(Wait(() => Browser(form).Title == "Second"));
			// One more pump lets anything posted after the load arrive before LastScript is
			// compared; it must still be the old script.
			Application.DoEvents();
			Assert.Equal("map.setZoom(5);", Browser(form).LastScript);
		});
	}

	[Fact]
	public void AFailedLoadIsLoggedAndShownCentred_AndAClickHidesIt()
	{
		File.WriteAllText(Data("url.map"), PROCKI.exePathB + "pages/missing.html");
		Run(form =>
		{
			var label = form.Controls["labelError"];
			Assert.True(Wait(() => label.Visible));
			// Centred with integer division: left = (client width - label width) / 2, and likewise
			// for top.
			Assert.Equal((form.ClientSize.Width - label.Width) / 2, label.Left);
			Assert.Equal((form.ClientSize.Height - label.Height) / 2, label.Top);
			Assert.Contains("missing.html", LogText());
			Raise(label, "OnClick", EventArgs.Empty);
			Assert.False(label.Visible);
		});
	}

	[Fact]
	public void RefreshPanel_F5OnTheForm_AndF5InTheBrowserReload()
	{
		File.WriteAllText(Data("url.map"), Page("reload", "A"));
		Run(form =>
		{
			var browser = Browser(form);
			var panel = form.Controls["panelRefresh"];
			Assert.True(Wait(() => browser.Title == "A"));
			// The panel's colour is traced through hover (244), press (214), release back to hover
			// and leave (224).
			Raise(panel, "OnMouseEnter", EventArgs.Empty);
			Assert.Equal(Color.FromArgb(244, 244, 244), panel.BackColor);
			Raise(panel, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			Assert.Equal(Color.FromArgb(214, 214, 214), panel.BackColor);
			Raise(panel, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			Assert.Equal(Color.FromArgb(244, 244, 244), panel.BackColor);
			Raise(panel, "OnMouseLeave", EventArgs.Empty);
			Assert.Equal(Color.FromArgb(224, 224, 224), panel.BackColor);

			// Each trigger is preceded by a new title in the same file, so Title shows that a
			// reload fetched again.
			Page("reload", "B");
			Raise(panel, "OnClick", EventArgs.Empty);
			Assert.True(Wait(() => browser.Title == "B"));
			Page("reload", "C");
			Raise(form, "OnKeyUp", new KeyEventArgs(Keys.F5));
			Assert.True(Wait(() => browser.Title == "C"));
			Assert.IsType<KeyHandler>(browser.KeyboardHandler);
			Page("reload", "D");
			Raise(browser, "OnKeyDown", new KeyEventArgs(Keys.F4));
			Raise(browser, "OnKeyDown", new KeyEventArgs(Keys.F5));
			Assert.True(Wait(() => browser.Title == "D"));
		});
	}

	/// <summary>
	/// Laid out like the Win32 COPYDATASTRUCT (tag, byte count, data pointer) so it can be
	/// marshalled into the lParam of WM_COPYDATA.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	struct CopyData
	{
		public IntPtr dwData;
		public int cbData;
		public IntPtr lpData;
	}

	const int WM_COPYDATA = 0x004A, WM_CLOSEAPP = 0x8003, WM_DELTA_MOVE = 0x8004;

	/// <summary>
	/// Calls the form's protected WndProc directly with a built Message, so no other process has to
	/// send it.
	/// </summary>
	static void Send(Form form, int msg, IntPtr lParam) =>
		typeof(FormMap).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(form, new object[] { Message.Create(form.Handle, msg, IntPtr.Zero, lParam) });

	static void SendCopyData(Form form, int code, string text)
	{
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
		// Both blocks are unmanaged so the lParam pointer stays valid during the synchronous call;
		// finally frees them even if WndProc throws.
		IntPtr data = Marshal.AllocHGlobal(bytes.Length), cds = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CopyData)));
		try
		{
			Marshal.Copy(bytes, 0, data, bytes.Length);
			// dwData carries the code: 1 for an address to load, 2 for a script, per the test
			// below.
			Marshal.StructureToPtr(new CopyData { dwData = (IntPtr)code, cbData = bytes.Length, lpData = data }, cds, false);
			Send(form, WM_COPYDATA, cds);
		}
		finally
		{
			Marshal.FreeHGlobal(cds);
			Marshal.FreeHGlobal(data);
		}
	}

	[Fact]
	public void MessagesFromTheMainProgram_OnceInitialised()
	{
		string page = Page("message", "Sent page");
		// A FormMap never started through Main ignores both messages: nothing loads and the form
		// is not closed.
		using (var idle = new FormMap())
		{
			SendCopyData(idle, 1, page);
			Send(idle, WM_CLOSEAPP, IntPtr.Zero);
			Assert.Equal("", Browser(idle).Address);
			Assert.False(idle.IsDisposed);
		}
		Run(form =>
		{
			SendCopyData(form, 1, page);
			Assert.True(Wait(() => Browser(form).Title == "Sent page"));
			SendCopyData(form, 2, "map.panTo(50, 19);");
			Assert.Equal("map.panTo(50, 19);", Browser(form).LastScript);
			Point start = form.Location;
			// lParam packs dy in the high 16 bits and dx in the low ones: (-5 << 16) | (-7 &
			// 0xFFFF) moves by x -7, y -5.
			Send(form, WM_DELTA_MOVE, (IntPtr)((-5 << 16) | (-7 & 0xFFFF)));
			Assert.True(Wait(() => form.Location == new Point(start.X - 7, start.Y - 5)));
			start = form.Location;
			// Two moves add up: (-7, -5) then (3, 2) give (-4, -3) from start.
			Send(form, WM_DELTA_MOVE, (IntPtr)((-5 << 16) | (-7 & 0xFFFF)));
			Send(form, WM_DELTA_MOVE, (IntPtr)((2 << 16) | 3));
			Assert.True(Wait(() => form.Location == new Point(start.X - 4, start.Y - 3)));
			Send(form, WM_CLOSEAPP, IntPtr.Zero);
			Assert.True(Wait(() => form.IsDisposed));
		});
	}

	[Fact]
	public void TopMostArgumentKeepsTheWindowOnTop()
	{
		try
		{
			Run(form => Assert.True(form.TopMost), "/TOPMOST");
		}
		finally
		{
			// TopMostMode is a static field of FormMap, so it is cleared for the tests that
			// follow.
			FormMap.TopMostMode = false;
		}
	}

	[Fact]
	public void CloseSavesTheBoundsForTheNextStart_ShutsTheBrowserDown_AndDeletesTheMapFiles()
	{
		var bounds = new Rectangle(40, 30, 420, 330);
		File.WriteAllText(Data("url.map"), Page("close", "Close"));
		File.WriteAllText(Data("js.map"), "map.stop();");
		Run(form => form.Bounds = bounds);
		// After Main returns, the browser engine is shut down and both map files are gone.
		Assert.False(Cef.IsInitialized);
		Assert.False(File.Exists(Data("url.map")));
		Assert.False(File.Exists(Data("js.map")));
		Run(form => Assert.Equal(bounds, form.Bounds));
	}

	[Fact]
	public void TextsComeFromTheLanguageFileOfTheUICulture()
	{
		string file = PROCKI.exePath(@"LANG\LANG_MapViewer\pl-PL.json");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, "{ \"FormMap\": { \"FormMap\": \"Mapa\", \"labelMaps\": \"Ładowanie map ...\", \"Err1\": \"Błąd strony\" }," +
			" \"Exception\": { \"Title\": \"Wyjątek krytyczny\" } }");
		try
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("pl-PL");
			Run(form =>
			{
				Assert.Equal("Mapa", form.Text);
				Assert.Equal("Ładowanie map ...", form.Controls["labelMaps"].Text);
				Assert.Contains("<title>Błąd strony</title>", form.GetMapErrorPage("404"));
				Assert.Equal("Wyjątek krytyczny", Lang.getText("Exception", "Title", "Critical Exception"));
				// Err3 is absent from the file, so the built-in text comes back.
				Assert.Equal("Error code:", Lang.getText(form, "Err3", "Error code:", ""));
			});
			Assert.Equal(internalLangConvertType.JSON_TO_LNG, Lang.langConvertType);
		}
		finally
		{
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			File.Delete(file);
		}
	}

	[Fact]
	public void FontSizesFromMainTheDesktopAndTheConfigAreApplied()
	{
		Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
		// Only textFontSize comes from this file; the expected 8, 8 and 10 for grid, button and
		// box come from elsewhere.
		File.WriteAllText(ConfigFile, "[fontsSize]\r\ntextFontSize=11\r\n");
		var metrics = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop\WindowMetrics");
		metrics.SetValue("AppliedDPI", 144);
		try
		{
			Run(form =>
			{
				Assert.Equal(11f, form.Controls["labelMaps"].Font.Size);
				Assert.Equal(11f, form.Controls["labelError"].Font.Size);
				Assert.Equal(new[] { 11.0, 8, 8, 10 }, new[] { FontSizes.textFontSize, FontSizes.gridFontSize, FontSizes.buttonFontSize, FontSizes.boxFontSize });
			});
		}
		finally
		{
			metrics.DeleteValue("AppliedDPI");
			File.Delete(ConfigFile);
		}
	}

	[Fact]
	public void ACriticalExceptionIsLoggedAndShownInTheDialog()
	{
		Run(form =>
		{
			string title = null;
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				// The dialog is taken to be any open form other than the map window.
				var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
				if (box == null) return;
				timer.Stop();
				title = box.Text;
				box.DialogResult = DialogResult.No;
			};
			timer.Start();
			// The handler is called directly on the UI thread and shows its dialog modally, which
			// is why the timer above answers it.
			Program.Application_ThreadException(null, new ThreadExceptionEventArgs(new InvalidOperationException("map crashed")));
			timer.Dispose();
			Assert.Equal("Critical Exception", title);
			Assert.Contains("InvalidOperationException: map crashed", LogText());
		});
	}

	[Fact]
	public void ASecondStartEndsWhileTheFirstRuns()
	{
		if (Directory.Exists(LogFolder)) Directory.Delete(LogFolder, true);
		// The built program runs under mono in separate processes, so each start is its own
		// process taking or testing the lock file.
		var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + PROCKI.exePathB + "RigAndLogMap.exe\"") { UseShellExecute = false };
		using (var first = System.Diagnostics.Process.Start(start))
		{
			try
			{
				Assert.True(SpinWait.SpinUntil(() => LogText().Contains("Application_start"), 30000));
				using (var second = System.Diagnostics.Process.Start(start))
					Assert.True(second.WaitForExit(30000));
				Assert.False(first.HasExited);
				// Exactly one start in the log: the second ended before logging one.
				Assert.Single(LogText().Split('\n'), l => l.Contains("Application_start"));
			}
			finally
			{
				first.Kill();
				first.WaitForExit();
			}
		}
	}
}
