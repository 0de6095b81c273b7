/*
 * Turns Unity object names into slash-separated hierarchy paths and reads the tab-separated
 * control catalog that maps path suffixes to controls. Read checks each row and stores its suffix
 * in a tree keyed from the last segment backwards. Match walks a full path the same way, so the
 * longest catalog suffix that ends at the text wins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TextBoost;

internal static class Paths {
    static readonly char[] Escapes = { '%', '/', '\t', '\r', '\n' };
    internal static string Segment(string name) {
        // UnityEngine.Object.Instantiate names copies "Original(Clone)".
        while (name.EndsWith("(Clone)", StringComparison.Ordinal)) name = name[..^7];
        // % is escaped first, so the escapes added after it are not escaped again. A / inside a
        // name becomes %2F and cannot split the path.
        return name.IndexOfAny(Escapes) < 0
            ? name : name.Replace("%", "%25").Replace("/", "%2F")
                         .Replace("\t", "%09").Replace("\r", "%0D").Replace("\n", "%0A");
    }
    internal static string Validate(string path, bool absolute) {
        // A full path must start with / and a suffix must not. Blank input and input longer than
        // 4096 characters are rejected.
        if (string.IsNullOrWhiteSpace(path) || path.Length > 4096 || path[0] == '/' != absolute)
            throw new FormatException("Expected " + (absolute ? "full" : "suffix") + " hierarchy path: " + path);
        string[] raw = (absolute ? path[1..] : path).Split('/');
        if (raw.Length < 2 || raw.Length > 128) throw new FormatException("Expected at least owner and control: " + path);
        for (int i = 0; i < raw.Length; i++) {
            if (string.IsNullOrWhiteSpace(raw[i]) || raw[i] == "." || raw[i] == ".." || raw[i].IndexOfAny(new[] { '\t', '\r', '\n' }) >= 0)
                throw new FormatException("Invalid hierarchy path: " + path);
            while (raw[i].EndsWith("(Clone)", StringComparison.Ordinal)) raw[i] = raw[i][..^7];
            // A segment that was only (Clone) is empty after stripping and is rejected.
            if (raw[i].Length == 0) throw new FormatException("Empty object name: " + path);
        }
        return (absolute ? "/" : "") + string.Join("/", raw);
    }
}

internal sealed class Catalog {
    readonly Node root = new Node();
    internal readonly SortedSet<string> Sections = new SortedSet<string>(StringComparer.Ordinal);
    internal readonly Dictionary<string, Control> Suffixes = new Dictionary<string, Control>(StringComparer.Ordinal);
    sealed class Node { internal readonly Dictionary<string, Node> Next = new Dictionary<string, Node>(StringComparer.Ordinal); internal Control Hit; }
    internal static Catalog Read(TextReader reader) {
        Catalog c = new Catalog(); string line; int n = 0;
        while ((line = reader.ReadLine()) != null) {
            n++;
            if (line.Length == 0 || line[0] == '#') continue;
            string[] r = line.Split('\t');
            // Each row needs six tab-separated columns. Section and key may hold only letters,
            // digits, dot, underscore or hyphen, and two columns must not be blank. An integer
            // from 0 to 300 is checked but not kept, and the last column is the suffix path.
            if (r.Length != 6 || !IdPart(r[0]) || !IdPart(r[1]) || string.IsNullOrWhiteSpace(r[2]) || string.IsNullOrWhiteSpace(r[3]) ||
                !int.TryParse(r[4], NumberStyles.None, CultureInfo.InvariantCulture, out int ignored) || ignored < 0 || ignored > 300)
                throw new FormatException("Invalid control row " + n);
            string suffix = Paths.Validate(r[5], false);
            if (c.Suffixes.ContainsKey(suffix)) throw new FormatException("Duplicate path: " + suffix);
            Control control = new Control(r[0], r[1]);
            string[] s = suffix.Split('/');
            Node node = c.root;
            // Segments are inserted from last to first, so Panel/Title is stored as Title, then
            // Panel.
            for (int i = s.Length - 1; i >= 0; i--) {
                if (!node.Next.TryGetValue(s[i], out Node next))
                    node.Next.Add(s[i], next = new Node());
                node = next;
            }
            if (node.Hit != null) throw new FormatException("Ambiguous path: " + suffix);
            node.Hit = control; c.Suffixes.Add(suffix, control); c.Sections.Add(r[0]);
        }
        if (c.Suffixes.Count == 0) throw new FormatException("Empty control catalog");
        return c;
    }
    static bool IdPart(string s) {
        if (string.IsNullOrEmpty(s)) return false;
        foreach (char ch in s) if (!(ch >= 'A' && ch <= 'Z') && !(ch >= 'a' && ch <= 'z') &&
                                   !(ch >= '0' && ch <= '9') && ch != '.' && ch != '_' && ch != '-') return false;
        return true;
    }
    internal Control Match(string full) {
        Node node = root; Control match = null;
        string[] raw = full.Split('/');
        // Stops at the empty segment before a leading / or at the first name with no branch. With
        // entries Panel/Title and Window/Panel/Title, the path /Root/Window/Panel/Title keeps the
        // deeper Window/Panel/Title.
        for (int i = raw.Length - 1; i >= 0 && raw[i].Length > 0; i--) {
            if (!node.Next.TryGetValue(raw[i], out Node next)) break;
            node = next;
            if (node.Hit != null) match = node.Hit;
        }
        return match;
    }
}
