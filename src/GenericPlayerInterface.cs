/*
 * Shows a remote player: ServerUpdate stores the latest position, angle and score from the
 * network, and each Update applies them, moving the rigidbody to the stored position and
 * stretching the lightsaber with the score.
 */
using UnityEngine;

public partial class GenericPlayerInterface : MonoBehaviour {
    public GameObject Lightsaber;
    public GameObject Sprite;
    public float angle;
    public float score;
    public float ScaleMod = 500;
    public float ScaleMax = 10;
    public float SpeedScaleMod = 100;

    private Vector3 lightsaberBaseOffset;
    private float lightsaberBaseYScale;
    private Vector3 currPos;

	// Use this for initialization
	void Start () {
        lightsaberBaseOffset = Lightsaber.transform.localPosition;
        lightsaberBaseYScale = Lightsaber.transform.localScale.y;
        // Until the first ServerUpdate the avatar stays where it spawned.
        currPos = gameObject.transform.position;
	}
	
	// Update is called once per frame
	void Update () {
        // A score of 0 gives a scale of 0; with ScaleMod 500, ScaleMax 10 and score 500, (e^-1 -
        // 1) * 10 = -6.32, so newScaleY grows by 1.26, and it never grows by more than ScaleMax /
        // 5.
        float scale = Mathf.Exp(-1 * score / ScaleMod) - 1;
        scale *= ScaleMax;
        float newScaleY = lightsaberBaseYScale - scale / 5;
        float newYShift = lightsaberBaseOffset.y * (newScaleY - 1) / 2;
        newYShift = lightsaberBaseOffset.y + newYShift;

        Lightsaber.transform.localPosition = new Vector3(0, newYShift, 0);
        Lightsaber.transform.localScale = new Vector3(1, newScaleY, 1);
       
        gameObject.transform.rotation = Quaternion.Euler(0, 0, angle);

        Rigidbody2D rb = gameObject.GetComponent<Rigidbody2D>();
        rb.MovePosition(currPos);

        Sprite.transform.position = gameObject.transform.position;
    }

    public void ServerUpdate(Vector3 newPosition, float newAngle, float newScore)
    {
        Debug.Log("OtherPlayer's position is " + newPosition);

        currPos = newPosition;
        angle = newAngle;
        score = newScore;
    }
}
