/*
 * Shows anticipation effects on slot reels and picks the reel where anticipation should begin.
 * checkForPendingAnticipations checks a spin result's symbol matrix against feature paytables. It
 * returns the reel after the point where enough trigger symbols have landed.
 * createAndPositionReelAnticipation then places an effect for that reel under cageParent and
 * records it in a dictionary keyed by reel, which the release and destroy methods empty. Start
 * must run first so the Slot reference is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using CommonExtensions;

public class ReelAnticipationManager : Singleton<ReelAnticipationManager> {
		public GameObject reelAnticipationPrefab;
		public GameObject cageParent;

		private Slot slot = null;
		/// <summary>
		/// Keyed by zero-based reel index, so it tracks at most one effect object per reel.
		/// </summary>
		private Dictionary<int, GameObject> instantiatedReelAnticipationGameObjects = new Dictionary<int, GameObject> ();
		protected ReelAnticipationManager () {}


		public static event Action<string> OnAnticipationAnimationStart;
		public static event Action<string> OnAnticipationAnimationEnd;

		private void Start () {
				slot = gameObject.SafeComponent (typeof(Slot)) as Slot;
				instantiatedReelAnticipationGameObjects.Clear ();
		}

		/// <summary>
		/// Plays the named Animator state if the object has an Animator; otherwise nothing happens.
		/// </summary>
		public void play (GameObject reelAnticipationGameObject, string animName="Anticipating1") {
				if (reelAnticipationGameObject == null) {
						Debug.Log (" ReelAnticipationManager.play reelAnticipationGameObject is null!");
						return;
				}

				Animator animator = reelAnticipationGameObject.SafeComponent (typeof(Animator)) as Animator;
				if (animator != null) {
						animator.Play (animName);
				}
		}


		public void createAndPositionReelAnticipation (int reel0) {

				if (cageParent == null) {
						Debug.Log (" ReelAnticipationManager.createAndPositionReelAnticipation cageParent == null was true");
						return;
				}

				
				float yOffset = 0f;
				// The mask's local y is reused as the effect's local y so the effect sits at the
				// masked reel area's height.
				SpriteMask spriteMask = cageParent.GetComponentInChildren<SpriteMask> ();
				if (spriteMask != null) {
						yOffset = spriteMask.gameObject.transform.localPosition.y;
				}


				SlotReel reel = slot.reels [reel0];
				float half = (float)(((float)slot.numberOfReels) / 2f);
				// Equals parent x + width/2 − width·half − padding·half + (width + padding)·reel0;
				// e.g. 5 reels, parent x 0, width 2, padding 0.2 gives −4.5 for reel 0, and each
				// later reel adds 2.2.
				float offset = (float)((-1f * ((-1f * reel.transform.parent.transform.position.x) - (reel.symbolWidth / 2f) + ((reel.symbolWidth) * half) + ((reel.reelPadding * half)))) + (reel.symbolWidth * reel0) + (reel.reelPadding * reel0));

				// This world position only sets x; y is overwritten below with the local yOffset.
				Vector3 newPosition = new Vector3 (offset, 0f, 1f);
				if (reelAnticipationPrefab != null) {
						GameObject cloneReelAnticipation = Instantiate (reelAnticipationPrefab, newPosition, Quaternion.identity, cageParent.transform) as GameObject;
						cloneReelAnticipation.ReapplyShaders();
						Vector3 localPosition = cloneReelAnticipation.transform.localPosition;
						localPosition.y = yOffset;
						cloneReelAnticipation.transform.localPosition = localPosition;
						play (cloneReelAnticipation);

						if (OnAnticipationAnimationStart != null) {
								OnAnticipationAnimationStart (reelAnticipationPrefab.name);
						}

						instantiatedReelAnticipationGameObjects [reel0] = cloneReelAnticipation;

				} else {
						// Without a prefab, a resource is loaded and driven by
						// ProceduralAnticipationAnimator with the slot and reel rather than by an
						// Animator state.
						GameObject cloneReelAnticipation = Instantiate (Resources.Load ("Particles/AnticipatingReel"), newPosition, Quaternion.identity, cageParent.transform) as GameObject;
						Vector3 localPosition = cloneReelAnticipation.transform.localPosition;
						localPosition.y = yOffset;
						cloneReelAnticipation.transform.localPosition = localPosition;
						cloneReelAnticipation.GetComponent<ProceduralAnticipationAnimator> ().Play (slot, reel0);

						if (OnAnticipationAnimationStart != null) {
								OnAnticipationAnimationStart ("Particles/AnticipatingReel");
						}


						instantiatedReelAnticipationGameObjects [reel0] = cloneReelAnticipation;
				}
		}


		/// <summary>
		/// Visits only indices below numberOfReels and fires End with each object's name, which
		/// differs from the string passed to Start because Unity clones carry a "(Clone)" suffix.
		/// </summary>
		public void releaseReelAnticipations () {
				for (int i = 0; i < slot.numberOfReels; i++) {
						if (instantiatedReelAnticipationGameObjects.ContainsKey (i) && instantiatedReelAnticipationGameObjects [i] != null) {
								if (OnAnticipationAnimationEnd != null) {
										OnAnticipationAnimationEnd (instantiatedReelAnticipationGameObjects [i].name);
								}
								Destroy (instantiatedReelAnticipationGameObjects [i]);
						}
				}

				instantiatedReelAnticipationGameObjects.Clear ();
				// Also clears the slot's anticipation data so the next spin starts fresh.
				slot.anticipations0 = null;
		}


		/// <summary>
		/// Unlike releaseReelAnticipations, fires no End events; any exception while destroying is
		/// logged and the dictionary is cleared anyway.
		/// </summary>
		public void destroyAllReelAnticipations () {
				try {
						foreach (KeyValuePair<int,GameObject> entry in instantiatedReelAnticipationGameObjects) {
								Destroy (entry.Value);
						}
				} catch (Exception e) {
						Debug.Log ("_ReelAnticipationManager.destroyAllReelAnticipations Exception e=" + e);
				}
				instantiatedReelAnticipationGameObjects.Clear ();
		}

		// return the reel index (negative 1 if none)
		public int checkForPendingAnticipations (BaseGame bg, JSONNode result) {
				int anticipationStartIndex = -1;

				// Tumble games never anticipate.
				if (bg.isTumbleGame ()) {
						return anticipationStartIndex;
				}

				if (bg.paytables == null) {
						Debug.Log (" ReelAnticipationManager.checkForPendingAnticipations paytables=null!");
						return anticipationStartIndex;
				}

				// Paytables are checked in order, and the first one that yields a reel returns at
				// once.
				for (int i = 0; i < bg.paytables.Length; i++) {
						var paytable = bg.paytables [i];
						if (paytable.prize_type == "prize_feature" && (paytable.prize_feature_name == "free_spins" || paytable.prize_feature_name == "pick_multiplier")) {
								// One fewer than the prize count, so anticipation starts when a
								// single more symbol would win; kind 3 needs 2 landed.
								int kind = paytable.kind - 1;
								int symbol = paytable.symbol;
								int reels = result ["grid_size"] [0].AsInt;
								int rows = result ["grid_size"] [1].AsInt;
								int count = 0;


								// If the paytable symbol is in a substitute list, the counted
								// symbol becomes that list's key, while the reel-strip check below
								// still uses paytable.symbol.
								if (bg.basicInfo.bonusSubstitute != null && bg.basicInfo.bonusSubstitute.Count > 0) {
										string symbolAsString = bg.symbols [paytable.symbol];

										foreach (KeyValuePair<string, string[]> entry in bg.basicInfo.bonusSubstitute) {
												string key = entry.Key; // symbol name
												string[] value = entry.Value; // array of symbol names that can substitute for it

												// Substitutable symbol.
												if (Array.IndexOf (value, symbolAsString) >= 0) {
														int keyIndex = Array.IndexOf (bg.symbols, key);
														if (keyIndex >= 0 && keyIndex < bg.symbols.Length) {
																symbol = keyIndex;
																break;
														}
												}
										}
								}


								for (int x = 0; x < reels; x++) {
										for (int y = 0; y < rows; y++) {
												// The matrix is indexed [row][reel]; count
												// accumulates every matching cell across reels.
												if (result ["symbol_matrix"] [y] [x].AsInt == symbol) {
														count++;
												}
										}

										// E.g. kind 3 and one symbol on reels 0 and 1: after x =
										// 1, count is 2, so reel 2 is returned if its strip holds
										// the symbol. The last reel is never a start point.
										if (count >= kind && x + 1 < reels && Array.IndexOf (bg.reelStrips [x + 1], paytable.symbol) >= 0) { // reelStrips array match for symbol
												anticipationStartIndex = x + 1;
												return anticipationStartIndex;
										}					
								}
						} else if (paytable.prize_type == "prize_feature" && paytable.prize_feature_name == "fs_5x3_1") {
								int kind = paytable.kind - 1;
								int symbol = paytable.symbol;
								int reels = result ["grid_size"] [0].AsInt;
								int rows = result ["grid_size"] [1].AsInt;
								int count = 0;

								List<int> symbols = new List<int>();
								string symbolAsString = bg.symbols [paytable.symbol];

								// Collects every symbol whose name contains the paytable symbol's
								// name.
								for (int j = 0; j < bg.symbols.Length; j++) {
										if (bg.symbols [j].IndexOf(symbolAsString) >= 0) {
												symbols.Add (j);
										}
								}

								// fs_5x3_1 anticipation
								for (int x = 0; x < reels; x++) {
										
										// The break counts at most one hit per reel, so count is
										// the number of reels showing any collected symbol.
										for (int y = 0; y < rows; y++) {
												if (symbols.Contains(result ["symbol_matrix"] [y] [x].AsInt)) {
														count++;
														break;
												}
										}

										if (x + 1 < reels) {
												bool containsSymbol = false;
												for (int j = 0; j < symbols.Count; j++) {
														// The next reel qualifies if its strip holds any
														// collected symbol.
														if (Array.IndexOf (bg.reelStrips [x + 1], symbols[j]) >= 0) {
																containsSymbol = true;
																break;
														} 
												}

												if (count >= kind && containsSymbol) { // reelStrips array match for symbol
														anticipationStartIndex = x + 1;
														return anticipationStartIndex;
												}
										}					
								}


						}
				}

				return anticipationStartIndex;
		}
}
