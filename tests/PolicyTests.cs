/*
 * Exercises, as xUnit facts, the rules for which text controls get a larger font and how: which
 * section and key pairs are candidates, how hierarchy path segments are escaped and checked,
 * whether a control is a line or a block, and what size and openings Plan returns for a given box,
 * text and set of flags. The last fact builds a Game, applies a boost through Plugin and compares
 * the font sizes actually generated for real texts. The local Plan helper fixes the shared
 * arguments, so each case sets only the flags it is about.
 */
using System;
using System.Linq;
using TextBoost;
using UnityEngine;
using Xunit;
using static TextBoost.VisibilityPolicy;

public class PolicyTests {
    [Fact]
    public void BoostPolicyExcludesInputsAndWidthConstrainedFields() {
        // Null is never a candidate, and the keys NameInput, SearchPlaceholder and ShareCode are
        // refused whatever the section.
        Assert.False(BoostPolicy.Candidate(null));
        foreach (string section in new[] { "Tooltip.Item", "Any.Section" }) {
            Assert.False(BoostPolicy.Candidate(new Control(section, "NameInput")));
            Assert.False(BoostPolicy.Candidate(new Control(section, "SearchPlaceholder")));
            Assert.False(BoostPolicy.Candidate(new Control(section, "ShareCode")));
        }
        // These keys are refused only in the one section named with them.
        Assert.False(BoostPolicy.Candidate(new Control("Blueprint.Library", "FieldValue")));
        Assert.False(BoostPolicy.Candidate(new Control("Logistics.Station", "SlotSpeed")));
        Assert.False(BoostPolicy.Candidate(new Control("Starmap.Planet", "ResourceName")));
        Assert.False(BoostPolicy.Candidate(new Control("Starmap.Star", "ResourceValue")));
        Assert.False(BoostPolicy.Candidate(new Control("Tooltip.Item", "Property")));
        // The same keys outside the section that constrains them are boosted.
        Assert.True(BoostPolicy.Candidate(new Control("Tooltip.Item", "FieldValue")));
        Assert.True(BoostPolicy.Candidate(new Control("Starmap.Star", "SlotSpeed")));
        Assert.True(BoostPolicy.Candidate(new Control("Logistics.Station", "Property")));
        Assert.True(BoostPolicy.Candidate(new Control("blueprint.Library", "Name")));
    }

    [Fact]
    public void SegmentStripsClonesAndEscapesSeparators() {
        // Every trailing "(Clone)" is removed before '/' is escaped, so a name cannot add a path
        // separator. '%' is escaped as well, so escaped text cannot be confused with literal text.
        Assert.Equal("a%2Fb", Paths.Segment("a/b(Clone)(Clone)"));
        Assert.Equal("100%25%09%0D%0A", Paths.Segment("100%\t\r\n"));
        // "(Clone)" in the middle of a name is kept.
        Assert.Equal("Row (Clone) x", Paths.Segment("Row (Clone) x"));
    }

    [Fact]
    public void ValidateRefusesEachMalformedPath() {
        // With the second argument true, a leading '/' is required, and clone suffixes are
        // stripped from each segment.
        Assert.Equal("/a/b", Paths.Validate("/a(Clone)/b", true));
        Assert.Equal("a/b", Paths.Validate("a/b", false));
        // Empty, blank and 4097-character paths fail with the suffix message, as does a leading
        // '/' when a suffix is expected.
        foreach (string bad in new[] { "", "  ", "/a/b", new string('a', 4097) })
            Assert.StartsWith("Expected suffix", Assert.Throws<FormatException>(() => Paths.Validate(bad, false)).Message);
        Assert.StartsWith("Expected full", Assert.Throws<FormatException>(() => Paths.Validate("a/b", true)).Message);
        // One segment and 129 segments both fail with the "at least" message.
        Assert.StartsWith("Expected at least", Assert.Throws<FormatException>(() => Paths.Validate("a", false)).Message);
        Assert.StartsWith("Expected at least", Assert.Throws<FormatException>(() => Paths.Validate(string.Join("/", Enumerable.Repeat("a", 129)), false)).Message);
        // Empty, ".", ".." and blank segments, and a tab inside a segment, are refused, and the
        // path is echoed in the message.
        foreach (string bad in new[] { "a//b", "a/./b", "a/../b", "a/ /b", "a/b\tc" })
            Assert.Equal("Invalid hierarchy path: " + bad, Assert.Throws<FormatException>(() => Paths.Validate(bad, false)).Message);
        // A segment that is only "(Clone)" becomes empty once stripped.
        Assert.Equal("Empty object name: a/(Clone)", Assert.Throws<FormatException>(() => Paths.Validate("a/(Clone)", false)).Message);
    }

    [Fact]
    public void ClassifyLineEmAndAtlas() {
        // ItemDescription, Tip and BodyText are blocks, any other key is a line, and null is None.
        Assert.Equal(Role.None, Classify(null));
        Assert.Equal(Role.Block, Classify(new Control("S", "ItemDescription")));
        Assert.Equal(Role.Block, Classify(new Control("S", "Tip")));
        Assert.Equal(Role.Block, Classify(new Control("S", "BodyText")));
        Assert.Equal(Role.Line, Classify(new Control("S", "Name")));
        // 24 / 20 gives 1.2; a zero on either side falls back to 1.
        Assert.Equal(1.2f, LineEm(24, 20));
        Assert.Equal(1f, LineEm(0, 20));
        Assert.Equal(1f, LineEm(24, 0));
        // The result turns true between 24 and 25 for 2, and a zero or NaN second argument gives
        // false.
        Assert.True(AvoidExtraSampling(25, 2f));
        Assert.False(AvoidExtraSampling(24, 2f));
        Assert.False(AvoidExtraSampling(60, 0f));
        Assert.False(AvoidExtraSampling(60, float.NaN));
    }

