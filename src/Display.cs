/*
 * Enlarges Unity UI text by patching Text and InputField with Harmony. Each text is bound to a
 * catalog control through its hierarchy path, and only candidates are boosted. The
 * generation-settings postfixes ask Target for a size and VisibilityPolicy for a plan, then
 * rewrite size, best fit, overflow and atlas flags; non-dynamic fonts are scaled through
 * pixelsPerUnit instead. Bindings are cached per Text and dropped on enable, reparenting or a
 * boost change. GameOptionRow clones an options row into a slider that calls Plugin.ApplyBoost,
 * and Language picks between the Chinese and English labels.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Youthcat;

namespace TextBoost;

internal static class Display {
    static Catalog catalog;
    static int boost;
    [ThreadStatic] static Text measuring; // owner of a preferredWidth/Height expansion
    internal static bool Active => boost > 0;
    internal static int Boost => boost;

    // A binding is intrinsic to the component and its parents: resolved once, by
    // name, path component by path component, against the catalog. Runtime reparent
    // simply installs a new binding for the component. No subtree is ever trusted.
    sealed class Binding {
        internal string Path;
        internal Control Control;
        internal VisibilityPolicy.Role Role;
        /// <summary>
        /// ContextOf fills these lazily. ContextReady guards the one-time parent lookups, so Input
        /// and Clipped mean nothing until it is set.
        /// </summary>
        internal bool ContextReady, Clipped;
        internal InputField Input;
    }
    /// <summary>
    /// The table is keyed weakly on the Text, so a destroyed component does not keep its binding
    /// alive. It is replaced wholesale, not cleared, when the boost changes and on Dispose.
    /// </summary>
    static ConditionalWeakTable<Text, Binding> cache = new ConditionalWeakTable<Text, Binding>();
    static readonly ConditionalWeakTable<Text, Binding>.CreateValueCallback create = MakeBinding;

    internal static void Initialize(Catalog c) { catalog = c; }
    internal static void SetBoost(int pixels) {
        // Clamps to 0..MaxPixels, so -3 becomes 0 and 20 becomes 12. An unchanged value returns
        // without touching any text.
        pixels = Math.Max(0, Math.Min(BoostPolicy.MaxPixels, pixels));
        if (pixels == boost) return;
        boost = pixels;
        cache = new ConditionalWeakTable<Text, Binding>();
        // Force re-generation with the new size. Never serialise through get_text().
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>()) {
            // Only active, enabled candidates are marked dirty. Looking up their binding here also
            // fills the new cache.
            if (t != null && t.isActiveAndEnabled && BoostPolicy.Candidate(BindingOf(t).Control)) t.SetDirty();
        }
    }
    internal static void Dispose() { boost = 0; catalog = null; measuring = null; cache = new ConditionalWeakTable<Text, Binding>(); }

    internal static string PathOf(Transform t) {
        List<string> parts = new List<string>(16);
        // Walks from the component up to the scene root, escaping each name. A Text named Label
        // under Canvas/Panel gives /Canvas/Panel/Label.
        for (; t != null; t = t.parent) parts.Add(Paths.Segment(t.name));
        parts.Reverse();
        return "/" + string.Join("/", parts);
    }
    static Binding MakeBinding(Text text) {
        string path = PathOf(text.transform);
        // Match returns null when no catalog suffix fits, and Candidate then rejects the text. The
        // catalog must have been set by Initialize before any lookup.
        Control control = catalog.Match(path);
        return new Binding { Path = path, Control = control, Role = VisibilityPolicy.Classify(control) };
    }
    static Binding BindingOf(Text t) => cache.GetValue(t, create);
    internal static int Target(Text t, int original) {
        // 0 means leave the size unchanged; so is a size already at or above the maximum.
        if (original <= 0 || original >= BoostPolicy.MaxSize || !Active || t == null) return 0;
        if (!BoostPolicy.Candidate(BindingOf(t).Control)) return 0;
        float scale = CanvasScale(t);
        if (scale <= 0f) return 0;
        // The boost is given in screen pixels, so it is divided by the root canvas scale. Boost 6
        // adds 4 at scale 1.5 and 2 at scale 4 (1.5 rounds away from zero). At scale 20 the 0.3
        // rounds to 0 and is raised to 1.
        int delta = (int)Math.Round(boost / scale, MidpointRounding.AwayFromZero);
        if (delta < 1) delta = 1;
        // Capped at MaxSize: an original of 94 with a delta of 4 gives 96, not 98.
        return (int)Math.Min(BoostPolicy.MaxSize, (long)original + delta);
    }
    internal static float CanvasScale(Text t) {
        Canvas canvas = t != null ? t.canvas : null;
        Canvas root = canvas != null ? canvas.rootCanvas : null;
        float scale = root != null ? root.scaleFactor : 0f;
        // A missing canvas, or a zero, negative, NaN or infinite scale factor, yields 0, which
        // Target treats as leaving the size unchanged.
        return scale > 0f && !float.IsNaN(scale) && !float.IsInfinity(scale) ? scale : 0f;
    }
    internal static int Effective(Text t) { int target = t == null ? 0 : Target(t, t.fontSize); return target > 0 ? target : t == null ? 0 : t.fontSize; }

    // Enabling or moving a text drops its cached binding.
    internal static void ForgetText(Text __instance) { if (Active) cache.Remove(__instance); }
    internal static void ForgetGraphic(Graphic __instance) { if (Active && __instance is Text t) cache.Remove(t); }
    static void ContextOf(Text t, Binding b) {
        if (b.ContextReady) return;
        // Upward only: authoritative, O(clipping depth), never a subtree scan.
        b.Input = t.GetComponentInParent<InputField>(true);
        b.Clipped = t.GetComponentInParent<Mask>(true) != null ||
                    t.GetComponentInParent<RectMask2D>(true) != null ||
                    t.GetComponentInParent<ScrollRect>(true) != null;
        b.ContextReady = true;
    }
    static bool NeedMeasure => Active;
    /// <summary>
    /// A default frame has Entered false, so EndMeasure leaves the owner alone when measuring was
    /// off at entry.
    /// </summary>
    internal readonly struct MeasureFrame {
        internal readonly bool Entered; internal readonly Text Previous;
        internal MeasureFrame(Text owner) { Entered = true; Previous = owner; }
    }
    // Track the text whose preferred size is being measured; nested measurements
    // restore the previous owner when they finish.
    internal static void BeginTextMeasure(Text __instance, out MeasureFrame __state) {
        __state = default; if (!NeedMeasure) return;
        // The previous owner is saved in the frame before this text becomes the owner, which gives
        // nested measurements a stack through Harmony's __state.
        __state = new MeasureFrame(measuring); measuring = __instance;
    }
    internal static void BeginInputMeasure(InputField __instance, out MeasureFrame __state) {
        __state = default; if (!NeedMeasure) return;
        // For an input field the owner is its text component, so Choose recognises that text as
        // the one being measured.
        __state = new MeasureFrame(measuring); measuring = __instance.textComponent;
    }
    /// <summary>
    /// Runs as a finalizer, so the owner is restored even when the measured getter throws.
    /// </summary>
    internal static void EndMeasure(MeasureFrame __state) { if (__state.Entered) measuring = __state.Previous; }
    static VisibilityPolicy.Result Choose(Text t, Font font, int original, int requested, Vector2 box, bool wraps, bool truncates, bool fit) {
        // No target, or a target equal to the current size, gives an empty result, which every
        // caller treats as no change.
        if (requested == 0 || requested == original) return default;
        Binding context = BindingOf(t); ContextOf(t, context);
        int min = 0, cap = 0;
        if (fit) {
            min = t.resizeTextMinSize; cap = t.resizeTextMaxSize;
            // When best fit is on, its bounds go to the plan. Text using the mesh generator gets a
            // floor of 3 and a ceiling of twice its font size, so bounds 2 and 60 at size 14
            // become 3 and 28.
            if (t.useMeshGenerator) { min = Math.Max(min, 3); cap = Math.Min(cap, t.fontSize * 2); }
        }
        // The last flag tells the plan whether this text is the one whose preferred width or
        // height is being measured right now.
        return VisibilityPolicy.Plan(context.Role, original, requested, box.x, box.y,
            VisibilityPolicy.LineEm(font.lineHeight, font.fontSize), t.text,
            context.Input != null, context.Input != null && context.Input.multiLine,
            context.Clipped, wraps, truncates, fit, min, cap, ReferenceEquals(t, measuring));
    }
    internal static void Mesh(Text __instance, ref UnityEngine.UI.Youthcat.TextGenerationSettings __result) {
        if (!Active || __result.font == null) return;
        bool dynamic = __result.font.dynamic;
        // Dynamic fonts are resized in the settings. For other fonts the component size is used
        // only to plan, and Pixels applies the result.
        int original = dynamic ? __result.fontSize : __instance.fontSize;
        var r = Choose(__instance, __result.font, original, Target(__instance, original),
            __result.generationExtents, __result.horizontalOverflow == HorizontalWrapMode.Wrap,
            __result.verticalOverflow == VerticalWrapMode.Truncate, __result.resizeTextForBestFit);
        if (r.Size <= 0) return;
        if (dynamic) __result.fontSize = r.Size;
        // Once a size is chosen, best fit is switched off, and overflow is opened only on the axes
        // the plan marks.
        __result.resizeTextForBestFit = false;
        if (r.OpenWidth) __result.horizontalOverflow = HorizontalWrapMode.Overflow;
        if (r.OpenHeight) __result.verticalOverflow = VerticalWrapMode.Overflow;
        // Enlarged dynamic text may skip the 2x atlas when the policy says so.
        if (dynamic && r.Size > original && __result.use2xTexture && VisibilityPolicy.AvoidExtraSampling(r.Size, __instance.pixelsPerUnit)) __result.use2xTexture = false;
    }
    internal static void Tiny(Text __instance, ref TextGenerationMinimalSettings __result) {
        // The minimal settings carry no wrap, truncation or best-fit data, so all three are passed
        // as false, and only dynamic fonts are handled.
        if (!Active || __result.font == null || !__result.font.dynamic) return;
        int original = __result.fontSize;
        var r = Choose(__instance, __result.font, original, Target(__instance, original),
            __result.generationExtents, false, false, false);
        if (r.Size <= 0) return;
        __result.fontSize = r.Size;
        if (r.Size > original && __result.use2xTexture && VisibilityPolicy.AvoidExtraSampling(r.Size, __instance.pixelsPerUnit)) __result.use2xTexture = false;
    }
    internal static void Legacy(Text __instance, ref UnityEngine.TextGenerationSettings __result) {
        if (!Active || __result.font == null) return;
        bool dynamic = __result.font.dynamic;
        int original = dynamic ? __result.fontSize : __instance.fontSize;
        var r = Choose(__instance, __result.font, original, Target(__instance, original),
            __result.generationExtents, __result.horizontalOverflow == HorizontalWrapMode.Wrap,
            __result.verticalOverflow == VerticalWrapMode.Truncate, __result.resizeTextForBestFit);
        if (r.Size <= 0) return;
        if (dynamic) __result.fontSize = r.Size;
        __result.resizeTextForBestFit = false;
        if (r.OpenWidth) __result.horizontalOverflow = HorizontalWrapMode.Overflow;
        if (r.OpenHeight) __result.verticalOverflow = VerticalWrapMode.Overflow;
    }
    // Non-dynamic fonts cannot be regenerated at a larger size, so their text is
    // enlarged by lowering the pixels per unit in proportion to the chosen size.
    internal static void Pixels(Text __instance, ref float __result) {
        if (!Active) return;
        Font font = __instance.font;
        if (font == null || font.dynamic || font.fontSize <= 0) return;
        int original = __instance.fontSize;
        Rect r = __instance.rectTransform.rect;
        var choice = Choose(__instance, font, original, Target(__instance, original), r.size,
            __instance.horizontalOverflow == HorizontalWrapMode.Wrap, __instance.verticalOverflow == VerticalWrapMode.Truncate,
            __instance.resizeTextForBestFit);
        // Pixels per unit is scaled by the original size over the chosen size. A value of 1 at
        // size 14 planned up to 18 becomes about 0.78.
        if (choice.Size > 0) __result = __result * original / choice.Size;
    }
    /// <summary>
    /// A missing target method throws MissingMethodException and stops the install at that hook;
    /// patches applied before it stay in place.
    /// </summary>
    internal static void Install(Harmony h) {
        Hook(h, typeof(Text), "GetMeshGenerationSettings", nameof(Mesh));
        Hook(h, typeof(Text), "GetMeshGenerationMinimalSettings", nameof(Tiny));
        Hook(h, typeof(Text), "GetGenerationSettings", nameof(Legacy));
        Hook(h, typeof(Text), "get_pixelsPerUnit", nameof(Pixels));
        MeasureHook(h, typeof(Text), "get_preferredWidth", nameof(BeginTextMeasure));
        MeasureHook(h, typeof(Text), "get_preferredHeight", nameof(BeginTextMeasure));
        MeasureHook(h, typeof(InputField), "get_preferredWidth", nameof(BeginInputMeasure));
        MeasureHook(h, typeof(InputField), "get_preferredHeight", nameof(BeginInputMeasure));
        Hook(h, typeof(Text), "OnEnable", nameof(ForgetText), before: true);
        Hook(h, typeof(Graphic), "OnTransformParentChanged", nameof(ForgetGraphic), before: true);
        Hook(h, typeof(Graphic), "OnCanvasHierarchyChanged", nameof(ForgetGraphic), before: true);
    }
    static void MeasureHook(Harmony h, Type t, string getter, string enter) {
        MethodInfo o = AccessTools.DeclaredMethod(t, getter) ?? throw new MissingMethodException(t.FullName, getter);
        // Among other patches on the getter, the prefix runs first and the finalizer last, so the
        // owner covers the whole measurement.
        h.Patch(o, prefix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(Display), enter)) { priority = Priority.First },
            finalizer: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(Display), nameof(EndMeasure))) { priority = Priority.Last });
    }
    static void Hook(Harmony h, Type t, string original, string patch, bool before = false) {
        MethodInfo o = AccessTools.DeclaredMethod(t, original) ?? throw new MissingMethodException(t.FullName, original);
        HarmonyMethod method = new HarmonyMethod(AccessTools.DeclaredMethod(typeof(Display), patch));
        if (before) h.Patch(o, prefix: method);
        else h.Patch(o, postfix: method);
    }
}

internal static class GameOptionRow {
    internal static void Install(Harmony harmony) {
        MethodInfo target = AccessTools.DeclaredMethod(typeof(UIOptionWindow), "TempOptionToUI");
        // If the refresh method is missing, this only warns and leaves the options window
        // unchanged.
        if (target == null) { Warn("The options window refresh was not found; the text-size slider is not added."); return; }
        harmony.Patch(target, postfix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(GameOptionRow), nameof(AfterRefresh))));
    }
    const string RowName = "text-size-boost";
    /// <summary>
    /// Slider positions map to these boosts, so position 3 applies 6 pixels. The last entry equals
    /// MaxPixels.
    /// </summary>
    static readonly int[] Pixels = { 0, 2, 4, 6, 8, 10, 12 };
    /// <summary>
    /// Shared by every warning, so only the first message is logged.
    /// </summary>
    static bool warned;

    // Postfix of UIOptionWindow.TempOptionToUI.
    static void AfterRefresh(UIOptionWindow __instance) { try { Ensure(__instance); } catch (Exception e) { Warn("The text-size slider could not be added: " + e.Message); } }

    /// <summary>
    /// Runs after every refresh of the window. The row is built only once and found afterwards by
    /// its name under the section; later refreshes only resync it.
    /// </summary>
    static void Ensure(UIOptionWindow window) {
        Slider vanilla = window != null ? window.uiLayoutHeightComp : null;
        if (vanilla == null) return;
        // The row holding the layout-height slider is the template, and its parent is the section
        // that lists the rows.
        Transform host = vanilla.transform.parent;
        Transform section = host != null ? host.parent : null;
        if (host == null || section == null) return;
        Transform existing = section.Find(RowName);
        if (existing != null) { Sync(existing); return; }

        RectTransform template = host.GetComponent<RectTransform>();
        // Rows are placed at a fixed 40px pitch instead of relying on a layout pass.
        GameObject clone = UnityEngine.Object.Instantiate(host.gameObject, section, false);
        clone.name = RowName;
        // Keep the clone inactive while it is being rebuilt.
        clone.SetActive(false);
        RectTransform clonedRow = clone.GetComponent<RectTransform>();
        // Rows below the template move down by one 40px row; the clone takes the freed slot.
        float top = template != null ? template.anchoredPosition.y : 0f;
        for (int i = 0; i < section.childCount; i++) {
            RectTransform row = section.GetChild(i) as RectTransform;
            if (row == null || row == clonedRow || row == template) continue;
            // Rows more than 10 below the template move down 40. With the template at -120, a row
            // at -160 goes to -200, and the clone takes -160.
            if (row.anchoredPosition.y < top - 10f) row.anchoredPosition = new Vector2(row.anchoredPosition.x, row.anchoredPosition.y - 40f);
        }
        if (clonedRow != null) clonedRow.anchoredPosition = new Vector2(template != null ? template.anchoredPosition.x : 0f, top - 40f);
        RectTransform sectionRect = section as RectTransform;
        // The section grows by one 40px row so that its size covers the added row.
        if (sectionRect != null) sectionRect.sizeDelta = new Vector2(sectionRect.sizeDelta.x, sectionRect.sizeDelta.y + 40f);
        Build(clone);
        clone.SetActive(true);
        Sync(clone.transform);
    }

    static void Build(GameObject clone) {
        StripLocalizers(clone);

        Text title = clone.GetComponent<Text>();
        // The clone's own Text is the title. Its child named Text holds the notice, which may
        // overflow in both directions.
        if (title != null) { title.text = Language.Pick("文本字号放大", "Text size boost"); title.alignment = TextAnchor.MiddleLeft; }
        Transform notice = clone.transform.Find("Text");
        if (notice != null) { Text text = notice.GetComponent<Text>(); if (text != null) { text.text = Notice(); text.alignment = TextAnchor.MiddleLeft; text.horizontalOverflow = HorizontalWrapMode.Overflow; text.verticalOverflow = VerticalWrapMode.Overflow; } }

        Slider slider = clone.GetComponentInChildren<Slider>(true);
        if (slider != null) {
            slider.minValue = 0; slider.maxValue = Pixels.Length - 1; slider.wholeNumbers = true;
            // Listeners copied from the template are removed, so moving this slider no longer
            // drives the original setting.
            slider.onValueChanged.RemoveAllListeners();
            slider.onValueChanged.AddListener(_ => OnSlide(slider));
        }
    }

    static string Notice() => Language.Pick("【注意：字号放大仅针对部分可放大文本有效，且放大后可能会出现文本重叠】", "[Note] Font scaling only applies to some scalable text, and enlarged text may overlap.");

    // Remove inherited localizer components so they do not overwrite the new texts.
    static void StripLocalizers(GameObject target) {
        foreach (Component c in target.GetComponentsInChildren<Component>(true)) {
            if (c == null) continue;
            string name = c.GetType().Name;
            if (name.IndexOf("Localiz", StringComparison.Ordinal) >= 0 || name.IndexOf("Translate", StringComparison.Ordinal) >= 0)
                UnityEngine.Object.Destroy(c);
        }
    }

    static void Sync(Transform row) {
        Text title = row.GetComponent<Text>();
        if (title != null) title.text = Language.Pick("文本字号放大", "Text size boost");
        Transform notice = row.Find("Text");
        Text noticeText = notice != null ? notice.GetComponent<Text>() : null;
        if (noticeText != null && noticeText.text != Notice()) noticeText.text = Notice();

        Slider slider = row.GetComponentInChildren<Slider>(true);
        if (slider == null) return;
        // A boost not in the table, such as 5, maps to position 0.
        int index = Index(Mathf.Clamp(Display.Boost, 0, BoostPolicy.MaxPixels));
        // Listeners are removed while the value is set, so syncing does not call OnSlide and apply
        // the boost again.
        slider.onValueChanged.RemoveAllListeners();
        slider.value = index;
        slider.onValueChanged.AddListener(_ => OnSlide(slider));
        UpdateValueText(row, index);
    }

    static void OnSlide(Slider slider) {
        int index = Mathf.Clamp(Mathf.RoundToInt(slider.value), 0, Pixels.Length - 1);
        Plugin.ApplyBoost(Pixels[index]);
        // The slider's parent is taken as the row, which matches the Slider/... path that
        // UpdateValueText looks up.
        UpdateValueText(slider.transform.parent, index);
    }

    static void UpdateValueText(Transform row, int index) {
        Transform label = row.Find("Slider/Handle Slide Area/Handle/Text");
        Text text = label != null ? label.GetComponent<Text>() : null;
        if (text == null) return;
        text.text = Pixels[index] == 0 ? Language.Pick("关闭", "Off") : "+" + Pixels[index];
    }

    static int Index(int pixels) {
        for (int i = 0; i < Pixels.Length; i++) if (Pixels[i] == pixels) return i;
        return 0;
    }

    static void Warn(string message) {
        if (warned) return;
        warned = true;
        Plugin.LogSource?.LogWarning(message);
    }
}

internal static class Language {
    /// <summary>
    /// Defaults to English; replacing the delegate selects the Chinese strings.
    /// </summary>
    internal static Func<bool> IsChinese = () => false;
    internal static string Pick(string zh, string en) => IsChinese.Invoke() ? zh : en;
}
