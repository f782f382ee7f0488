// Stand-in for the game's player: the local player and an inventory of a few slots.
using System;
using System.Linq;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;

namespace Il2CppScheduleOne.PlayerScripts;

public class Player : MonoBehaviour
{
    public Player() => Local = this;
    public static Player Local { get; private set; }
}

public class PlayerInventory : PlayerSingleton<PlayerInventory>
{
    /// <summary>Null where a slot is empty.</summary>
    public ItemInstance[] Slots { get; } = new ItemInstance[8];

    public uint GetAmountOfItem(string id) => (uint)Slots.Where(s => s?.Definition.ID == id).Sum(s => s.Quantity);

    public void RemoveAmountOfItem(string id, uint amount)
    {
        for (int i = 0; i < Slots.Length && amount > 0; i++)
        {
            if (Slots[i]?.Definition.ID != id) continue;
            int take = (int)Math.Min(amount, (uint)Slots[i].Quantity);
            Slots[i].Quantity -= take;
            amount -= (uint)take;
            if (Slots[i].Quantity == 0) Slots[i] = null;
        }
    }

    /// <summary>Room left on stacks of the item, and a whole stack for each empty slot.</summary>
    public bool CanItemFitInInventory(ItemInstance item, int quantity) =>
        Slots.Sum(s => s == null ? item.Definition.StackLimit
                     : s.Definition.ID == item.Definition.ID ? item.Definition.StackLimit - s.Quantity : 0) >= quantity;

    public void AddItemToInventory(ItemInstance item)
    {
        var def = item.Definition;
        int left = item.Quantity;
        // its own stacks first, then empty slots
        foreach (bool empty in new[] { false, true })
            for (int i = 0; i < Slots.Length && left > 0; i++)
            {
                if (empty ? Slots[i] != null : Slots[i]?.Definition.ID != def.ID) continue;
                Slots[i] ??= def.GetDefaultInstance(0);
                int put = Math.Min(left, def.StackLimit - Slots[i].Quantity);
                Slots[i].Quantity += put;
                left -= put;
            }
    }
}
