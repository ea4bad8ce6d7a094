/*
 * Orbits several copies of a particle prefab around the outline of one slot reel. Play computes a
 * rectangle from the reel's symbol size, padding and row count, widened by the prefab thickness.
 * It instantiates numParticleSystems children at the bottom-left corner and sends each around a
 * closed linear loop, staggered so they spread evenly along the path.
 */
using UnityEngine;
using DG.Tweening;

public class ProceduralAnticipationAnimator : MonoBehaviour
{
	public Slot     slot;
	public int      reel0;
	public int		numParticleSystems = 4;
	public float	orbitTime          = 1.0f;
	public float	prefabThickness    = 0.2f;
	public GameObject psPrefab;
	private Vector3[] corners;
	private GameObject[] systems;
	private float delayPerParticleSystem;

	public void Play(Slot myslot, int myreel0)
	{
		slot  = myslot;
		reel0 = myreel0;

		if(slot != null && psPrefab != null)
		{
			SlotReel reel = slot.reels[reel0];
			// Half-width of the outline; e.g. symbolWidth 2, padding 0.2 and thickness 0.2 give
			// 0.2 + 1.1 = 1.3.
			float x = prefabThickness + (reel.symbolWidth  + reel.reelPadding) / 2;
			// Half-height covers every row; e.g. symbolHeight 2 and reelHeight 3 give 0.2 + 3 =
			// 3.2.
			float y = prefabThickness + (reel.symbolHeight * slot.reelHeight ) / 2;

			// Corners run clockwise from top-left, all at z 1.
			corners     = new Vector3[4];
			corners[0].Set(gameObject.transform.position.x - x, gameObject.transform.position.y + y, 1.0f);
			corners[1].Set(gameObject.transform.position.x + x, gameObject.transform.position.y + y, 1.0f);
			corners[2].Set(gameObject.transform.position.x + x, gameObject.transform.position.y - y, 1.0f);
			corners[3].Set(gameObject.transform.position.x - x, gameObject.transform.position.y - y, 1.0f);

			systems = new GameObject[numParticleSystems];
			// e.g. four systems on a one-second orbit start 0.25 seconds apart; zero systems
			// avoids division by zero.
			delayPerParticleSystem = numParticleSystems == 0 ? 0 : orbitTime / numParticleSystems;
			for(int i=0; i<numParticleSystems; i++)
			{
				systems[i]  = GameObject.Instantiate(psPrefab, corners[3], Quaternion.identity, this.gameObject.transform);
				
				// SetOptions(true) closes the path back to the first corner, and the loops repeat
				// forever.
				systems[i].transform.DOPath(corners, orbitTime, PathType.Linear, PathMode.Full3D).SetOptions(true).SetLoops(-1).SetDelay(delayPerParticleSystem*i).SetEase(Ease.Linear);
			}

			gameObject.SetActive(true);
		}
		else
		{
			Debug.Log(" ProceduralAnticipationAnimator Start Slot was null or psPrefab was null!");
			
			gameObject.SetActive(false);
		}
	}
}
