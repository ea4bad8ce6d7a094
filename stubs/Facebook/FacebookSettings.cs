// Stand-in for the Facebook SDK for Unity (Facebook.Unity.Settings): plain stand-in, a placeholder app id.
namespace Facebook.Unity.Settings
{
    public class FacebookSettings
    {
        public static string AppId
        {
            get { return "0"; }
        }
    }
}
