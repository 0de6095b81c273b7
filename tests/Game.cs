using System;
using System.IO;
using TextBoost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game stand-in's UI with the plug-in loaded as the mod loader loads it; destroying it unloads both.
sealed class Game : IDisposable {
    internal const string ConfigPath = "BepInEx/config/textboost.cfg";
    internal readonly GameObject Root, Loader;

    /// <summary>
    /// The language flag is set before Build, so the option rows' Localizers read it on their first
    /// OnEnable.
    /// </summary>
    internal Game(float scale = 1f, bool fresh = true, bool zh = false) {
        if (fresh && File.Exists(ConfigPath)) File.Delete(ConfigPath);
        Localization.isZHCN = zh;
        Root = GameUI.Build(scale);
        Loader = new GameObject("BepInEx_Manager");
        Loader.AddComponent<Plugin>();
    }

    internal Text Text(string path) => Root.transform.Find(path).GetComponent<Text>();
    internal static Vector2 Box(Text t) => t.rectTransform.rect.size;
    internal UIOptionWindow Window => Root.GetComponentInChildren<UIOptionWindow>(true);

    public void Dispose() {
        UnityEngine.Object.Destroy(Loader);
        UnityEngine.Object.Destroy(Root);
    }
}
