/// <summary>
/// Server-side game ids; sent as game_id.
/// </summary>
public class GameIdData
{
    public enum GameId
    {
        Game = 1
    }
}
