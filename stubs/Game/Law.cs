// Stand-in for the game's police: a call is printed and kept, and nobody comes.
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace Il2CppScheduleOne.Law;

public class Crime { }

public class Theft : Crime { }

public class LawManager : MonoBehaviour
{
    public readonly List<Crime> Calls = new();

    public void PoliceCalled(Player offender, Crime crime)
    {
        Calls.Add(crime);
        Console.WriteLine($"[police] {crime.GetType().Name} called in against {offender.name}");
    }
}
