// Stand-in for Unity's UI button: it only holds whether it takes clicks.
namespace UnityEngine.UI;

public class Button : MonoBehaviour
{
    public bool interactable;
}
