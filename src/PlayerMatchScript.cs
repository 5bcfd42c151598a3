using UnityEngine;

/// <summary>
/// GameClient finds the local avatar by searching the player prefab for this component.
/// </summary>
public class PlayerMatchScript : MonoBehaviour {
    public GameObject PlayerHolder;

	// Use this for initialization
	void Start () {
		
	}
	
	void FixedUpdate () {
    }
}
