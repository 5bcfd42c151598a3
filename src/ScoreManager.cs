/*
 * Shows the shared static score in the attached Text every frame. While the score is positive, a
 * coroutine lowers it by one every 0.2 seconds, and trigger stops a second decay from starting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScoreManager : MonoBehaviour
{
    public static int score;
    public bool trigger;
    Text text;

    void Awake()
    {
        text = GetComponent<Text>();
        score = 0;
        trigger = false;
    }

    void Update()
    {
        text.text = "Score: " + score;
        if (score > 0 && !trigger)
        {
            StartCoroutine(ScoreDecay());
        }
    }

    IEnumerator ScoreDecay()
    {
        // Set before the wait so Update starts no further decay until this step ends.
        trigger = true;
        yield return new WaitForSeconds(0.2f);
        score--;
        trigger = false;
    }
}
