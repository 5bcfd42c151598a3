using UnityEngine;

public partial class ObjectController : MonoBehaviour
{
	public GameObject CameraFollower;
	public GameObject follower;
	public GameObject lightsaberHolder;
	public GameObject lightsaber;
	public GameObject lightsaberCollision;

	public float ScaleMod = 500;

	Vector3 lightsaberBaseOffset;
	float lightsaberBaseYScale;
	const float lightsaberPixSize = 256;
	
	float cameraSize;
	
	public float ScaleMax = 15;
	public float SpeedScaleMod = 100;
	
	public float MovementSpeed = 5;
	public float RotationSpeed = 1;
	
	// Use this for initialization
	void Start ()
	{
		lightsaberBaseOffset = lightsaber.transform.localPosition;
		lightsaberBaseYScale = lightsaber.transform.localScale.y;
		cameraSize = Camera.main.orthographicSize;
		
		this.gameObject.GetComponent<Rigidbody2D>().centerOfMass = new Vector2(0.0f, 0.0f);
	}
	
	// Update is called once per frame
	void Update ()
	{
		//*Camera Changes and saber change*// 
		
		//Use increasing score to change saber size
		float scale = Mathf.Exp (-1 * ScoreManager.score / ScaleMod) - 1;
		scale *= ScaleMax;
		
		//By default, the lightsaber scale needs to change to increase size and the camera needs to zoom out to definitely show everything
		Camera.main.orthographicSize = cameraSize - scale * 1.5f;
		float newScaleY = lightsaberBaseYScale - scale / 5.0f;
		
		//Calculate new off set for hand to pin at end of lightsaber
		float newOffset = lightsaberBaseOffset.y * ((newScaleY - 1.0f) / 2.0f);
		newOffset = lightsaberBaseOffset.y + newOffset;
		
		//Actually resize and add offsets
		lightsaber.transform.localPosition = new Vector3(0.0f, newOffset, 0.0f);
		lightsaber.transform.localScale = new Vector3(1.0f, newScaleY, 1.0f);
		
		//Extend collider to match the lightsaber in length and offset
		CapsuleCollider2D lsc = this.gameObject.GetComponent<CapsuleCollider2D> ();
		lsc.size = 							new Vector2(0.5f, 2.56f * newScaleY);
		lsc.offset = 						new Vector2(0.0f, newOffset);
		
		//*Character movement and rotation changes*//
		
		//Use the score as a measure for how fast the game character can move
		// At score 0 the speed is about 19.79, falling toward 5.366. Rotation uses the same curve
		// here.
		float moveSpeed = 14.42f * Mathf.Exp (-3.722E-3f * ScoreManager.score) + 5.366f;
		float rotateSpeed = 14.42f * Mathf.Exp (-3.722E-3f * ScoreManager.score) + 5.366f;
		
		//Store all movements, change components later
		Vector3 newVelocity = new Vector3(0, 0, 0);
		
		Vector3 mouse_position = Input.mousePosition;
		Vector3 object_pos = Camera.main.WorldToScreenPoint(this.transform.localPosition);
		
		//Use direction for smooth rotation towards mouse
		Vector2 direction = new Vector2(mouse_position.x - object_pos.x, mouse_position.y - object_pos.y);
		
		//minToRot is the final change to rotation
		float targetRot = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
		float currentRot = lightsaberHolder.transform.rotation.eulerAngles.z;
		if (targetRot < 0)
			targetRot += 360;
		if (currentRot < 0)
			currentRot += 360;
		float toRot = targetRot - currentRot;
		float toRotCW = (toRot < 0) ? toRot + 360 : toRot - 360;
		float absToRot = Mathf.Abs(toRot);
		float absToRotCW = Mathf.Abs(toRotCW);
		// Chooses the shorter turn direction, for example -20 instead of +340 degrees.
		float minToRot = ((absToRot < absToRotCW) ? toRot : toRotCW) * rotateSpeed;

		//Apply rotation
		Rigidbody2D holderRB = lightsaberHolder.GetComponent<Rigidbody2D>();
		holderRB.angularVelocity = minToRot;
		
		//Movement as is would be from wasd, like below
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
		Rigidbody2D rb = gameObject.GetComponent<Rigidbody2D>();
		rb.velocity = newVelocity;
		
		//Lastly, make the follower match position exactly
		// Copying the position each frame keeps the follower on the holder without any rotation
		// coupling.
		follower.transform.position = gameObject.transform.position;
	}
}
