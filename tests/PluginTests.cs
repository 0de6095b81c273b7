using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using TextBoost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PluginTests {
    [Fact]
    public void StartReadsCatalogInstallsHooksAndRestoresBoost() {
        Directory.CreateDirectory(Path.GetDirectoryName(Game.ConfigPath));
        // The boost is saved before the game loads, so the plug-in has to read it at startup;
        // console output is captured to check its log.
        File.WriteAllText(Game.ConfigPath, "Display.Boost = 4\n");
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try {
            using Game game = new Game(fresh: false);
            Assert.Contains("Read 15 controls in 5 sections.", log.ToString());
            Assert.Equal(12, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains("textboost")));
            Assert.Equal(4, Display.Boost);
            // A boost of 4 at scale 1 adds all 4 points, so 14 becomes 18.
            Assert.Equal(18, game.Text("item-tip/name").meshSettings.fontSize);
        } finally { Console.SetOut(console); }
    }

    [Fact]
    public void MeshSettingsGrowByBoostOverCanvasScale() {
        using Game game = new Game(scale: 4f);
        Canvas canvas = game.Root.GetComponent<Canvas>();
        Text title = game.Text("blueprint-library/title"), star = game.Text("star-panel/name");
        Plugin.ApplyBoost(2);
        // 2 / 4 rounds away from zero to 1; 2 / 5 rounds to 0, raised to 1; 6 / 2 adds 3.
        Assert.Equal(17, title.GetMeshGenerationSettings(Game.Box(title)).fontSize);
        canvas.scaleFactor = 5f;
        Assert.Equal(17, title.GetMeshGenerationSettings(Game.Box(title)).fontSize);
        Plugin.ApplyBoost(6);
        canvas.scaleFactor = 2f;
        Assert.Equal(19, title.GetMeshGenerationSettings(Game.Box(title)).fontSize);
        Assert.True(title.GetMeshGenerationSettings(Game.Box(title)).use2xTexture);
        title.fontSize = 95;
        // 95 plus 3 would be 98, but the size comes out at 96.
        Assert.Equal(96, title.GetMeshGenerationSettings(Game.Box(title)).fontSize);
        // 96 at 2 pixels per unit would sample the 2x atlas at 384.
        Assert.False(title.GetMeshGenerationSettings(Game.Box(title)).use2xTexture);
        // Best fit is off, and the size stays within the text's own limit of 18.
        star.SetDirty();
        Assert.False(star.meshSettings.resizeTextForBestFit);
        Assert.Equal(17, star.meshSettings.fontSize);
    }

    [Fact]
    public void MinimalSettingsGrow() {
        using Game game = new Game();
        Plugin.ApplyBoost(6);
        Text name = game.Text("item-tip/name"), planet = game.Text("planet-panel/name");
        UnityEngine.UI.Youthcat.TextGenerationMinimalSettings s = name.GetMeshGenerationMinimalSettings(Game.Box(name));
        // The bitmap-font planet name keeps 16 here; its boost shows in pixelsPerUnit instead.
        Assert.Equal(20, s.fontSize);
        Assert.True(s.use2xTexture);
        Assert.Equal(16, planet.GetMeshGenerationMinimalSettings(Game.Box(planet)).fontSize);
    }

    [Fact]
    public void LegacySettingsGrow() {
        using Game game = new Game();
        Text title = game.Text("station-window/title");
        Assert.Equal(16, title.legacySettings.fontSize);
        Plugin.ApplyBoost(6);
        // No SetDirty is called between the two reads, so ApplyBoost itself regenerates the
        // title's legacy settings; vertical overflow also changes from the Truncate default.
        Assert.Equal(22, title.legacySettings.fontSize);
        Assert.Equal(VerticalWrapMode.Overflow, title.legacySettings.verticalOverflow);
    }

    [Fact]
    public void BitmapFontsGrowThroughPixelsPerUnit() {
        using Game game = new Game(scale: 2f);
        Text planet = game.Text("planet-panel/name");
        Assert.Equal(1f, planet.pixelsPerUnit);
        Plugin.ApplyBoost(6);
        // A boost of 6 over a scale of 2 is 3, so the 16 px bitmap font is sampled as if the text
        // were 19: 16/19.
        Assert.Equal(16f / 19f, planet.pixelsPerUnit, 5);
        Assert.Equal(16, planet.meshSettings.fontSize);
    }

    [Fact]
    public void ExcludedUncataloguedAndUnscaledTextsAreLeftAlone() {
        using Game game = new Game();
        Plugin.ApplyBoost(6);
        // None of these four grows, whether it is missing from the catalog or excluded.
        foreach (string path in new[] { "station-window/count", "hint", "blueprint-library/search-field/Placeholder", "option-window/content/audio" }) {
            Text t = game.Text(path);
            Assert.Equal(t.fontSize, t.GetMeshGenerationSettings(Game.Box(t)).fontSize);
        }
        Text name = game.Text("item-tip/name");
        // A scale that is zero, negative, NaN or infinite gives no boost at all.
        foreach (float scale in new[] { 0f, -1f, float.NaN, float.PositiveInfinity }) {
            game.Root.GetComponent<Canvas>().scaleFactor = scale;
            Assert.Equal(14, name.GetMeshGenerationSettings(Game.Box(name)).fontSize);
        }
        game.Root.GetComponent<Canvas>().scaleFactor = 1f;
        Plugin.ApplyBoost(0);
        Assert.Equal(14, name.meshSettings.fontSize);
        Assert.Equal(HorizontalWrapMode.Wrap, name.meshSettings.horizontalOverflow);
    }

    [Fact]
    public void PreferredSizesMeasureEnlargedTextAndRestoreTheOwner() {
        using Game game = new Game();
        Plugin.ApplyBoost(6);
        Text name = game.Text("item-tip/name"), query = game.Text("blueprint-library/search-field/Text");
        // The item name has 12 characters at 20 px and half an em each, which gives 120; one line
        // at 20 × 24/20 gives 24.
        Assert.Equal(120f, name.preferredWidth);
        Assert.Equal(24f, name.preferredHeight);
        // Measured through its field, the query keeps 20; drawn afterwards, it shrinks to fit its line.
        Assert.Equal(70f, query.GetComponentInParent<InputField>(false).preferredWidth);
        // At 16, a line is 16 × 24/20 = 19.2 high, which fits the field's 20 px box.
        Assert.Equal(16, query.GetMeshGenerationSettings(Game.Box(query)).fontSize);
        name.text = null;
        Assert.Throws<NullReferenceException>(() => name.preferredWidth);
        name.text = "Copper Ingot";
        Assert.Equal(HorizontalWrapMode.Overflow, name.GetMeshGenerationSettings(Game.Box(name)).horizontalOverflow);
    }

    [Fact]
    public void MovedTextsAreMatchedAfresh() {
        using Game game = new Game();
        Plugin.ApplyBoost(6);
        Text hint = game.Text("hint"), item = game.Text("station-window/storage/viewport/item-name");
        Assert.Equal(14, hint.GetMeshGenerationSettings(Game.Box(hint)).fontSize);
        Assert.Equal(20, item.GetMeshGenerationSettings(new Vector2(200f, 100f)).fontSize);
        item.rectTransform.sizeDelta = new Vector2(200f, 100f);
        hint.gameObject.name = "name";
        // SetParent fires the parent-change hooks, which dirty each text again, so both are
        // matched afresh by their new paths. The renamed hint now sits at item-tip/name and grows
        // to 20, while the item at station-window/item-name no longer matches and drops to 14.
        hint.transform.SetParent(game.Root.transform.Find("item-tip"));
        item.transform.SetParent(game.Root.transform.Find("station-window"));
        Assert.Equal(20, hint.meshSettings.fontSize);
        Assert.Equal(14, item.meshSettings.fontSize);
    }

    [Fact]
    public void UnloadRemovesHooksAndClearsState() {
        // There is no using here because the game is still read after Dispose; Destroy unlinks
        // only the root from its parent, so Find still walks the old tree.
        Game game = new Game();
        Plugin.ApplyBoost(6);
        game.Dispose();
        Assert.False(Harmony.HasAnyPatches("textboost"));
        Assert.Equal(0, Display.Boost);
        Text name = game.Text("item-tip/name");
        Assert.Equal(14, name.GetMeshGenerationSettings(Game.Box(name)).fontSize);
    }

    static Catalog Read(params string[] lines) => Catalog.Read(new StringReader(string.Join("\n", lines)));

    [Fact]
    public void CatalogRefusesBadRowsAndMatchesTheLongestSuffix() {
        // A good row has six tab-separated fields, with a number from 0 to 300 in the fifth.
        const string ok = "S\tKey\tText\tLabel\t14\ta/b";
        // Each bad row is the third line, counting the comment: a missing path, a section name
        // with a space, a blank text, and a number of 301 or -1.
        foreach (string bad in new[] { "S\tKey\tText\tLabel\t14", "S x\tKey\tText\tLabel\t14\ta/b", "S\tKey\t \tLabel\t14\ta/b",
                                       "S\tKey\tText\tLabel\t301\ta/b", "S\tKey\tText\tLabel\t-1\ta/b" })
            Assert.Equal("Invalid control row 3", Assert.Throws<FormatException>(() => Read("# comment", ok, bad)).Message);
        Assert.Equal("Expected at least owner and control: b", Assert.Throws<FormatException>(() => Read("S\tKey\tText\tLabel\t14\tb")).Message);
        // A "(Clone)" suffix counts as the same path, so a/b(Clone) duplicates a/b.
        Assert.Equal("Duplicate path: a/b", Assert.Throws<FormatException>(() => Read(ok, "S\tOther\tText\tLabel\t0\ta/b(Clone)")).Message);
        Assert.Equal("Empty control catalog", Assert.Throws<FormatException>(() => Read("# only a comment", "")).Message);

        Catalog c = Read("# comment", "", ok, "S\tLong\tText\tLabel\t300\tx/a/b");
        // Both paths end in a/b. The longer suffix x/a/b wins for /root/x/a/b, and /root/b matches
        // neither, since no path is just b.
        Assert.Equal("Key", c.Match("/root/a/b").Key);
        Assert.Equal("Long", c.Match("/root/x/a/b").Key);
        Assert.Null(c.Match("/root/b"));
        Assert.Equal(new[] { "S" }, c.Sections);
    }
}
