/*
 * Each time this component is enabled, it switches the Text on this object to the game font of the
 * BaseGame on SlotsBaseGame, provided all three exist.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonExtensions;

public class MachineFont : MonoBehaviour
{
	void OnEnable ()
	{
		textToTrack = gameObject.SafeComponent(typeof(Text)) as Text;
        GameObject go = Common.SafeFind("SlotsBaseGame");
        _baseGame = go.SafeComponent(typeof(BaseGame)) as BaseGame;
        if (textToTrack && _baseGame && _baseGame.gameFont)
        {
            textToTrack.font = _baseGame.gameFont;
            Logger.Info ("Setting font to " + textToTrack.font);
        }
	}

    Text textToTrack;
    BaseGame _baseGame;
}
