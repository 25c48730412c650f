// Small replacement for the iTween library: a tween is a component on its target that changes the
// value over the given time, frame by frame, and then removes itself.
using System;
using UnityEngine;

public class iTween : MonoBehaviour
{
    private Func<float, Vector3> _value;
    private Action<Vector3> _apply;
    private float _duration;
    private float _elapsed;

    public static void RotateTo(GameObject target, Vector3 rotation, float time)
    {
        Vector3 from = target.transform.eulerAngles;
        Begin(target, t => Vector3.Lerp(from, rotation, t), v => target.transform.eulerAngles = v, time);
    }

    /// <summary>
    /// Pushes the scale out by amount and lets it swing back to where it was.
    /// </summary>
    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        Vector3 from = target.transform.localScale;
        Begin(target, t => from + amount * (float)(Math.Sin(t * Math.PI * 2) * (1 - t)),
            v => target.transform.localScale = v, time);
    }

    private static void Begin(GameObject target, Func<float, Vector3> value, Action<Vector3> apply, float time)
    {
        var tween = target.AddComponent<iTween>();
        tween._value = value;
        tween._apply = apply;
        tween._duration = time;
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(_elapsed / _duration);
        _apply(_value(t));
        if (t >= 1)
        {
            Destroy(this);
        }
    }
}
