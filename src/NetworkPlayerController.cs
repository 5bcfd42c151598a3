using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

public partial class NetworkPlayerController : NetworkBehaviour {

	private GameObject CameraFollower;
	public GameObject follower;
	public GameObject lightsaber;
	public GameObject lightsaberHolder;
	
	private Vector3 lightsaberBaseOffset;
	private float lightsaberBaseYScale;
	
	private float cameraSize;
	
	public static GameObject LocalPlayer;

	protected bool trigger;
	[SyncVar]
	public int score = 0;
	[SyncVar]
	public int hiscore = 0;
	public float ScaleMod = 500;
	public float ScaleMax = 10;
	public float SpeedScaleMod = 100;
	
	public GameObject VWall;
	public GameObject HWall;

	public Sprite[] lightSprites;
	public Sprite[] charSprites;
	[SyncVar]
	int charSpriteIndex;
	[SyncVar]
	int lightSpriteIndex;
	[SyncVar]
	bool startedLocally = false;

	float vin;
	float hin;
	float r;
	Vector3 mouse;
	Vector3 screenPoint;
	[SyncVar]
	public bool keyRotate = false;

	bool doOnce = true;
	[SyncVar(hook = "ActiveCamera")]
	bool active = true;

	/***** Network Functions *****/

	//A representation of everything scripts that are not networked will do on start
	void Start () {
		//Only execute if the object is on the server
		if (isServer) {
			// Only the server picks the indices. Clients read the synced values on the next lines,
			// so both sides show the same variant.
			lightSpriteIndex = Random.Range(0, lightSprites.Length); //Pick a lightsaber type from the array of lightsabers
			charSpriteIndex = Random.Range(0, charSprites.Length); //Pick a character type from the array of characters
		}

		follower.GetComponent<SpriteRenderer> ().sprite = charSprites [charSpriteIndex];
		lightsaber.GetComponent<SpriteRenderer> ().sprite = lightSprites [lightSpriteIndex]; //Variant based on player, one of a fixed set

		//Cache the base values of the lightsaber and the camera
		lightsaberBaseOffset = lightsaber.transform.localPosition;
		lightsaberBaseYScale = lightsaber.transform.localScale.y;
		// These base values are cached once, so every later resize is computed from the unscaled
		// saber and camera rather than compounding.
		cameraSize = Camera.main.orthographicSize;

		//Do rigidbody and collider work
		lightsaberHolder.gameObject.GetComponent<Rigidbody2D>().centerOfMass = new Vector2(0.0f, 0.0f);

		CapsuleCollider2D lsc = lightsaberHolder.gameObject.GetComponent<CapsuleCollider2D> ();
		// The saber must pass through these walls, so collisions between them are turned off here.
		Physics2D.IgnoreCollision(lsc, VWall.GetComponent<BoxCollider2D>());
		Physics2D.IgnoreCollision(lsc, HWall.GetComponent<BoxCollider2D>());

		//If the local player has joined, toggle their active state on the server
		if (isLocalPlayer) {
			// active starts true, so this first toggle makes a joining player inactive. They start
			// out watching until they press P.
			CmdToggleActive();
		}
	}

	void Awake() {

	}

	public override void OnStartLocalPlayer() {
		//Get a reference to the camera specifically for the local player
		CameraFollower = Camera.main.gameObject;

		//Have the camera follow the local player only
		Camera.main.GetComponent<FollowObject>().setTarget(lightsaberHolder.transform);
	}

	//Tell the server to start this client object for all other players
	[Command]
	public void CmdSpriteStart(int csi, int lsi) {
		//A local copy of this object is created
		startedLocally = true;
		
		charSpriteIndex = csi;
		lightSpriteIndex = lsi;
	}

	//Tell the server that your input needs to be represented on the server's simulated copy, which is then sync-ed back to the client as authority
	[Command]
	public void CmdInput(float v, float h, float rot, Vector3 m, Vector3 sp) {
		vin = v;
		hin = h;
		r = rot;
		mouse = m;
		screenPoint = sp;
	}

