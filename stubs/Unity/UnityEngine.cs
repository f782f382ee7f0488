// Stand-in for the Unity engine: only what the mod and its host call. No engine runs: GameObjects
// sit in one flat list, nothing is drawn, and the host moves time on and says which keys are down.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public class Object
{
    private static int _lastId;
    private readonly int _id = ++_lastId;

    public virtual string name { get; set; }
    public int GetInstanceID() => _id;

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

    /// <summary>Components on active GameObjects only, as in the engine.</summary>
    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.All.Where(g => g.activeSelf).SelectMany(g => g.Components).OfType<T>().ToArray();
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> All = new();
    internal readonly List<Component> Components = new();

    public GameObject(string name)
    {
        this.name = name;
        All.Add(this);
        transform = AddComponent<Transform>();
    }

    public bool activeSelf { get; private set; } = true;
    public Transform transform { get; }
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        Components.Add(c);
        return c;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name => gameObject.name;
}

public class Transform : Component
{
    public Vector3 position { get; set; }
}

public class MonoBehaviour : Component { }

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
}

public record struct Vector3(float x, float y, float z);

public record struct Rect(float x, float y, float width, float height);

public static class Screen
{
    public static int width => 1920;
    public static int height => 1080;
}

public static class GUI
{
    private static string _last;

    /// <summary>Prints the label when it differs from the last one, instead of drawing it.</summary>
    public static void Label(Rect position, string text)
    {
        if (text != _last) Console.WriteLine("[screen] " + text);
        _last = text;
    }
}

public enum KeyCode { LeftShift, F5, F6, F7, F8 }

public static class Input
{
    /// <summary>Set by the host: the keys held, and those pressed this frame.</summary>
    public static readonly HashSet<KeyCode> Held = new(), Pressed = new();
    public static bool GetKey(KeyCode key) => Held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
}

public static class Time
{
    /// <summary>Moved on by the host.</summary>
    public static float unscaledTime;
}

public static class Mathf
{
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
}

public static class Random
{
    public static float value => System.Random.Shared.NextSingle();
}

public enum TextureFormat { RGBAFloat }

public sealed class Texture2D : Object
{
    private byte[] _data;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        format = textureFormat;
        _data = new byte[width * height * 16]; // four floats a pixel
    }

    public TextureFormat format { get; }
    public bool isReadable => true;

    public Il2CppStructArray<byte> GetRawTextureData() => new(_data);

    public void LoadRawTextureData(Il2CppStructArray<byte> data)
    {
        _data = new byte[data.Length];
        for (int i = 0; i < _data.Length; i++) _data[i] = data[i];
    }

    /// <summary>There is no GPU here to upload to.</summary>
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
}
