// Stand-in for Optimized ScrollView Adapter (frame8.Logic.Misc.Other.Extensions): working replacement of GetComponentAtPath.
using UnityEngine;

namespace frame8.Logic.Misc.Other.Extensions
{
    public static class TransformExtensions
    {
        /// <summary>Finds the child at <paramref name="path"/> and its component T (null when either is missing).</summary>
        public static T GetComponentAtPath<T>(this Transform transform, string path, out T foundComponent) where T : Component
        {
            Transform child = transform.Find(path);
            foundComponent = child == null ? null : child.GetComponent<T>();
            return foundComponent;
        }
    }

    // The ref form sits in its own class: C# does not allow overloads that differ only by ref/out.
    public static class TransformRefExtensions
    {
        public static T GetComponentAtPath<T>(this Transform transform, string path, ref T foundComponent) where T : Component
        {
            Transform child = transform.Find(path);
            foundComponent = child == null ? null : child.GetComponent<T>();
            return foundComponent;
        }
    }
}
