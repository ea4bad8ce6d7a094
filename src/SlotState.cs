/// <summary>
/// States of a slot machine, as set by Slot.setState and read by the win display, the spin button
/// and the machine's UI.
/// </summary>
public enum SlotState
{
    idle,
    ready,
    spinning,
    snapping,
    playingwins,
    dirty,
    bigwinprompt,
    bonusgameprompt,
    bonusgamesummary,
}
