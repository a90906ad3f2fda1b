// The loader's and the game's part: loads the plug-in, opens the split dialog on a stack and
// presses the hotkey and the plug-in's button.
// Usage: MAXCARRY CARRIED UNITWEIGHT STACK [player|chest] [KEY]
using System;
using System.Globalization;
using SplitToWeight;
using UnityEngine;
using UnityEngine.UI;

float Arg(int i) => float.Parse(args[i], CultureInfo.InvariantCulture);

new GameObject("BepInEx").AddComponent<SplitToWeightPlugin>();
InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
Player player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
player.m_maxCarryWeight = Arg(0);
player.GetInventory().m_items.Add(new ItemDrop.ItemData { m_shared = { m_weight = Arg(1) } });

var stack = new ItemDrop.ItemData { m_stack = (int)Arg(3), m_shared = { m_weight = Arg(2) } };
Inventory from = args.Length > 4 && args[4] == "player" ? player.GetInventory() : new Inventory();
from.m_items.Add(stack);
gui.ShowSplitDialog(stack, from);
Slider slider = gui.m_splitSlider;
void Print(string step) => Console.WriteLine($"{step}: slider {slider.value} (range {slider.minValue}..{slider.maxValue})");
Print("dialog opened");

if (args.Length > 5)
{
    slider.value = slider.minValue;
    Input.keyDownThisFrame = Enum.Parse<KeyCode>(args[5], true);
    gui.Update();
    Input.keyDownThisFrame = KeyCode.None;
    Print("key " + args[5] + " pressed");
}

slider.value = slider.minValue;
Button button = Array.Find(gui.GetComponentsInChildren<Button>(true), b => b.name == "SplitToWeightButton");
button.onClick.Invoke();
Print("button \"" + button.GetComponentsInChildren<Text>(true)[0].text + "\" clicked");
