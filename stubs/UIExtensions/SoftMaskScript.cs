// Stand-in for Unity UI Extensions' SoftMaskScript (UnityEngine.UI.Extensions): plain stand-in, keeps the mask area; nothing is drawn here.
namespace UnityEngine.UI.Extensions
{
    public class SoftMaskScript : MonoBehaviour
    {
        public RectTransform MaskArea;
    }
}
