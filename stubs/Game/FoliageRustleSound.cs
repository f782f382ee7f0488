// Stand-in for the game's rustle sound on a plant: there is no sound here, only the GameObject.
using UnityEngine;

namespace Il2CppScheduleOne.Map;

public class FoliageRustleSound : MonoBehaviour { }
