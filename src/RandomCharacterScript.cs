/*
 * On Awake, shows one sprite chosen at random from the array; the integer Range never returns the
 * array length.
 */
using UnityEngine;

public class RandomCharacterScript : MonoBehaviour
{
    public SpriteRenderer ChctrSprRend;
    public Sprite[] ChctrSprites;

    void Awake()
    {
        ChctrSprRend.sprite = ChctrSprites[Random.Range(0, ChctrSprites.Length)];
    }
}
