// Stand-in for the game's registry of item definitions, looked up by ID.
using System.Collections.Generic;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;

namespace Il2CppScheduleOne;

public class Registry : MonoBehaviour
{
    private readonly Dictionary<string, ItemDefinition> _items = new();

    public Registry() => Instance = this;
    public static Registry Instance { get; private set; }

    public static T GetItem<T>(string id) where T : ItemDefinition =>
        Instance != null && Instance._items.TryGetValue(id, out var item) ? item as T : null;

    public void AddToRegistry(ItemDefinition item) => _items[item.ID] = item;
}
