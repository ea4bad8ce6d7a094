// Stand-in for DOTween (Demigiant): DG.Tweening.Plugins.Options, the options a path tween keeps (SetOptions).
namespace DG.Tweening.Plugins.Options
{
    public struct PathOptions
    {
        public bool isClosedPath;
    }
}
