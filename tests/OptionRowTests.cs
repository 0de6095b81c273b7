/*
 * Checks the row the plug-in inserts into the options window: where it goes, what it says in each
 * language, and how its slider reaches the boost, the texts and the saved config. Each test calls
 * TempOptionToUI, the window's refresh of its controls, before looking for the row.
 */
using TextBoost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OptionRowTests {
    static Text Label(Transform row, string path) => row.Find(path).GetComponent<Text>();

    [Fact]
    public void FirstRefreshAddsOneRowAfterTheLayoutRow() {
        using Game game = new Game();
        Transform section = game.Root.transform.Find("option-window/content");
        // The second refresh must not add another row; the section starts with three.
        game.Window.TempOptionToUI();
        game.Window.TempOptionToUI();
        Assert.Equal(4, section.childCount);
        RectTransform row = (RectTransform)section.Find("text-size-boost");
        // The new row takes the 40 px slot after layout height, audio moves down one pitch from
        // -120 to -160, and the section grows from 160 to 200.
        Assert.Equal(-120f, row.anchoredPosition.y);
        Assert.Equal(-40f, ((RectTransform)section.Find("ui-scale")).anchoredPosition.y);
        Assert.Equal(-80f, ((RectTransform)section.Find("layout-height")).anchoredPosition.y);
        Assert.Equal(-160f, ((RectTransform)section.Find("audio")).anchoredPosition.y);
        Assert.Equal(200f, ((RectTransform)section).sizeDelta.y);
        // With no Localizer on it, enabling the row leaves the plug-in's own text in place.
        Assert.Null(row.GetComponent<Localizer>());
        Assert.Equal("Text size boost", row.GetComponent<Text>().text);
        Assert.Equal("Off", Label(row, "Slider/Handle Slide Area/Handle/Text").text);
        Slider slider = row.GetComponentInChildren<Slider>(true);
        Assert.Equal(6f, slider.maxValue);
        Assert.Equal("Layout height", section.Find("layout-height").GetComponent<Text>().text);
    }

    [Fact]
    public void SliderAppliesAndSavesTheBoost() {
        using (Game game = new Game()) {
            game.Window.TempOptionToUI();
            Transform row = game.Root.transform.Find("option-window/content/text-size-boost");
            // A slider value of 3 gives a boost of 6, so the item name goes from 14 to 20 and the
            // station title, drawn by the legacy generator, from 16 to 22.
            row.GetComponentInChildren<Slider>(true).value = 3f;
            Assert.Equal(6, Display.Boost);
            Assert.Equal("+6", Label(row, "Slider/Handle Slide Area/Handle/Text").text);
            Assert.Equal(20, game.Text("item-tip/name").meshSettings.fontSize);
            Assert.Equal(22, game.Text("station-window/title").legacySettings.fontSize);
            // The game's own slider keeps working: its listener still fills tempLayoutHeight, and
            // moving it leaves the boost at 6.
            Slider vanilla = game.Window.uiLayoutHeightComp;
            Assert.Equal(2f, vanilla.value);
            vanilla.value = 4f;
            Assert.Equal(4f, game.Window.tempLayoutHeight);
            Assert.Equal(6, Display.Boost);
        }
        // With fresh false, the file written by the slider is kept, so the boost comes back as 6.
        using (Game next = new Game(fresh: false)) {
            next.Window.TempOptionToUI();
            Assert.Equal(6, Display.Boost);
            Assert.Equal("+6", Label(next.Root.transform, "option-window/content/text-size-boost/Slider/Handle Slide Area/Handle/Text").text);
        }
    }

    [Fact]
    public void RowSpeaksChineseWhenTheGameDoes() {
        using Game game = new Game(zh: true);
        game.Window.TempOptionToUI();
        Transform row = game.Root.transform.Find("option-window/content/text-size-boost");
        Assert.Equal("文本字号放大", row.GetComponent<Text>().text);
        Assert.Equal("关闭", Label(row, "Slider/Handle Slide Area/Handle/Text").text);
        Assert.StartsWith("【注意", Label(row, "Text").text);
    }
}
