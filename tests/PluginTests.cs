/*
 * Tests the split-to-weight plug-in against the stub engine. It builds one player and one
 * inventory screen, opens the split dialog on a 100-item stack, and checks several things: where
 * the added button sits, what value it sets, when the hotkey and auto-apply act, and how the
 * dialog's slider is found. The helpers set up the carried load, open the dialog through
 * ShowSplitDialog, and then read the slider, press a key or click the button. Tests share the
 * plug-in's settings and the screen, so several of them reset what they changed before they end.
 */
using System;
using System.IO;
using SplitToWeight;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The plug-in keeps static state and patches once, so all tests drive one plug-in and one
// inventory screen, in this one class.
public class PluginTests
{
    static readonly InventoryGui Gui;
    /// <summary>
    /// Every Open sets this player back as the local player, because one test clears
    /// Player.m_localPlayer.
    /// </summary>
    static readonly Player Me = new GameObject("Player").AddComponent<Player>();

    // Loads the plug-in as the loader does, before any test reads its settings.
    static PluginTests()
    {
        new GameObject("BepInEx").AddComponent<SplitToWeightPlugin>();
        Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
    }

    // Opens the dialog on a stack from a chest or the player's own inventory, with the player
    // (carry limit 300) carrying `carried` besides it.
    static Slider Open(float carried, float unit, bool own = false)
    {
        Player.m_localPlayer = Me;
        Inventory inv = Me.GetInventory();
        inv.m_items.Clear();
        inv.m_items.Add(new ItemDrop.ItemData { m_shared = { m_weight = carried } });
        var item = new ItemDrop.ItemData { m_stack = 100, m_shared = { m_weight = unit } };
        Inventory from = own ? inv : new Inventory();
        from.m_items.Add(item);
        Gui.ShowSplitDialog(item, from);
        return Gui.m_splitSlider;
    }

    /// <summary>
    /// Searches hidden objects as well, so the button can be found while its panel is inactive.
    /// Gives null when no button has the name.
    /// </summary>
    static Button Named(string name) => Array.Find(Gui.GetComponentsInChildren<Button>(true), b => b.name == name);
    static Button MaxButton() => Named("SplitToWeightButton");

