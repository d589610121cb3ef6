// Stand-in for the Unity player: one run of the game, and the typed commands that drive it as a player's fingers would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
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

        /// <summary>Lets the requests in flight be answered, then stops the server stand-in.</summary>
        public static void Stop()
        {
            Settle();
            if (ownServer)
                GameServer.Server.Stop();
        }

        /// <summary>Runs one command line; false on quit.</summary>
        public static bool Execute(string line, TextWriter output)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                return true;
            try
            {
                switch (words[0])
                {
                    case "wait":
                        EngineHost.Run(Number(words[1]), FrameTime);
                        break;
                    case "tap":
                        Tap(words[1], words.Skip(2).ToArray(), output);
                        EngineHost.Step(FrameTime);
                        break;
                    case "click":
                    case "hold":
                        bool hold = words[0] == "hold";
                        var target = Pick(Controls(words[1]), words.Length > (hold ? 3 : 2) ? int.Parse(words[hold ? 3 : 2]) : (int?)null);
                        if (target == null)
                            output.WriteLine(words[0] + ": no active, interactable " + words[1]);
                        else
                            Press(Front(target), target.transform.position, hold ? Number(words[2]) : 0);
                        break;
                    case "touch":
                        Press(null, new Vector3(Number(words[1]), Number(words[2])), words.Length > 3 ? Number(words[3]) : 0);
                        break;
                    case "type":
                        Type(words[1], line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(2)?.Trim() ?? string.Empty, output);
                        break;
                    case "key":
                        EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                        EngineHost.Step(FrameTime);
                        break;
                    case "drag":
                        Drag(words[1], new Vector3(Number(words[2]), Number(words[3])), output);
                        EngineHost.Step(FrameTime);
                        break;
                    case "screen":
                        Screen(words.Length > 1 ? words[1] : null, words.Length > 2 ? int.Parse(words[2]) : (int?)null, output);
                        break;
                    case "push":
                        Push(words.Skip(1).ToArray());
                        EngineHost.Step(FrameTime);
                        break;
                    case "quit":
                        Leave();
                        return false;
                    default:
                        output.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException || e is ArgumentException)
            {
                output.WriteLine(words[0] + ": bad arguments (" + e.Message + ")");
            }
            return true;
        }

        static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

        /// <summary>Live objects in screen order: hierarchy order, roots as made, each before its children; the last is the frontmost.</summary>
        static List<GameObject> InScreenOrder()
        {
            var order = new List<GameObject>();
            foreach (var root in EngineHost.AllObjects.Where(o => o.transform.parent == null))
                Walk(root.transform, order);
            return order;
        }

        static void Walk(Transform transform, List<GameObject> order)
        {
            order.Add(transform.gameObject);
            foreach (Transform child in transform)
                Walk(child, order);
        }

        /// <summary>The n-th (1-based) in screen order, or the frontmost (the last) without n.</summary>
        static T Pick<T>(IEnumerable<T> candidates, int? n)
        {
            return n == null ? candidates.LastOrDefault() : candidates.ElementAtOrDefault(n.Value - 1);
        }

        /// <summary>The active, enabled instances of the component type, in screen order.</summary>
        static IEnumerable<Component> Instances(string typeName)
        {
            System.Type type = EngineHost.FindType(typeName);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
                return Enumerable.Empty<Component>();
            return InScreenOrder().Where(o => o.activeInHierarchy).Select(o => o.GetComponent(type))
                .Where(c => c != null && (!(c is Behaviour b) || b.enabled));
        }

        /// <summary>
        /// What a finger can press by that object name or path end, in screen order: an active object with an enabled pointer
        /// handler (Button, Toggle, InputField, EventTrigger, …) whose Selectable, if it has one, is enabled and interactable.
        /// </summary>
        static IEnumerable<GameObject> Controls(string name)
        {
            return InScreenOrder().Where(o => o.activeInHierarchy && ("/" + PathOf(o.transform)).EndsWith("/" + name)
                && o.GetComponents<Component>().Any(IsPointerHandler) && o.GetComponents<Selectable>().All(s => s.enabled && s.IsInteractable()));
        }

        static bool IsPointerHandler(Component c)
        {
            return (c is IPointerDownHandler || c is IPointerUpHandler || c is IPointerClickHandler) && (!(c is Behaviour b) || b.enabled);
        }

        /// <summary>What a finger on the control meets: the frontmost active control laid over it (a child stretched to its whole rect, as a lock or dim), else the control.</summary>
        static GameObject Front(GameObject control)
        {
            var over = control.transform.Cast<Transform>().LastOrDefault(c => c.gameObject.activeSelf && c is RectTransform r
                && r.anchorMin == new Vector2(0, 0) && r.anchorMax == new Vector2(1, 1) && c.GetComponents<Component>().Any(IsPointerHandler));
            return over == null ? control : Front(over.gameObject);
        }

        static string PathOf(Transform transform)
        {
            return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
        }

        /// <summary>
        /// A finger press at the screen point on the control (null: on no control), as the event system passes it on: pointer
        /// down (the control becomes the selected object), a frame, held that long (real time passes too), pointer up 1 px
        /// away and, on a control, its click; then a frame.
        /// </summary>
        static void Press(GameObject target, Vector3 point, float seconds)
        {
            var data = new PointerEventData { position = point };
            EngineHost.SetMouse(point, true);
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(target != null && target.GetComponent<Selectable>() != null ? target : null);
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            EngineHost.Step(FrameTime);
            var start = DateTime.UtcNow;
            for (float held = FrameTime; held < seconds + FrameTime / 2; held += FrameTime)
            {
                var ahead = start.AddSeconds(held) - DateTime.UtcNow;
                if (ahead > TimeSpan.Zero)
                    Thread.Sleep(ahead);
                EngineHost.Step(FrameTime);
            }
            data.position = point + new Vector3(1, 0, 0);
            EngineHost.SetMouse(data.position, false);
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            EngineHost.Step(FrameTime);
        }

        /// <summary>Sends a pointer event to the enabled handlers on the object; what they throw is logged, as the engine does.</summary>
        static void Send<T>(GameObject target, Action<T> send)
        {
            if (target == null)
                return;
            foreach (var handler in target.GetComponents<Component>().OfType<T>().ToArray())
            {
                try
                {
                    if (!(handler is Behaviour b) || b.isActiveAndEnabled)
                        send(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Presses the frontmost active, interactable InputField of that name and types the text into it, one character at a time.</summary>
        static void Type(string name, string text, TextWriter output)
        {
            var target = Pick(Controls(name).Where(o => o.GetComponent<InputField>() != null), null);
            if (target == null)
            {
                output.WriteLine("type: no active, interactable " + name);
                return;
            }
            Press(target, target.transform.position, 0);
            var field = target.GetComponent<InputField>();
            try
            {
                field.text = string.Empty;
                for (int i = 1; i <= text.Length; i++)
                    field.text = text.Substring(0, i);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            EngineHost.Step(FrameTime);
        }

        /// <summary>Calls Type.Method([arg]) on the frontmost active instance, as a button's persistent call can: a public void method with at most one int, float, string or bool argument.</summary>
        static void Tap(string target, string[] args, TextWriter output)
        {
            int dot = target.LastIndexOf('.');
            Component component = dot < 0 ? null : Pick(Instances(target.Substring(0, dot)), null);
            if (component == null)
            {
                output.WriteLine("tap: no active " + target);
                return;
            }
            MethodInfo method = args.Length > 1 ? null : component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.ReturnType == typeof(void) && m.GetParameters().Length == args.Length
                    && m.GetParameters().All(p => p.ParameterType == typeof(int) || p.ParameterType == typeof(float) || p.ParameterType == typeof(string) || p.ParameterType == typeof(bool)));
            if (method == null)
            {
                output.WriteLine("tap: " + target + " is no public method a button can call with " + args.Length + " argument(s)");
                return;
            }
            object[] values;
            try
            {
                values = method.GetParameters().Select((p, i) => System.Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                output.WriteLine("tap: " + target + " takes " + method.GetParameters()[0].ParameterType.Name + ", not " + args[0]);
                return;
            }
            try
            {
                method.Invoke(component, values);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Drags the frontmost active component's object to the screen point, as a finger does: begin, move there, end.</summary>
        static void Drag(string typeName, Vector3 to, TextWriter output)
        {
            Component component = Pick(Instances(typeName), null);
            if (!(component is IDragHandler))
            {
                output.WriteLine("drag: no active " + typeName);
                return;
            }
            var data = new PointerEventData { position = to };
            try
            {
                (component as IBeginDragHandler)?.OnBeginDrag(data);
                Input.mousePosition = to;
                ((IDragHandler)component).OnDrag(data);
                (component as IEndDragHandler)?.OnEndDrag(data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Hands the push stand-in a notification, as the operator's push service delivers one the player opens: leading key=value words are its data, the rest its text.</summary>
        static void Push(string[] words)
        {
            var data = words.TakeWhile(w => w.Contains('=')).ToDictionary(w => w.Substring(0, w.IndexOf('=')), w => (object)w.Substring(w.IndexOf('=') + 1));
            OneSignal.OpenNotification(string.Join(" ", words.Skip(data.Count)), data.Count > 0 ? data : null);
        }

        /// <summary>Leaves as a player does: the game goes to the background and quits (its pause and quit messages), and what they send is answered.</summary>
        static void Leave()
        {
            if (!EngineHost.QuitRequested)
            {
                EngineHost.Pause(true);
                EngineHost.Quit();
            }
            Settle();
        }

        /// <summary>Runs frames while requests are in flight, so their replies arrive and are handled.</summary>
        static void Settle()
        {
            for (int i = 0; i < 30 && EngineHost.NetworkBusy; i++)
                EngineHost.Step(FrameTime);
        }

        /// <summary>
        /// Prints the texts shown (active Text components) under the frontmost (or n-th) active instance of the component, or all;
        /// and the screen points of the draggables there, of their drop targets (the other images in their area) and of the
        /// tappable world objects (tag InteractionObject), to aim drag and touch.
        /// </summary>
        static void Screen(string typeName, int? n, TextWriter output)
        {
            var roots = EngineHost.AllObjects.Where(o => o.transform.parent == null && o.activeInHierarchy).ToList();
            if (typeName != null)
            {
                Component component = Pick(Instances(typeName), n);
                if (component == null)
                {
                    output.WriteLine("screen: no active " + typeName);
                    return;
                }
                roots = new List<GameObject> { component.gameObject };
            }
            output.WriteLine("== " + (typeName ?? "screen"));
            foreach (var root in roots)
            {
                foreach (var text in root.GetComponentsInChildren<Text>(false))
                {
                    if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
                        output.WriteLine(text.gameObject.name + ": " + text.text);
                }
                foreach (var source in root.GetComponentsInChildren<IDragHandler>(false).OfType<Component>())
                {
                    output.WriteLine(source.name + ": drag from " + Point(source.transform.position));
                    foreach (Transform other in source.transform.parent)
                        if (other != source.transform && other.gameObject.activeSelf && other.GetComponent<Graphic>() != null)
                            output.WriteLine(other.name + ": drop at " + Point(other.position));
                }
            }
            if (typeName == null && Camera.main != null)
            {
                foreach (var collider in UnityEngine.Object.FindObjectsOfType<Collider2D>())
                    if (collider.isActiveAndEnabled && collider.CompareTag("InteractionObject"))
                        output.WriteLine(collider.name + ": touch at " + Point(Camera.main.WorldToScreenPoint(collider.bounds.center)));
            }
        }

        static string Point(Vector3 point)
        {
            return point.x.ToString("0.#", CultureInfo.InvariantCulture) + " " + point.y.ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}
