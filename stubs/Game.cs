// Stand-in for the game: its options window, its language setting, the localizer on its labels and
// one small UI whose texts sit at the paths of src/controls.tsv. It is not the game.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public static class Localization {
    public static bool isZHCN;
}

// Sets its label's text whenever it is enabled, as the game's does.
public class Localizer : MonoBehaviour {
    public string en, zh;
    void OnEnable() { Text t = GetComponent<Text>(); if (t != null) t.text = Localization.isZHCN ? zh : en; }
}

public class UIOptionWindow : MonoBehaviour {
    public Slider uiLayoutHeightComp;
    public float tempLayoutHeight = 2f;

    // Copies the options being edited into the window's controls.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TempOptionToUI() { uiLayoutHeightComp.value = tempLayoutHeight; }
}

public static class GameUI {
    /// <summary>The game's UI under one root canvas of the given scale.</summary>
    public static GameObject Build(float scale) {
        // Unity's Font exposes fontSize, lineHeight and dynamic as read-only values taken from the
        // font asset, so these initializers work only because this stub lets them be set.
        Font font = new Font { fontSize = 20, lineHeight = 24 }, bitmap = new Font { dynamic = false, fontSize = 16, lineHeight = 18 };
        GameObject root = new GameObject("UI Root");
        root.AddComponent<Canvas>().scaleFactor = scale;

        // Options: a section of rows at a 40 px pitch.
        UIOptionWindow window = Node(root, "option-window").AddComponent<UIOptionWindow>();
        GameObject section = Node(window.gameObject, "content", 600, 160);
        Row(section, "ui-scale", -40, "UI scale", "界面缩放", font);
        GameObject layout = Row(section, "layout-height", -80, "Layout height", "布局高度", font);
        Label(layout, "Text", "Takes effect after restart.", font, 12, 300, 20);
        GameObject handle = Node(Node(Node(layout, "Slider"), "Handle Slide Area"), "Handle");
        Label(handle, "Text", "2", font, 12, 40, 20);
        Slider slider = window.uiLayoutHeightComp = handle.transform.parent.parent.gameObject.AddComponent<Slider>();
        slider.maxValue = 4f; slider.wholeNumbers = true;
        slider.onValueChanged.AddListener(v => window.tempLayoutHeight = v);
        Row(section, "audio", -120, "Audio", "音频", font);

        GameObject tip = Node(root, "item-tip");
        Label(tip, "name", "Copper Ingot", font, 14, 100, 20, true);
        Label(tip, "desc", "Smelted from copper ore.\nUsed in circuits and motors.", font, 14, 200, 40, true);
        GameObject props = Node(tip, "props");
        Label(props, "property", "Stack", font, 14, 80, 20);
        Label(props, "value", "100", font, 14, 40, 20);

        GameObject station = Node(root, "station-window");
        Text title = Label(station, "title", "Interstellar Station", font, 16, 300, 24);
        title.useMeshGenerator = false;
        title.SetDirty();
        Label(station, "count", "1200 / 5000", font, 14, 80, 20);
        GameObject storage = Node(station, "storage");
        storage.AddComponent<ScrollRect>();
        GameObject viewport = Node(storage, "viewport");
        viewport.AddComponent<Mask>();
        Label(viewport, "item-name", "Copper Ingot", font, 14, 120, 17);

        GameObject planet = Node(root, "planet-panel");
        Label(planet, "name", "Mariner", bitmap, 16, 120, 20);
        Label(planet, "resource-name", "Iron Ore", font, 14, 80, 20);

        GameObject star = Node(root, "star-panel");
        Text starName = Label(star, "name", "Alpha Centauri", font, 14, 160, 20);
        starName.resizeTextForBestFit = true; starName.resizeTextMinSize = 10; starName.resizeTextMaxSize = 18;
        starName.SetDirty();
        Label(star, "resource-value", "2.4M", font, 14, 60, 20);

        GameObject library = Node(root, "blueprint-library");
        Label(library, "title", "Blueprint Library", font, 16, 300, 24);
        Label(library, "name", "Smelter Array", font, 14, 120, 20);
        GameObject search = Node(library, "search-field", 200, 20);
        InputField input = search.AddComponent<InputField>();
        input.textComponent = Label(search, "Text", "smelter", font, 14, 200, 20);
        Label(search, "Placeholder", "Search...", font, 14, 200, 20);

        Label(root, "hint", "Press F1 for help", font, 14, 200, 20);
        return root;
    }

    static GameObject Node(GameObject parent, string name, float width = 0f, float height = 0f) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    static Text Label(GameObject parent, string name, string text, Font font, int size, float width, float height, bool wraps = false) {
        Text t = Node(parent, name, width, height).AddComponent<Text>();
        t.text = text; t.font = font; t.fontSize = size;
        t.horizontalOverflow = wraps ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow;
        t.SetDirty();
        return t;
    }

    static GameObject Row(GameObject section, string name, float y, string en, string zh, Font font) {
        Text title = Label(section, name, en, font, 14, 200, 30);
        ((RectTransform)title.transform).anchoredPosition = new Vector2(0f, y);
        title.gameObject.SetActive(false);
        Localizer localizer = title.gameObject.AddComponent<Localizer>();
        localizer.en = en; localizer.zh = zh;
        title.gameObject.SetActive(true);
        return title.gameObject;
    }
}
