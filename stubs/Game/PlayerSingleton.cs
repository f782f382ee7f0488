// Stand-in for the game's per-player singleton: the last one made is the instance.
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities;

public abstract class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
{
    protected PlayerSingleton() => Instance = (T)this;
    public static T Instance { get; private set; }
}
