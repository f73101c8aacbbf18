/*
 * Controls one pooled platform block. Make caches child objects and materials once.
 * ResetBlockState is called on each reuse and restores flags, colours and motion. Moving,
 * Switching, SinkEffect and FlyEffect only set start values and timers. Update then turns them
 * each frame into a fly-in, a side-to-side ping-pong, a mirror jump across the track axis, or a
 * short sag on impact. LateUpdate draws a shadow under the ball that grows as the ball comes down
 * toward the block. Most timings are read from RemoteCfg and scaled by the ball's time scale and
 * the song tempo held by Spawner.
 */
using UnityEngine;

using System.Linq;

/// <summary>
/// Colour and texture palette for one background; Spawner.colorSet is indexed by the current
/// background.
/// </summary>
[System.Serializable]
public class ColorSet
{
	public Color blockBody,blockBottom,combo,fog,clone;
	public Texture2D mainTexture,subTexture;
	public Color blockTop = Color.white;
}

public class Block : MonoBehaviour
{

	


	[HideInInspector]
	public Vector3 move = new Vector3 (0.1f, 0, 0);
	private bool forward;

	//it's global value because prev block can know next block's state.
	public static int switchingSignGlobal = -1;
	[HideInInspector]
	public int switchingSign = 1;




	public GAME_STAGE currentStage;

	private bool isMoving;
	private bool isSwitching;

	/// <summary>
	/// Counts down from 1 at seven units per second, so a sag lasts about 1/7 of a second.
	/// </summary>
	private float sinkTime;
	public AnimationCurve curve,curve_moving;

	/// <summary>
	/// A value above zero means the block is flying in; Update handles this before any other
	/// motion.
	/// </summary>
	private float flyTime;
	private Vector3 flyStartPosition,flyEndPosition;
	[HideInInspector]
	public float center;
	[HideInInspector]
	public float distance;
	[HideInInspector]
	public float currentTime;
	private float movingTime;

	private float y;

	/// <summary>
	/// Switching runs while switchingUpdate is below switchingTime; when they are equal no switch
	/// is in progress.
	/// </summary>
	private float switchingTime;
	private float switchingUpdate;

	private float switchingStartPosition,switchingEndPosition;

	private SpriteRenderer shadowRender;

	[HideInInspector]
	public GameObject sq;
	[HideInInspector]
	public  Material[] ma;
	[HideInInspector]
	public ParticleSystem ps;
	[HideInInspector]
	public ParticleSystem.MainModule psMain;

	[HideInInspector]
	public GameObject combo;
	[HideInInspector]
	public GameObject cone;
	[HideInInspector]
	public Material comboMa;
	[HideInInspector]
	public ParticleSystem comboPar;

	[HideInInspector]
	public Material[] subMa;

	[HideInInspector]
	public Diamond diamond;

	[HideInInspector]
	public Diamond[] diamondExtra;

	[HideInInspector]
	public Animation springAnimator;

	[HideInInspector]
	public GameObject switchingFlag;
	[HideInInspector]
	public GameObject hyperJumpFlag;
	[HideInInspector]
	public GameObject boostFlag;
	[HideInInspector]
	public GameObject hitFlag;
	[HideInInspector]
	public GameObject clylinderSub;
	[HideInInspector]
	public GameObject spriteMask;
	[HideInInspector]
	public LineBreak lineBreak;
	[HideInInspector]
	public bool isNoneStop;


	/// <summary>
	/// Must run before ResetBlockState, SetColor or Update, because they all use the references
	/// cached here.
	/// </summary>
	public void Make ()
	{
		shadowRender = transform.Find ("Shadow").GetComponent<SpriteRenderer> (); 
		sq = transform.Find ("Square").gameObject;
		spriteMask = sq.transform.Find("SpriteMask").gameObject;
		lineBreak = transform.Find ("LineBreak").GetComponent<LineBreak> ();
		if (sq.transform.Find ("Cone") != null) {
			cone = sq.transform.Find ("Cone").gameObject;
		}
		clylinderSub = sq.transform.Find ("ClylinderSub").gameObject;
		// SetColor writes indexes 0..2, so the cylinder and cone together must give at least three
		// materials.
		ma = sq.transform.Find ("Clylinder").GetComponent<MeshRenderer> ().materials;

		if (cone != null) {
			// Cone materials are added after the cylinder's, so indexes 0..2 still point at the
			// cylinder.
			ma = ma.Union (cone.GetComponent<MeshRenderer> ().materials).ToArray ();
		}


		subMa = clylinderSub.transform.Find ("Model").GetComponent<MeshRenderer> ().materials;

		ps = transform.Find ("PS-Hit").GetComponent<ParticleSystem> ();
		psMain = ps.main;
		springAnimator = sq.GetComponent<Animation> ();

		combo = transform.Find ("Combo").gameObject;
		comboMa = combo.GetComponent<MeshRenderer> ().materials [1];
		comboPar = combo.transform.GetChild (0).gameObject.GetComponent <ParticleSystem>(); 

		diamond = transform.Find ("Diamond").GetComponent<Diamond> ();
		// Always four extra diamonds, found at fixed child paths.
		diamondExtra = new Diamond[4];
		diamondExtra [0] = transform.Find ("DiamondExtra/1").GetComponent<Diamond> ();
		diamondExtra [1] = transform.Find ("DiamondExtra/2").GetComponent<Diamond> ();
		diamondExtra [2] = transform.Find ("DiamondExtra/3").GetComponent<Diamond> ();
		diamondExtra [3] = transform.Find ("DiamondExtra/4").GetComponent<Diamond> ();


		switchingFlag = transform.Find ("Flags/Switching").gameObject;
		hyperJumpFlag = transform.Find ("Flags/HyperJump").gameObject;
		boostFlag = transform.Find ("Flags/Boost").gameObject;
		hitFlag = transform.Find ("Flags/Hit").gameObject;
	}


