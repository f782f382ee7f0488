using MelonLoader;

namespace ZenroLix;

internal static class Kit
{
    /// <summary>The mod's logger. Null until the mod starts, so every call goes through ?.</summary>
    public static MelonLogger.Instance Log;
}
