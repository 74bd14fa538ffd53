/*
 * Scales WinForms fonts using per-category point sizes held in static fields: buttons, grids,
 * box-like controls and everything else. LOAD and SAVE move these sizes and the family names
 * through the machine section of Config, and LOAD_DEFAULTS can lower them on high-DPI screens.
 * setFormFontSize then walks a form's control tree and its component container. For each control
 * it picks a size by type, applies any Tag override, and assigns a font from a shared cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public static class FontSizes
{
    public static double textFontSize = 10;
    public static double gridFontSize = 10;
    public static double buttonFontSize = 10;
    public static double boxFontSize = 10;
    static string Sect = "fontsSize";

    public static bool defaultFonts = true;

    public static string baseFontName = "Microsoft Sans Serif";
    public static string gridFontName = "Microsoft Sans Serif";
    public static string menuFontName = "Segoe UI";

    /// <summary>
    /// Fonts are created once per family, size and style and then shared by every control that asks
    /// for them. Entries are never removed, so a Font taken from here must not be disposed by a
    /// caller.
    /// </summary>
    private static readonly Dictionary<(string family, float size, FontStyle style), Font> fontCache
    = new Dictionary<(string, float, FontStyle), Font>();

    private static Font GetFont(string family, float size, FontStyle style)
    {
        var key = (family, size, style);
        if (!fontCache.TryGetValue(key, out var f))
        {
            f = new Font(family, size, style, GraphicsUnit.Point);
            fontCache[key] = f;
        }
        return f;
    }

    public static void setFontSizes(double _text, double _grid, double _button, double _box)
    {
        textFontSize = _text;
        gridFontSize = _grid;
        buttonFontSize = _button;
        boxFontSize = _box;
    }

    /// <summary>
    /// Each read passes the current field value as its default argument, so values set beforehand,
    /// for example by LOAD_DEFAULTS, feed into it.
    /// </summary>
    public static void LOAD() // default machine load
    {
        string s = Config.machine(Sect);
        textFontSize = Config.ReadDoubleValue(s, "textFontSize", textFontSize);
        gridFontSize = Config.ReadDoubleValue(s, "gridFontSize", gridFontSize);
        buttonFontSize = Config.ReadDoubleValue(s, "buttonFontSize", buttonFontSize);
        boxFontSize = Config.ReadDoubleValue(s, "boxFontSize", boxFontSize);
        defaultFonts = Config.ReadBoolValue(s, "defaultFonts", defaultFonts);

        // baseFontName is stored under the key textFontName, the same key SAVE writes, so the
        // value round-trips.
        baseFontName = Config.ReadValue(s, "textFontName", baseFontName);
        gridFontName = Config.ReadValue(s, "gridFontName", gridFontName);
        menuFontName = Config.ReadValue(s, "menuFontName", menuFontName);
    }

    public static void SAVE() // default machine save
    {
        string s = Config.machine(Sect);
        Config.WriteValue(s, "textFontSize", textFontSize);
        Config.WriteValue(s, "gridFontSize", gridFontSize);
        Config.WriteValue(s, "buttonFontSize", buttonFontSize);
        Config.WriteValue(s, "boxFontSize", boxFontSize);
        Config.WriteValue(s, "defaultFonts", defaultFonts);

        Config.WriteValue(s, "textFontName", baseFontName);
        Config.WriteValue(s, "gridFontName", gridFontName);
        Config.WriteValue(s, "menuFontName", menuFontName);
    }

    static string GetFamily(Control c)
    {
        // With defaultFonts on, the control keeps its own family and only its size changes.
        // Otherwise grids and menu strips get their configured families and every other control
        // gets the base family.
        if (defaultFonts) return c.Font.FontFamily.Name;
        if (c is DataGridView || c is DataGrid) return gridFontName;
        if (c is MenuStrip || c is ToolStrip || c is ContextMenuStrip) return menuFontName;
        return baseFontName;
    }
    static string GetFamily(ToolStripItem a)
    {
        if (defaultFonts) return a.Font.FontFamily.Name;
        return menuFontName;
    }

    /// <summary>
    /// Context menus and menu strips listed in the components container are handled separately from
    /// the control tree. The ignore flags do not affect those menus, which always use textFontSize.
    /// </summary>
    public static void setFormFontSize(Control root, System.ComponentModel.IContainer components,
                     bool ignoreButtons = false,
                     bool ignoreGrids = false,
                     bool ignoreBoxes = false)
    {
        ApplyToControl(root, ignoreButtons, ignoreGrids, ignoreBoxes);
        ApplyToMenuComponents(components, ignoreButtons, ignoreGrids, ignoreBoxes);
    }
    private static void ApplyToControl(Control c,
                bool ignoreButtons,
                bool ignoreGrids,
                bool ignoreBoxes)
    {
        // 1) naměříme aktuální velikost fontu ovladače
        double fs = SelectFontSize(c, ignoreButtons, ignoreGrids, ignoreBoxes);
        // A negative size from SelectFontSize marks an ignored category, and a Tag starting with
        // IgnoreFontSize also leaves the control alone. Children are still visited either way.
        if (fs > 0 && checkTag(c.Tag))
        {
            float fsu = checkTagMinus(c.Tag, fs);
            // 2) nastavíme nový Font, s původním stylem
            string family = GetFamily(c);
            c.Font = GetFont(family, fsu, c.Font.Style);
        }

        // 3) rekurzivně projdeme všechny podprvky
        foreach (Control child in c.Controls)
            ApplyToControl(child, ignoreButtons, ignoreGrids, ignoreBoxes);
    }
    /// <summary>
    /// The first match decides, checked in order: buttons, then grids, then box-like types. -1 is
    /// the skip value that callers test with fs &gt; 0.
    /// </summary>
    private static double SelectFontSize(Control c,
                    bool ignoreButtons,
                    bool ignoreGrids,
                    bool ignoreBoxes)
    {
        // Tlačítka
        if (c is Button)
            return ignoreButtons ? -1 : buttonFontSize;

        // Grids (DataGrid, DataGridView)
        if (c is DataGridView || c is DataGrid)
            return ignoreGrids ? -1 : gridFontSize;

        // Boxerové ovladače
        if (c is ComboBox
         || c is TextBox
         || c is NumericUpDown
         || c is ListBox
         || c is TabControl
         || c is TabPage
         || c is ListView)
            return ignoreBoxes ? -1 : boxFontSize;

        // Vše ostatní (labely, panely atd.)
        return textFontSize;
    }

    private static void ApplyToMenuComponents(System.ComponentModel.IContainer components,
                           bool ignoreButtons,
                           bool ignoreGrids,
                           bool ignoreBoxes)
    {
        // Only ContextMenuStrip and MenuStrip components are handled; any other component is
        // passed over. For both, GetFamily resolves to the ToolStrip overload, so menuFontName
        // applies unless defaultFonts is set.
        if (components == null) return;
        foreach (var comp in components.Components)
        {
            double fs;
            if (comp is ContextMenuStrip cm)
            {
                // Bereš z textFontSize + ewentualně Tag override
                fs = textFontSize;
                if (fs > 0 && checkTag(cm.Tag))
                {
                    float fsu = checkTagMinus(cm.Tag, fs);
                    string family = GetFamily(cm);
                    cm.Font = GetFont(family, fsu, cm.Font.Style);
                }
                // Items are still processed when the strip itself was skipped by its Tag.
                foreach (ToolStripItem item in cm.Items)
                    ApplyToolStripRecursive(item);
            }
            else if (comp is MenuStrip ms)
            {
                fs = textFontSize;
                if (fs > 0 && checkTag(ms.Tag))
                {
                    float fsu = checkTagMinus(ms.Tag, fs);
                    string family = GetFamily(ms);
                    ms.Font = GetFont(family, fsu, ms.Font.Style);
                }
                foreach (ToolStripItem item in ms.Items)
                    ApplyToolStripRecursive(item);
            }
        }
    }
    static string GetFamily(ToolStrip ts)
    {
        if (defaultFonts) return ts.Font.FontFamily.Name;
        return menuFontName;
    }
    /// <summary>
    /// Each item's font is set before its drop-down children, and the recursion reaches every
    /// nested level.
    /// </summary>
    private static void ApplyToolStripRecursive(ToolStripItem item)
    {
        ApplyFontToToolStripItem(item);

        // rekurze do dropdownů
        if (item is ToolStripDropDownItem dd && dd.HasDropDownItems)
            foreach (ToolStripItem sub in dd.DropDownItems)
                ApplyToolStripRecursive(sub);
    }

    private static void ApplyFontToToolStripItem(ToolStripItem item)
    {
        // Tady vybíráš buď textFontSize, nebo Tag-override
        double fs = textFontSize;
        if (fs > 0 && checkTag(item.Tag))
        {
            float fsu = checkTagMinus(item.Tag, fs);
            string family = GetFamily(item);
            item.Font = GetFont(family, fsu, item.Font.Style);
        }
    }

    /// <summary>
    /// Example: with fs 10, a Tag of "FontSize-2" gives 8, "FontSize+3" gives 13, and "FontSize-4"
    /// gives 6, which is raised to the floor of 8. A bare "FontSize" or a non-numeric suffix fails
    /// to parse, and fs is returned unchanged.
    /// </summary>
    private static float checkTagMinus(object tag, double fs)
    {
        // Tag má být string začínající na "FontSize", za kterým je číslo nebo desetinné číslo
        if (tag is string s
         && s.StartsWith("FontSize")
         && double.TryParse(PROCKI.ConvDotToDecimalSep(s.Substring("FontSize".Length)), out double val))
        {
            val = fs + val;
            // The floor of 8 applies only to Tag offsets; a plain configured size is returned as
            // it is.
            if (val < 8) val = 8;
            return (float)val;
        }

        return (float)fs;
    }
    /// <summary>
    /// Only a string Tag beginning with IgnoreFontSize opts a control out; null or any other Tag
    /// allows resizing. IgnoreFontSize does not start with FontSize, so it never doubles as an
    /// offset.
    /// </summary>
    private static bool checkTag(object tag)
    {
        if (tag is string s
         && s.StartsWith("IgnoreFontSize"))
            return false;

        return true;
    }

    public static void LOAD_DEFAULTS()
    {
        // adjust font on high dpi screen
        try
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop\WindowMetrics"))
            {
                // 96 stands for 100% scaling and is used when the key or value is missing. A value
                // that is not an int throws on the cast, and the empty catch then leaves all sizes
                // unchanged.
                var v = (int)(key?.GetValue("AppliedDPI") ?? 96);
                double scale = v / 96.0;

                // Above 125% scaling, that is more than 120 DPI (for example 144 DPI gives 1.5),
                // the text, grid and button sizes drop to 8 points while boxFontSize stays. At
                // exactly 120 DPI the scale is 1.25 and nothing changes.
                if (scale > 1.25)
                {
                    textFontSize = 8;
                    gridFontSize = 8;
                    buttonFontSize = 8;
                }
            }
        }
        catch { }
    }
}