	public void SetColor (ColorSet s)
	{
		// In new-art mode the three material slots are bottom, body and top, in that order;
		// otherwise only the top slot gets a texture.
		if (RemoteCfg.GetBool (RemoteCfg.Key.Enable_NewArt)) {
			ma [0].color = s.blockBottom;
			ma [1].color = s.blockBody;
			ma [2].color = s.blockTop;
			subMa [0].color = s.blockBottom;
			subMa [1].color = s.blockBody;
			subMa [2].color = s.blockTop;
			// The shadow takes the body colour faded; the shared set keeps it whole for the next block.
			Color shadow = s.blockBody;
			shadow.a = 0.25f;
			shadowRender.color = shadow;
		} else {
			ma [2].SetTexture ("_MainTex", s.mainTexture);
			subMa [2].SetTexture ("_MainTex", s.subTexture);
		}
	}

	/// <summary>
	/// Makes a pooled block ready for reuse: hides effects and flags, stops motion, applies the
	/// current background palette and records the stage type.
	/// </summary>
	public void ResetBlockState ()
	{
		
		gameObject.SetActive (true);
		ps.gameObject.SetActive (false);
		combo.SetActive (false);
		if (cone != null) {
			cone.SetActive (true);
		}

		diamond.Hide ();
		foreach (Diamond dia in diamondExtra) {
			dia.Hide ();
		}
		// Passing false sets only isMoving and leaves the other moving fields as they were.
		Moving (false, false, false,0);
		clylinderSub.SetActive (false);
		hyperJumpFlag.SetActive (false);
		switchingFlag.SetActive (false);
		boostFlag.SetActive (false);
		SetColor (Spawner.s.colorSet [Spawner.s.currentBg]);
		hitFlag.SetActive (false);
		lineBreak.gameObject.SetActive (false);
		isNoneStop = false;
		// Clearing both timers stops any leftover fly-in or switch from a previous use.
		flyTime = 0;
		switchingTime = 0;
		currentStage = Spawner.s.GetCurrentStageType ();

	}



	/// <summary>
	/// movingtype picks the starting phase: 0 random, 1 from the start, 2 in step with Spawner's
	/// last moving block, any other value mirrored against it; types 2 and above change nothing if
	/// there is no such block.
	/// </summary>
	public void Moving (bool isMoving, bool fw, bool isPingPong = false,int movingtype = 0)
	{
		this.isMoving = isMoving;
		if (isMoving) {
			forward = fw;
			if(movingtype ==0){
				currentTime = UnityEngine.Random.Range (0f, 100f) / 100f;
			}
			else if(movingtype ==1){
				currentTime =0 ;
			}
			else if(movingtype ==2){
				if (Spawner.s.lastMovingObject != null) {
					currentTime = Spawner.s.lastMovingObject.currentTime;
					forward = Spawner.s.lastMovingObject.forward;
				}
			}
			else {
				if (Spawner.s.lastMovingObject != null) {
					currentTime = 1 - Spawner.s.lastMovingObject.currentTime;
					forward = !Spawner.s.lastMovingObject.forward;
				}
			}
			// Sweep duration falls as tempo rises above the minimum; e.g. Block_MovingTime 2,
			// timeScale 1, bmp 120, UpSpeed_MinBpm 60 gives 2 / 1 / (120 / 60) = 1 second per
			// sweep.
			movingTime = RemoteCfg.GetFloat (RemoteCfg.Key.Block_MovingTime) / Ball.b.ph.timeScale / (Spawner.s.bmp / RemoteCfg.GetInt (RemoteCfg.Key.UpSpeed_MinBpm));
			
			center = Spawner.s.axisX;
			distance = Spawner.s.GetMaxDistance ();

		}
	}

