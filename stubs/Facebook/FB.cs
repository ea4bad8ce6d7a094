// Stand-in for the Facebook SDK for Unity (Facebook.Unity): plain stand-in, never logged in; a login answers cancelled, Graph calls and app requests answer an error.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// Answers every call locally: Init marks the class initialized and posts its callback to
    /// EngineLoop, while login, Graph and app request calls post a StandInResult to their callback.
    /// </summary>
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public enum ShareDialogMode
    {
        DEFAULT,
        NATIVE,
        WEB,
        FEED
    }

    public class AccessToken
    {
        // Nobody ever logs in here, so there is never a current token.
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static string GraphApiVersion
        {
            get { return "v3.1"; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                EngineLoop.Post(() => onInitComplete());
        }

        /// <summary>
        /// This stub has an empty body, unlike the SDK's ActivateApp, which logs an app activation
        /// event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogOut()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Answer(callback, StandInResult.MakeCancelled());
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Answer(callback, StandInResult.MakeCancelled());
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Answer(callback, StandInResult.MakeNotLoggedIn());
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            Answer(callback, StandInResult.MakeNotLoggedIn());
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Answer(callback, StandInResult.MakeNotLoggedIn());
        }

        // Answers come on the next frame, as the real SDK's come back from the native side.
        static void Answer<T>(FacebookDelegate<T> callback, StandInResult result) where T : class, IResult
        {
            if (callback != null)
                EngineLoop.Post(() => callback(result as T));
        }

        public static class Mobile
        {
            public static ShareDialogMode ShareDialogMode { get; set; }
        }
    }
}
