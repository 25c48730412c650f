// Small replacement for the LeanTween library: alphaText and scale change a UI element's value over
// the given time, frame by frame.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class LeanTween
{
    /// <summary>
    /// Returns nothing here, while LeanTween's methods return a descriptor for chaining options
    /// such as easing or delay.
    /// </summary>
    public static void alphaText(RectTransform rectTransform, float to, float time)
    {
        var text = rectTransform.GetComponent<Text>();
        float from = text.color.a;
        Begin(rectTransform, t =>
        {
            var color = text.color;
            color.a = Mathf.Lerp(from, to, t);
            text.color = color;
        }, time);
    }

    public static void scale(RectTransform rectTransform, Vector3 to, float time)
    {
        Vector3 from = rectTransform.localScale;
        Begin(rectTransform, t => rectTransform.localScale = Vector3.Lerp(from, to, t), time);
    }

    private static void Begin(RectTransform target, Action<float> apply, float time)
    {
        var tween = target.gameObject.AddComponent<LeanTweenRunner>();
        tween.Apply = apply;
        tween.Duration = time;
    }
}

public class LeanTweenRunner : MonoBehaviour
{
    internal Action<float> Apply;
    internal float Duration;
    private float _elapsed;

    private void Update()
    {
        _elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(_elapsed / Duration);
        Apply(t);
        if (t >= 1)
        {
            Destroy(this);
        }
    }
}
