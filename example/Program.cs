// Plays the host: builds the game stand-in's UI, loads the plug-in as the mod loader does, opens the
// options window and drags the text-size slider to each position given, printing what is drawn.
//   dotnet run --project example -- [--zh] [--scale S] [POSITION ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using TextBoost;
using UnityEngine;
using UnityEngine.UI;

float scale = 1f;
List<float> positions = new List<float>();
for (int i = 0; i < args.Length; i++) {
    if (args[i] == "--zh") Localization.isZHCN = true;
    else if (args[i] == "--scale") scale = float.Parse(args[++i], CultureInfo.InvariantCulture);
    else positions.Add(float.Parse(args[i], CultureInfo.InvariantCulture));
}

GameObject root = GameUI.Build(scale);
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
UIOptionWindow window = root.GetComponentInChildren<UIOptionWindow>(true);
window.TempOptionToUI();
Transform row = window.uiLayoutHeightComp.transform.parent.parent.Find("text-size-boost");
Print();
foreach (float position in positions) {
    Console.WriteLine($"-- slider to {position}");
    row.GetComponentInChildren<Slider>(true).value = position;
    Print();
}

void Print() {
    Console.WriteLine($"{row.GetComponent<Text>().text}: {row.Find("Slider/Handle Slide Area/Handle/Text").GetComponent<Text>().text}");
    foreach (Text t in root.GetComponentsInChildren<Text>(true)) {
        string path = "";
        for (Transform p = t.transform; p != null; p = p.parent) path = "/" + p.name + path;
        string drawn = t.useMeshGenerator
            ? $"{t.meshSettings.fontSize,2} {t.meshSettings.horizontalOverflow}/{t.meshSettings.verticalOverflow}{(t.meshSettings.use2xTexture ? " 2x" : "")}"
            : $"{t.legacySettings.fontSize,2} {t.legacySettings.horizontalOverflow}/{t.legacySettings.verticalOverflow} legacy";
        Console.WriteLine($"  {path,-62} {t.fontSize,2} -> {drawn}, {t.pixelsPerUnit:0.###} px/unit");
    }
}
