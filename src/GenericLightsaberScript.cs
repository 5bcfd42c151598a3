using UnityEngine;

/// <summary>
/// Start needs a Collider2D on both this object and its parent. It stops the holder's collider from
/// hitting its own blade.
/// </summary>
public class GenericLightsaberScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
        //Ignore collisions between any collider on the player/referee and this collider        
        Physics2D.IgnoreCollision(gameObject.GetComponent<Collider2D>(), transform.parent.gameObject.GetComponent<Collider2D>(), true);
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
