/*
 * Three-button modal prompt used as a scene singleton. Instance finds the panel once and resets
 * its state. Choice sets the text and wires each button to its callback. Any button press hides
 * the panel and marks it CLOSED, so callers can poll isClosed or State to learn when a choice was
 * made.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class PickemModalPanel : MonoBehaviour
{
    public TextMeshProUGUI prompt;
    public Image iconImage;
    public Button button1;
    public Button button2;
    public Button button3;
    public GameObject modalPanelObject;

    public enum ModalState {
        INITIAL,
        CONNECTING,
        OPEN,
        RETRYING,
        CLOSING,
        CLOSED
    }

    /// <summary>
    /// Cached scene search result shared by every caller of Instance.
    /// </summary>
    static PickemModalPanel modalPanel;

    ModalState state;

    [HideInInspector]
    public ModalState State {
        get {
            return state;
        }
    }

    public bool isClosed()
    {
        return state == ModalState.CLOSED;
    }

    public static PickemModalPanel Instance()
    {
        if (!modalPanel)
        {

            modalPanel = FindObjectOfType(typeof(PickemModalPanel)) as PickemModalPanel;
            if (!modalPanel)
                Debug.LogError("There needs to be one active ModalPanel script on a GameObject in your scene.");
        }
        // Each Instance call resets the state to INITIAL, even on an open panel, so isClosed reads
        // false until the next button press.
        modalPanel.state = ModalState.INITIAL;
        return modalPanel; 
    }

    public void Choice( string t, UnityAction event1, UnityAction event2, UnityAction event3 )
    {
        Debug.Log(" PickemModalPanel Choice t=" + t);
        modalPanelObject.SetActive(true);

        // Clearing first stops callbacks from an earlier Choice from firing again; the caller's
        // action runs before ClosePanel because listeners fire in the order added.
        button1.onClick.RemoveAllListeners();
        button1.onClick.AddListener( event1 );
        button1.onClick.AddListener(ClosePanel);
        button2.onClick.RemoveAllListeners();
        button2.onClick.AddListener( event2 );
        button2.onClick.AddListener(ClosePanel);
        button3.onClick.RemoveAllListeners();
        button3.onClick.AddListener( event3 );
        button3.onClick.AddListener(ClosePanel);
        prompt.text = t;

        iconImage.gameObject.SetActive(true);
        button1.gameObject.SetActive(true);
        button2.gameObject.SetActive(true);
        button3.gameObject.SetActive(true);
        state = ModalState.OPEN;
    }

    void ClosePanel()
    {
        modalPanelObject.SetActive(false);
        state = ModalState.CLOSED;
    }
};
