// The player: a stand-in for the Unity engine's host. It boots a scene, runs frames and drives the
// keyboard and mouse when a command asks, and reads the screen back as text. See README.md.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bralara.Player
{
    public sealed class Player
    {
        readonly TextWriter _out;

        /// <param name="dataPath">Application.dataPath: the folder holding _Project/Data.</param>
        /// <param name="persistentDataPath">Application.persistentDataPath: where saves go.</param>
        public Player(TextWriter output, string dataPath, string persistentDataPath)
        {
            _out = output;
            Engine.Reset();
            Engine.Log = line => _out.WriteLine(line);
            Engine.DataPath = dataPath;
            Engine.PersistentDataPath = persistentDataPath;
        }

        /// <summary>Makes the scene active, runs the game's load methods around its load, and runs one frame.</summary>
        public void Start(string scene)
        {
            Engine.Boot(scene, typeof(GameRoot).Assembly);
            Engine.Frame();
        }

        public void Wait(float seconds)
        {
            for (int i = 0, n = Mathf.Max(1, Mathf.RoundToInt(seconds / Engine.FrameSeconds)); i < n; i++) Engine.Frame();
        }

        public void Press(string key)
        {
            Keys.Set(key, true);
            Engine.Frame();
            Keys.Set(key, false);
        }

        public void Hold(string key, float seconds)
        {
            Keys.Set(key, true);
            Wait(seconds);
            Keys.Set(key, false);
        }

        /// <summary>Clicks the UI Button or GUI button whose label contains the text, running frames until one is shown (at most 1 s).</summary>
        public bool Click(string text)
        {
            for (float t = 0f; t <= 1f; t += Engine.FrameSeconds)
            {
                bool ui = Engine.ClickUiButton(text);
                Engine.PendingGuiClick = ui ? null : text;
                Engine.Frame();
                if (ui || Engine.PendingGuiClick == null) return true;
            }
            Engine.PendingGuiClick = null;
            return false;
        }

        public Vector3? Where(string name)
        {
            var go = GameObject.Find(name);
            return go != null ? go.transform.position : (Vector3?)null;
        }

        public string Screen() => Engine.Screen();

        /// <summary>Runs one command line; false after quit.</summary>
        public bool Run(string line)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "wait": Wait(Seconds(arg)); break;
                    case "press": Press(arg); break;
                    case "hold":
                        var h = arg.Split(' ');
                        Hold(h[0], Seconds(h[1]));
                        break;
                    case "click":
                        if (!Click(arg)) _out.WriteLine($"no button: {arg}");
                        break;
                    case "where":
                        var p = Where(arg);
                        _out.WriteLine(p.HasValue ? $"{arg} {p.Value}" : $"{arg}: not found");
                        break;
                    case "screen": _out.Write(Screen()); break;
                    case "quit":
                        Engine.Quit();
                        return false;
                    default: _out.WriteLine($"unknown command: {parts[0]}"); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
            {
                _out.WriteLine($"bad command: {line} ({e.Message})");
            }
            return true;
        }

        static float Seconds(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
