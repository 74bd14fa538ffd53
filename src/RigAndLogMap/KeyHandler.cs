/*
 * Makes F5 reload the browser. Pre-key events, and every key except an F5 key-down, return false,
 * so CEF's default handling still applies to them.
 */
using System.Windows.Forms;
using CefSharp;

public class KeyHandler : IKeyboardHandler
{
	public bool OnPreKeyEvent(IWebBrowser browser, IBrowser control, KeyType type, int windowsKeyCode, int nativeKeyCode,
   CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
	{

		return false;
	}

	public bool OnKeyEvent(IWebBrowser browser,
						   IBrowser control,
						   KeyType type,
						   int windowsKeyCode,
						   int nativeKeyCode,
						   CefEventFlags modifiers,
						   bool isSystemKey)
	{

		if (type == KeyType.RawKeyDown && windowsKeyCode == (int)Keys.F5)
		{
			control.Reload();
			return true;
		}

		return false;
	}

}
