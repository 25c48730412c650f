using UnityEngine;

/// <summary>
/// The scene's camera follow, on the main camera: during play, the camera, the "Bottom" trigger
/// and the level bounds rise by as much as the ship rises, frame by frame.
/// </summary>
public class ShipFollow : MonoBehaviour
{
    public Transform Bottom;

    private ShipController _ship;
    private float _shipY;

    void Update()
    {
        var ship = FindObjectOfType<ShipController>();
        if (ship != null && ship == _ship && LevelManager.Instance.IsPlaying)
        {
            var rise = Vector3.up * (ship.transform.position.y - _shipY);
            transform.position += rise;
            Bottom.position += rise;
            LevelManager.Instance.LevelBounds.center += rise;
        }
        _ship = ship;
        _shipY = ship != null ? ship.transform.position.y : 0;
    }
}
