/*
 * Decides, from a control's section and key, whether its text may be enlarged, and sets the size
 * limits the display code clamps to. Control is the section and key pair that the catalog attaches
 * to a matched text.
 */
using System;

namespace TextBoost;

internal static class BoostPolicy {
    /// <summary>
    /// Upper bound on the boost, in pixels, that SetBoost accepts.
    /// </summary>
    internal const int MaxPixels = 12;
    internal const int MaxSize = 96;

    /// <summary>
    /// A null control means the text matched no catalog entry, and it is never enlarged. Otherwise
    /// input fields, paths and the listed layout-bound keys are refused, and every other key is
    /// accepted.
    /// </summary>
    internal static bool Candidate(Control control) {
        if (control == null) return false;
        string k = control.Key, s = control.Section;
        if (k.IndexOf("Input", StringComparison.Ordinal) >= 0 ||
            k.IndexOf("Placeholder", StringComparison.Ordinal) >= 0 ||
            k is "ShareCode" or "SavePath" or "FolderPath" or "Search" or "Memo" or "Breadcrumb" or "PathSeparator") return false;
        // Fields whose width is constrained by their layout are never enlarged.
        if (s.StartsWith("Blueprint.", StringComparison.Ordinal) &&
            k is "Name" or "NameDisplay" or "Description" or "DescriptionDisplay" or
                 "FolderDescription" or "FieldValueDisplay" or "FolderDescriptionDisplay" or
                 "Author" or "AuthorDisplay" or "Version" or "VersionDisplay" or
                 "FieldName" or "FieldNameDisplay" or "FieldValue") return false;
        if (s == "Logistics.Station" &&
            k is "Power" or "State" or "Energy" or "CurrentCount" or "OrderedCount" or "MaxCount" or
                 "SlotLabel" or "SlotSpeed" or "SlotSliderLimit") return false;
        if ((s == "Starmap.Planet" || s == "Starmap.Star") && (k == "ResourceName" || k == "ResourceValue")) return false;
        // Two-column table rows: property on the left, value on the right. Width-constrained.
        if (s == "Tooltip.Item" && (k == "Property" || k == "Value")) return false;
        return true;
    }
}

internal sealed class Control {
    internal readonly string Section, Key;
    internal Control(string section, string key) { Section = section; Key = key; }
    /// <summary>
    /// Identifier in the form Section/Key, for example Tooltip.Item/Value.
    /// </summary>
    internal string Id => Section + "/" + Key;
}