    /// <summary>
    /// The stub log writes to the console, so this swaps the console writer for the length of run
    /// and returns the captured text.
    /// </summary>
    static string Output(Action run)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        run();
        Console.SetOut(console);
        return output.ToString();
    }

    static float Press(KeyCode key, Slider slider)
    {
        // Starting from 1 means a result of 1 shows the key had no effect. Clearing the key
        // afterwards stops later Update calls from seeing it.
        slider.value = 1f;
        Input.keyDownThisFrame = key;
        Gui.Update();
        Input.keyDownThisFrame = KeyCode.None;
        return slider.value;
    }

    static float Click(Slider slider, float from = 1f)
    {
        slider.value = from;
        MaxButton().onClick.Invoke();
        return slider.value;
    }

    [Fact]
    public void ButtonIsACopyOfTheOkButtonBesideTheSlider()
    {
        Slider slider = Open(200f, 2.5f);
        Button ok = Named("OK");
        bool okClicked = false;
        ok.onClick.AddListener(() => okClicked = true);
        // Destroying the button and changing the settings makes the next Open build a new button
        // from those settings.
        UnityEngine.Object.Destroy(MaxButton().gameObject);
        SplitToWeightPlugin.ButtonLabel.Value = "Fit";
        (SplitToWeightPlugin.ButtonWidth.Value, SplitToWeightPlugin.ButtonHeight.Value) = (80f, 20f);
        (SplitToWeightPlugin.ButtonOffsetX.Value, SplitToWeightPlugin.ButtonOffsetY.Value) = (-50f, 10f);

        Open(200f, 2.5f);
        Button button = MaxButton();
        Text label = button.GetComponentsInChildren<Text>(true)[0];
        Assert.Equal(("OK Text", "Fit"), (label.name, label.text));
        Assert.Same(slider.transform.parent, button.transform.parent);
        Assert.Equal(new Vector2(80f, 20f), button.GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(slider.transform.localPosition + new Vector3(-50f, 10f, 0f), button.transform.localPosition);
        Assert.Null(button.GetComponent<UIGamePad>());
        // Free capacity is 300 - 200 = 100, and 100 / 2.5 gives 40. The OK listener must not fire,
        // so the copy does not carry it.
        Assert.Equal(40f, Click(slider));
        Assert.False(okClicked);

        Open(200f, 2.5f);
        // Opening again reuses the existing button until that button is destroyed.
        Assert.Same(button, MaxButton());
        UnityEngine.Object.Destroy(button.gameObject);
        Open(200f, 2.5f);
        Assert.NotSame(button, MaxButton());
        Assert.NotNull(MaxButton());
    }

    [Fact]
    public void ClickFromAChestTakesWhatFits()
    {
        // 7.5 free / 2 = 3.75, which rounds down to 3. A zero unit weight allows the whole 100.
        // Being over the limit gives 1. With no local player the value stays at 50.
        Assert.Equal(3f, Click(Open(292.5f, 2f)));
        Assert.Equal(100f, Click(Open(0f, 0f)));
        Assert.Equal(1f, Click(Open(310f, 1f), 50f));
        Slider slider = Open(0f, 1f);
        Player.m_localPlayer = null;
        Assert.Equal(50f, Click(slider, 50f));
    }

    [Fact]
    public void ClickOnTheOwnStackDropsTheExcess()
    {
        // 202.5 carried plus 100 own items at 1 each is 2.5 over 300, which rounds up to 3 items.
        // At 200 in total nothing is over the limit, so 50 stays.
        Assert.Equal(3f, Click(Open(202.5f, 1f, own: true)));
        Assert.Equal(50f, Click(Open(100f, 1f, own: true), 50f));
    }

    [Fact]
    public void AutoApplyOpensTheDialogAtTheValue()
    {
        SplitToWeightPlugin.AutoApply.Value = true;
        Assert.Equal(40f, Open(200f, 2.5f).value);
        SplitToWeightPlugin.AutoApply.Value = false;
        Assert.Equal(100f, Open(200f, 2.5f).value);
    }

    [Fact]
    public void HotkeyAppliesOnlyWhileTheDialogIsOpen()
    {
        SplitToWeightPlugin.Hotkey.Value = KeyCode.M;
        Slider slider = Open(200f, 2.5f);
        Assert.Equal(40f, Press(KeyCode.M, slider));
        // A hidden panel counts as a closed dialog, and a None hotkey never matches, so both
        // presses leave the value at 1.
        slider.transform.parent.gameObject.SetActive(false);
        Assert.Equal(1f, Press(KeyCode.M, slider));
        SplitToWeightPlugin.Hotkey.Value = KeyCode.None;
        Assert.Equal(1f, Press(KeyCode.M, Open(200f, 2.5f)));
    }

    [Fact]
    public void DumpHierarchyLogsTheSplitFieldsOnce()
    {
        SplitToWeightPlugin.DumpHierarchy.Value = true;
        string first = Output(() => Open(0f, 1f)), second = Output(() => Open(0f, 1f));
        SplitToWeightPlugin.DumpHierarchy.Value = false;
        Assert.Contains("InventoryGui field: m_splitSlider (UnityEngine.UI.Slider)", first);
        // The second open writes no field dump, so the dump happens only once while the setting is
        // on.
        Assert.DoesNotContain("InventoryGui field", second);
    }

    [Fact]
    public void SliderIsFoundByPathOrAloneAndNeverGuessed()
    {
        Slider split = Gui.m_splitSlider;
        Transform panel = split.transform.parent;
        var other = new GameObject("Other");
        other.transform.SetParent(Gui.transform);
        other.AddComponent<Slider>();
        // With the field cleared, the slider is first found by its path. After the panel is
        // renamed and the other slider is hidden, it is found as the only active slider.
        Gui.m_splitSlider = null;

        Open(0f, 1f);
        Assert.Same(split, ShowSplitDialogPatch.curSlider);
        panel.name = "Panel";
        other.SetActive(false);
        Open(0f, 1f);
        Assert.Same(split, ShowSplitDialogPatch.curSlider);

        other.SetActive(true);
        UnityEngine.Object.Destroy(MaxButton().gameObject);
        // With two active sliders and no path match, no slider is chosen, a warning is logged and
        // no button is made.
        string log = Output(() => Open(0f, 1f));
        Assert.Null(ShowSplitDialogPatch.curSlider);
        Assert.Contains("Active slider candidate: InventoryGui/Panel/Slider", log);
        Assert.Contains("[Warning: Split To Weight] Could not find the split dialog's slider.", log);
        Assert.Null(MaxButton());

        panel.name = "SplitPanel";
        UnityEngine.Object.Destroy(other);
        Gui.m_splitSlider = split;
    }
}
