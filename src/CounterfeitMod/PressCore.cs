using CounterfeitMod;
using ElleFen;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;
using ZenroLix;

[assembly: MelonInfo(typeof(PressCore), "CounterfeitMod", "1.0.0", "ZenroLix")]

namespace CounterfeitMod;

/// <summary>
/// The mod's start: MelonLoader creates it and raises its events. It reads the preferences,
/// patches the checkout, registers the fake note item and runs the per-frame work.
/// </summary>
public sealed class PressCore : MelonMod
{
    public static MelonPreferences_Entry<float> CatchChance;
    public static MelonPreferences_Entry<bool> DevKeys;

    public override void OnInitializeMelon()
    {
        Kit.Log = LoggerInstance;
        var prefs = MelonPreferences.CreateCategory("CounterfeitMod");
        CatchChance = prefs.CreateEntry("CatchChance", 1f);
        DevKeys = prefs.CreateEntry("DevKeys", false);
        Bills.Patch(HarmonyInstance);
    }

    public override void OnSceneWasInitialized(int buildIndex, string sceneName)
    {
        // the game's registry is only up in the Main scene, and keeps the item across loads
        if (sceneName != "Main" || Registry.GetItem<ItemDefinition>("cf_bills") != null) return;
        var bills = ScriptableObject.CreateInstance<ItemDefinition>();
        bills.ID = "cf_bills";
        bills.Name = "Fake $100";
        bills.StackLimit = 50;
        Registry.Instance.AddToRegistry(bills);
    }

    public override void OnSceneWasUnloaded(int buildIndex, string sceneName) => TreeCut.Reset();

    public override void OnUpdate()
    {
        TreeCut.Update();
        if (!FortifyApi.DevKeys) return;
        if (Input.GetKeyDown(KeyCode.F5)) Bills.DevGive(5);
        if (Input.GetKeyDown(KeyCode.F6)) Bills.DevOpenShop();
        if (Input.GetKeyDown(KeyCode.F7)) Bills.DevBuy();
        if (!Input.GetKeyDown(KeyCode.F8)) return;
        if (FortifyApi.KeyHeld(KeyCode.LeftShift)) TreeCut.Remove("dev");
        else TreeCut.Add("dev", Player.Local.transform.position, 10f);
    }

    public override void OnGUI()
    {
        string hint = Bills.Hint;
        if (hint != null) GUI.Label(new Rect(20f, Screen.height - 80f, Screen.width - 40f, 40f), hint);
    }
}
