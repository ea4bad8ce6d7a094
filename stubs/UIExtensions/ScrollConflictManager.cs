// Stand-in for Unity UI Extensions' ScrollConflictManager (UnityEngine.UI.Extensions): working replacement, a drag across this scroll view's axis goes to the parent scroll view.
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class ScrollConflictManager : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public ScrollRect ParentScrollRect;

        ScrollRect _myScrollRect;
        bool _scrollOtherHorizontally;
        bool _routeToParent;

        void Awake()
        {
            Setup();
        }

        public void Setup()
        {
            _myScrollRect = GetComponent<ScrollRect>();
            // A vertical scroll view hands horizontal drags to its parent, and the other way round.
            _scrollOtherHorizontally = _myScrollRect != null && _myScrollRect.vertical;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_myScrollRect == null)
                Setup();
            if (ParentScrollRect == null || _myScrollRect == null)
                return;

            float horizontal = Mathf.Abs(eventData.delta.x);
            float vertical = Mathf.Abs(eventData.delta.y);
            _routeToParent = _scrollOtherHorizontally ? horizontal > vertical : vertical > horizontal;
            if (_routeToParent)
            {
                _myScrollRect.enabled = false;
                ParentScrollRect.OnBeginDrag(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_routeToParent && ParentScrollRect != null)
                ParentScrollRect.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!_routeToParent)
                return;
            _routeToParent = false;
            if (ParentScrollRect != null)
                ParentScrollRect.OnEndDrag(eventData);
            if (_myScrollRect != null)
                _myScrollRect.enabled = true;
        }
    }
}
