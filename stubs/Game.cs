// Stand-in for the game: items, inventories, the player's carry limit and the inventory screen
// with its split-stack dialog. Only what the plug-in, the example and the tests use.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public int m_stack = 1;
        public SharedData m_shared = new SharedData();

        public class SharedData { public float m_weight; }
    }
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    public float GetTotalWeight()
    {
        float total = 0f;
        foreach (ItemDrop.ItemData item in m_items) total += item.m_stack * item.m_shared.m_weight;
        return total;
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public float m_maxCarryWeight = 300f;
    readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
    public float GetMaxCarryWeight() => m_maxCarryWeight;
}

// The gamepad hint on the game's buttons.
public class UIGamePad : MonoBehaviour { }

public class InventoryGui : MonoBehaviour
{
    public Slider m_splitSlider;
    GameObject m_splitPanel;

    // Builds the hidden split dialog: a slider, Cancel on the left and OK on the right.
    void Awake()
    {
        m_splitPanel = Child(transform, "SplitPanel", 0f, -200f);
        m_splitPanel.SetActive(false);
        m_splitSlider = Child(m_splitPanel.transform, "Slider", 0f, 0f).AddComponent<Slider>();
        AddButton("Cancel", -100f);
        AddButton("OK", 100f).gameObject.AddComponent<UIGamePad>();
    }

    Button AddButton(string label, float x)
    {
        Button button = Child(m_splitPanel.transform, label, x, -60f).AddComponent<Button>();
        Child(button.transform, label + " Text", 0f, 0f).AddComponent<Text>().text = label;
        return button;
    }

    static GameObject Child(Transform parent, string name, float x, float y)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    // Opens the dialog on a stack; the slider starts at the whole stack.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowSplitDialog(ItemDrop.ItemData item, Inventory fromInventory)
    {
        m_splitPanel.SetActive(true);
        Slider slider = m_splitPanel.GetComponentsInChildren<Slider>(true)[0];
        slider.minValue = 1f;
        slider.maxValue = item.m_stack;
        slider.value = item.m_stack;
    }

    // Called by the host each frame.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }
}
