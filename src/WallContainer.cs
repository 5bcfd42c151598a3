/*
 * Holds a wall object assigned in the Inspector; Start and Update are empty.
 */
using UnityEngine;

public class WallContainer : MonoBehaviour {

    public GameObject NWall;

	void Start () {
		
	}
	
	void Update () {
		
	}
}
