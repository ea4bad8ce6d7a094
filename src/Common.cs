/*
 * Static Unity helpers: lookups that log when nothing is found, destruction that depends on
 * whether code runs in the editor, device-quality detection that sets
 * Constants.isLowQualityDevice, screen-orientation locking, random values for profile fields,
 * coordinate conversion between RectTransforms, and two copy routines (a serializer-based deep
 * copy and a reflection-based component copy). The class keeps no state except one shared
 * System.Random. DetectDeviceQuality and Constants.GetGraphicsQuality call each other, so the
 * quality flag must be set before the final lookup, or detection would start again.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using CommonExtensions;

public static class Common
{
    /// <summary>
    /// Shared by GenerateRandom, so successive calls draw from one sequence instead of reseeding
    /// each time.
    /// </summary>
    static System.Random rng = new System.Random();

    public enum RANDOM_TYPE
    {
        FIRST_NAME,
        LAST_NAME,
        EMAIL,
        GENDER,
        BIRTHDAY,
        BIRTHMONTH,
        BIRTHYEAR,
        COUNTRY_CODE,
        NUMBER
    }

    /// <summary>
    /// Returns null after logging when g is null. When the component is missing it logs but still
    /// returns GetComponent's null result, so callers must check the return in both cases.
    /// </summary>
    public static Component SafeComponent(GameObject g, Type type)
    {
        if (g == null)
        {
            Logger.Error(type.ToString() + " g is null");
            return null;
        }

        Component c = g.GetComponent(type);

        if (c == null)
        {
            Logger.Error(type.ToString()+" not found in hierarchy");
        }

        return c;
    }

    /// <summary>
    /// GameObject.Find only sees active objects. A miss is logged and null is returned.
    /// </summary>
    public static GameObject SafeFind(string s)
    {
        GameObject g = GameObject.Find(s);

        if (g == null)
        {
            Logger.Error(s + " not found");
        }

        return g;
    }

    /// <summary>
    /// Destroys immediately in the editor and deferred (end of frame) in a player. Returning
    /// default(T), which is null for these reference types, lets callers write x = SafeDestroy(x)
    /// and clear their reference in the same statement.
    /// </summary>
    public static T SafeDestroy<T>(T obj) where T : UnityEngine.Object
    {
        if (Application.isEditor)
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }
        else
        {
            UnityEngine.Object.Destroy(obj);
        }

        return default(T);
    }

    /// <summary>
    /// Destroys the whole GameObject that holds the component, not just the component. A null
    /// component is skipped, and the null return supports the same assignment pattern.
    /// </summary>
    public static T SafeDestroyGameObject<T>(T component) where T : UnityEngine.Component
    {
        if (component != null)
            SafeDestroy<GameObject>(component.gameObject);

        return default(T);
    }

    /// <summary>
    /// Resets the flag to false, then any one of four checks can raise it to true. Later checks
    /// never lower it. Blacklist entries match as case-insensitive substrings of the reported name.
    /// </summary>
    public static void DetectDeviceQuality()
    {
        Logger.Info("Detecting Device Quality");

        Constants.isLowQualityDevice = false;

        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2)
        {
            Logger.Warn("OpenGL ES2 Device");
            Constants.isLowQualityDevice = true;
        }

        if (Constants.DeviceBlacklist.Exists(s => SystemInfo.deviceModel.ToLower().Contains(s.ToLower())))
        {
            Logger.Warn(string.Format("Blacklisted device: {0}", SystemInfo.deviceModel));
            Constants.isLowQualityDevice = true;
        }
			
        if (Constants.GraphicsBlacklist.Exists(s => SystemInfo.graphicsDeviceName.ToLower().Contains(s.ToLower())))
        {
            Logger.Warn(string.Format("Blacklisted graphicsDevice: {0}", SystemInfo.graphicsDeviceName));
            Constants.isLowQualityDevice = true;
        }

        // Any non-empty stored value forces low quality, whatever its text.
        if (!String.IsNullOrEmpty(PersistentDataManager.GetString(Constants.PPREF.FORCE_LOW_QUALITY, String.Empty)))
        {
            Logger.Warn("PPREF FORCE_CRAPPY set to true");
            Constants.isLowQualityDevice = true;
        }

        // GetGraphicsQuality only reruns detection while the flag is null. The flag was assigned
        // above, so this call just reads it.
        Logger.Warn("Device Quality: "+Constants.GetGraphicsQuality());
    }

    public static void LockScreenOrientationToDeviceOrientation()
    {
        switch (Input.deviceOrientation)
        {
            case DeviceOrientation.LandscapeLeft:
                {
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                }
                break;
            case DeviceOrientation.LandscapeRight:
                {
                    Screen.orientation = ScreenOrientation.LandscapeRight;
                }
                break;
            case DeviceOrientation.Portrait:
                {
                    Screen.orientation = ScreenOrientation.Portrait;
                }
                break;
            case DeviceOrientation.PortraitUpsideDown:
                {
                    Screen.orientation = ScreenOrientation.PortraitUpsideDown;
                }
                break;
            // Unknown, face-up, face-down and any other reading fall back to the screen's shape:
            // wider than tall gives LandscapeLeft, otherwise (a square screen included) Portrait.
            case DeviceOrientation.Unknown:
            case DeviceOrientation.FaceUp:
            default:
                {
                    if (Screen.width > Screen.height)
                    {
                        Screen.orientation = ScreenOrientation.LandscapeLeft;
                    }
                    else
                    {
                        Screen.orientation = ScreenOrientation.Portrait;
                    }
                }
                break;
        }
    }

    public static void UnlockScreenOrientation()
    {
        Screen.orientation = ScreenOrientation.AutoRotation;
    }


    /// <summary>
    /// start and end are used only by NUMBER, where end is exclusive and must not be less than
    /// start. With both left at 0 the result is "0". System.Random upper bounds are exclusive, so
    /// names have 3–9 letters, days run 1–29 and years 1930–1989.
    /// </summary>
    public static string GenerateRandom(RANDOM_TYPE t, int start=0, int end=0)
    {
        switch (t)
        {
            case RANDOM_TYPE.FIRST_NAME:
                return ConnectionManagerHTTP.GenerateLowerCaseAlphabetString(rng.Next(3, 10), rng);

            case RANDOM_TYPE.LAST_NAME:
                return ConnectionManagerHTTP.GenerateLowerCaseAlphabetString(rng.Next(3, 10), rng);

            case RANDOM_TYPE.EMAIL:
                // Joins the OS user name, a plus sign and a number from 900 to 999 (Unity's
                // integer Range excludes the maximum).
                return Environment.UserName + "+" + UnityEngine.Random.Range(900,1000) + "@studio.example";

            case RANDOM_TYPE.GENDER:
                // Options come from the dialog manager's lists, so that singleton must be
                // available.
                string[] genderOpts = Singleton<DialogManager>.Instance.GenderList.toStringArray();
                return genderOpts[rng.Next(0, genderOpts.Count())];

            case RANDOM_TYPE.COUNTRY_CODE:
                string[] countryOpts = Singleton<DialogManager>.Instance.CountryCode.toStringArray();
                return countryOpts[rng.Next(0, countryOpts.Count())];

            case RANDOM_TYPE.BIRTHDAY:
                return rng.Next(1, 30).ToString();

            case RANDOM_TYPE.BIRTHMONTH:
                // MonthNames has a thirteenth entry that is empty for twelve-month calendars,
                // which the filter removes. The picked name goes through the GetMonthIndex
                // extension and is returned as text.
                string[] monthOpts = DateTimeFormatInfo.CurrentInfo.MonthNames.Where(x => !String.IsNullOrEmpty(x)).ToArray();
                return monthOpts[rng.Next(0, monthOpts.Count())].GetMonthIndex().ToString();

            case RANDOM_TYPE.BIRTHYEAR:
                return rng.Next(1930, 1990).ToString();

            case RANDOM_TYPE.NUMBER:
                return rng.Next(start, end).ToString();
        }

        // Reached only for values outside the declared members.
        return String.Empty;
    }

    /// <summary>
    /// Maps from's world position to screen space with a null camera (the screen-space-overlay
    /// case) and shifts it by from's pivot offset. It then maps the point into to's local rectangle
    /// and subtracts to's pivot offset. Adding to's current anchoredPosition turns that local point
    /// into an anchoredPosition for to.
    /// </summary>
    public static Vector2 SwitchToRectTransform(RectTransform from, RectTransform to)
    {
        Vector2 localPoint;
        Vector2 fromPivotDerivedOffset = new Vector2(from.rect.width * from.pivot.x + from.rect.xMin, from.rect.height * from.pivot.y + from.rect.yMin);
        Vector2 screenP = RectTransformUtility.WorldToScreenPoint(null, from.position);
        screenP += fromPivotDerivedOffset;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenP, null, out localPoint);
        Vector2 pivotDerivedOffset = new Vector2(to.rect.width * to.pivot.x + to.rect.xMin, to.rect.height * to.pivot.y + to.rect.yMin);
        return to.anchoredPosition + localPoint - pivotDerivedOffset;
    }

    /// <summary>
    /// Round-trips the object through BinaryFormatter in memory, so the whole object graph must be
    /// marked serializable or Serialize throws. The result shares no references with the input.
    /// </summary>
    public static T DeepCopy<T>(T other)
    {
        using (var ms = new MemoryStream())
        {
            var formatter = new BinaryFormatter();
            formatter.Serialize(ms, other);
            // Serialize leaves the stream at its end, so it is rewound before reading.
            ms.Position = 0;
            return (T)formatter.Deserialize(ms);
        }
    }
    
    /// <summary>
    /// Copies fields and writable properties from other onto comp, level by level up comp's type
    /// chain, stopping before Component. DeclaredOnly makes each level give only its own members,
    /// so nothing is copied twice. other must be comp's type or derive from it, otherwise null is
    /// returned with nothing copied. Property setters that throw are skipped one by one; field
    /// writes are not guarded.
    /// </summary>
    public static T GetCopyOf<T>(this Component comp, T other) where T : Component
    {
        Type type = comp.GetType();
        if (type != other.GetType() && !type.IsInstanceOfType(other))
        {
            Debug.Log("_Common.GetCopyOf comp.GetType()=" + comp.GetType() + " != other.GetType()=" + other.GetType() + "!");
            return null; // type mis-match
        }
            
        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default | BindingFlags.DeclaredOnly;
        for (Type baseType = type; baseType != typeof(Component); baseType = baseType.BaseType)
        {
            // Stops the walk if the chain ends without reaching Component.
            if (baseType == null)
            {
                break;
            }
            PropertyInfo[] pinfos = baseType.GetProperties(flags);
            foreach (var pinfo in pinfos)
            {
                if (pinfo.CanWrite)
                {
                    try
                    {
                        pinfo.SetValue(comp, pinfo.GetValue(other, null), null);
                    }
                    catch
                    {
                        
                    } // In case of NotImplementedException being thrown. For some reason specifying that exception didn't seem to catch it, so I didn't catch anything specific.
                }
            }
            FieldInfo[] finfos = baseType.GetFields(flags);
            foreach (var finfo in finfos)
            {
                finfo.SetValue(comp, finfo.GetValue(other));
            }
        }
        return comp as T;
    }

    // Add a component to a game object and copy its values of another component
    public static T AddComponent<T>(this GameObject go, T toAdd) where T : Component
    {
        // The new component starts with defaults and is then overwritten member by member from
        // toAdd, including non-public fields declared on T and its bases below Component.
        return go.AddComponent<T>().GetCopyOf(toAdd) as T;
    }

    public static void DebugLog(string s)
    {
        Debug.Log(s);
    }
}
