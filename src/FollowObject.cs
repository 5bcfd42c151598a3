using UnityEngine;

public class FollowObject : MonoBehaviour {
    public Transform playerTransform;
    public int depth = -20;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
        // Does nothing until a target is assigned.
        if (playerTransform != null) {
            // With depth -20, the follower sits at the target's x and y, 20 units lower on z.
            transform.position = playerTransform.position + new Vector3(0, 0, depth);
        }
	}

    public void setTarget(Transform target) {
        playerTransform = target;
    }
}
