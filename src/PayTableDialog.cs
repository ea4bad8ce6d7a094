/*
 * Shows a game's pay table dialog. On first use it instantiates the game's prefab under the
 * machine canvas and caches the component on the BaseGame. On every call it activates the cached
 * dialog and raises OnPayTableDialogView. Closing hides the dialog and asks the game's SlotWins to
 * resume wins. The bg link that OnClose needs is set only by LayoutPayTable, so OnClose does
 * nothing on a dialog that was never laid out.
 */
using System;
using UnityEngine;

public class PayTableDialog : MonoBehaviour
{
    private BaseGame bg;

    /// <summary>
    /// Raised with "payTable" each time LayoutPayTable shows a dialog; the null check skips it when
    /// nobody is subscribed.
    /// </summary>
    public static event Action<string> OnPayTableDialogView;

    /// <summary>
    /// Returns true exactly when a dialog ends up shown; a missing prefab, canvas, instance or
    /// component all end in the final null check and return false.
    /// </summary>
    public static bool LayoutPayTable(BaseGame bg)
    {
        bool success = true;

        if (bg.payTableDialog == null)
        {
            if (bg.payTableDialogPrefab != null)
            {
                Debug.Log(" PayTableDialog LayoutPayTable payTableDialog is null, prefab exists, Instantiate!");
                // Tries the primary canvas path first, then falls back to the other canvas name.
                GameObject Machine_Canvas  = GameObject.Find("Machine Canvas/Root");
                if( Machine_Canvas == null )
                {
                    Machine_Canvas  = GameObject.Find("Cash Machine Canvas");
                }
                if (Machine_Canvas != null )
                {
                   GameObject go = (GameObject)Instantiate(bg.payTableDialogPrefab, new Vector3(0,0,0), Quaternion.identity);
                    if( go != null )
                    {
                       CommonExtensions.CommonExtensions.ReapplyShaders(go);
                       // Passing false keeps the prefab's local layout relative to the canvas
                       // instead of its world position from Instantiate.
                       go.transform.SetParent(Machine_Canvas.transform, false);
                       bg.payTableDialog = go.GetComponent<PayTableDialog>();
                    }
                    else
                    {
                        Debug.Log(" PayTableDialog LayoutPayTable WARNING Instantiate returned null go!");
                        success = false;
                    }
                }
                else
                {
                    Debug.Log(" PayTableDialog LayoutPayTable WARNING Instantiate couldnt find 'Machine Canvas' or 'Cash Machine Canvas'!");
                    success = false;
                }
            }
            else
            {
                Debug.Log(" PayTableDialog LayoutPayTable payTableDialogPrefab is still null!");
                success = false;
            }
        }

        if (bg.payTableDialog != null)
        {
            // Set on every call, so a cached dialog always points at the game that last opened it,
            // which OnClose relies on.
            bg.payTableDialog.bg = bg;
            bg.payTableDialog.gameObject.SetActive(true);
            if(OnPayTableDialogView != null) OnPayTableDialogView("payTable");
        }
        else
        {
            Debug.Log(" PayTableDialog LayoutPayTable WARNING payTableDialog still null!");
            success = false;
        }

        return success;
    }

    public void OnClose()
    {
        if (bg != null )
        {
            bg.payTableDialog.gameObject.SetActive(false);
            SlotWins slotWins = bg.GetComponent<SlotWins>();
            if (slotWins != null)
            {
                slotWins.resumeWins();
            }
        }
    }
};
