/// <summary>
/// Facebook login state, stored as an int by FacebookManager.
/// </summary>
public enum FacebookLoginCheckStatus
{
    Logged_In,
    Logged_out
}
