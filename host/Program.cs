// The host program: does Unity's part for the game's scripts. It builds each scene the game loads,
// runs the frame loop at about 60 frames a second and feeds the commands typed on standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args) => Run(args, Console.In, Console.Out, realTime: true);

    /// <summary>Runs from the start scene (--scene NAME, default Login) until "quit".</summary>
    public static void Run(string[] args, TextReader input, TextWriter output, bool realTime)
    {
        int at = Array.IndexOf(args, "--scene");
        SceneManager.sceneLoaded += (scene, mode) => Scenes.Build(scene.name);
        SceneManager.LoadScene(at >= 0 ? args[at + 1] : "Login");
        EngineLoop.Frame();

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = input.ReadLine()) != null;) lines.Add(line);
        }) { IsBackground = true }.Start();

        int wait = 0;
        var clock = Stopwatch.StartNew();
        while (true)
        {
            while (wait == 0 && lines.TryTake(out string line, realTime ? 0 : 50))
            {
                string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") return;
                try { wait = Command(words, output); }
                catch (Exception e) { output.WriteLine("command failed: " + e.Message); }
            }
            if (wait > 0) wait--;
            EngineLoop.Frame();
            if (realTime)
            {
                int sleep = (int)(Time.frameCount * 1000 / 60 - clock.ElapsedMilliseconds);
                if (sleep > 0) Thread.Sleep(sleep);
            }
        }
    }

    /// <summary>Applies one command; returns how many frames to run before the next.</summary>
    static int Command(string[] words, TextWriter output)
    {
        string arg = words.Length > 1 ? words[1] : "", rest = words.Length > 2 ? words[2] : "";
        if (words[0] == "show" && rest != "") arg += " " + rest;
        GameObject go = EngineLoop.Objects.FirstOrDefault(g => g.name == arg && g.activeInHierarchy) ?? EngineLoop.Find(arg);
        switch (words[0])
        {
            case "type":
                if (go.GetComponent<InputField>() is InputField field) field.text = rest;
                else go.GetComponent<TMP_InputField>().text = rest;
                break;
            case "click":
                EventSystem.current?.SetSelectedGameObject(go);
                go.GetComponent<Button>().onClick.Invoke();
                break;
            case "toggle": go.GetComponent<Toggle>().isOn = rest == "on"; break;
            case "choose": go.GetComponent<TMP_Dropdown>().value = int.Parse(rest); break;
            case "key": EngineLoop.PressKey(Enum.Parse<KeyCode>(arg)); break;
            case "axis": EngineLoop.SetAxis(arg, float.Parse(rest)); break;
            case "mouse": EngineLoop.SetMouse(float.Parse(arg), float.Parse(rest)); break;
            case "press": EngineLoop.PressMouse(); break;
            case "frames": return int.Parse(arg);
            case "show": output.WriteLine(Show(arg, go)); break;
            case "send":
                // as the web page's SendMessage: the named public method of each script, given the text
                string[] call = rest.Split(' ', 2);
                foreach (MonoBehaviour script in go.GetComponentsInChildren<MonoBehaviour>(true).Where(s => s.gameObject == go))
                    script.GetType().GetMethod(call[0], new[] { typeof(string) })?.Invoke(script, new object[] { call.Length > 1 ? call[1] : "" });
                break;
            default: output.WriteLine("unknown command: " + words[0]); break;
        }
        return 0;
    }

    /// <summary>What a player sees of an object.</summary>
    static string Show(string name, GameObject go)
    {
        if (!go) return name + ": not found";
        string text = go.GetComponent<Text>()?.text ?? go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<InputField>()?.text ?? go.GetComponent<TMP_InputField>()?.text;
        Sprite sprite = go.GetComponent<SpriteRenderer>()?.sprite ?? go.GetComponent<Image>()?.sprite;
        var dropdown = go.GetComponent<TMP_Dropdown>();
        var tiles = go.GetComponent<Tilemap>() is Tilemap map ? (IDictionary<Vector3Int, TileBase>)Scenes.Get(map, "tiles") : null;
        return name + ": active=" + go.activeInHierarchy
            + (text != null ? " text=\"" + text.Replace("\n", "\\n") + "\"" : "")
            + (go.GetComponent<Toggle>() is Toggle t ? " toggle=" + (t.isOn ? "on" : "off") : "")
            + (dropdown ? " choice=" + dropdown.value + ":" + dropdown.options.ElementAtOrDefault(dropdown.value)?.text : "")
            + (sprite ? " sprite=" + sprite.name + " " + sprite.texture.width + "x" + sprite.texture.height : "")
            + (tiles != null ? " tiles=" + string.Join(" ", tiles.Values.GroupBy(t => t.name).Select(g => g.Key + ":" + g.Count())) : "")
            + (EngineLoop.Labels.TryGetValue(go, out string label) ? " label=\"" + label + "\"" : "")
            + " position=" + go.transform.position;
    }
}
