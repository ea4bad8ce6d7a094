// Stand-in for Unity UI Extensions' ScrollSnap (UnityEngine.UI.Extensions): plain stand-in, the project only holds a reference to it.
namespace UnityEngine.UI.Extensions
{
    public class ScrollSnap : MonoBehaviour
    {
    }
}
