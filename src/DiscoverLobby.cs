/*
 * Holds row and item prefab references plus loading and data section objects; Start runs no code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DiscoverLobby : MonoBehaviour {

    public GameObject RowPrefab;
    public GameObject ItemPrefab;
    public GameObject LoadingSection;
    public GameObject DataSection;

    public void Start() {

       
    }

   

}
