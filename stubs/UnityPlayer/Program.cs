// Stand-in for Unity's player: loads the game's assembly, calls its [RuntimeInitializeOnLoadMethod]
// methods as Unity does and runs frames at 60 per second of game time. Between frames it reads one
// command a line from standard input and prints what the screen would show; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Drives the game from typed lines. Main reads standard input until it ends or the engine asks to
/// quit. It skips blank lines and lines that start with #, echoes each line when input is
/// redirected, stops on quit, and prints the usage text for an unknown command or the message of
/// any exception. Start hooks the audio device only once, so each started clip prints as ♪ and its
/// name. It then boots the game's assembly and runs a quarter second of frames. Pointer commands go
/// through Glide, which moves in round(seconds × 60) steps, at least one, a frame each. Screen
/// lists the visible texts of root canvases.
/// </summary>
public static class Program
{
    static bool listening;
    const float Fps = 60f;
    const string Usage = "commands: wait S | mouse X Y [S] | point NAME [S] | down | up | click NAME | key escape|enter|left|right|up|down | screen | quit";

    static int Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Start();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (Console.IsInputRedirected) Console.WriteLine("> " + line);
            if (line == "quit") break;
            try { if (!Command(line)) Console.WriteLine(Usage); }
            catch (Exception error) { Console.WriteLine("error: " + error.Message); }
        }
        Engine.Quit();
        return 0;
    }

    /// <summary>Starts the game as Unity's player does: its start methods, then the first frames.</summary>
    public static void Start()
    {
        if (!listening) AudioDevice.Started += source => Console.WriteLine("♪ " + source.clip.name);
        listening = true;
        Engine.Boot(Assembly.Load("Assembly-CSharp"));
        Engine.Run(.25f, Fps);
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>Runs one typed command; false when it is not one.</summary>
    public static bool Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "wait" when words.Length == 2: Engine.Run(Number(words[1]), Fps); return true;
            case "mouse" when words.Length == 3 || words.Length == 4:
                Glide(new Vector2(Number(words[1]), Number(words[2])), words.Length == 4 ? Number(words[3]) : 0f); return true;
            case "point" when words.Length >= 2:
            {
                // The whole rest is tried as a name first, since names end in numbers ("Paper 1").
                float seconds = 0f;
                Vector2? target = ScreenPointOf(rest);
                if (target == null && words.Length > 2 && float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s))
                { seconds = s; rest = rest.Substring(0, rest.Length - words[^1].Length).Trim(); target = ScreenPointOf(rest); }
                if (target == null) { Console.WriteLine("nothing active is named " + line.Substring(words[0].Length).Trim()); return true; }
                Glide(target.Value, seconds); return true;
            }
            case "down" when words.Length == 1: Mouse.current.leftButton.Press(); Engine.Frame(1f / Fps); return true;
            case "up" when words.Length == 1: Mouse.current.leftButton.Release(); Engine.Frame(1f / Fps); return true;
            case "click" when words.Length >= 2:
            {
                Selectable control = FindControl(rest);
                if (control == null) { Console.WriteLine("no active button, toggle or slider is named " + rest); return true; }
                Glide(Centre((RectTransform)control.transform), 0f);
                Mouse.current.leftButton.Press(); Engine.Frame(1f / Fps);
                Mouse.current.leftButton.Release(); Engine.Frame(1f / Fps);
                return true;
            }
            case "key" when words.Length == 2:
            {
                Key? key = words[1] switch { "escape" => Key.Escape, "enter" => Key.Enter, "left" => Key.LeftArrow, "right" => Key.RightArrow, "up" => Key.UpArrow, "down" => Key.DownArrow, _ => null };
                if (key == null) return false;
                Keyboard.current[key.Value].Press(); Engine.Frame(1f / Fps);
                Keyboard.current[key.Value].Release(); Engine.Frame(1f / Fps);
                return true;
            }
            case "screen" when words.Length == 1: foreach (string shown in Screen()) Console.WriteLine(shown); return true;
        }
        return false;
    }

    /// <summary>Moves the pointer, over frames of the given span when one is given, else in one frame.</summary>
    static void Glide(Vector2 target, float seconds)
    {
        Vector2 start = Mouse.current.position.ReadValue();
        int frames = Mathf.Max(1, Mathf.RoundToInt(seconds * Fps));
        for (int i = 1; i <= frames && !Engine.QuitRequested; i++)
        {
            Mouse.current.position.Set(Vector2.Lerp(start, target, i / (float)frames));
            Engine.Frame(1f / Fps);
        }
    }

    static Vector2 Centre(RectTransform rect)
    {
        var corners = new Vector3[4]; rect.GetWorldCorners(corners);
        return (corners[0] + corners[2]) * .5f;
    }

    static Vector2? ScreenPointOf(string name)
    {
        GameObject found = GameObject.Find(name);
        if (found == null) return null;
        if (found.transform is RectTransform rect && found.GetComponentInParent<Canvas>() != null) return Centre(rect);
        Camera camera = Camera.main;
        return camera == null ? null : (Vector2)camera.WorldToScreenPoint(found.transform.position);
    }

    static Selectable FindControl(string name)
    {
        Selectable[] controls = UnityEngine.Object.FindObjectsByType<Selectable>(FindObjectsSortMode.None)
            .Where(s => s is Button || s is Toggle || s is Slider).ToArray();
        return controls.FirstOrDefault(c => c.name == name)
            ?? controls.FirstOrDefault(c => c.GetComponentsInChildren<Text>().Any(t => Plain(t.text) == name));
    }

    static string Plain(string text) => Regex.Replace(text ?? "", "<[^>]+>", "").Replace("\n", " / ").Trim();

    /// <summary>Every visible Text of the canvas in hierarchy order: active, enabled, with a font and not at zero alpha.</summary>
    public static IEnumerable<string> Screen()
    {
        foreach (Canvas canvas in UnityEngine.Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None).Where(c => c.rootCanvas == c))
            foreach (Text text in canvas.GetComponentsInChildren<Text>())
            {
                if (!text.enabled || text.font == null || text.canvasRenderer.GetInheritedAlpha() < .01f || Plain(text.text).Length == 0) continue;
                yield return text.name + ": " + Plain(text.text);
            }
    }
}
