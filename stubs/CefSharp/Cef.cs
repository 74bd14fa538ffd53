// Stand-in for the embedded Chromium browser (CefSharp): its types that the viewer uses, holding state only.
using System;
using System.Collections.Generic;

namespace CefSharp
{
	public interface IWebBrowser { }

	public interface IBrowser
	{
		void Reload();
	}

	public interface IKeyboardHandler
	{
		bool OnKeyEvent(IWebBrowser browser, IBrowser control, KeyType type, int windowsKeyCode, int nativeKeyCode,
			CefEventFlags modifiers, bool isSystemKey);
	}

	public enum KeyType { RawKeyDown }

	public enum CefEventFlags { None }

	public class FrameLoadEndEventArgs : EventArgs { }

	public class LoadErrorEventArgs : EventArgs
	{
		public LoadErrorEventArgs(string errorText) { ErrorText = errorText; }
		public string ErrorText { get; }
	}

	public static class Cef
	{
		public static bool IsInitialized { get; private set; }
		/// <summary>
		/// Here Initialize ignores the settings and only sets IsInitialized; CefSharp's starts
		/// Chromium with them and can return false.
		/// </summary>
		public static bool Initialize(WinForms.CefSettings settings) { return IsInitialized = true; }
		public static void Shutdown() { IsInitialized = false; }
	}
}

namespace CefSharp.WinForms
{
	public class CefSettings
	{
		public string BrowserSubprocessPath { get; set; }
		public string RootCachePath { get; set; }
		public string CachePath { get; set; }
		public bool WindowlessRenderingEnabled { get; set; }
		public bool MultiThreadedMessageLoop { get; set; }
		public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
	}
}
