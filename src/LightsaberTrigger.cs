using UnityEngine;

public class LightsaberTrigger : MonoBehaviour {
    private GameObject parent;
    private GameObject player;
    public int scoreVal = 100;

    // Use this for initialization
    void Start () {
        parent = transform.parent.gameObject;
        // Expects the hierarchy player > parent > this trigger, with NetworkPlayerController on
        // player.
        player = parent.transform.parent.gameObject;
        //Ignore collisions between any collider on the player/referee and this collider
        Physics2D.IgnoreCollision(gameObject.GetComponent<Collider2D>(), parent.GetComponent<CapsuleCollider2D>(), true);
        Physics2D.IgnoreCollision(gameObject.GetComponent<Collider2D>(), parent.GetComponent<CircleCollider2D>(), true);
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    void OnTriggerEnter2D(Collider2D coll) {
        NetworkPlayerController pCon = player.GetComponent<NetworkPlayerController>();

        // Awarded only on the server. The hit player's capsule collider is excluded, and so is our
        // own holder.
        if (coll.gameObject.tag == "Player" && pCon.isServer && coll != coll.gameObject.GetComponent<CapsuleCollider2D>() && coll.gameObject != parent) {
            Debug.Log("Hitting ");
            //Give score to player
            pCon.Networkscore = pCon.score + scoreVal;
            //Give high score as well
            pCon.Networkhiscore = pCon.score > pCon.hiscore? pCon.score : pCon.hiscore;
            //Kill the opposing player
            ResetPlayer(coll.gameObject);
        }
        if (coll.gameObject.tag == "GenericPlayerObject") {
            pCon.Networkscore = pCon.score + scoreVal;
        }
        if (coll.gameObject.tag == "Wall") {
            // After the blade touches a wall, the holder's capsule stops colliding with that wall.
            Physics2D.IgnoreCollision(coll, transform.parent.gameObject.GetComponent<CapsuleCollider2D>(), true);
        }
    }


    void ResetPlayer(GameObject player) {
        // The hit object's parent must carry NetworkPlayerController.
        NetworkPlayerController other = player.transform.parent.GetComponent<NetworkPlayerController>();
        other.CallCmdToggleActive();
    }

}
