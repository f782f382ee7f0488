using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.Map;
using MelonLoader;
using UnityEngine;

namespace ElleFen;

/// <summary>
/// Clears trees off marked areas. The game draws its trees with GPU
/// instancing from per-instance position textures, not GameObjects, so a
/// tree inside a clearing is hidden by zeroing its alpha value. Tree rustle
/// sounds that sit in a clearing get switched off too.
/// </summary>
internal static class TreeCut
{
    /// <summary>
    /// One entry per key. Adding a key that already exists replaces its centre and radius.
    /// </summary>
    private static readonly Dictionary<string, (Vector3 c, float r)> Clearings = new();
    /// <summary>
    /// Keyed by texture instance ID. The bytes come from the first capture and are never changed,
    /// so every pass starts from untouched data, and trees whose clearing was removed come back.
    /// </summary>
    private static readonly Dictionary<int, (Texture2D tex, byte[] originalBytes, int count)> Textures = new();
    private static readonly List<GameObject> Trunks = new();
    private static bool _dirty;

    public static void Add(string key, Vector3 centre, float radius)
    {
        if (key == null) return;
        Clearings[key] = (centre, radius);
        _dirty = true;
    }

    public static void Remove(string key)
    {
        if (key != null && Clearings.Remove(key))
            _dirty = true;
    }

    /// <summary>Apply pending changes.</summary>
    public static void Update()
    {
        if (_dirty)
        {
            // Cleared before Apply runs, so a failed pass is not retried until the next Add or
            // Remove.
            _dirty = false;
            Apply();
        }
    }

    private static bool Cleared(float x, float z, float pad)
    {
        foreach (var (c, r) in Clearings.Values)
        {
            float dx = x - c.x, dz = z - c.z, rr = r + pad;
            // Squared distance in the XZ plane only, so height is ignored. The comparison is
            // strict, so a tree exactly on the edge stays.
            if (dx * dx + dz * dz < rr * rr) return true;
        }
        return false;
    }

    /// <summary>Set the alpha to zero for each tree inside a cleared area and
    /// switch off the tree sounds there, turning back on the ones that no
    /// longer are.</summary>
    private static void Apply()
    {
        int rows = 0, cut = 0;
        try
        {
            Find();
            foreach (var kv in Textures)
            {
                var (tex, original, count) = kv.Value;
                if (tex == null) continue;

                var floats = new float[original.Length / 4];
                Buffer.BlockCopy(original, 0, floats, 0, original.Length);

                for (int i = 0; i < count; i++)
                {
                    // Four floats per instance: x at offset 0, z at 2 and alpha at 3.
                    int o = i * 4;
                    if (floats[o + 3] <= 0) continue; // already gone
                    // The 2.5 pad widens each circle: a clearing of radius 10 hides anything
                    // within 12.5.
                    if (!Cleared(floats[o], floats[o + 2], 2.5f)) continue;
                    floats[o + 3] = 0;
                    rows++;
                }

                var bytes = new byte[original.Length];
                Buffer.BlockCopy(floats, 0, bytes, 0, bytes.Length);
                tex.LoadRawTextureData(new Il2CppStructArray<byte>(bytes));
                tex.Apply(false, false);
            }

            // put the trunk sounds back, then take out any that sit in a
            // clearing, so we're never switching the same one on and off
            foreach (var go in Trunks)
                if (go != null) go.SetActive(true);
            Trunks.Clear();

            if (Clearings.Count > 0)
            {
                // FindObjectsOfType skips inactive objects, so sounds switched off on the last
                // pass had to be turned back on above to be judged again.
                foreach (var snd in UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>())
                {
                    if (snd == null || !snd.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)) continue;
                    var p = snd.transform.position;
                    if (!Cleared(p.x, p.z, 2.5f)) continue;
                    snd.gameObject.SetActive(false);
                    Trunks.Add(snd.gameObject);
                    cut++;
                }
            }
        }
        catch (Exception e) { FortifyApi.Log($"Trees: couldn't clear the lot ({e.Message})."); return; }

        if (Clearings.Count > 0)
            FortifyApi.Log($"Trees: {rows} tree(s) cleared off the lot ({cut} trunk(s)).");
    }

    /// <summary>Pick out the readable RGBAFloat position textures of tree
    /// instances, keeping a copy of their original bytes.</summary>
    private static void Find()
    {
        var insts = new List<InstanceObjectData>();
        try
        {
            var im = UnityEngine.Object.FindObjectOfType<InstancingManager>();
            var list = im != null ? im.BackedInstanceObjects : null;
            for (int i = 0; list != null && i < list.Count; i++)
                if (list[i] != null) insts.Add(list[i]);
        }
        catch { }

        foreach (var inst in insts)
        {
            try
            {
                // A null Id counts as empty and is skipped.
                if ((inst.Id ?? "").IndexOf("tree", StringComparison.OrdinalIgnoreCase) < 0) continue;
                var tex = inst.PositionData;
                // GetRawTextureData needs a readable texture.
                if (tex == null || !tex.isReadable || tex.format != TextureFormat.RGBAFloat) continue;
                int id = tex.GetInstanceID();
                // A texture already held keeps its first capture. Reading it again would pick up
                // the zeroed alphas.
                if (Textures.ContainsKey(id)) continue;
                var src = tex.GetRawTextureData();
                var bytes = new byte[src.Length];
                for (int i = 0; i < bytes.Length; i++) bytes[i] = src[i];
                // Capped so that i * 4 + 3 stays inside the float array. For example, 1,600 bytes
                // allow at most 100 instances, whatever InstanceCount says.
                Textures[id] = (tex, bytes, Math.Min(inst.InstanceCount, bytes.Length / 16));
            }
            catch { }
        }
    }

    /// <summary>Everything back where it was: original textures restored,
    /// trunk sounds switched on and all clearings forgotten.</summary>
    public static void Reset()
    {
        try
        {
            foreach (var kv in Textures)
            {
                var (tex, original, _) = kv.Value;
                if (tex == null) continue;
                tex.LoadRawTextureData(new Il2CppStructArray<byte>(original));
                tex.Apply(false, false);
            }
        }
        catch { }

        foreach (var go in Trunks)
            if (go != null) go.SetActive(true);
        Trunks.Clear();

        // Forgetting the textures lets the next Find capture them afresh.
        Textures.Clear();
        Clearings.Clear();
        _dirty = false;
    }
}
