/*
 * Sets up the shared library state for the map viewer: startup flags, language, log and config
 * file names, and font sizes. It then runs FormMap, whose constructor hooks
 * Application_ThreadException.
 */
using System.Windows.Forms;
using System;
using System.Drawing;
using RigAndLogMap;
using LANG;
using System.Threading;
using RigAndLog.MapViewer;

namespace RigAndLog.MapViewer
{
	static class Program
	{
		/// <summary>
		/// Logs the exception and asks whether to close. Only Yes calls INIT.Exit(true); No and
		/// Cancel let the program continue. If logging or the dialog throws, it tries to log that
		/// error and then ends the process with code 1.
		/// </summary>
		internal static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			try
			{
				Log.AddSysExc(e.Exception, false, false);

				if (MessageBox.Show(Lang.formatText("Exception", "Exception", "Critical exception:{0}\r\nThe program should be closed.\r\nDo you want to close it now?", e.Exception.Message + "\r\n" + e.Exception.StackTrace, "", "", ""), Lang.getText("Exception", "Title", "Critical Exception"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
					INIT.Exit(true);
			}
			catch (Exception ex)
			{
				// NIE używaj Windows.Show

				try
				{
					Log.AddException(ex);
				}
				catch
				{
					// logger też nie działa
				}

				try
				{
					Environment.Exit(1);
				}
				catch
				{
					// ostatnia deska ratunku
				}
			}
		}

		[STAThread]
		static void Main(string[] args)
		{
			INIT.WIN10_BIG_FONTS_FIX();
			INIT.AllowSaveFormSize = true;
			INIT.USELogs = true;
			INIT.USEConfig = true;
			INIT.IsConfigEncrypted = false;
			INIT.AllowConfigNotEncrypted = true;
			INIT.autoClose = false;
			INIT.autoCloseTime = 4;
			INIT.preventMultiRuns = true;
			INIT.preventMultiRunsFromOnePathOnly = false;

			// language
			Lang.subFolder += "LANG_MapViewer\\";
			// Picks a conversion mode. If the loaded language isn't built in and is pl-PL, it uses
			// JSON_TO_LNG. If no language is set, it uses JSON. Any other language uses BUILD_IN.
			Lang.LOAD(internalLangConvertType.JSON);
			if (!Lang.isBuildInLanguage && Lang.currentLanguage.Equals("pl-PL", StringComparison.OrdinalIgnoreCase))
				Lang.langConvertType = internalLangConvertType.JSON_TO_LNG;
			else
			{
				if (string.IsNullOrEmpty(Lang.currentLanguage))
					Lang.langConvertType = internalLangConvertType.JSON;
				else
					Lang.langConvertType = internalLangConvertType.BUILD_IN;
			}

			//LOGS CONFIG
			Log.logSubFolder = @"LOGS\LOG_MapViewer";
			Config.useProfiles = false;
			Config.FileName = @"CONFIGS\Config_MapViewer.ini";
			Config.ifBadFileName1 = "MapViewer.ini";
			Config.ifBadFileName2 = "";
		
			// INITIALIZE------------------------
			INIT.INITIALIZE();
							
			// load Default font
			FontSizes.textFontSize = 9;
			FontSizes.gridFontSize = 8;
			FontSizes.buttonFontSize = 10;
			FontSizes.boxFontSize = 10;

			// load Font size -------------------
			FontSizes.LOAD_DEFAULTS();
			FontSizes.LOAD();


			// Only the first argument is checked, by exact case-sensitive match. It has to be set
			// before FormMap is constructed, because the constructor reads it.
			if (args != null && args.Length>0)
			{
				if (args[0] == "/TOPMOST")
				{
					FormMap.TopMostMode = true;
				}
				
			}
		
			// Stores the executable's icon in the AppDomain under the key "icon".
			AppDomain.CurrentDomain.SetData("icon", Icon.ExtractAssociatedIcon(Application.ExecutablePath));

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new FormMap());
		}
	}
}
