// The Player: does the host's part for the game's scripts. It boots the engine stand-in on the
// first scene and reads one command per line from standard input (see README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        Console.InputEncoding = new UTF8Encoding(false);
        string server = "http://127.0.0.1:5080", data = "player-data", scene = "IntroScene";
        // Options are read in pairs, so an unknown flag also skips its value and a trailing flag
        // with no value is ignored; "--scene Menu --data d" gives scene Menu and data d and keeps
        // the default server.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--server") server = args[i + 1];
            else if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--scene") scene = args[i + 1];
        }
        Boot(server, data, scene);
        string line;
        // The quitting check comes before ReadLine, so once it is set no further line is read; a
        // null line means standard input has ended.
        while (!Application.quitting && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Run(line);
        }
        return 0;
    }

    /// <summary>Points the game at the server, as DefineClass builds its URLs, and starts the scene.</summary>
    public static void Boot(string server, string dataPath, string scene)
    {
        DefineClass.SERVER_URL = server.TrimEnd('/');
        DefineClass.PROJECT_URL = DefineClass.SERVER_URL + "/" + DefineClass.PROJECT_NAME;
        Devices.Phone.Reset();
        Engine.Boot(dataPath, scene);
        // The game reaches every scene but the first through SceneManager, which names it.
        SceneManager.Instance.currentSceneName = scene;
        // The first frame runs only after the name is set, so that frame already finds it in
        // SceneManager.
        Engine.Frame();
    }

    /// <summary>Runs one command; every command but wait is followed by one frame.</summary>
    public static void Run(string line)
    {
        List<string> a = Split(line);
        if (a.Count == 0)
        {
            return;
        }
        // rest is "" when only the command word is given; commands that index a[2] or a[3] throw
        // when those words are missing, and the catch below prints the error.
        string rest = a.Count > 1 ? a[1] : "";
        try
        {
            switch (a[0])
            {
                // wait returns at once, so Engine.Run is the only time that passes and no extra
                // frame follows.
                case "wait": Engine.Run(Number(rest)); return;
                case "scene": SceneManager.Instance.LoadLevel(rest); break;
                // Every word after the target is an argument: "call Panel:Open 2 x" gives target
                // "Panel:Open" and arguments "2" and "x".
                case "call": Call(rest, a.Skip(2).ToList()); break;
                case "click": Click(Find(rest)); break;
                case "input": Input(Find(rest).GetComponent<UIInput>(), a[2]); break;
                case "set": Set(Find(rest), a[2], a[3]); break;
                case "add": Add(Find(rest), a); break;
                case "press": Send(Find(rest), "OnPress", true); break;
                case "release": Send(Find(rest), "OnPress", false); break;
                // Enum.Parse without ignoreCase needs the exact KeyCode member name; any other
                // spelling throws and is printed.
                case "key": UnityEngine.Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest)); break;
                // "right" gives direction 1 and any other word, or none, gives -1; Swipe runs its
                // own two frames.
                case "swipe": Swipe(rest == "right" ? 1 : -1); return;
                case "show": Show(a.Count > 1 ? Find(rest).transform : null); return;
                case "bt": Bluetooth(a); break;
                case "pick": Devices.Phone.Pick(rest); break;
                // Number parses to float, so the coordinates keep only float precision before Gps
                // stores them as doubles.
                case "gps": Devices.Phone.Gps(Number(a[1]), Number(a[2])); break;
                case "push": Firebase.Messaging.FirebaseMessaging.Push(rest); break;
                // Only "off" makes the network unreachable; any other word restores local-network
                // reachability.
                case "net": Application.internetReachability = rest == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; break;
                case "pause": Engine.Pause(true); break;
                case "resume": Engine.Pause(false); break;
                case "quit": Application.Quit(); return;
                default: Console.WriteLine("unknown command: " + a[0]); return;
            }
        }
        catch (Exception e)
        {
            // Reflection wraps an exception thrown inside an invoked method in
            // TargetInvocationException; printing the inner one shows the script's own error. The
            // frame below still runs after an error.
            Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e));
        }
        Engine.Frame();
    }

    /// <summary>
    /// Splits on spaces outside double quotes, which toggle quoting and are dropped: `input
    /// Form/Name "a b"` gives input, Form/Name and "a b". A quote always starts a word, so ""
    /// yields an empty argument, while runs of spaces give no empty words because word is null
    /// between them.
    /// </summary>
    static List<string> Split(string line)
    {
        List<string> words = new List<string>();
        StringBuilder word = null;
        bool quoted = false;
        foreach (char c in line.Trim())
        {
            if (c == '"')
            {
                quoted = !quoted;
                word = word ?? new StringBuilder();
            }
            else if (c == ' ' && !quoted)
            {
                if (word != null) words.Add(word.ToString());
                word = null;
            }
            else
            {
                word = (word ?? new StringBuilder()).Append(c);
            }
        }
        if (word != null) words.Add(word.ToString());
        return words;
    }

    /// <summary>
    /// The invariant culture makes "1.5" parse whatever the system locale; a non-number throws
    /// FormatException, which Run prints.
    /// </summary>
    static float Number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>Finds an object by path; a part "#N" is the Nth child (from 0), for rows sharing a name.</summary>
    static GameObject Find(string path)
    {
        // Splitting on "/#" separates named steps from index steps: "List/#2/Label" gives "List"
        // and "2/Label", so List is found by name, then its child at index 2, then that child's
        // descendant "Label" through Transform.Find.
        string[] parts = path.Split(new[] { "/#" }, StringSplitOptions.None);
        GameObject go = GameObject.Find(parts[0]);
        foreach (string part in parts.Skip(1))
        {
            int slash = part.IndexOf('/');
            Transform child = go.transform.GetChild(int.Parse(slash < 0 ? part : part.Substring(0, slash)));
            go = slash < 0 ? child.gameObject : child.Find(part.Substring(slash + 1)).gameObject;
        }
        if (go == null)
        {
            throw new ArgumentException("no object " + path);
        }
        return go;
    }

    /// <summary>Calls a method of the current scene, or of the first component at PATH having it, as a wired button would.</summary>
    static void Call(string target, List<string> args)
    {
        int colon = target.LastIndexOf(':');
        IEnumerable<Component> candidates = colon < 0
            ? new Component[] { SceneManager.Instance.currentScene }
            : Find(target.Substring(0, colon)).GetComponents<Component>();
        string name = target.Substring(colon + 1);
        foreach (Component c in candidates)
        {
            // Methods match by name and parameter count only, public or not; the first candidate
            // with a match wins, and among same-count overloads the first that GetMethods returns.
            MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Count);
            if (m == null)
            {
                continue;
            }
            // Each text argument is converted to its parameter's type in order, so a wrong count
            // never reaches here.
            object[] values = m.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
            // A method returning IEnumerator is a coroutine; it is started on the component, and a
            // component that is not a MonoBehaviour makes the cast throw.
            IEnumerator routine = m.Invoke(c, values) as IEnumerator;
            if (routine != null)
            {
                ((MonoBehaviour)c).StartCoroutine(routine);
            }
            return;
        }
        // A missing method is only printed, so Run still runs its frame.
        Console.WriteLine("no method " + name + " with " + args.Count + " arguments");
    }

    /// <summary>
    /// Checks run in order: GameObject and EventDelegate first, then JSON for text starting with {
    /// or [ unless the target is string or object, then components, Vector3, handler lists, arrays
    /// and lists, enums, object and ChangeType.
    /// </summary>
    static object Convert(string value, Type type)
    {
        if (type == typeof(GameObject)) return Find(value);
        if (type == typeof(EventDelegate)) return Handler(value);
        if (type != typeof(string) && type != typeof(object) && (value.StartsWith("{") || value.StartsWith("[")))
        {
            // PathConverter reads object references inside the JSON as paths, so
            // {"target":"Hud/Score"} fills a GameObject or component field.
            return JsonConvert.DeserializeObject(value, type, new PathConverter());
        }
        // The component of the exact type is taken from the object at the path.
        if (typeof(Component).IsAssignableFrom(type)) return Find(value).GetComponent(type);
        if (type == typeof(Vector3))
        {
            // "1,2" gives (1,2,0) and "1,2,3" gives (1,2,3); parts past the third are ignored.
            float[] v = value.Split(',').Select(Number).ToArray();
            return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0);
        }
        if (type == typeof(List<EventDelegate>)) return new List<EventDelegate> { Handler(value) };
        if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
        {
            Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
            // Items are comma-separated and trimmed, with empty ones dropped: "a,,b" gives two
            // items and "" an empty collection. Arrays are built as a List first and copied.
            foreach (string part in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                list.Add(Convert(part.Trim(), item));
            }
            if (!type.IsArray) return list;
            Array array = Array.CreateInstance(item, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
        // Enum names must match case exactly.
        if (type.IsEnum) return Enum.Parse(type, value);
        if (type == typeof(object)) return value;
        // ChangeType with the invariant culture turns "2.5" into 2.5f and "true" into a bool.
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>Presses, releases and clicks an object, active or not.</summary>
    static void Click(GameObject go)
    {
        // A frame separates press from release, so press handlers run a frame before release and
        // click.
        Send(go, "OnPress", true);
        Engine.Frame();
        Send(go, "OnPress", false);
        Send(go, "OnClick", null);
    }

    static void Send(GameObject go, string message, object arg)
    {
        // Inactive components are included, then only those on go itself are kept; ToList fixes
        // the set before any handler runs.
        foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true).Where(m => m.gameObject == go).ToList())
        {
            Engine.Call(mb, message, arg);
        }
    }

    static void Input(UIInput input, string text)
    {
        // UIInput.current points at this field only while onSubmit runs, so handlers that read it
        // find the field, and it is cleared afterwards.
        input.value = text;
        UIInput.current = input;
        EventDelegate.Execute(input.onSubmit);
        UIInput.current = null;
    }

    /// <summary>A handler wired in the inspector: "[PATH:]METHOD", found as call finds it.</summary>
    static EventDelegate Handler(string value)
    {
        // Targets are found as in Call, but by method name alone and only among MonoBehaviours;
        // when none has the method, the delegate gets a null target.
        int colon = value.LastIndexOf(':');
        string name = value.Substring(colon + 1);
        IEnumerable<Component> candidates = colon < 0
            ? new Component[] { SceneManager.Instance.currentScene }
            : Find(value.Substring(0, colon)).GetComponents<Component>();
        MonoBehaviour target = candidates.OfType<MonoBehaviour>()
            .FirstOrDefault(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.Name == name));
        return new EventDelegate(target, name);
    }

    /// <summary>Reads an object reference inside a JSON value as a path.</summary>
    class PathConverter : JsonConverter
    {
        public override bool CanConvert(Type type)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(type);
        }

        public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
        {
            // A JSON null gives null; otherwise the token must be a JSON string, which the cast
            // requires, and Convert resolves it as a path.
            return reader.Value == null ? null : Convert((string)reader.Value, type);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Attaches a component as the scene would hold it, with the FIELD VALUE pairs that follow set before its Start.</summary>
    static void Add(GameObject go, List<string> a)
    {
        // Words from a[3] on are FIELD VALUE pairs: "add Hud Score max 5 title Top" sets max to 5
        // and title to Top, and an unpaired last word is ignored.
        Component c = Engine.AddPlaceholder(go, Engine.FindType(a[2]));
        for (int i = 3; i + 1 < a.Count; i += 2)
        {
            SetField(c, a[i], a[i + 1]);
        }
    }

    /// <summary>Sets a field or property of a component, as the inspector would.</summary>
    static void Set(GameObject go, string componentField, string value)
    {
        // Only the first two dot-separated parts are used: "set Hud UILabel.text Hi" sets text on
        // the UILabel of Hud.
        string[] parts = componentField.Split('.');
        SetField(go.GetComponent(Engine.FindType(parts[0])), parts[1], value);
    }

    static void SetField(Component c, string name, string value)
    {
        // A field of any visibility is tried first, then a public property; when neither exists p
        // is null and the resulting exception is printed by Run.
        FieldInfo f = c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (f != null)
        {
            f.SetValue(c, Convert(value, f.FieldType));
            return;
        }
        PropertyInfo p = c.GetType().GetProperty(name);
        p.SetValue(c, Convert(value, p.PropertyType), null);
    }

    static void Swipe(int direction)
    {
        // Direction 1 runs from a quarter to three quarters of the width at mid-height, 270 to 810
        // on a 1080-wide screen; -1 runs from 810 to 270.
        UnityEngine.Input.AddTouch(new Vector2(Screen.width * (0.5f - direction * 0.25f), Screen.height / 2), TouchPhase.Began);
        UnityEngine.Input.AddTouch(new Vector2(Screen.width * (0.5f + direction * 0.25f), Screen.height / 2), TouchPhase.Ended);
        Engine.Frame();
        Engine.Frame();
    }

    static void Bluetooth(List<string> a)
    {
        switch (a[1])
        {
            // RSSI is optional and defaults to -60; an unknown subcommand does nothing, and a
            // frame still follows.
            case "near": Devices.Phone.BrushNear(a[2], a[3], a.Count > 4 ? int.Parse(a[4]) : -60); break;
            case "rx": Devices.Phone.BrushRx(a[2]); break;
            case "off": Devices.Phone.BrushOff(); break;
        }
    }

    /// <summary>Prints the object tree with what each part shows.</summary>
    static void Show(Transform root)
    {
        IEnumerable<Transform> roots = root != null ? new[] { root } : Engine.Roots().Select(g => g.transform);
        foreach (Transform t in roots)
        {
            Show(t, 0);
        }
    }

    static void Show(Transform t, int depth)
    {
        // Each level of depth indents by two spaces.
        StringBuilder sb = new StringBuilder(new string(' ', depth * 2) + t.name);
        if (!t.gameObject.activeSelf) sb.Append(" (inactive)");
        // Only this object's own components are described, inactive included, in the order
        // returned.
        foreach (Component c in t.gameObject.GetComponentsInChildren<Component>(true).Where(x => x.gameObject == t.gameObject))
        {
            sb.Append(Describe(c));
        }
        // Scale is printed only when it differs from 1,1,1, with up to three decimals.
        if (t.localScale != Vector3.one) sb.Append(string.Format(CultureInfo.InvariantCulture, " scale {0:0.###},{1:0.###},{2:0.###}", t.localScale.x, t.localScale.y, t.localScale.z));
        Console.WriteLine(sb);
        foreach (Transform child in t)
        {
            Show(child, depth + 1);
        }
    }

    static string Describe(Component c)
    {
        // The first matching case wins; a UIPanel at depth 0 falls through to the plain <TypeName>
        // form.
        if (c is UILabel) return " [label \"" + ((UILabel)c).text + "\"]";
        if (c is UISprite) return " [sprite " + ((UISprite)c).spriteName + "]";
        if (c is UIInput) return " [input \"" + ((UIInput)c).value + "\"]";
        if (c is UITexture)
        {
            Texture tex = ((UITexture)c).mainTexture;
            // A texture with no name shows only its size, as "[texture 256x128]"; no texture shows
            // "none".
            return " [texture " + (tex == null ? "none" : (tex.name == "" ? "" : tex.name + " ") + tex.width + "x" + tex.height) + "]";
        }
        Spine.Unity.SkeletonAnimation sa = c as Spine.Unity.SkeletonAnimation;
        // Lists the names of the state's current animations, comma-joined.
        if (sa != null) return " [spine " + (sa.skeletonDataAsset == null ? "" : sa.skeletonDataAsset.name + " ") + string.Join(",", sa.state.Current.Select(e => e.Animation)) + "]";
        Camera cam = c as Camera;
        if (cam != null) return " [camera " + cam.rect + " size " + cam.orthographicSize.ToString(CultureInfo.InvariantCulture) + (cam.enabled ? "" : " off") + "]";
        if (c is Transform) return "";
        if (c is UIPanel && ((UIPanel)c).depth != 0) return " <UIPanel depth " + ((UIPanel)c).depth + ">";
        if (c is TweenPosition)
        {
            Vector3 p = c.transform.localPosition;
            // Prints the transform's current local position to one decimal, not the tween's
            // settings.
            return string.Format(CultureInfo.InvariantCulture, " <TweenPosition at {0:0.#},{1:0.#},{2:0.#}>", p.x, p.y, p.z);
        }
        return " <" + c.GetType().Name + ">";
    }
}
