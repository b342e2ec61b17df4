// The start: plays Unity's part. Builds the scenes, loads HomeScene and reads one command a line
// from standard input; see README.md for the commands.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// Turns one text command into input on the loaded scene, then runs frames so it takes effect;
/// Execute returns an empty string, a refusal line ending in a newline, or the screen text from
/// show.
/// </summary>
public static class Host
{
    public static void Start()
    {
        Scenes.Register();
        Engine.Do(() => SceneManager.LoadScene("HomeScene"));
        Frames(2, 0);
    }

    public static string Execute(string command)
    {
        command = command.Trim();
        // At most three parts, so spaces survive in the last one: "type Filter red box" gives name
        // Filter and text "red box".
        var parts = command.Split(' ', 3);
        var name = parts.Length > 1 ? parts[1] : "";
        switch (parts[0])
        {
            case "click":
                // When several buttons share the name, only the first found is used; a disabled
                // button is refused, not clicked.
                var button = Object.FindObjectsOfType<Button>().FirstOrDefault(r => r.name == name);
                if (button == null || !button.interactable)
                    return $"refused: no enabled button {name}\n";
                Engine.Do(button.onClick.Invoke);
                break;
            case "type":
                var input = Object.FindObjectsOfType<TMP_InputField>().FirstOrDefault(r => r.name == name);
                if (input == null || !input.interactable)
                    return $"refused: no editable input {name}\n";
                Engine.Do(() => input.text = parts.Length > 2 ? parts[2] : "");
                break;
            case "pick":
                // The name may match any Transform, and the collider may sit on it or on a child;
                // ?. turns an unknown name into a refusal.
                var target = Object.FindObjectsOfType<Transform>().FirstOrDefault(r => r.name == name)?.GetComponentInChildren<BoxCollider>();
                if (target == null || Camera.main == null)
                    return $"refused: no 3D object {name}\n";
                // The left button is held at the object's screen point for one 0.02 s frame and
                // then released; the two frames at the end run with it up.
                Input.mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
                Input.SetMouseButton(0, true);
                Frames(1, 0.02f);
                Input.SetMouseButton(0, false);
                break;
            case "axis":
                // The axis name may hold spaces, so it runs from after "axis " to the last space:
                // "axis Mouse X 0.5" sets "Mouse X" to 0.5.
                var at = command.LastIndexOf(' ');
                Input.SetAxis(command.Substring(5, at - 5), Number(command.Substring(at + 1)));
                return "";
            case "mouse":
                Input.SetMouseButton((int)Number(name), parts[2] == "down");
                return "";
            case "wait":
                // Real-time frames: sleep 15 ms, then pass the measured time since the previous
                // frame as the delta, until the given seconds have passed.
                var watch = Stopwatch.StartNew();
                for (var last = 0.0; watch.Elapsed.TotalSeconds < Number(name);)
                {
                    Thread.Sleep(15);
                    Frames(1, (float)(watch.Elapsed.TotalSeconds - last));
                    last = watch.Elapsed.TotalSeconds;
                }
                return "";
            case "skip":
                // Steps of 0.5 s, rounded up: skip 1.2 runs ceil(2.4) = 3 frames, 1.5 s in all;
                // skip 0 runs none.
                Frames((int)Math.Ceiling(Number(name) / 0.5f), 0.5f);
                return "";
            case "show":
                return Show();
            case "":
                return "";
            default:
                return $"refused: unknown command {parts[0]}\n";
        }
        // Only click, type and pick reach here; two 0.02 s frames let their effects run before the
        // next command.
        Frames(2, 0.02f);
        return "";
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses on any system; text that is not a number throws
    /// FormatException out of Execute.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static void Frames(int count, float deltaTime)
    {
        for (var i = 0; i < count; i++)
            Engine.Frame(deltaTime);
    }

    /// <summary>
    /// The screen as text: active texts, inputs, buttons, 3D objects, the camera, and the log
    /// since the last show.
    /// </summary>
    private static string Show()
    {
        var screen = new StringBuilder($"scene {Engine.SceneName}\n");
        // Each component gives at most one line, from the first arm its type matches; the
        // Transform arm needs the RectTransform test because RectTransform derives from Transform.
        foreach (var component in Object.FindObjectsOfType<Component>())
        {
            var line = component switch
            {
                TextMeshProUGUI text => $"text {text.name}: {text.text.Replace("\n", " | ")}",
                TMP_InputField input => $"input {input.name}: \"{input.text}\"" + (input.interactable ? "" : " (locked)"),
                Button button => $"button {button.name}: " + (button.interactable ? "enabled" : "disabled"),
                Camera camera => $"camera position {camera.transform.position} rotation {camera.transform.eulerAngles} fov {camera.fieldOfView} size {camera.orthographicSize}",
                Transform t when t.parent == null && !(t is RectTransform) && t.GetComponentInChildren<BoxCollider>() != null =>
                    $"object {t.name} position {t.position} rotation {t.eulerAngles} scale {t.localScale}",
                _ => null
            };
            if (line != null)
                screen.AppendLine(line);
        }
        Debug.TakeLog().ForEach(r => screen.AppendLine("log " + r));
        return screen.ToString();
    }
}

internal static class Program
{
    private static void Main()
    {
        Host.Start();
        string line;
        // Reading stops at end of input, on "quit", or when the application asks to quit;
        // non-empty output already ends in a newline.
        while (!Application.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
            Console.Write(Host.Execute(line));
    }
}
