// Stand-in for Unity's UI package (not the package itself): the widgets hold what the scripts set;
// the host prints them as the screen.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Button : Behaviour
    {
    }

    public class Slider : Behaviour
    {
        public float value { get; set; }
        public float maxValue { get; set; } = 1f;
    }
}
