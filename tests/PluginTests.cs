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
    static readonly InventoryGui Gui = Load();
    static readonly Player Me = new GameObject("Player").AddComponent<Player>();

    static InventoryGui Load()
    {
        new GameObject("BepInEx").AddComponent<SplitToWeightPlugin>();
        return new GameObject("InventoryGui").AddComponent<InventoryGui>();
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

    static Button MaxButton() => Array.Find(Gui.GetComponentsInChildren<Button>(true), b => b.name == "SplitToWeightButton");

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
        Button ok = Array.Find(Gui.GetComponentsInChildren<Button>(true), b => b.name == "OK");
        bool okClicked = false;
        ok.onClick.AddListener(() => okClicked = true);
        UnityEngine.Object.Destroy(MaxButton().gameObject);

        Open(200f, 2.5f);
        Button button = MaxButton();
        Text label = button.GetComponentsInChildren<Text>(true)[0];
        Assert.Equal(("OK Text", "Max"), (label.name, label.text));
        Assert.Same(slider.transform.parent, button.transform.parent);
        Assert.Equal(new Vector2(70f, 30f), button.GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(slider.transform.localPosition + new Vector3(120f, 30f, 0f), button.transform.localPosition);
        Assert.Null(button.GetComponent<UIGamePad>());
        Assert.Equal(40f, Click(slider));
        Assert.False(okClicked);

        Open(200f, 2.5f);
        Assert.Same(button, MaxButton());
        UnityEngine.Object.Destroy(button.gameObject);
        Open(200f, 2.5f);
        Assert.NotSame(button, MaxButton());
        Assert.NotNull(MaxButton());
    }
}
