/*
 * Adds a button to the game's inventory split dialog that sets the split slider from the player's
 * carry weight. When InventoryGui.ShowSplitDialog runs, a Harmony postfix records the item and
 * inventory passed to it and finds the dialog's slider. On the first open it also clones one of
 * the dialog's buttons, and it can apply the amount at once. The button click and an optional
 * hotkey, polled in an InventoryGui.Update postfix, both call ApplyMaxWeight with the captured
 * static item, inventory and slider. They therefore act on whichever dialog was opened last.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace SplitToWeight
{
    [BepInPlugin(PluginGuid, PluginName, "1.2.0")]
    public class SplitToWeightPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID serves both as the plugin id and as the Harmony instance id in Awake.
        /// </summary>
        public const string PluginGuid = "calledor.splittoweight";
        public const string PluginName = "Split To Weight";

        /// <summary>
        /// Assigned in Awake; the patch classes log through it.
        /// </summary>
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> AutoApply;
        internal static ConfigEntry<KeyCode> Hotkey;
        internal static ConfigEntry<string> ButtonLabel;
        internal static ConfigEntry<float> ButtonOffsetX, ButtonOffsetY, ButtonWidth, ButtonHeight;
        internal static ConfigEntry<bool> DumpHierarchy;

        void Awake()
        {
            Log = Logger;

            AutoApply = Config.Bind("General", "AutoApply", false,
                "If true, the split slider starts at the max that fits your carry weight.");

            Hotkey = Config.Bind("General", "Hotkey", KeyCode.None,
                "Optional key that sets the slider to the max that fits. None = disabled.");

            ButtonLabel   = Config.Bind("Button", "Label",   "Max", "Text on the button.");
            ButtonOffsetX = Config.Bind("Button", "OffsetX", 120f,  "Horizontal offset from the slider's center.");
            ButtonOffsetY = Config.Bind("Button", "OffsetY", 30f,   "Vertical offset from the slider's center (positive = up).");
            ButtonWidth   = Config.Bind("Button", "Width",   70f,   "Button width.");
            ButtonHeight  = Config.Bind("Button", "Height",  30f,   "Button height.");

            DumpHierarchy = Config.Bind("Debug", "DumpHierarchy", false,
                "Logs split-dialog diagnostics once, to help fix problems.");

            // Runs after every Bind call, so the postfixes never read an unbound ConfigEntry.
            new Harmony(PluginGuid).PatchAll();
        }

        // Sets the slider from the player's free carry weight.
        internal static void ApplyMaxWeight(Slider slider, ItemDrop.ItemData item, Inventory source)
        {
            // With no local player, item or slider, the slider keeps its current value.
            Player player = Player.m_localPlayer;
            if (player == null || item == null || slider == null) return;

            Inventory playerInv = player.GetInventory();
            float unitWeight = item.m_shared.m_weight;
            // Negative when the player is already over the carry limit.
            float freeWeight = player.GetMaxCarryWeight() - playerInv.GetTotalWeight();

            // Splitting from the player's own inventory: the smallest amount that gets back under the limit.
            if (source == playerInv)
            {
                // Not overloaded means nothing to shed, and a weightless item can't lower the
                // weight; this also avoids dividing by zero.
                if (freeWeight >= 0f || unitWeight <= 0f) return;
                // Smallest count whose weight covers the excess, e.g. freeWeight -7 and unitWeight
                // 2 give 3.5, rounded up to 4.
                int excess = Mathf.CeilToInt(-freeWeight / unitWeight);
                slider.value = Mathf.Clamp(excess, slider.minValue, slider.maxValue);
                return;
            }

            // Weightless items always fit.
            if (unitWeight <= 0f)
            {
                // With no unit weight there is no limit to compute, so the whole slider range is
                // allowed.
                slider.value = slider.maxValue;
                return;
            }

            // Rounds down so the result never exceeds free weight, e.g. 10 free and unit 3 give 3.
            // A negative freeWeight gives a negative count, which the clamp raises to minValue.
            int fits = Mathf.FloorToInt(freeWeight / unitWeight);
            slider.value = Mathf.Clamp(fits, slider.minValue, slider.maxValue);
        }
    }

    // Captures the open dialog's item and inventory, and finds its slider and buttons.
    [HarmonyPatch(typeof(InventoryGui), "ShowSplitDialog")]
    internal static class ShowSplitDialogPatch
    {
        /// <summary>
        /// Created once and reused for later dialogs. Unity's == reports a destroyed button as
        /// null, which lets it be rebuilt.
        /// </summary>
        static Button weightButton;
        /// <summary>
        /// Keeps the field diagnostics to one run per session.
        /// </summary>
        static bool diagnosticsDone;

        /// <summary>
        /// Overwritten on every dialog open, then read by the click handler and UpdatePatch.
        /// </summary>
        internal static ItemDrop.ItemData curItem;
        internal static Inventory curInv;
        internal static Slider curSlider;

        static void Postfix(InventoryGui __instance, object[] __args)
        {
            // Arguments are taken by position: the first as the item and the second as the
            // inventory. A missing argument or one of another type leaves the value null.
            curItem = __args.Length > 0 ? __args[0] as ItemDrop.ItemData : null;
            curInv  = __args.Length > 1 ? __args[1] as Inventory : null;

            if (SplitToWeightPlugin.DumpHierarchy.Value && !diagnosticsDone)
            {
                diagnosticsDone = true;
                LogSplitFields();
            }

            // Searched again on every open rather than cached, since it comes from this gui
            // instance.
            curSlider = FindSlider(__instance);
            if (curSlider == null)
            {
                SplitToWeightPlugin.Log.LogWarning("Could not find the split dialog's slider. See log above.");
                return;
            }

            // The button is created before AutoApply runs, so a missing button container doesn't
            // stop the slider from being set.
            if (weightButton == null) CreateButton(curSlider);

            if (SplitToWeightPlugin.AutoApply.Value)
                SplitToWeightPlugin.ApplyMaxWeight(curSlider, curItem, curInv);
        }

        static void OnWeightButtonClicked()
        {
            // Reads the statics at click time, so it acts on the currently open dialog.
            SplitToWeightPlugin.ApplyMaxWeight(curSlider, curItem, curInv);
        }

        // Logs every field whose name or type mentions "split".
        static void LogSplitFields()
        {
            // Lists public and non-public instance fields declared on InventoryGui.
            FieldInfo[] fields = typeof(InventoryGui)
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo f in fields)
            {
                string n = f.Name.ToLowerInvariant();
                string t = f.FieldType.Name.ToLowerInvariant();
                if (n.Contains("split") || t.Contains("split"))
                    SplitToWeightPlugin.Log.LogInfo("InventoryGui field: " + f.Name + " (" + f.FieldType.FullName + ")");
            }
        }

        static Slider FindSlider(InventoryGui gui)
        {
            // First look for a Slider field whose *name* contains "split".
            FieldInfo[] fields = typeof(InventoryGui)
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo f in fields)
            {
                // Only fields declared exactly as Slider qualify.
                if (f.FieldType != typeof(Slider)) continue;
                if (!f.Name.ToLowerInvariant().Contains("split")) continue;
                // A field that holds null here doesn't end the search; the loop moves on to the
                // next field.
                Slider s = f.GetValue(gui) as Slider;
                if (s != null) return s;
            }

            // No field matched, so look for an active slider whose path mentions "split".
            // false skips inactive sliders, so a hidden slider elsewhere in the GUI is never
            // picked.
            Slider[] candidates = gui.GetComponentsInChildren<Slider>(false);
            foreach (Slider s in candidates)
            {
                if (GetPath(s.transform).ToLowerInvariant().Contains("split"))
                    return s;
            }

            // A single active slider is taken even if its path doesn't mention "split".
            if (candidates.Length == 1) return candidates[0];

            // Logs each candidate path so the ambiguous case can be diagnosed.
            foreach (Slider s in candidates)
                SplitToWeightPlugin.Log.LogInfo("Active slider candidate: " + GetPath(s.transform));
            return null;
        }

        static string GetPath(Transform t)
        {
            string path = t.name;
            // Builds a root-first path such as "Canvas/Dialog/Slider".
            while (t.parent != null) { t = t.parent; path = t.name + "/" + path; }
            return path;
        }

        static void CreateButton(Slider slider)
        {
            // Work out where the dialog's buttons live, then clone the right one.
            Transform container = slider.transform.parent;
            // Starting at the slider's parent, stops at the first ancestor that has any Button
            // among its descendants, inactive ones included.
            for (int i = 0; i < 3 && container != null; ++i)
            {
                if (container.GetComponentsInChildren<Button>(true).Length > 0) break;
                container = container.parent;
                if (container == null) break;
            }

            // Null here means the walk ran past the root of the hierarchy.
            if (container == null)
            {
                SplitToWeightPlugin.Log.LogWarning("No container with buttons found near the slider.");
                return;
            }

            if (SplitToWeightPlugin.DumpHierarchy.Value)
                Dump(container, 0);

            // Clone the button that sits furthest right.
            Button[] btns = container.GetComponentsInChildren<Button>(true);
            if (btns.Length == 0) return;

            // Picks the button with the greatest world x; on a tie the earlier button is kept.
            Button source = btns[0];
            foreach (Button b in btns)
            {
                if (b.transform.position.x > source.transform.position.x)
                    source = b;
            }

            // Parenting the clone to the slider's parent puts it in the slider's local coordinate
            // space, which the positioning below depends on.
            weightButton = UnityEngine.Object.Instantiate(source, slider.transform.parent);
            weightButton.name = "SplitToWeightButton";

            // Cloning the game's pad-button drags in its gamepad focus handling
            MonoBehaviour[] kids = weightButton.GetComponentsInChildren<MonoBehaviour>(true);
            foreach (MonoBehaviour m in kids)
            {
                // Matched by type name, so no compile-time reference to that type is needed;
                // Unity's Destroy takes effect at the end of the frame.
                if (m != null && m.GetType().Name == "UIGamePad")
                    UnityEngine.Object.Destroy(m);
            }

            // A fresh event drops the click listeners copied from the source button, so clicking
            // runs only this handler.
            weightButton.onClick = new Button.ButtonClickedEvent();
            weightButton.onClick.AddListener(OnWeightButtonClicked);

            SetLabel(weightButton.gameObject, SplitToWeightPlugin.ButtonLabel.Value);

            // Anchor it to the slider and place it at the configured offset.
            RectTransform rt = weightButton.GetComponent<RectTransform>();
            RectTransform sr = slider.GetComponent<RectTransform>();

            // The button is anchored to the midpoint of the slider's anchors, e.g. anchors (0,0.5)
            // and (1,0.5) give (0.5,0.5).
            Vector2 center = (sr.anchorMin + sr.anchorMax) * 0.5f;
            rt.anchorMin = center;
            rt.anchorMax = center;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(SplitToWeightPlugin.ButtonWidth.Value, SplitToWeightPlugin.ButtonHeight.Value);
            // Adds the configured offsets to the slider's position; the defaults of 120 and 30 put
            // the button right of and above the slider's center.
            rt.localPosition = sr.localPosition + new Vector3(SplitToWeightPlugin.ButtonOffsetX.Value, SplitToWeightPlugin.ButtonOffsetY.Value, 0f);
        }

        // Set either kind of text through its "text" property.
        static void SetLabel(GameObject go, string text)
        {
            // The first component with a writable public string "text" property gets the label, in
            // GetComponentsInChildren order; the rest are left alone.
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
            {
                if (c == null) continue;

                PropertyInfo p = c.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
                if (p != null && p.PropertyType == typeof(string) && p.CanWrite)
                {
                    p.SetValue(c, text, null);
                    return;
                }
            }
        }

        static void Dump(Transform t, int depth)
        {
            var sb = new System.Text.StringBuilder();
            // Indents two spaces per depth level.
            sb.Append(' ', depth * 2).Append(t.name);
            foreach (Component c in t.GetComponents<Component>())
                if (c != null) sb.Append(" [").Append(c.GetType().Name).Append("]");
            RectTransform rt = t as RectTransform;
            if (rt != null)
                sb.Append(" pos=").Append(rt.localPosition).Append(" size=").Append(rt.rect.size);
            SplitToWeightPlugin.Log.LogInfo(sb.ToString());
            // Recurses into every child, inactive ones included, logging one line per transform.
            foreach (Transform child in t)
                Dump(child, depth + 1);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Update")]
    internal static class UpdatePatch
    {
        static void Postfix()
        {
            // KeyCode.None turns the hotkey off.
            if (SplitToWeightPlugin.Hotkey.Value == KeyCode.None) return;

            Slider s = ShowSplitDialogPatch.curSlider;
            // curSlider stays set after the dialog closes, so the active check keeps the hotkey
            // from acting on a hidden dialog.
            if (s == null || !s.gameObject.activeInHierarchy) return;

            // GetKeyDown is true only on the frame the key is pressed, so holding the key doesn't
            // reapply the amount every frame.
            if (Input.GetKeyDown(SplitToWeightPlugin.Hotkey.Value))
                SplitToWeightPlugin.ApplyMaxWeight(s, ShowSplitDialogPatch.curItem, ShowSplitDialogPatch.curInv);
        }
    }
}
