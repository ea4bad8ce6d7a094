// Stand-in for the Facebook SDK for Unity (Facebook.Unity): plain stand-in, the result interfaces and the one result the stand-in answers with.
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>
    /// Declares the callback result interfaces and one internal class implementing all three, so
    /// one object answers login, Graph and app requests.
    /// </summary>
    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    internal class StandInResult : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }

        public static StandInResult MakeCancelled()
        {
            return new StandInResult
            {
                Cancelled = true,
                RawResult = "{\"cancelled\":true}",
                ResultDictionary = new Dictionary<string, object> { { "cancelled", true } }
            };
        }

        public static StandInResult MakeNotLoggedIn()
        {
            return new StandInResult
            {
                Error = "not logged in",
                RawResult = "{\"error\":\"not logged in\"}",
                ResultDictionary = new Dictionary<string, object> { { "error", "not logged in" } }
            };
        }
    }
}
