// Stand-in for the In-App Browser plugin (global InAppBrowser): plain stand-in, prints the URL it would open.
using UnityEngine;

public class InAppBrowser
{
    public class DisplayOptions
    {
        public string pageTitle;
        public string backButtonText;
        public string barBackgroundColor;
        public string textColor;
        public string browserBackgroundColor;
        public string loadingIndicatorColor;
        public bool displayURLAsPageTitle = true;
    }

    public static void OpenURL(string URL)
    {
        OpenURL(URL, new DisplayOptions());
    }

    public static void OpenURL(string URL, DisplayOptions displayOptions)
    {
        Debug.Log("InAppBrowser " + URL);
    }
}
