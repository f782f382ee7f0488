using CounterfeitMod;
using Il2CppScheduleOne.UI;
using UnityEngine;
using ZenroLix;

namespace ElleFen;

/// <summary>The few game and loader calls the mod's parts share.</summary>
internal static class FortifyApi
{
    /// <summary>The DevKeys preference, off until the mod has read it.</summary>
    public static bool DevKeys => PressCore.DevKeys?.Value ?? false;

    public static void Notify(string title, string text) => NotificationsManager.Instance.SendNotification(title, text);

    public static bool KeyHeld(KeyCode key) => Input.GetKey(key);

    public static void Log(string s) => Kit.Log?.Msg(s);
}
