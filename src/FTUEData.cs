/*
 * Reads an optional JSON node into a key plus a step key and scene. IsAvailable is true only when
 * a node is given. The machine is looked up before the null check, so it is set even without data,
 * and FTUELobbyItem always starts null.
 */
using Pathfinding.Serialization.JsonFx;
using CommonExtensions;

public class FTUEData {
    public string FTUEKey;

    public string StepKey;
    public string StepScene;
    public bool IsAvailable;

    public Machine FTUE_MACHINE;
    public LobbyItem FTUELobbyItem;

    public FTUEData(JSONNode data) {
        FTUE_MACHINE = Constants.AllMachines.GetMachine("countdown01");
        FTUELobbyItem = null;

        if(data == null) {
            Logger.Warn($"FTUE Data Unavailable");
            IsAvailable = false;
            return;
        }
        
        IsAvailable = true;
        FTUEKey = data["ftue_key"].sanitizeJSON();

        // The step block is optional; without it StepKey and StepScene stay null while IsAvailable
        // remains true.
        if(data["step"] != null) {
            StepKey = data["step"]["step"].sanitizeJSON();
            StepScene = data["step"]["scene"].sanitizeJSON();
        }
    }

    public void print() {
        Logger.Warn($"FTUEData: ");
        Logger.Warn($"FTUEKey: {FTUEKey}");
        Logger.Warn($"StepKey: {StepKey}");
        Logger.Warn($"StepScene: {StepScene}");
        Logger.Warn($"LBItem: {FTUELobbyItem}");
    }
}
