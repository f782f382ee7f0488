// Stand-in for the game's instanced foliage: each kind of plant, with the texture that holds
// where its instances stand. Nothing draws them here.
using System.Collections.Generic;
using UnityEngine;

namespace Il2CppScheduleOne.Instancing;

public class InstancingManager : MonoBehaviour
{
    public readonly List<InstanceObjectData> BackedInstanceObjects = new();
}

public class InstanceObjectData
{
    public string Id;
    public Texture2D PositionData;
    public int InstanceCount;
}
