// Stand-in for the game's on-screen notifications: each is printed and kept.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Il2CppScheduleOne.UI;

public class NotificationsManager : MonoBehaviour
{
    public readonly List<string> Sent = new();

    public NotificationsManager() => Instance = this;
    public static NotificationsManager Instance { get; private set; }

    public void SendNotification(string title, string subtitle)
    {
        Sent.Add($"{title}: {subtitle}");
        Console.WriteLine($"[notification] {title}: {subtitle}");
    }
}
