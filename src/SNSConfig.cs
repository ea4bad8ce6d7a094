using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Registers the device for GCM push notifications and sends the registration id to the server.
/// </summary>
public class SNSConfig:Singleton<SNSConfig>
{
    public Button RegisterButton;
    public Button UnregisterButton;

    #region Unity event functions

    /// <summary>
    /// Connecting UI event.
    /// </summary>
    private void Start()
    {
        // Unity's overloaded bool test skips a button left unassigned or destroyed, so the
        // listener is wired only when the reference is live.
        if (RegisterButton)
        {
            RegisterButton.onClick.AddListener(RegisterDevice);
        }

        if (UnregisterButton)
        {
            UnregisterButton.onClick.AddListener(UnregisterDevice);
        }

    }

    #endregion

    #region UI event functions

    /// <summary>
    /// Register button's onClick.
    /// </summary>
    public void RegisterDevice()
    {
        // === Project id to register device for GCM
        string projectId = "YOUR_GCM_PROJECT_NUMBER"; // Project Number is something like "000000000000 (12 numbers)

        Logger.Info("Using ProjectID: " + projectId);

        // === Register device for GCM.
        // Result will be returned via delegate in C# as the registration id.
        GCM.Register((regId) =>
        {
            // A null or empty id means registration failed; nothing is sent to the server in that
            // case.
            if (string.IsNullOrEmpty(regId))
            {
                Logger.Warn(String.Format("Failed to get the registration id"));
            }
            else
            {
                Logger.Info(String.Format("Your registration Id is = {0}", regId));
                // The token goes to the server only after a non-empty id arrives in the callback.
                ApplicationManager.Instance.API.SETPNTOKEN(regId);
            }
        }, projectId);

    }

    private void CheckForDeviceToken()
    {

    }

	/// <summary>
	/// Unregister button's onClick.
	/// </summary>
	public void UnregisterDevice()
    {
    }
    #endregion
}
