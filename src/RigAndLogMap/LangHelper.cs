/*
 * Snapshots the Text of a control tree into langDict, keyed by control Name, and later writes
 * those texts back onto a form to restore its default wording. Collection recurses through
 * children and grandchildren, and restore looks each key up anywhere under the form.
 */
using System.Collections.Generic;
using System.Resources;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Metadata;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Windows.Forms;

public class LangHelper
{
    public Dictionary<string, string> langDict = new Dictionary<string, string>();

    public void CollectDefaultLangValues(Control parent)
    {
        // Unnamed controls all share the empty key.
        langDict[parent.Name] = parent.Text;
        foreach (Control ctr in parent.Controls)
        {
            // A later control with the same Name overwrites an earlier entry, so only the last
            // text seen for each name is kept.
            langDict[ctr.Name] = ctr.Text;
            if (ctr.HasChildren == true)
                foreach (Control ctr3 in ctr.Controls)
                {
                    langDict[ctr3.Name] = ctr3.Text;
                    if (ctr3.HasChildren == true)
                    {
                        CollectDefaultLangValues(ctr3);
                    }
                }
        }
    }

    public void RestoreDefaultLangValues(Form f)
    {
        string formName = f.Name;
        string value;
        if (!string.IsNullOrEmpty(formName) && langDict.TryGetValue(formName, out value))
            f.Text = value;

        foreach (var kv in langDict)
        {
            if (string.IsNullOrEmpty(kv.Key)) continue;
            // Find searches all descendants; when several controls share the name, only the first
            // one found is updated.
            Control[] found = f.Controls.Find(kv.Key, true);
            if (found != null && found.Length > 0)
                found[0].Text = kv.Value;
        }
    }

}
