// Stand-in for DOTween (Demigiant): the shortcut extensions (DOFade, DOScale, DOMove...) on engine and TextMeshPro components.
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using TMPro;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, ValueMath<T> math, bool snapping = false)
        {
            ValueTweener<T> t = new ValueTweener<T>(getter, setter, endValue, duration, math);
            t.target = target;
            t.snapping = snapping;
            return TweenManager.Add(t);
        }

        // ---- Transform: position
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position, v => target.position = v, endValue, duration, ValueMaths.Vector3, snapping);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position.x, v => { Vector3 p = target.position; p.x = v; target.position = p; }, endValue, duration, ValueMaths.Float, snapping);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position.y, v => { Vector3 p = target.position; p.y = v; target.position = p; }, endValue, duration, ValueMaths.Float, snapping);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, ValueMaths.Vector3, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition.y, v => { Vector3 p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration, ValueMaths.Float, snapping);
        }

        // ---- Transform: scale
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, ValueMaths.Vector3);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Make(target, () => target.localScale.x, v => { Vector3 s = target.localScale; s.x = v; target.localScale = s; }, endValue, duration, ValueMaths.Float);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Make(target, () => target.localScale.y, v => { Vector3 s = target.localScale; s.y = v; target.localScale = s; }, endValue, duration, ValueMaths.Float);
        }

        // ---- Transform: rotation (Euler angles; Fast takes the short way round on each axis)
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotation(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration, mode);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotation(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration, mode);
        }

        static Tweener Rotation(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            ValueTweener<Vector3> t = new ValueTweener<Vector3>(getter, setter, endValue, duration, ValueMaths.Vector3);
            t.target = target;
            // Only Fast changes the route (start 350 and end 10 give a change of -340, which
            // ShortAngle turns into 20). FastBeyond360 and both AxisAdd modes still tween to
            // endValue as an absolute angle, unlike DOTween, where the AxisAdd modes add endValue
            // to the current rotation.
            if (mode == RotateMode.Fast)
            {
                t.adjustChange = (start, change) => new Vector3(ShortAngle(change.x), ShortAngle(change.y), ShortAngle(change.z));
            }
            return TweenManager.Add(t);
        }

        static float ShortAngle(float a)
        {
            a %= 360f;
            if (a > 180f) a -= 360f;
            else if (a < -180f) a += 360f;
            return a;
        }

        // ---- Transform: punch, shake, path
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Offset(target, () => target.localScale, v => target.localScale = v, duration, OffsetTweener.Punch(punch, vibrato, elasticity));
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Offset(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), duration, OffsetTweener.Punch(punch, vibrato, elasticity));
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Offset(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), duration, OffsetTweener.Shake(duration, strength, vibrato, randomness, fadeOut));
        }

        static Tweener Offset(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Func<float, Vector3> offset)
        {
            OffsetTweener t = new OffsetTweener(getter, setter, duration, offset);
            t.target = target;
            return TweenManager.Add(t);
        }

        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            // pathType, pathMode, resolution and gizmoColor are ignored, so a CatmullRom or
            // CubicBezier request gets no curve from them; DOTween builds those curves through the
            // points and uses pathMode to orient the target.
            PathTweener t = new PathTweener(() => target.position, v => target.position = v, path, duration);
            t.target = target;
            return TweenManager.Add(t);
        }

        // ---- RectTransform
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, ValueMaths.Vector2, snapping);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.anchoredPosition.x, v => { Vector2 p = target.anchoredPosition; p.x = v; target.anchoredPosition = p; }, endValue, duration, ValueMaths.Float, snapping);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, ValueMaths.Vector2, snapping);
        }

        // ---- Colour and alpha
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Make(target, () => target.color.a, v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration, ValueMaths.Float);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return Make(target, () => target.color, v => target.color = v, endValue, duration, ValueMaths.Color);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            if (endValue > 1f) endValue = 1f;
            else if (endValue < 0f) endValue = 0f;
            return Make(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration, ValueMaths.Float);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Make(target, () => target.alpha, v => target.alpha = v, endValue, duration, ValueMaths.Float);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Make(target, () => target.color.a, v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration, ValueMaths.Float);
        }

        // ---- TextMeshPro (DOTween's TMP module)
        public static Tweener DOScale(this TMP_Text target, float endValue, float duration)
        {
            Transform tr = target.transform;
            Tweener t = DOScale(tr, endValue, duration);
            t.target = target;
            return t;
        }

        // ---- Control by target
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            int n = 0;
            foreach (Tween t in TweenManager.Matching(target))
            {
                if (t.loops < 0 || t.isComplete) continue;
                t.DoComplete(withCallbacks);
                n++;
            }
            return n;
        }
    }
}
