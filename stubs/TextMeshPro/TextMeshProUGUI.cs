// Stand-in for TextMeshPro's UI text: a component that holds its text; nothing is drawn.
using UnityEngine;

namespace Il2CppTMPro;

public class TextMeshProUGUI : MonoBehaviour
{
    public string text;
}
