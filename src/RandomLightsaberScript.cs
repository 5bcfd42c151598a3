/*
 * On Awake, shows one sprite chosen at random from the array; the integer Range never returns the
 * array length.
 */
using UnityEngine;

public class RandomLightsaberScript : MonoBehaviour
{
    public SpriteRenderer lghtSprRend;
    public Sprite[] lghtSprites;

    void Awake()
    {
        lghtSprRend.sprite = lghtSprites[Random.Range(0, lghtSprites.Length)];
    }
}
