using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: launches the scene, runs frames paced to the clock (the game's spawn timers
/// read the clock), feeds taps and button presses, and shows the screen as text.
/// </summary>
public static class Host
{
    public static void Launch()
    {
        GameScene.Build();
        Play(0.2);
    }

    /// <summary>
    /// Runs one command: "tap", "wait S", or "Component.Method [argument]" for a button press.
    /// </summary>
    public static void Execute(string command)
    {
        string[] words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        if (words[0] == "tap")
        {
            Engine.Tap();
            Play(0);
        }
        else if (words[0] == "wait" && words.Length == 2)
        {
            Play(double.Parse(words[1], CultureInfo.InvariantCulture));
        }
        else
        {
            Press(words[0], words.Length == 2 ? words[1] : null);
            Play(0);
        }
    }

    /// <summary>
    /// Plays at 60 frames a second of real time, at least one frame.
    /// </summary>
    public static void Play(double seconds)
    {
        var clock = Stopwatch.StartNew();
        int frames = Math.Max(1, (int)Math.Round(seconds * 60));
        for (int i = 1; i <= frames; i++)
        {
            Engine.Frame();
            var ahead = TimeSpan.FromSeconds(i / 60.0) - clock.Elapsed;
            if (ahead > TimeSpan.Zero)
            {
                Thread.Sleep(ahead);
            }
        }
    }

    /// <summary>
    /// A press on a button that the scene wires to this method: as in the engine, a hidden or
    /// disabled button takes no click. Its OnClick calls the public method on the scene's component.
    /// </summary>
    private static void Press(string target, string argument)
    {
        string onClick = argument == null ? target : target + " " + argument;
        var buttons = GameScene.OnClick.Where(b => b.Value == onClick).Select(b => b.Key).ToList();
        if (buttons.Count == 0)
        {
            Console.WriteLine("No such button: " + onClick);
            return;
        }
        if (!buttons.Any(b => b.enabled && b.gameObject.activeInHierarchy))
        {
            Console.WriteLine(string.Format("{0} is {1}: the press does nothing", buttons[0].name,
                buttons[0].gameObject.activeInHierarchy ? "disabled" : "not on screen"));
            return;
        }
        string[] parts = target.Split('.');
        var component = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().First(c => c.GetType().Name == parts[0]);
        var method = component.GetType().GetMethods()
            .First(m => m.Name == parts[1] && m.GetParameters().Length == (argument == null ? 0 : 1));
        object[] args = argument == null
            ? null
            : new[] { Convert.ChangeType(argument, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
        method.Invoke(component, args);
    }

    /// <summary>
    /// The active panels with the texts, pictures and bars they show, the sounds playing, and
    /// during play where the ship is.
    /// </summary>
    public static string Screen()
    {
        var screen = new StringBuilder("== screen ==\n");
        foreach (Transform panel in GameObject.Find("UICanvas").transform)
        {
            if (panel.gameObject.activeSelf)
            {
                screen.Append('[').Append(panel.name).Append(']');
                Describe(panel, screen);
                screen.Append('\n');
            }
        }
        var playing = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying && a.clip != null);
        screen.Append("Sound: ").Append(string.Join(", ", playing.Select(a => a.name + " " + a.clip.name))).Append('\n');
        var ship = UnityEngine.Object.FindObjectOfType<ShipController>();
        if (ship != null && LevelManager.Instance.IsPlaying)
        {
            var beside = UnityEngine.Object.FindObjectsOfType<IceSheetController>().FirstOrDefault(s =>
                Math.Abs(s.transform.position.y - ship.transform.position.y) * 2 < s.GetHeight());
            screen.Append(string.Format("Ship: {0} lane{1}, beside {2}\n", LevelManager.Instance.IsShipOnLeftSide ? "left" : "right",
                ship.IsShipPoweredUp ? ", powered up" : "",
                beside == null ? "no sheet" : beside.ScoreIceType == ScoreIceType.None ? "a solid sheet" : "a breakable sheet"));
        }
        return screen.ToString();
    }

    private static void Describe(Transform parent, StringBuilder screen)
    {
        foreach (Transform child in parent)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            var text = child.GetComponent<Text>();
            var image = child.GetComponent<Image>();
            var slider = child.GetComponent<Slider>();
            var button = child.GetComponent<Button>();
            if (button != null)
            {
                screen.Append(string.Format(" <{0}{1}{2}>", child.name, image != null && image.sprite != null ? "(" + image.sprite.name + ")" : "",
                    button.enabled ? "" : " disabled"));
            }
            else if (text != null && text.text != string.Empty)
            {
                screen.Append(string.Format(" {0}=\"{1}\"", child.name, text.text.Replace("\n", " ").Replace("\r", "")));
            }
            else if (image != null && image.sprite != null)
            {
                screen.Append(string.Format(" {0}({1})", child.name, image.sprite.name));
            }
            else if (slider != null)
            {
                screen.Append(string.Format(" {0}={1}/{2}", child.name, slider.value, slider.maxValue));
            }
            else if (child.GetComponent<Graphic>() == null && !child.transform.Cast<Transform>().Any())
            {
                screen.Append(' ').Append(child.name);
            }
            Describe(child, screen);
        }
    }
}