    /// <summary>
    /// Fixes the remaining Plan arguments so that each call sets only what its case needs.
    /// </summary>
    static Result Plan(Role role = Role.Line, float width = 100f, float height = 20f, string text = "abc", bool input = false,
        bool multiLine = false, bool clipped = false, bool wraps = false, bool truncates = false, bool fit = false, int min = 0, int cap = 0,
        bool measuring = false) =>
        VisibilityPolicy.Plan(role, 14, 20, width, height, 1.2f, text, input, multiLine, clipped, wraps, truncates, fit, min, cap, measuring);

    [Fact]
    public void PlanSizeFollowsBestFitAndMeasuring() {
        // Role.None returns the default Result without any planning.
        Assert.Equal(default, Plan(Role.None));
        // With best fit on, cap lowers the size to 18, min raises it to 22, and otherwise it stays
        // at 20.
        Assert.Equal(18, Plan(fit: true, cap: 18).Size);
        Assert.Equal(22, Plan(fit: true, min: 22).Size);
        Assert.Equal(20, Plan(fit: true).Size);
        // Measured text keeps its size and opens nothing, even where it would be clipped or cut.
        Result measured = Plan(clipped: true, height: 5f, wraps: true, truncates: true, text: "abcdefghijklmnop", measuring: true);
        Assert.Equal(new Result(20, false, false), measured);
    }

    [Fact]
    public void PlanKeepsInputsAndClippedTextInsideTheirBoxes() {
        // An input stays at 16 and opens nothing, even when it wraps and truncates, while a
        // multi-line input still gets 20.
        Assert.Equal(new Result(16, false, false), Plan(input: true, wraps: true, truncates: true, text: "abcdefghijklmnop"));
        Assert.Equal(20, Plan(input: true, multiLine: true).Size);
        // A clipped box of height 10 keeps 14.
        Assert.Equal(14, Plan(clipped: true, height: 10f).Size);
        // Twelve characters need two lines of 100 above size 16, and two lines do not fit in 35.
        Assert.Equal(new Result(16, false, false), Plan(clipped: true, wraps: true, truncates: true, height: 35f, text: "abcdefghijkl"));
        // A zero width or zero height cannot be measured, so the size stays at 20.
        Assert.Equal(20, Plan(clipped: true, wraps: true, height: 35f, width: 0f, text: "abcdefghijkl").Size);
        Assert.Equal(20, Plan(clipped: true, height: 0f).Size);
    }

    [Fact]
    public void PlanOpensWhatTheLargerTextWouldWrapOrCut() {
        // A label wider than its box opens its width and then needs one line.
        Assert.Equal(new Result(20, true, false), Plan(wraps: true, truncates: true, height: 24f, text: "abcdefghijk"));
        // Ten characters still fit the width at 20, so nothing opens.
        Assert.Equal(new Result(20, false, false), Plan(wraps: true, truncates: true, height: 24f, text: "abcdefghij"));
        // A block keeps its width, so its wrapped lines open its height.
        Assert.Equal(new Result(20, false, true), Plan(Role.Block, wraps: true, truncates: true, height: 24f, text: "abcdefghijk"));
        // A newline opens the height only when the text truncates.
        Assert.Equal(new Result(20, false, true), Plan(truncates: true, text: "a\nb"));
        Assert.Equal(new Result(20, false, false), Plan(text: "a\nb"));
        // A block with a zero box opens nothing.
        Assert.Equal(new Result(20, false, false), Plan(Role.Block, wraps: true, truncates: true, width: 0f, height: 0f, text: "abcdefghijk"));
    }

    [Fact]
    public void ClippedTextIsDrawnSmallerAndWideLabelsOverflow() {
        using Game game = new Game();
        // The boost must be applied before the texts are read.
        Plugin.ApplyBoost(6);
        UnityEngine.UI.Text inside = game.Text("station-window/storage/viewport/item-name"), outside = game.Text("item-tip/name");
        // With matching overflow and text, the only difference left is the clipped viewport, so
        // the smaller size comes from clipping.
        outside.horizontalOverflow = inside.horizontalOverflow;
        Assert.Equal(inside.text, outside.text);
        // Both settings use the inside box, so only the control itself differs.
        Assert.True(inside.GetMeshGenerationSettings(Game.Box(inside)).fontSize < outside.GetMeshGenerationSettings(Game.Box(inside)).fontSize);
        UnityEngine.UI.Text label = game.Text("item-tip/name");
        // After Wrap is set and the text is made dirty, the mesh still overflows, so the label's
        // own setting does not stop it from widening.
        label.horizontalOverflow = HorizontalWrapMode.Wrap;
        label.SetDirty();
        Assert.Equal(HorizontalWrapMode.Overflow, label.meshSettings.horizontalOverflow);
    }
}
