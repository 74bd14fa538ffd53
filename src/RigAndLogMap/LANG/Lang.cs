/*
 * Loads a table of texts for the current UI culture from JSON and hands them out by section and
 * key. LOAD must run first and replaces the whole table, leaving it empty for BUILD_IN or when the
 * culture's file is absent. setLanguage pushes a form's section onto its controls and tool-strip
 * items by name, and getText and formatText look up single texts, falling back to the caller's
 * default.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace LANG
{
    public enum internalLangConvertType { JSON, JSON_TO_LNG, BUILD_IN }

    /// <summary>
    /// Texts of the current UI culture from subFolder\&lt;culture&gt;.json, shaped { "section": { "key": "text" } }:
    /// a form's section is its Name, its keys are names of controls and menu items or text keys.
    /// Whatever the file lacks keeps its built-in English text.
    /// </summary>
    public static class Lang
    {
        public static string subFolder = "LANG\\";
        public static string currentLanguage = "";
        public static bool isBuildInLanguage = true;
        public static internalLangConvertType langConvertType = internalLangConvertType.JSON;

        static Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();

        public static void LOAD(internalLangConvertType type)
        {
            currentLanguage = CultureInfo.CurrentUICulture.Name;
            string file = PROCKI.exePath(subFolder + currentLanguage + ".json");
            // For culture pl-PL the file is LANG\pl-PL.json under the exe's folder; JSON and
            // JSON_TO_LNG both read it.
            isBuildInLanguage = type == internalLangConvertType.BUILD_IN || !File.Exists(file);
            texts = isBuildInLanguage ? new Dictionary<string, Dictionary<string, string>>()
                : new JavaScriptSerializer().Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file));
        }

        public static void setLanguage(Control form, IContainer components)
        {
            if (!texts.TryGetValue(form.Name, out var section)) return;
            foreach (var kv in section)
            {
                if (kv.Key == form.Name) form.Text = kv.Value;
                // Find with true searches nested containers, so a label inside two panels is
                // reached; a key matching nothing changes nothing.
                foreach (Control c in form.Controls.Find(kv.Key, true)) c.Text = kv.Value;
                if (components == null) continue;
                // Items are searched only in tool strips held by the components container, such as
                // context menus.
                foreach (ToolStrip strip in components.Components.OfType<ToolStrip>())
                    foreach (ToolStripItem item in strip.Items.Find(kv.Key, true)) item.Text = kv.Value;
            }
        }

        public static string getText(string section, string key, string defaultText)
        {
            return texts.TryGetValue(section, out var s) && s.TryGetValue(key, out var text) ? text : defaultText;
        }

        public static string getText(Control form, string key, string defaultText, string addText)
        {
            return getText(form.Name, key, defaultText) + addText;
        }

        public static string formatText(string section, string key, string defaultFormat, string p0, string p1, string p2, string p3)
        {
            // The looked-up pattern may reorder or omit {0} to {3}.
            return string.Format(getText(section, key, defaultFormat), p0, p1, p2, p3);
        }
    }
}