	//Tells the server to sync an active or inactive object to the client
	[Command]
	public void CmdToggleActive() {
		Debug.Log ("Called to set to " + (active ? "inactive" : "active"));
		active = !active;
		// Leaving play clears the score and parks the saber far outside the arena. Re-entering
		// spawns it at a random point within ±60 on each axis.
		if (!active) {
			score = 0;
			lightsaberHolder.transform.position = new Vector3(-100, -1000, 0);
		}  else {
			lightsaberHolder.transform.position = new Vector3(Random.Range(-60, 60), Random.Range(-60, 60), 0);
		}
		// The follower is moved too, so the character and the saber stay together before they are
		// shown or hidden.
		follower.transform.position = lightsaberHolder.transform.position;

		lightsaberHolder.SetActive (active);
		follower.SetActive(active);

	}

	[Command]
	public void CmdToggleKeyRotate() {
		keyRotate = !keyRotate;
	}

	//Used to change the camera target locally when the CmdToggleActive changes the server version
	public void ActiveCamera(bool isActive) {
		active = isActive;
		if (isLocalPlayer) {
			Camera.main.GetComponent<FollowObject>().setTarget(isActive ? lightsaberHolder.transform : transform);
		}
	}

	//Every frame both clients and servers need to cue off of...
	void Update () {
		//Only execute if local, send info to the server for how that character has changed
		if (isLocalPlayer) {
		
			//Find what the current vertical and horizontal movement of the player should be based on current Unity movement
			vin = Input.GetAxis("Vertical") * Time.deltaTime;
			hin = Input.GetAxis("Horizontal") * Time.deltaTime;
			
			// Arrow keys give r = +1 for left and -1 for right, or 0 when both or neither are
			// held. It is used only while keyRotate is on.
			r = 0.0f;
			if (Input.GetKey(KeyCode.LeftArrow)) {
				r += 1.0f;
			}
			if (Input.GetKey(KeyCode.RightArrow))
			{
				r -= 1.0f;
			}
			
			//Get the positions of relevant things for calculations
			mouse = Input.mousePosition;
			// Sent along with the mouse position so the server can aim the saber from this
			// client's screen.
			screenPoint = Camera.main.WorldToScreenPoint(lightsaberHolder.transform.localPosition );
			
			//Tell the server to simulate this movement and the result state will come back from the server to all clients (sync) as sent to the server
			CmdInput (vin, hin, r, mouse, screenPoint);
			//Keep the score from going negative and show it locally
			score = (score >= 0) ? score : 0;
			ScoreManager.score = score;

			if (Input.GetKeyDown (KeyCode.P)) {
				CmdToggleActive();
			}

			if (Input.GetKeyDown (KeyCode.K)) {
				CmdToggleKeyRotate();
			}
			
		}
		
		//An inactive player is out of the play area and there's no need to do anything else
		if (!active)
			return;

		//Use increasing score to change saber size
		float scale = Mathf.Exp (-1 * score / ScaleMod) - 1;
		scale *= ScaleMax;
		
		//By default, the lightsaber scale needs to change to increase size and the camera needs to zoom out to definitely show everything
		float newScaleY = lightsaberBaseYScale - scale / 5.0f;
		lightsaber.transform.localScale = new Vector3(1.0f, newScaleY, 1.0f);

		//The positioner for the lightsaber in game does NOT change the camera because it can affect the other clients, so it is done locally
		if (isLocalPlayer) {
			// Each client zooms only its own camera. This runs only for the local player, so other
			// players' scores never move it.
			Camera.main.orthographicSize = cameraSize - scale * 1.5f;
		}

		//Server needs to:
		//	Change the lightsaber pivot so it rotates on the local player's hand no matter what
		//	Change the speed of rotation and movement of the player
		if (isServer) {
			//Calculate new off set for hand to pin at end of lightsaber
			float newOffset = lightsaberBaseOffset.y * ((newScaleY - 1.0f) / 2.0f);
			// This pins the hand to the end of the blade. With a base offset of 1 and newScaleY of
			// 2, the offset becomes 1 + 1 * 0.5 = 1.5.
			newOffset = lightsaberBaseOffset.y + newOffset;

			//Change the pivot
			lightsaber.transform.localPosition = new Vector3(0.0f, newOffset, 0.0f);
			
			//Extend collider to match the lightsaber in length and offset
			CapsuleCollider2D lsc = lightsaberHolder.gameObject.GetComponent<CapsuleCollider2D> ();
			// The collider length follows the sprite scale: 2.56 units at newScaleY 1.
			lsc.size = 	new Vector2(0.5f, 2.56f * newScaleY);
			lsc.offset = new Vector2(0.0f, newOffset);

			//Use the score as a measure for how fast the game character can move
			float moveSpeed = 14.42f * Mathf.Exp (-3.722E-3f * score) + 5.366f;
			float rotateSpeed = 13.89f * Mathf.Exp (-1.274E-3f * score) + 1.115f;
			
			//Store all movements, change components later
			Vector3 newVelocity = new Vector3(0, 0, 0);
	
			//Use direction for smooth rotation towards mouse
			Vector2 direction = new Vector2(mouse.x - screenPoint.x, mouse.y - screenPoint.y);

			//minToRot is the final change to rotation
			float targetRot = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
			float currentRot = lightsaberHolder.transform.rotation.eulerAngles.z;
			if (targetRot < 0) {
				targetRot += 360;
			} if (currentRot < 0) {
				currentRot += 360;
			}
			float toRot = targetRot - currentRot;
			float toRotCW = (toRot < 0) ? toRot + 360 : toRot - 360;
			float absToRot = Mathf.Abs(toRot);
			float absToRotCW = Mathf.Abs(toRotCW);
			// This picks the shorter way round. With target 350 and current 10, toRot is 340 and
			// toRotCW is -20, so it turns -20 degrees, scaled by rotateSpeed into an angular
			// velocity.
			float minToRot = ((absToRot < absToRotCW) ? toRot : toRotCW) * rotateSpeed;

			//Apply rotation
			Rigidbody2D holderRB = lightsaberHolder.gameObject.GetComponent<Rigidbody2D>();
			if (keyRotate) {
				// In key mode, holding an arrow turns at a fixed 360 degrees per second, and the
				// mouse aim is ignored.
				minToRot = 360 * r;
			}
			holderRB.angularVelocity = minToRot;
			
			//Put the multiplication by move speed here so it's cleaner
			newVelocity.y = vin * moveSpeed * 100.0f;
			newVelocity.x = hin * moveSpeed * 100.0f;
			
			//Apply the movement
			// This caps the speed at 32 units per second whatever moveSpeed and deltaTime produce.
			holderRB.velocity = Vector3.ClampMagnitude(newVelocity, 32.0f); //set a speed limit to account for large scale speeds
			
			//Follower uses an independent rigidbody to follow, importantly without gimbal lock
			follower.transform.position = lightsaberHolder.transform.position;

			// trigger keeps a single decay coroutine running, so score drops by at most 1 every
			// 0.2 seconds, about 5 per second, and stops at 0.
			if (score > 0 && !trigger) {
				StartCoroutine (ScoreDecay());
			}
		}
	}

	/// <summary>
	/// Runs on the server, where the SyncVar score is changed and sent to clients.
	/// </summary>
	IEnumerator ScoreDecay() {
		trigger = true;
		yield return new WaitForSeconds (0.2f);
		score = score - 1;
		trigger = false;
	}

	/// <summary>
	/// Waits until CmdSpriteStart has set startedLocally, then applies the indices chosen by the
	/// client.
	/// </summary>
	IEnumerator WaitForLocallyStarted() {
		Debug.Log ("Waiting for the local player...");
		yield return new WaitUntil(() => startedLocally == true);
		Debug.Log ("Local player created their character. Character is " + charSpriteIndex + " and lightsaber is " + lightSpriteIndex);
		follower.GetComponent<SpriteRenderer> ().sprite = charSprites [charSpriteIndex];
		lightsaber.GetComponent<SpriteRenderer> ().sprite = lightSprites [lightSpriteIndex];
	}

	void UNetVersion(){

	}

	public int Networkscore {
		get { return score; }
		set { score = value; }
	}

	public int Networkhiscore {
		get { return hiscore; }
		set { hiscore = value; }
	}

	public void CallCmdToggleActive() {
		CmdToggleActive();
	}
}
