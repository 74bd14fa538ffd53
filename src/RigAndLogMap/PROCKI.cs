/*
 * Small static helpers: paths under the executable's folder, splitting on a whole string, decimal
 * marks and form bounds. saveFormSizeAndLog writes Left, Top, Width and Height to a section named
 * after the form, machine-wide when profiles are on. loadFormSizeAndLog reads them back on the
 * next start, then applies FontSizes and logs the event.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Small shared procedures: paths, text splitting, numbers and the saved bounds of forms.
/// </summary>
public static class PROCKI
{
    /// <summary>
    /// The trailing separator lets exePath simply concatenate.
    /// </summary>
    public static readonly string exePathB = addFolderSeparator(AppDomain.CurrentDomain.BaseDirectory);

    public static string addFolderSeparator(string path)
    {
        if (path.EndsWith("\\") || path.EndsWith("/")) return path;
        return path + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// A path under the exe's folder; the backslashes of relative settings become this system's separator.
    /// </summary>
    internal static string exePath(string relative)
    {
        return (exePathB + relative).Replace('\\', Path.DirectorySeparatorChar);
    }

    public static string[] Split(string text, string separator)
    {
        return text.Split(new[] { separator }, StringSplitOptions.None);
    }

    public static string ConvDotToDecimalSep(string text)
    {
        string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        // Under pl-PL both marks become commas: '1.5 2,5' gives '1,5 2,5'.
        return text.Replace(".", sep).Replace(",", sep);
    }

    public static void loadFormSizeAndLog(Form form, Log.Event ev, string text, System.ComponentModel.IContainer components)
    {
        if (INIT.AllowSaveFormSize)
        {
            string s = Config.machine(form.Name);
            // Each missing key defaults to the form's current value, so without a saved section
            // the bounds equal form.Bounds and nothing moves.
            var bounds = new Rectangle((int)Config.ReadDoubleValue(s, "Left", form.Left), (int)Config.ReadDoubleValue(s, "Top", form.Top),
                (int)Config.ReadDoubleValue(s, "Width", form.Width), (int)Config.ReadDoubleValue(s, "Height", form.Height));
            if (bounds != form.Bounds)
            {
                // Without Manual, the StartPosition would replace the saved location when the form
                // is shown.
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = bounds;
            }
        }
        FontSizes.setFormFontSize(form, components);
        Log.Add(ev + " " + text);
    }

    public static void saveFormSizeAndLog(Form form, Log.Event ev)
    {
        if (INIT.AllowSaveFormSize)
        {
            string s = Config.machine(form.Name);
            // RestoreBounds gives the normal-state rectangle of a minimized or maximized form.
            Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            Config.WriteValue(s, "Left", bounds.Left);
            Config.WriteValue(s, "Top", bounds.Top);
            Config.WriteValue(s, "Width", bounds.Width);
            Config.WriteValue(s, "Height", bounds.Height);
        }
        Log.Add(ev.ToString());
    }

    public static void SetWindowTop(Form form)
    {
        form.TopMost = true;
        form.BringToFront();
    }
}
