// Stand-in for the game's item definitions and stacks of items.
using UnityEngine;

namespace Il2CppScheduleOne.ItemFramework;

public class ItemDefinition : ScriptableObject
{
    public string ID;
    public string Name;
    public int StackLimit;

    public ItemInstance GetDefaultInstance(int quantity = 1) => new() { Definition = this, Quantity = quantity };
}

public class ItemInstance
{
    public ItemDefinition Definition;
    public int Quantity;
}
