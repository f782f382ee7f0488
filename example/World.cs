// The host's part: the small world the mod is loaded into, the mod loaded as MelonLoader loads
// it, and a frame of the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Shop;
using Il2CppTMPro;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using static Il2CppScheduleOne.UI.Shop.ShopInterface;

namespace Example;

/// <summary>
/// Keeps the mod and the foliage manager as static state. Build is meant to run once: each
/// ShopInterface adds itself to AllShops, so a second Build would list every shop twice.
/// </summary>
public static class World
{
    public static MelonMod Mod { get; private set; }
    public static InstancingManager Foliage { get; private set; }

    public static void Build()
    {
        // The player and its inventory share one GameObject.
        new GameObject("Player").AddComponent<Player>().gameObject.AddComponent<PlayerInventory>();
        new GameObject("Police").AddComponent<LawManager>();
        new GameObject("Notifications").AddComponent<NotificationsManager>();
        new GameObject("Registry").AddComponent<Registry>();
        // Dan's takes only the online balance and the Corner Store only cash. In each tuple the
        // third number becomes the item's StackLimit.
        Shop("Dan's Hardware", EPaymentType.Electronic, ("Watering Can", 15f, 10), ("Grow Tent", 250f, 1));
        Shop("Corner Store", EPaymentType.Cash, ("Energy Drink", 6f, 10), ("Cigarettes", 12f, 10));
        Foliage = new GameObject("Instancing").AddComponent<InstancingManager>();
        // Six pines, three of them near the edge of a 12.5 radius round the origin (9, 12 and 12.5
        // on x), and one bush.
        Foliage.BackedInstanceObjects.Add(Plants("tree_pine", (5f, 5f), (9f, 0f), (12f, 0f), (12.5f, 0f), (30f, 30f), (-40f, 10f)));
        Foliage.BackedInstanceObjects.Add(Plants("bush_small", (3f, 3f)));
        // The sounds stand on the pines at (5, 5) and (30, 30) and on the bush at (3, 3).
        Sound("TreeRustle", 5f, 5f);
        Sound("TreeRustle", 30f, 30f);
        Sound("BushRustle", 3f, 3f);
    }

    private static void Shop(string name, EPaymentType pay, params (string item, float price, int stack)[] listings)
    {
        var shop = new GameObject(name).AddComponent<ShopInterface>();
        shop.ShopName = name;
        shop.PaymentType = pay;
        shop.Cart = shop.gameObject.AddComponent<Cart>();
        shop.Cart.Shop = shop;
        shop.Cart.buyButton = new GameObject("Buy").AddComponent<Button>();
        shop.Cart.ProblemText = new GameObject("Problem").AddComponent<TextMeshProUGUI>();
        shop.Cart.WarningText = new GameObject("Warning").AddComponent<TextMeshProUGUI>();
        foreach (var (item, price, stack) in listings)
        {
            var def = ScriptableObject.CreateInstance<ItemDefinition>();
            // The ID comes from the name: "Grow Tent" becomes "grow_tent", the ID that inventory
            // lookups use.
            def.ID = item.ToLowerInvariant().Replace(' ', '_');
            def.Name = item;
            def.StackLimit = stack;
            shop.Listings.Add(new ShopListing { Item = def, Price = price });
        }
    }

    /// <summary>Four floats a plant (x, y, z, alpha 1), in an RGBAFloat texture of one pixel a plant.</summary>
    private static InstanceObjectData Plants(string id, params (float x, float z)[] at)
    {
        // Each plant becomes x, 0, z, 1, so two plants give 8 floats, which is 32 bytes.
        var floats = at.SelectMany(p => new[] { p.x, 0f, p.z, 1f }).ToArray();
        var bytes = new byte[floats.Length * 4];
        Buffer.BlockCopy(floats, 0, bytes, 0, bytes.Length);
        // The texture is as wide as the plant count, one pixel high and has no mipmaps, so pixel i
        // holds plant i.
        var tex = new Texture2D(at.Length, 1, TextureFormat.RGBAFloat, false);
        tex.LoadRawTextureData(new Il2CppStructArray<byte>(bytes));
        return new InstanceObjectData { Id = id, PositionData = tex, InstanceCount = at.Length };
    }

    /// <summary>
    /// Sounds stand at ground height, y 0, like the plants.
    /// </summary>
    private static void Sound(string name, float x, float z) =>
        new GameObject(name).AddComponent<FoliageRustleSound>().transform.position = new Vector3(x, 0f, z);

    /// <summary>Where the plants of one kind still stand: alpha above zero in their texture.</summary>
    public static List<(float x, float z)> Standing(InstanceObjectData plants)
    {
        var raw = plants.PositionData.GetRawTextureData();
        var bytes = new byte[raw.Length];
        // The raw data is copied into a plain byte array so that Buffer.BlockCopy can reinterpret
        // it as floats.
        for (int i = 0; i < bytes.Length; i++) bytes[i] = raw[i];
        var f = new float[bytes.Length / 4];
        Buffer.BlockCopy(bytes, 0, f, 0, bytes.Length);
        // Only the first InstanceCount pixels are read. Alpha is at i*4+3, and x and z at i*4 and
        // i*4+2.
        return Enumerable.Range(0, plants.InstanceCount).Where(i => f[i * 4 + 3] > 0f).Select(i => (f[i * 4], f[i * 4 + 2])).ToList();
    }

    /// <summary>As MelonLoader does: the type that the mod assembly's MelonInfo names, created and
    /// started, then the Main scene.</summary>
    public static void Load()
    {
        // The assembly name is fixed. If it carries no MelonInfo attribute, info is null and the
        // next line throws.
        var info = Assembly.Load("CounterfeitMod").GetCustomAttribute<MelonInfoAttribute>();
        Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        Mod.OnInitializeMelon();
        Mod.OnSceneWasInitialized(1, "Main");
    }

    /// <summary>One frame, with these keys pressed in it; then they are let go.</summary>
    public static void Frame(params KeyCode[] keys)
    {
        // A key goes into both sets, so it counts as newly pressed as well as held, and only for
        // this frame.
        Input.Held.UnionWith(keys);
        Input.Pressed.UnionWith(keys);
        // Each frame advances the clock by 1/60 s, so 60 frames make one second. The tests also
        // move this clock directly.
        Time.unscaledTime += 1f / 60f;
        // OnUpdate runs before OnGUI, in the order Unity uses within a frame.
        Mod.OnUpdate();
        Mod.OnGUI();
        // The sets are cleared after both callbacks, so no key carries into the next frame.
        Input.Held.Clear();
        Input.Pressed.Clear();
    }
}
