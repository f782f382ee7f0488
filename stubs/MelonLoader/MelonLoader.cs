// Stand-in for MelonLoader, the mod loader: only what the mod and its host call. The host creates
// the mod and raises its events; preferences are read from UserData/MelonPreferences.cfg.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using HarmonyLib;

namespace MelonLoader;

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
    /// <summary>
    /// This stub drops version and author. MelonLoader's own attribute keeps them as properties.
    /// </summary>
    public MelonInfoAttribute(Type type, string name, string version, string author)
    {
        SystemType = type;
        Name = name;
    }

    public Type SystemType { get; }
    public string Name { get; }
}

public abstract class MelonMod
{
    protected MelonMod()
    {
        string name = GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>().Name;
        HarmonyInstance = new Harmony(name);
        LoggerInstance = new MelonLogger.Instance(name);
    }

    public Harmony HarmonyInstance { get; }
    public MelonLogger.Instance LoggerInstance { get; }

    public virtual void OnInitializeMelon() { }
    public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
    public virtual void OnSceneWasUnloaded(int buildIndex, string sceneName) { }
    public virtual void OnUpdate() { }
    public virtual void OnGUI() { }
}

public static class MelonLogger
{
    public class Instance
    {
        private readonly string _name;
        public Instance(string name) => _name = name;
        public void Msg(string txt) => Console.WriteLine($"[{_name}] {txt}");
        public void Warning(string txt) => Console.WriteLine($"[{_name}] Warning: {txt}");
    }
}

public static class MelonPreferences
{
    public static MelonPreferences_Category CreateCategory(string identifier) => new(identifier);
}

public sealed class MelonPreferences_Category
{
    private const string FilePath = "UserData/MelonPreferences.cfg";
    private readonly string _identifier;
    internal MelonPreferences_Category(string identifier) => _identifier = identifier;

    /// <summary>Starts from the file's `Key = value` under [Category], else the default. Nothing
    /// is written back.</summary>
    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value)
    {
        var entry = new MelonPreferences_Entry<T> { Value = default_value };
        if (!File.Exists(FilePath)) return entry;
        string section = null;
        foreach (var raw in File.ReadAllLines(FilePath))
        {
            string line = raw.Trim();
            int eq = line.IndexOf('=');
            if (line.StartsWith("[")) section = line.Trim('[', ']');
            else if (section == _identifier && eq > 0 && line[..eq].Trim() == identifier)
                entry.Value = (T)Convert.ChangeType(line[(eq + 1)..].Trim(), typeof(T), CultureInfo.InvariantCulture);
        }
        return entry;
    }
}

public sealed class MelonPreferences_Entry<T>
{
    public T Value { get; set; }
}
