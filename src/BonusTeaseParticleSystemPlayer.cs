using System.Collections.Generic;
using UnityEngine;
using CommonExtensions;

// this class handles the instantiation of particle systems when a tease symbol is hit
// using tease symbolKey and dictionary<string, GO> to find prefabs to instantiate
public class BonusTeaseParticleSystemPlayer : MonoBehaviour {
	

[System.Serializable]
public class teasePrefabEntry{
	// this key needs to the same as the tease symbol key that will trigger this GO
	public string key;	
	public GameObject particleSystemPrefab;
}
	// contains the key-GO pair used to populate the dictionary
	[SerializeField]
	List<teasePrefabEntry> listOfTeasingParticleSystems;
	/// <summary>
	/// Built once in Awake. A duplicate or null key in the list makes Add throw.
	/// </summary>
	public Dictionary<string, GameObject> teasingParticleSystems;
	void Awake(){
		teasingParticleSystems = new Dictionary<string, GameObject>();
		foreach(teasePrefabEntry tpe in listOfTeasingParticleSystems){
			//populate the dictionary
			teasingParticleSystems.Add(tpe.key, tpe.particleSystemPrefab);
		}
	}

	void Start(){
		// subscribe to delegate to invoke prefab instantiation
		SlotReel.OnPlayTeaseSymbol += OnPlayTeaseSymbol;
	}
	void OnDestroy(){
		SlotReel.OnPlayTeaseSymbol -= OnPlayTeaseSymbol;
	}
	void OnPlayTeaseSymbol(string key, GameObject symb){

		// search the dictionary for key and grab GO & instantiate
		if(teasingParticleSystems.ContainsKey(key)){
			GameObject PS = teasingParticleSystems[key];
			// A prefab entry left empty in the inspector, or a symbol already destroyed, is
			// skipped silently.
			if(PS!=null && symb !=null){

				// Parenting to the symbol keeps the effect moving with the reel.
				GameObject psInstance = Instantiate(PS, symb.transform);

				psInstance.ReapplyShaders();
        
                ParticleSystem particleSystem = psInstance.GetComponent<ParticleSystem>();            
                // The instance lives for one main duration of its ParticleSystem, or 1 second if
                // the root has none.
                float delay = particleSystem != null ? particleSystem.main.duration : 1.0f;
                Destroy(psInstance, delay);
			}
		}
	}
}