	/// <summary>
	/// Mirrors the block across Spawner.axisX, in a third of a jump time.
	/// </summary>
	public void Switching (bool isEnable)
	{
		isSwitching = isEnable;
			
		if (isSwitching) {
			
			//if movement is finished
			if (switchingUpdate >= switchingTime) {
				switchingStartPosition = transform.position.x;
				// E.g. axisX 0, x 3, switchingSign 1, switchingSignGlobal -1: end is 3 * 1 * -1 +
				// 0 = -3.
				switchingEndPosition = Mathf.Abs (switchingStartPosition - Spawner.s.axisX) * switchingSign * switchingSignGlobal + Spawner.s.axisX;
			} else {
				// If a switch is still running, the end is computed from the old start, and the
				// block is placed at the mirror of that end before the new switch begins.
				switchingEndPosition = Mathf.Abs (switchingStartPosition - Spawner.s.axisX) * switchingSign * switchingSignGlobal + Spawner.s.axisX;
				switchingStartPosition = (switchingEndPosition - Spawner.s.axisX) * -1 + Spawner.s.axisX;
				Vector3 p = transform.position;
				p.x = switchingStartPosition;
				transform.position = p;
			}

			switchingTime = Spawner.s.jumpTime / 3f / Ball.b.ph.timeScale;
			switchingUpdate = 0;

				

		}
	}

	public void SinkEffect ()
	{
		// Keeps the current y as the base that the sag curve is added to.
		sinkTime = 1;
		y = transform.position.y;
	}

	public void FlyEffect ()
	{
		// Fly-in is started only while a game is running.
		if (GameController.c.game) {
			flyStartPosition = transform.position + Vector3.up * 20;
			flyEndPosition = transform.position;
			transform.position = flyStartPosition;
			flyTime = 0.5f;
		}
	}

	void Update ()
	{
		Vector3 p = transform.position;
		if (flyTime > 0) {
			flyTime -= Time.deltaTime;
			// flyTime itself is used as the interpolation factor, so the block moves from halfway
			// up (10 units) at 0.5 down to flyEndPosition at 0.
			p = Vector3.Lerp (flyEndPosition, flyStartPosition, flyTime);
		} else if (flyTime < 0) {
			p = flyEndPosition;
			flyTime = 0;
		} else {
			if (isMoving) {

				// Direction flips only after currentTime has passed 0 or 1, so it can go slightly
				// beyond that range before turning.
				if (forward && currentTime > 1f) {
					forward = false;
				} else if (!forward && currentTime < 0f) {
					forward = true;
				}

				if (forward) {
					currentTime += Time.deltaTime / movingTime;
					p.x = curve_moving.Evaluate (currentTime) * distance + center;
				} else {
					currentTime -= Time.deltaTime / movingTime;
					// The return sweep uses the curve mirrored in time and position, so it
					// retraces the forward path.
					p.x = -1 * curve_moving.Evaluate (1 - currentTime) * distance + center;
				}

			}



			if (sinkTime > 0) {
				sinkTime -= Time.deltaTime * 7;

				// Offset from the saved base y: the curve is sampled at the shrinking sinkTime and
				// scaled by Block_Sag.
				float result = curve.Evaluate (sinkTime) * RemoteCfg.GetFloat (RemoteCfg.Key.Block_Sag);
				p.y = y + result;
  			} 

			// A switch sets x after moving does, so the switch wins if both are active.
			if (switchingUpdate < switchingTime && GameController.c.game) {
					

				switchingUpdate += Time.deltaTime;
				p.x = Mathf.Lerp (switchingStartPosition, switchingEndPosition, switchingUpdate / switchingTime);


			}



		}
		transform.position = p;
	}

	void LateUpdate ()
	{
		// Height of the ball above this block; the shadow shows only when this is between 0 and
		// Block_Span.
		float dividend = Ball.b.transform.position.y - transform.position.y;
		if (dividend > 0 && dividend < RemoteCfg.GetFloat (RemoteCfg.Key.Block_Span)) {
			shadowRender.gameObject.transform.position = Util.SetPositionXY (shadowRender.gameObject.transform.position,Ball.b.transform.position.x, spriteMask.transform.position.y);
			// Scale shrinks from 2 at contact to 0 at Block_Span; e.g. span 10 and height 5 gives
			// 1.
			float shadowScale = Mathf.Lerp (2.0f, 0.0f, dividend / RemoteCfg.GetFloat (RemoteCfg.Key.Block_Span));
			shadowRender.gameObject.transform.localScale = Util.SetPositionXY (shadowRender.gameObject.transform.localScale, shadowScale, shadowScale);
			shadowRender.gameObject.SetActive (true);
		} else {
			shadowRender.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Stops a sag or fly-in from carrying on when a pooled block is enabled again.
	/// </summary>
	void OnDisable(){
		sinkTime = 0;
		flyTime =0;
	}
		
}
