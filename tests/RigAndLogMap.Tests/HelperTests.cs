/*
 * Tests the shared helpers through their static state: font sizes by control kind and tag, INI
 * round trips, the fallback config name, culture-aware size tags, the daily log, recorded texts
 * and power events. Config, FontSizes, INIT and Log keep static fields, so tests set the fields
 * they rely on before each call. The config tests end with UNLOAD so the file is saved.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class HelperTests
{
	/// <summary>
	/// INITIALIZE reloads Config from the named file; preventMultiRuns is off so no lock file is
	/// taken.
	/// </summary>
	static void UseConfig(string fileName, string ifBad = "")
	{
		INIT.USEConfig = true;
		INIT.preventMultiRuns = false;
		Config.useProfiles = false;
		Config.FileName = fileName;
		Config.ifBadFileName1 = ifBad;
		Config.ifBadFileName2 = "";
		INIT.INITIALIZE();
	}

	[Fact]
	public void FontSizesFollowTheKind_TheFlags_AndTheTags()
	{
		FontSizes.defaultFonts = true;
		// Arguments are text, grid, button and box sizes, as the asserts show.
		FontSizes.setFontSizes(11, 9, 12, 13);
		var small = new Font(FontFamily.GenericSansSerif, 7);
		var button = new Button { Font = small };
		var box = new TextBox();
		var grid = new DataGridView();
		var minus2 = new Label { Tag = "FontSize-2" };
		var minus4 = new Label { Tag = "FontSize-4" };
		var ignored = new Label { Tag = "IgnoreFontSize", Font = small };
		var nested = new Label();
		var panel = new Panel();
		panel.Controls.Add(nested);
		var form = new Form();
		form.Controls.AddRange(new Control[] { button, box, grid, minus2, minus4, ignored, panel });
		var components = new Container();
		var menu = new ContextMenuStrip(components);
		var item = menu.Items.Add("item");

		// The ignored button keeps 7; FontSize-2 gives 11-2=9, but the test expects 8 for
		// FontSize-4, not 11-4=7.
		FontSizes.setFormFontSize(form, components, ignoreButtons: true);

		Assert.Equal(7f, button.Font.Size);
		Assert.Equal(13f, box.Font.Size);
		Assert.Equal(9f, grid.Font.Size);
		// The nested label and the menu item show that children of panels and strips in components
		// get the text size.
		Assert.Equal(11f, nested.Font.Size);
		Assert.Equal(9f, minus2.Font.Size);
		Assert.Equal(8f, minus4.Font.Size);
		Assert.Equal(7f, ignored.Font.Size);
		Assert.Equal(11f, item.Font.Size);

		// With null components and boxes and grids ignored, the button now gets 12 and the box
		// keeps its 13.
		FontSizes.setFormFontSize(form, null, ignoreBoxes: true, ignoreGrids: true);
		Assert.Equal(12f, button.Font.Size);
		Assert.Equal(13f, box.Font.Size);
		form.Dispose();
	}

	[Fact]
	public void ConfigValuesSurviveUnloadAndInitialize_AndMissingKeysGiveTheDefault()
	{
		// Save through UNLOAD, scramble the statics, then reload the same file, so the asserts see
		// values that came from disk.
		UseConfig(@"CONFIGS\unit.ini");
		FontSizes.setFontSizes(11.5, 9, 12, 13);
		FontSizes.baseFontName = "Arial";
		FontSizes.SAVE();
		// Only the first '=' of the saved line splits, so this value comes back whole.
		Config.WriteValue("other", "name", "value = with spaces");
		INIT.UNLOAD();
		FontSizes.setFontSizes(1, 2, 3, 4);
		FontSizes.baseFontName = "x";
		UseConfig(@"CONFIGS\unit.ini");
		FontSizes.LOAD();
		Assert.Equal(new[] { 11.5, 9, 12, 13 }, new[] { FontSizes.textFontSize, FontSizes.gridFontSize, FontSizes.buttonFontSize, FontSizes.boxFontSize });
		Assert.Equal("Arial", FontSizes.baseFontName);
		Assert.Equal("value = with spaces", Config.ReadValue("other", "name", ""));
		Assert.Equal("none", Config.ReadValue("other", "missing", "none"));
		Assert.Equal(2.5, Config.ReadDoubleValue("other", "name", 2.5));
		Assert.True(Config.ReadBoolValue("missing", "flag", true));
		Assert.Contains("textFontSize=11.5", File.ReadAllText(PROCKI.exePath(@"CONFIGS\unit.ini")));
		INIT.UNLOAD();
	}

	[Fact]
	public void ConfigFallsBackWhenFileNameCannotBeUsed()
	{
		// A file named blocker stops the folder blocker\ being created, so LOAD falls through to
		// fallback.ini, deleted first so the assert reads only this run.
		File.WriteAllText(PROCKI.exePathB + "blocker", "a file, not a folder");
		File.Delete(PROCKI.exePathB + "fallback.ini");
		UseConfig(@"blocker\unit.ini", "fallback.ini");
		Config.WriteValue("s", "k", "v");
		INIT.UNLOAD();
		Assert.Contains("k=v", File.ReadAllText(PROCKI.exePathB + "fallback.ini"));
	}

	[Fact]
	public void DecimalSeparatorFollowsTheCulture()
	{
		var culture = Thread.CurrentThread.CurrentCulture;
		try
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
			Assert.Equal("1,5 2,5", PROCKI.ConvDotToDecimalSep("1.5 2,5"));
			FontSizes.setFontSizes(11, 9, 12, 13);
			var label = new Label { Tag = "FontSize-1.5" };
			// Expecting 9.5, that is 11 - 1.5, shows the dotted tag is read under a comma culture.
			FontSizes.setFormFontSize(label, null);
			Assert.Equal(9.5f, label.Font.Size);
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = culture;
		}
	}

	[Fact]
	public void LogWritesTimeStampedLinesOnlyWhileOn()
	{
		string folder = PROCKI.exePath(@"LOGS\unit");
		if (Directory.Exists(folder)) Directory.Delete(folder, true);
		Log.logSubFolder = @"LOGS\unit";
		INIT.USELogs = false;
		Log.Add("while off");
		Assert.False(Directory.Exists(folder));
		INIT.USELogs = true;
		Log.Add("first line");
		// Thrown and caught so e has a stack trace naming this test, which AddException writes
		// after the message.
		try { throw new InvalidDataException("bad map"); }
		catch (Exception e)
		{
			Log.AddException(e);
			// showMessage and exit are false, so no dialog opens and INIT.Exit does not end the
			// test process.
			Log.AddSysExc(new ArgumentException("system"), false, false);
		}
		string text = File.ReadAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
		Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3}\tfirst line\r?\n", text);
		Assert.Contains("InvalidDataException: bad map", text);
		Assert.Contains(nameof(LogWritesTimeStampedLinesOnlyWhileOn), text);
		Assert.Contains("ArgumentException: system", text);
	}

	[Fact]
	public void LangHelperRestoresTheRecordedTextsByName()
	{
		var deep = new Label { Name = "deep", Text = "deep text" };
		var inner = new Panel { Name = "inner" };
		inner.Controls.Add(deep);
		var outer = new Panel { Name = "outer" };
		outer.Controls.Add(inner);
		var form = new Form { Name = "form", Text = "title" };
		form.Controls.Add(outer);
		var helper = new LangHelper();
		helper.CollectDefaultLangValues(form);
		form.Text = "changed";
		deep.Text = "changed";
		helper.RestoreDefaultLangValues(form);
		Assert.Equal("title", form.Text);
		Assert.Equal("deep text", deep.Text);
		form.Dispose();
	}

	[Fact]
	public void PowerMonitorTurnsSystemEventsIntoPowerModes()
	{
		using (var monitor = new PowerMonitor())
		{
			PowerModesEX raised = PowerModesEX.Unknown;
			monitor.PowerStatusChanged += (s, mode) => raised = mode;
			// The private handler is invoked by reflection with a Suspend event, so no real power
			// change is needed.
			typeof(PowerMonitor).GetMethod("SystemEvents_PowerModeChanged", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(monitor, new object[] { null, new PowerModeChangedEventArgs(PowerModes.Suspend) });
			Assert.Equal(PowerModesEX.Suspend, monitor.PowerMode);
			Assert.Equal(PowerModesEX.Suspend, raised);
		}
	}
}
