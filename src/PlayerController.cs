using UnityEngine;
using System.Collections;

public partial class PlayerController : MonoBehaviour
{
	public float score;
	
	public GameObject CameraFollower;
	public GameObject follower;
	public GameObject lightsaber;
	
	Vector3 lightsaberBaseOffset;
	float lightsaberBaseYScale;
	
	float cameraSize;
	
	public float ScaleMod = 500;
	public float ScaleMax = 10;
	public float SpeedScaleMod = 100;
	protected bool trigger;
	
	public GameObject VWall;
	public GameObject HWall;
	
	// Use this for initialization
	void Start ()
	{
		lightsaberBaseOffset = lightsaber.transform.localPosition;
		lightsaberBaseYScale = lightsaber.transform.localScale.y;
		cameraSize = Camera.main.orthographicSize;
		
		//Some scuffed rigidbody stuff
		this.gameObject.GetComponent<Rigidbody2D>().centerOfMass = new Vector2(0.0f, 0.0f);
		CapsuleCollider2D c = this.gameObject.GetComponent<CapsuleCollider2D>();
		Physics2D.IgnoreCollision(c, VWall.GetComponent<BoxCollider2D>());
		Physics2D.IgnoreCollision(c, HWall.GetComponent<BoxCollider2D>());
	}
	
	// Update is called once per frame
	void Update ()
	{
		//This is the current score of the player
		score = ScoreManager.score;
		
		//Calculate how far along the player is towards the maximum value of their scale
		float scale = Mathf.Exp (-1.0f*score/ScaleMod)-1.0f;
		scale *= ScaleMax;
		
		//By default, the lightsaber scale needs to change to increase size and the camera needs to zoom out to definitely show everything
		Camera.main.orthographicSize = cameraSize - scale * 1.5f;
		// The saber grows by a fifth of the size of scale, so with ScaleMax 10 it grows by at most
		// 2 units in Y.
		float newScaleY = lightsaberBaseYScale - scale / 5.0f;
		
		//Calculate the off set required for the new lightsaber size change to place it at the hand correctly
		float newOffset = lightsaberBaseOffset.y * ((newScaleY - 1.0f) / 2.0f);
		// The extra length is split so that the saber's base stays at the hand. With a base offset
		// y of 1 and newScaleY of 2, the offset comes to 1.5.
		newOffset = lightsaberBaseOffset.y + newOffset;
		
		//Actually resize and add offsets
		lightsaber.transform.localPosition = new Vector3(0.0f, newOffset, 0.0f);
		lightsaber.transform.localScale = new Vector3(1.0f, newScaleY, 1.0f);
		
		//Extend the player's collider to match the lightsaber
		CapsuleCollider2D lsc = this.gameObject.GetComponent<CapsuleCollider2D> ();
		// The player's own collider is stretched to cover the blade: 2.56 units long at scale 1.
		lsc.size = 									new Vector2(0.5f, 2.56f * newScaleY);
		lsc.offset = 								new Vector2(0.0f, newOffset);
		
		//Calculate the player's movement speed on a slower decay based on their score
		float moveSpeed = 14.42f * Mathf.Exp (-3.722E-3f * score) + 5.366f; 
		float rotateSpeed = 14.42f * Mathf.Exp (-3.722E-3f * score) + 5.366f; //An exponential decay, the same as the move speed
		
		//Cache variables because we love it
		Vector3 newVelocity = new Vector3(0, 0, 0);
		Vector3 mouse_position = Input.mousePosition;
		Vector3 object_pos = Camera.main.WorldToScreenPoint(this.transform.localPosition);
		Vector2 direction = new Vector2(mouse_position.x - object_pos.x, mouse_position.y - object_pos.y);
		Rigidbody2D rb;
		
		//Calculate how much to change rotation by based on the difference between current rotation and current desired rotation
		float targetRot = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
		float currentRot = transform.rotation.eulerAngles.z;
		if (targetRot < 0)
			targetRot += 360;
		if (currentRot < 0)
			currentRot += 360;
		float toRot = targetRot - currentRot;
		float toRotCW = (toRot < 0) ? toRot + 360 : toRot - 360;
		float absToRot = Mathf.Abs(toRot);
		float absToRotCW = Mathf.Abs(toRotCW);
		// Takes whichever of the two turn directions is shorter.
		float minToRot = ((absToRot < absToRotCW) ? toRot : toRotCW) * rotateSpeed;
		
		//Apply the rotation required for the player
		rb = gameObject.GetComponent<Rigidbody2D>();
		
		//Fix for non-mouse, arrows keys replacing it
		minToRot = 0.0f;
		if (Input.GetKey(KeyCode.LeftArrow)) {
			minToRot += 360.0f;
		} if (Input.GetKey(KeyCode.RightArrow)) {
			minToRot -= 360.0f;
		}
		
		rb.angularVelocity = minToRot;
		
		//Movement as is would be from wasd
		if (Input.GetKey(KeyCode.W))
		{
			newVelocity.y += moveSpeed;
		}
		if (Input.GetKey(KeyCode.S))
		{
			newVelocity.y -= moveSpeed;
		}
		if (Input.GetKey(KeyCode.A))
		{
			newVelocity.x -= moveSpeed;
		}
		if (Input.GetKey(KeyCode.D))
		{
			newVelocity.x += moveSpeed;
		}
		
		//Apply the movement
		rb.velocity = newVelocity;
		
		//Make the follower match position exactly
		// Copying the position exactly keeps the follower on the player without inheriting its
		// rotation.
		follower.transform.position = gameObject.transform.position;
	}
	
	/// <summary>
	/// Subtracts one point after 0.2 seconds. The trigger flag prevents overlapping runs.
	/// </summary>
	IEnumerator ScoreDecay() {
		trigger = true;
		yield return new WaitForSeconds (0.2f);
		score--;
		trigger = false;
	}
}
