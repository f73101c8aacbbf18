/*
 * Drives the player ball in a Unity scene. On landing on a block while falling, it chooses a
 * boost, a hyper jump or a normal jump, updates score and combo state, and shows floating score
 * text from a small pool of text objects. Other classes reach it through the static `b` set in
 * Awake; it also starts and stops the background boost-line animations. Outside a running game it
 * keeps bouncing on blocks with plain jumps and scores nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class Ball : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so any code using it must run after this object has woken.
	/// </summary>
	public static Ball b = null;
	public Physics2 ph;
	/// <summary>
	/// Height added to a block's y when the ball is snapped onto it after a jump.
	/// </summary>
	public static float ballPFix;



	public TextMesh scoreEffect;
	[HideInInspector]
	public List<TextMesh> scoreEffectList;

	/// <summary>
	/// Set when the ball passes a "Combo" trigger and cleared after the next landing, so only the
	/// landing right after a combo counts as perfect.
	/// </summary>
	private bool isTouchCombo = false;

	private Vector3 originalHitScale;

	public List<BackgroundLine> listLine;
	public List<BackgroundBoost> listBoostLine;


	public SpriteRenderer hexagon;
	public GameObject ballBody;
	public ParticleSystem playerFlyScore;
	[HideInInspector]
	public int hitCount = 0;


	void Awake ()
	{
		// Awake ends by deactivating the object, so the static reference exists while the ball is
		// still hidden.
		b = this;
		ballBody = transform.Find ("Sphere").gameObject;
		Item st = CoreData.instance.GetCurrentSong ();
		if (RemoteCfg.GetString (RemoteCfg.Key.Carnaval_Songs).Contains (st.path)) {
			ballBody.GetComponent<MeshRenderer> ().material = Util.GetBallMaterial (-1);
		} else {
			ballBody.GetComponent<MeshRenderer> ().material = Util.GetBallMaterial (CoreData.GetSelectedBall ());
		}

		// Pool of nine score labels: the scene's original plus eight clones.
		scoreEffectList = new List<TextMesh> ();

		scoreEffectList.Add (scoreEffect);

		for (int i = 0; i < 8; i++) {
			scoreEffectList.Add (Instantiate<TextMesh> (scoreEffect).GetComponent<TextMesh> ());
		}

		gameObject.SetActive (false);
	}

	/// <summary>
	/// Uses the first inactive label in the pool; if all nine are still showing, this score gets no
	/// label.
	/// </summary>
	public void SetScoreEffect (bool isPerfect, int score)
	{
		for (int i = 0; i < scoreEffectList.Count; i++) {
			if (!scoreEffectList [i].gameObject.activeSelf) {
				scoreEffectList [i].gameObject.SetActive (true);
				if (isPerfect) {
					scoreEffectList [i].text = CONFIG_STRING.PerfectText [UnityEngine.Random.Range (0, CONFIG_STRING.PerfectText.Length)] + "\n+ <size=60>" + score.ToString () + "</size>";
				} else {
					scoreEffectList [i].text = "+ " + score.ToString ();
				}
				// During boost the label's animation is stopped and it is placed at the ball, or 4
				// units below in level mode; otherwise it appears 2.5 units above the ball.
				if (GameController.c.isBoost) {
					scoreEffectList [i].GetComponent<Animation> ().Stop ();
					if (GameController.c.isLevel) {
						scoreEffectList [i].transform.position = this.transform.position + Vector3.down * 4;
					} else {
						scoreEffectList [i].transform.position = this.transform.position;
					}

				} else {
					scoreEffectList [i].transform.position = this.transform.position + (Vector3.up * 2.5f);
				}

				break;
			}
		}		
	}

        /// <summary>
        /// Trigger handler for everything the ball touches; block landings count only while falling
        /// (customVelocity below zero).
        /// </summary>
        private void OnTriggerEnter (Collider col)
	{

		if (GameController.c.game) {
			// No block landings are handled during boost.
			if (!GameController.c.isBoost && ph.customVelocity < 0 && col.CompareTag ("Block")) {
				// This local `b` hides the static field within this block; it is looked up through
				// the parent object's name.
				Block b = Spawner.s.GetBlockByName (col.transform.parent.gameObject.name);
					if (b.boostFlag.activeSelf) {
						StartBoostEffect ();
						ph.SetBoost ();
					} else if (ph.Jump (b.hyperJumpFlag.activeSelf ? JUMP_TYPE.HYPER : JUMP_TYPE.NORMAL)) {
						this.transform.position = new Vector3 (transform.position.x, b.transform.position.y + ballPFix, b.transform.position.z);
						if (isTouchCombo) {
							GameController.c.IncreaseBonusScore ();
							SoundManager.instance.PlayImpactExtend ();
						} else {
							GameController.c.ResetBonusScore ();
						}
						// hitFlag stops the same block from scoring twice; the combo bonus and
						// Spawner.Hit still run on every landing.
						if (!b.hitFlag.activeSelf) {
							b.hitFlag.SetActive (true);
							SetScoreEffect (isTouchCombo, GameController.c.IncreaseScore ());
							TopBar.instance.UpdateScore (GameController.c.GetScore ());
							hitCount++;
						}
					
						Spawner.s.Hit (b,isTouchCombo);

						// Blocks scaled wider than 10 on x also play the checkpoint sound.
						if (col.transform.localScale.x > 10) {
							SoundManager.instance.PlayCheckPoint ();
						}
						isTouchCombo = false;
					}
				}

			// These tags are checked after the block branch, so a combo trigger sets the flag for
			// the next landing rather than the current one.
			if (col.CompareTag ("BoostRoad")) {
				playerFlyScore.Play ();
			} else if (col.CompareTag ("Combo")) {
				isTouchCombo = true;
			}
		} else {
			// Outside a game the ball bounces on every block with a normal jump and no scoring.
			if (ph.customVelocity < 0 && col.CompareTag ("Block")) {
				ph.Jump (JUMP_TYPE.NORMAL);
				Block b = Spawner.s.GetBlockByName (col.transform.parent.gameObject.name);
				Spawner.s.Hit (b, false);
			}
		}


	}

	private void HitEffect ()
	{
		foreach (BackgroundLine l in listLine) {
			l.RunAnimation ();
		}
	}

	private void StartBoostEffect ()
	{
		foreach (BackgroundBoost l in listBoostLine) {
			l.RunAnimation ();
		}
	}

	public void EndBoostEffect (){
		foreach (BackgroundBoost l in listBoostLine) {
			l.StopAnimation ();
		}
	}

	/// <summary>
	/// Moves the object 1.8 units down over 0.1 s, waits three frames, then hides it and puts it
	/// back where it started.
	/// </summary>
	IEnumerator ComboEffect (GameObject cb)
	{
		yield return null;
		var t = 0F;
		var time = 0.1F;
		Vector3 original = cb.transform.position;
		Vector3 destination = original + (Vector3.down * 1.8f);
		while (t < time) {
			t += Time.deltaTime;
			cb.transform.position = Vector3.Lerp (original, destination, t / time);
			yield return null;
		}
		yield return null;
		yield return null;
		yield return null;
		cb.SetActive (false);
		cb.transform.position = original;
	}
}
