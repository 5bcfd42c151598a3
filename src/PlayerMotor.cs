using UnityEngine;

public class PlayerMotor : MonoBehaviour
{
    float speed = 100;

    void Update()
    {
        // Scaling by deltaTime makes speed units per second, independent of frame rate.
        float y = Input.GetAxis("Vertical") * speed * Time.deltaTime;
        float x = Input.GetAxis("Horizontal") * speed * Time.deltaTime;
        // When WASD pressed push sprite in that direction
        transform.Translate(x, y, 0);
    }
}
