/// <summary>
/// Steps of the win display cycle run by SlotWins while the slot is in SlotState.playingwins.
/// </summary>
public enum PlayingWinsState
{
    starting,
    startingall,
    playing,
    playingall,
    between,
    betweenall,
    suspended,
}
