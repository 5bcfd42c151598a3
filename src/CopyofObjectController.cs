/*
 * Drives a top-down 2D character each frame: the lightsaber holder is turned to face the mouse
 * pointer, and this object and a follower object both get a velocity from the WASD keys. Start
 * caches the direction vectors, the lightsaber's starting transform and the camera size, so it
 * must run before Update.
 */
using UnityEngine;

public partial class CopyofObjectController : MonoBehaviour {
    public GameObject CameraFollower;
    public GameObject follower;
    public GameObject lightsaberHolder;
    public GameObject lightsaber;
    public float MovementSpeed = 5f;
    public float RotationSpeed = 1f;
    private Vector3 FVec, BVec, LVec, RVec;
    public float ScaleMod = 500;
    public float ScaleMax = 15;

    private Vector3 lightsaberBaseOffset;
    private float lightsaberBaseYScale;
    private float cameraSize;

    private const float lightsaberPixSize = 256;

	// Use this for initialization
	void Start () {
        // The direction vectors are built once from MovementSpeed, so changing MovementSpeed after
        // Start does not change movement.
        FVec = new Vector3(0, MovementSpeed, 0);
        BVec = new Vector3(0, -1 * MovementSpeed, 0);
        LVec = new Vector3(-1 * MovementSpeed, 0, 0);
        RVec = new Vector3(MovementSpeed, 0, 0);

        lightsaberBaseOffset = lightsaber.transform.localPosition;
        lightsaberBaseYScale = lightsaber.transform.localScale.y;
        cameraSize = Camera.main.orthographicSize;
    }
	
	// Update is called once per frame
	void Update () {
        Vector3 posChange = new Vector3(0, 0, 0);

        //Lightsaber visual, moved to the direction the lightsaber holder is supposed to be going
        Vector3 mousePos = Input.mousePosition;
        Vector3 clickPosition = Camera.main.WorldToScreenPoint(transform.localPosition);
        Vector2 pointTo = new Vector2(mousePos.x - clickPosition.x, mousePos.y - clickPosition.y);
        // Subtracting 90 degrees makes the holder's up axis, not its right axis, point at the
        // mouse; a pointer straight to the right gives Atan2 = 0 and a target of -90.
        float targetRotation = Mathf.Atan2(pointTo.y, pointTo.x) * Mathf.Rad2Deg - 90;

        lightsaberHolder.transform.rotation = Quaternion.Euler(0, 0, targetRotation);
        float currRotation = lightsaberHolder.transform.rotation.eulerAngles.z;


        float diff = targetRotation - currRotation;

        if (targetRotation < 0) {
            targetRotation += 360;
        }
        if (currRotation < 0) {
            currRotation += 360;
        }

        // Worked case: a target of -30 is read back as 330, so diff = -360; after wrapping, the
        // target is 330 and alt = 0, and the smaller magnitude, 0, becomes rotVel.
        float alt = currRotation - targetRotation;

        float diffAbs = Mathf.Abs(diff);
        float altAbs = Mathf.Abs(alt);

        float rotVel = diffAbs < altAbs ? diff : alt;
        rotVel *= -1;

        Debug.Log(diff + ", " + alt + ", " + diffAbs + ", " + altAbs);
        Debug.Log("Current angle: " + currRotation + ", target angle: " + targetRotation + ", angular velocity: " + rotVel);

        //Player Movement
        if (Input.GetKey(KeyCode.W)) {
            // Keys add up: W and D together give (5, 5) at the default speed, about 7.07 units per
            // second, and opposite keys cancel to zero.
            posChange += FVec;
        }
        if (Input.GetKey(KeyCode.S)) {
            posChange += BVec;
        }
        if (Input.GetKey(KeyCode.A)) {
            posChange += LVec;
        }
        if (Input.GetKey(KeyCode.D)) {
            posChange += RVec;
        }
        
        Rigidbody2D rb = gameObject.GetComponent<Rigidbody2D>();
       
        rb.velocity = posChange;

        Rigidbody2D rbF = follower.GetComponent<Rigidbody2D>();
        rbF.velocity = posChange;
    }
}
