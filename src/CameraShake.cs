using UnityEngine;

/// <summary>
/// On the main camera: shakes it for a moment and puts it back where it was.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public static CameraShake myCameraShake;

    private Vector3 _restPosition;
    private float _shakeAmount;
    private float _shakeTimeLeft;

    void Awake()
    {
        myCameraShake = this;
    }

    void Update()
    {
        if (_shakeTimeLeft <= 0)
        {
            return;
        }
        _shakeTimeLeft -= Time.deltaTime;
        transform.position = _shakeTimeLeft > 0
            ? _restPosition + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * _shakeAmount
            : _restPosition;
    }

    public void ShakeCamera(float shakeAmount, float shakeDuration)
    {
        if (_shakeTimeLeft <= 0)
        {
            _restPosition = transform.position;
        }
        _shakeAmount = shakeAmount;
        _shakeTimeLeft = shakeDuration;
    }
}
