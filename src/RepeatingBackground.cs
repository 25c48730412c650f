/*
 * Moves a background tile upward once the camera has left it well behind, so the tiles keep
 * covering the view as the camera climbs.
 */
using UnityEngine;

public class RepeatingBackground : MonoBehaviour
{

    private float groundVerticalLength;
    public GameObject camera;
    void Awake()
    {
        groundVerticalLength = 20.48f;

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void FixedUpdate()
    {
        // Triggers when the tile is more than 25 units below the camera.
        if (transform.position.y < camera.transform.position.y - 25f)
        {
            RepositionBackground();
        }
    }
    private void RepositionBackground()
    {
        // Jumps the tile 2 × 20.48 = 40.96 units up, leapfrogging it two tile lengths ahead.
        Vector2 groundOffset = new Vector2(0, groundVerticalLength * 2f);
        transform.position = (Vector2)transform.position + groundOffset;
    }
}
