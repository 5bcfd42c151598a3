using UnityEngine;

public class GenericPlayerManager : MonoBehaviour {

    public int scoreVal = 100;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Matches by the exact object name "lightsaber", not by tag. Each hit adds scoreVal to the
    /// global score.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D coll) {
        if (coll.gameObject.name == "lightsaber") {
            Death();
        }
    }

    private void Death() {
        ScoreManager.score += scoreVal;
    }
}
