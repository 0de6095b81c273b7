using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace TextBoost;

/// <summary>
/// What the mod loader creates: reads the catalog beside this DLL, installs the hooks and restores
/// the saved boost.
/// </summary>
[BepInPlugin(Guid, "TextBoost", "1.0.0")]
public class Plugin : BaseUnityPlugin {
    const string Guid = "textboost";
    internal static ManualLogSource LogSource;
    static ConfigEntry<int> saved;
    Harmony harmony;

    void Awake() {
        LogSource = Logger;
        saved = Config.Bind("Display", "Boost", 0, "Text size boost in screen pixels, 0 to 12.");
        // A missing or invalid catalog is not caught: the loader reports the exception.
        Catalog catalog;
        using (StreamReader reader = File.OpenText(Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "controls.tsv")))
            catalog = Catalog.Read(reader);
        Display.Initialize(catalog);
        LogSource.LogInfo("Read " + catalog.Suffixes.Count + " controls in " + catalog.Sections.Count + " sections.");
        Language.IsChinese = () => Localization.isZHCN;
        harmony = new Harmony(Guid);
        Display.Install(harmony);
        GameOptionRow.Install(harmony);
        ApplyBoost(saved.Value);
    }

    internal static void ApplyBoost(int pixels) {
        Display.SetBoost(pixels);
        saved.Value = Display.Boost;
    }

    void OnDestroy() {
        harmony?.UnpatchAll(harmony.Id);
        Display.Dispose();
    }
}
