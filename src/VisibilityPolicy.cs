using System;

namespace TextBoost;

/// <summary>
/// Decides what an enlarged text may do to its box: keep inside it where it is clipped or edits a
/// single line, or open its width or height where the larger size would wrap or cut it.
/// </summary>
internal static class VisibilityPolicy {
    internal enum Role { None, Line, Block }

    /// <summary>
    /// The size to draw at and the overflows to open; the default (Size 0) means no change.
    /// </summary>
    internal readonly struct Result {
        internal readonly int Size;
        internal readonly bool OpenWidth, OpenHeight;
        internal Result(int size, bool openWidth, bool openHeight) { Size = size; OpenWidth = openWidth; OpenHeight = openHeight; }
    }

    // Keys naming running text (descriptions, tips, body text) are blocks; the rest are labels.
    internal static Role Classify(Control control) {
        if (control == null) return Role.None;
        return control.Key.Contains("Desc") || control.Key.Contains("Tip") || control.Key.Contains("Text") ? Role.Block : Role.Line;
    }

    internal static float LineEm(int lineHeight, int fontSize) => lineHeight > 0 && fontSize > 0 ? (float)lineHeight / fontSize : 1f;

    /// <summary>
    /// The 2x atlas rasterises glyphs at twice the drawn size; above MaxSize it is dropped.
    /// </summary>
    internal static bool AvoidExtraSampling(int size, float pixelsPerUnit) => pixelsPerUnit > 0f && size * pixelsPerUnit * 2f > BoostPolicy.MaxSize;

    internal static Result Plan(Role role, int original, int requested, float width, float height, float lineEm, string text,
        bool input, bool multiLineInput, bool clipped, bool wraps, bool truncates, bool fit, int min, int cap, bool measuring) {
        if (role == Role.None) return default;
        int size = requested;
        if (fit) {
            if (cap > 0) size = Math.Min(size, cap);
            size = Math.Max(size, min);
        }
        // The layout makes room for a measured text, so nothing is opened.
        if (measuring) return new Result(size, false, false);
        string[] lines = (text ?? "").Split('\n');
        // Half an em a character; a width or height of 0 or less bounds nothing.
        float Needed(int s, bool widthOpen) {
            float count = 0;
            foreach (string line in lines)
                count += wraps && !widthOpen && width > 0f ? Math.Max(1f, (float)Math.Ceiling(line.Length * s * 0.5f / width)) : 1f;
            return count * s * lineEm;
        }
        if (input) {
            // A multi-line field scrolls; a single-line one shrinks until one line fits.
            if (!multiLineInput) while (size > original && height > 0f && size * lineEm > height) size--;
            return new Result(size, false, false);
        }
        if (clipped) {
            while (size > original && height > 0f && Needed(size, false) > height) size--;
            return new Result(size, false, false);
        }
        int widest = 0;
        foreach (string line in lines) widest = Math.Max(widest, line.Length);
        bool openWidth = role == Role.Line && wraps && width > 0f && widest * size * 0.5f > width;
        bool openHeight = truncates && height > 0f && Needed(size, openWidth) > height;
        return new Result(size, openWidth, openHeight);
    }
}
