// Stand-in for the Unity player: one run of the game, and the typed commands that drive it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Session
    {
        /// <summary>One frame of game time.</summary>
        public const float FrameTime = 1f / 30f;

        static bool ownServer;

        /// <summary>Starts the server stand-in on a free loopback port (unless GAME_SERVER names one), registers the scenes and loads CompanyScene.</summary>
        public static void Start()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER")))
            {
                int port = GameServer.Server.Start(0, Environment.GetEnvironmentVariable("GAME_SERVER_STATE"));
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + port);
                ownServer = true;
            }
            Scenes.Register();
            EngineHost.LoadScene("CompanyScene");
        }

        public static void Stop()
        {
            if (ownServer)
                GameServer.Server.Stop();
        }

        /// <summary>Runs one command line; false on quit.</summary>
        public static bool Execute(string line, TextWriter output)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                return true;
            switch (words[0])
            {
                case "wait":
                    EngineHost.Run(float.Parse(words[1], CultureInfo.InvariantCulture), FrameTime);
                    break;
                case "tap":
                    Tap(words[1], words.Skip(2).ToArray(), output);
                    EngineHost.Step(FrameTime);
                    break;
                case "click":
                    Click(words[1], output);
                    EngineHost.Step(FrameTime);
                    break;
                case "key":
                    EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    EngineHost.Step(FrameTime);
                    break;
                case "drag":
                    Drag(words[1], new Vector3(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)), output);
                    EngineHost.Step(FrameTime);
                    break;
                case "screen":
                    Screen(words.Length > 1 ? words[1] : null, output);
                    break;
                case "quit":
                    return false;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return true;
        }

        /// <summary>Calls Type.Method(args…) on the active instance of the component, as a button's OnClick does.</summary>
        static void Tap(string target, string[] args, TextWriter output)
        {
            int dot = target.LastIndexOf('.');
            Type type = EngineHost.FindType(target.Substring(0, dot));
            Component component = type == null ? null : EngineHost.FindActive(type);
            MethodInfo method = type == null ? null : type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Length == args.Length);
            if (component == null || method == null)
            {
                output.WriteLine("tap: no active " + target);
                return;
            }
            object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
            try
            {
                method.Invoke(component, values);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Presses the newest active, interactable button or toggle (a tab) with that name or path end, as a finger does.</summary>
        static void Click(string name, TextWriter output)
        {
            GameObject target = EngineHost.AllObjects.LastOrDefault(o => o.activeInHierarchy && ("/" + PathOf(o.transform)).EndsWith("/" + name)
                && (o.GetComponent<Button>() != null || o.GetComponent<Toggle>() != null));
            if (target == null)
            {
                output.WriteLine("click: no active " + name);
                return;
            }
            if (!target.GetComponent<Selectable>().interactable)
            {
                output.WriteLine("click: " + name + " is not interactable");
                return;
            }
            try
            {
                var toggle = target.GetComponent<Toggle>();
                if (toggle != null)
                    toggle.isOn = toggle.group != null || !toggle.isOn;
                else
                    target.GetComponent<Button>().onClick.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static string PathOf(Transform transform)
        {
            return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
        }

        /// <summary>Drags the active component's object to the screen point, as a finger does: begin, move there, end.</summary>
        static void Drag(string typeName, Vector3 to, TextWriter output)
        {
            Type type = EngineHost.FindType(typeName);
            Component component = type == null ? null : EngineHost.FindActive(type);
            if (!(component is UnityEngine.EventSystems.IDragHandler))
            {
                output.WriteLine("drag: no active " + typeName);
                return;
            }
            var data = new UnityEngine.EventSystems.PointerEventData();
            try
            {
                (component as UnityEngine.EventSystems.IBeginDragHandler)?.OnBeginDrag(data);
                Input.mousePosition = to;
                ((UnityEngine.EventSystems.IDragHandler)component).OnDrag(data);
                (component as UnityEngine.EventSystems.IEndDragHandler)?.OnEndDrag(data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static object Convert(string text, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Prints the texts shown (active Text components) under the component, or all.</summary>
        static void Screen(string typeName, TextWriter output)
        {
            var roots = EngineHost.AllObjects.Where(o => o.transform.parent == null && o.activeInHierarchy).ToList();
            if (typeName != null)
            {
                Type type = EngineHost.FindType(typeName);
                Component component = type == null ? null : EngineHost.FindActive(type);
                if (component == null)
                {
                    output.WriteLine("screen: no active " + typeName);
                    return;
                }
                roots = new System.Collections.Generic.List<GameObject> { component.gameObject };
            }
            output.WriteLine("== " + (typeName ?? "screen"));
            foreach (var root in roots)
            {
                foreach (var text in root.GetComponentsInChildren<Text>(false))
                {
                    if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
                        output.WriteLine(text.gameObject.name + ": " + text.text);
                }
            }
        }
    }
}
