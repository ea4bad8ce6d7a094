/*
 * Greets the player by first name and offers three answers, each of which saves SURVEY_SEEN as
 * "True" before acting. Happy logs to the server, closes, and opens the store URL a second later;
 * neutral and unhappy open their follow-up dialogs.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SurveyIntro : GenericDialog
{
    public TMP_Text Name;

    public override void UpdateDialog(Dictionary<string, string> data = null)
    {
        Name.text = string.Format("Hi {0}!", Singleton<ApplicationManager>.Instance.User.FirstName);
    }

    public void SurveyHappy()
    {
        // Notify Server of happy user
        var mydata = new Dictionary<string, string>();
        mydata["source"] = "survey";
        mydata["survey_type"] = "happy";
        Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(mydata);

        PersistentDataManager.SetString(Constants.PPREF.SURVEY_SEEN, true.ToString());
        PersistentDataManager.Save();

        // Started on DialogManager because _startHappy closes this dialog before its wait, so the
        // delay and the URL opening do not run on this dialog object.
        Singleton<DialogManager>.Instance.StartCoroutine(_startHappy());
    }

    IEnumerator _startHappy()
    {
        Close();
        yield return new WaitForSeconds(1);
        Application.OpenURL(Constants.MARKET_URL);
        yield return null;
    }

    public void SurveyNeutral()
    {
        PersistentDataManager.SetString(Constants.PPREF.SURVEY_SEEN, true.ToString());
        PersistentDataManager.Save();

        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.SURVEY_NEUTRAL);
        Close();
    }

    public void SurveyUnhappy()
    {
        PersistentDataManager.SetString(Constants.PPREF.SURVEY_SEEN, true.ToString());
        PersistentDataManager.Save();
        
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.SURVEY_UNHAPPY);
        Close();
    }

    public override void Close(){
        Singleton<DialogManager>.Instance.CloseDialog(this);
    }

    /// <summary>
    /// Does nothing; only the three answer buttons act.
    /// </summary>
    public override void Accept(){
    }
}
