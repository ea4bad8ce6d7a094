using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using Pathfinding.Serialization.JsonFx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CommonExtensions
{
    /// <summary>
    /// Extension helpers shared by the whole game: JSON values, child clean-up, fades, counters,
    /// component lookups, unix time, month names and machine lookup.
    /// </summary>
    public static class CommonExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #region JSON

        /// <summary>
        /// The node's text without JSON quoting: a string's value, a number or bool as written, an
        /// object or array as JSON text. A missing or null node gives an empty string.
        /// </summary>
        public static string sanitizeJSON(this JSONNode node)
        {
            if (node == null)
            {
                return string.Empty;
            }
            if (node is JSONClass || node is JSONArray)
            {
                return node.ToString();
            }
            return node.Value ?? string.Empty;
        }

        public static string[] toStringArray(this JSONNode node)
        {
            if (node == null)
            {
                return new string[0];
            }
            return node.Children.Select(x => x.sanitizeJSON()).ToArray();
        }

        #endregion

        #region GameObjects and components

        public static void DestoryAllChilds(this Transform t)
        {
            if (t == null)
            {
                return;
            }
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(t.GetChild(i).gameObject);
            }
        }

        public static void DestroyAllChildrenImmediately(this Transform t)
        {
            if (t == null)
            {
                return;
            }
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(t.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Destroys every object in the list; the list itself is left as it is.
        /// </summary>
        public static void DestroyAll(this List<GameObject> objects)
        {
            foreach (GameObject go in objects)
            {
                if (go != null)
                {
                    UnityEngine.Object.Destroy(go);
                }
            }
        }

        /// <summary>
        /// The direct children of go, in order.
        /// </summary>
        public static List<GameObject> GetChildren(this GameObject go)
        {
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in go.transform)
            {
                children.Add(child.gameObject);
            }
            return children;
        }

        public static Component SafeComponent(this GameObject g, Type type)
        {
            return Common.SafeComponent(g, type);
        }

        public static T Get<T>(this GameObject go) where T : Component
        {
            return go.GetComponent<T>();
        }

        public static T Get<T>(this Component c) where T : Component
        {
            return c.GetComponent<T>();
        }

        public static bool Has<T>(this GameObject go) where T : Component
        {
            return go.GetComponent<T>() != null;
        }

        public static bool HasButton(this GameObject go)
        {
            return go.GetComponent<Button>() != null;
        }

        public static void CheckAndPlay(this ParticleSystem ps)
        {
            if (ps != null && !ps.isPlaying)
            {
                ps.Play();
            }
        }

        /// <summary>
        /// Materials loaded from asset bundles keep a stale shader reference; this looks every
        /// shader up again by name.
        /// </summary>
        public static void ReapplyShaders(this GameObject go)
        {
            if (go == null)
            {
                return;
            }
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material m in r.sharedMaterials)
                {
                    if (m != null && m.shader != null)
                    {
                        Shader shader = Shader.Find(m.shader.name);
                        if (shader != null)
                        {
                            m.shader = shader;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the rect, seen through cam, overlaps the other rect, or the screen when other
        /// is null.
        /// </summary>
        public static bool is_rectTransformsOverlap(RectTransform rect, Camera cam, RectTransform other = null)
        {
            if (rect == null)
            {
                return false;
            }
            Rect a = screenRect(rect, cam);
            Rect b = other != null ? screenRect(other, cam) : new Rect(0f, 0f, Screen.width, Screen.height);
            return a.Overlaps(b);
        }

        private static Rect screenRect(RectTransform rt, Camera cam)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Vector2 min = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
            Vector2 max = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
            return Rect.MinMaxRect(Math.Min(min.x, max.x), Math.Min(min.y, max.y), Math.Max(min.x, max.x), Math.Max(min.y, max.y));
        }

        #endregion

        #region Fades and counters

        /// <summary>
        /// Shows the object and fades its sprites, texts and images in from transparent.
        /// </summary>
        public static void FadeIn(this GameObject go, float fadeTime)
        {
            if (go == null)
            {
                return;
            }
            go.SetActive(true);
            setAlpha(go, 0f);
            go.goFadeTo(1f, fadeTime);
        }

        public static void FadeOut(this GameObject go, float fadeTime)
        {
            go.goFadeTo(0f, fadeTime);
        }

        /// <summary>
        /// Fades every sprite, TMP text and UI image under go to the given alpha.
        /// </summary>
        public static void goFadeTo(this GameObject go, float fadeTo, float fadeTime)
        {
            if (go == null)
            {
                return;
            }
            foreach (SpriteRenderer sr in go.GetComponentsInChildren<SpriteRenderer>())
            {
                sr.DOFade(fadeTo, fadeTime);
            }
            foreach (TMP_Text tm in go.GetComponentsInChildren<TMP_Text>())
            {
                tm.DOFade(fadeTo, fadeTime);
            }
            foreach (Image ui in go.GetComponentsInChildren<Image>())
            {
                ui.DOFade(fadeTo, fadeTime);
            }
        }

        private static void setAlpha(GameObject go, float alpha)
        {
            foreach (SpriteRenderer sr in go.GetComponentsInChildren<SpriteRenderer>())
            {
                Color c = sr.color;
                c.a = alpha;
                sr.color = c;
            }
            foreach (TMP_Text tm in go.GetComponentsInChildren<TMP_Text>())
            {
                Color c = tm.color;
                c.a = alpha;
                tm.color = c;
            }
            foreach (Image ui in go.GetComponentsInChildren<Image>())
            {
                GameEffects.changeAlpha(ui, alpha);
            }
        }

        /// <summary>
        /// Counts from startValue to endValue over duration, handing each step to setter (e.g. a
        /// coin counter). Works on doubles so large credit amounts stay exact.
        /// </summary>
        public static Tweener To(DOSetter<double> setter, double startValue, double endValue, float duration)
        {
            float progress = 0f;
            return DOTween.To(() => progress, p =>
            {
                progress = p;
                setter(startValue + (endValue - startValue) * p);
            }, 1f, duration);
        }

        #endregion

        #region Time

        public static long ToUnixTime(this DateTime date)
        {
            return (long)(date - new DateTime(1970, 1, 1, 0, 0, 0, date.Kind)).TotalSeconds;
        }

        public static long ToUnixTimeMs(this DateTime date)
        {
            return (long)(date - new DateTime(1970, 1, 1, 0, 0, 0, date.Kind)).TotalMilliseconds;
        }

        public static DateTime FromUnixTime(this long unixTime)
        {
            return UnixEpoch.AddSeconds(unixTime);
        }

        public static DateTime FromUnixTimeMs(this long unixTimeMs)
        {
            return UnixEpoch.AddMilliseconds(unixTimeMs);
        }

        /// <summary>
        /// Month name for 1 to 12; an empty string for anything else.
        /// </summary>
        public static string GetFriendlyMonthName(this int month)
        {
            if (month < 1 || month > 12)
            {
                return string.Empty;
            }
            return DateTimeFormatInfo.CurrentInfo.GetMonthName(month);
        }

        /// <summary>
        /// 1 to 12 for a month name (any case), 0 when it is not one.
        /// </summary>
        public static int GetMonthIndex(this string monthName)
        {
            string[] names = DateTimeFormatInfo.CurrentInfo.MonthNames;
            for (int i = 0; i < 12; i++)
            {
                if (string.Equals(names[i], monthName, StringComparison.OrdinalIgnoreCase))
                {
                    return i + 1;
                }
            }
            return 0;
        }

        #endregion

        #region Strings and machines

        public static string ToFirstLetterUpper(this string s, bool lowerRest = false)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            string rest = s.Substring(1);
            return char.ToUpper(s[0]) + (lowerRest ? rest.ToLower() : rest);
        }

        /// <summary>
        /// The machine with this key, or Machines.Invalid when there is none.
        /// </summary>
        public static Machine GetMachine(this List<Machine> machines, string key, bool warn = true)
        {
            Machine found = machines.FirstOrDefault(m => (object)m != null && string.Equals(m.Name, key, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                if (warn)
                {
                    Logger.Warn("Machine not found: " + key);
                }
                return Machines.Invalid;
            }
            return found;
        }

        #endregion
    }
}
