// Stands in for the engine's part of the start (the Unity player): starts the server stand-in and the game, runs typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PlayerStandIn
{
    /// <summary>
    /// The game as a device runs it, driven by commands: screen, click Type[@object or @field=value][#n].Method [args], press Button/path,
    /// show Type.member, type Type.field text, drag Type [x1 x2] [OntoType], key Escape, wait seconds, quit. One player at a time (the engine is global).
    /// </summary>
    public class GamePlayer
    {
        /// <summary>Game seconds run after a click, key or type, for what it starts to play out.</summary>
        public static float SettleSeconds = 2f;

        /// <summary>The server stand-in this player started, or null when it plays against a running one.</summary>
        public StandInServer Server { get; private set; }
        public bool Quit { get; private set; }

        GamePlayer() { }

        public static GamePlayer Start(string serverAddress = null, string prefsFile = "PlayerPrefs.json")
        {
            EngineLoop.Reset();
            ReloadStatics();
            GamePlayer p = new GamePlayer();
            if (serverAddress == null)
            {
                p.Server = new StandInServer();
                p.Server.Start();
                serverAddress = p.Server.Address;
            }
            BgServer.serverAddress = serverAddress.EndsWith("/") ? serverAddress : serverAddress + "/";
            PlayerPrefs.FilePath = prefsFile;
            GameTables.Register();
            SceneManager.LoadScene(0);
            EngineLoop.Step();
            return p;
        }

        // The game's static fields as they stood before it first ran: each start begins from them, as entering
        // play mode reloads the scripts. Values are put back; collections are refilled with their first contents.
        static List<KeyValuePair<FieldInfo, object>> s_Statics;

        static void ReloadStatics()
        {
            if (s_Statics == null)
            {
                s_Statics = new List<KeyValuePair<FieldInfo, object>>();
                foreach (System.Type t in typeof(BgServer).Assembly.GetTypes())
                {
                    if (t.IsGenericTypeDefinition) continue;
                    try { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle); } catch (Exception) { continue; }
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsLiteral || f.IsInitOnly) continue;
                        object v = f.GetValue(null);
                        if (v is IList && !(v is Array)) v = new ArrayList((IList)v);
                        else if (v is IDictionary) v = new Hashtable((IDictionary)v);
                        else if (v is Array) v = ((Array)v).Clone();
                        s_Statics.Add(new KeyValuePair<FieldInfo, object>(f, v));
                    }
                }
                return;
            }
            foreach (KeyValuePair<FieldInfo, object> kv in s_Statics)
            {
                object now = kv.Key.GetValue(null), first = kv.Value;
                if (first is ArrayList && now is IList) { IList l = (IList)now; l.Clear(); foreach (object o in (ArrayList)first) l.Add(o); }
                else if (first is Hashtable && now is IDictionary) { IDictionary d = (IDictionary)now; d.Clear(); foreach (DictionaryEntry e in (Hashtable)first) d.Add(e.Key, e.Value); }
                else if (first is Array) kv.Key.SetValue(null, ((Array)first).Clone());
                else kv.Key.SetValue(null, first);
            }
        }

        public void Stop()
        {
            if (Server != null) Server.Stop();
            Server = null;
        }

        /// <summary>Runs one command; its output, then the errors game code raised meanwhile (EngineLoop.Errors).</summary>
        public string Execute(string command)
        {
            int errors = EngineLoop.Errors.Count;
            string output;
            try { output = Run((command ?? "").Trim()); }
            catch (Exception e) { output = "error: " + e.Message; }   // a mistyped command, not the game's fault
            StringBuilder sb = new StringBuilder(output);
            for (int i = errors; i < EngineLoop.Errors.Count; i++) sb.Append("\n! ").Append(Describe(EngineLoop.Errors[i]));
            if (EngineLoop.QuitRequested && !Quit) { Quit = true; sb.Append("\n(the game quit)"); }
            return sb.ToString();
        }

        string Run(string command)
        {
            int sp = command.IndexOf(' ');
            string verb = sp < 0 ? command : command.Substring(0, sp), rest = sp < 0 ? "" : command.Substring(sp + 1).Trim();
            switch (verb)
            {
                case "": return "";
                case "screen": return Screen();
                case "click": return Click(rest);
                case "type": return TypeText(rest);
                case "press": return Press(rest);
                case "show": return Show(rest);
                case "drag": return Drag(rest);
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                    EngineLoop.Run(SettleSeconds);
                    return "pressed " + rest + "; scene " + SceneManager.GetActiveScene().name;
                case "wait":
                    EngineLoop.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                    return "waited " + rest + " s; scene " + SceneManager.GetActiveScene().name;
                case "quit":
                    Quit = true;
                    return "bye";
                default: return "unknown command: " + verb + " (screen, click Type.Method [arg], press Button/path, show Type.member, type Type.field text, drag Type [x1 x2] [OntoType], key Escape, wait seconds, quit)";
            }
        }

        // ---- screen: the scene and every active Text, InputField, Button and Toggle, by path ----
        public string Screen()
        {
            StringBuilder sb = new StringBuilder("scene: " + SceneManager.GetActiveScene().name);
            if (PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive)
                sb.Append("\nconversation: ").Append(PixelCrushers.DialogueSystem.DialogueManager.ActiveConversation);
            foreach (GameObject go in EngineLoop.AllGameObjects.ToList())
                if (go.transform.parent == null) Walk(go, go.name, sb);
            return sb.ToString();
        }

        static void Walk(GameObject go, string path, StringBuilder sb)
        {
            if (!go.activeSelf) return;
            Button button = go.GetComponent<Button>();
            InputField input = go.GetComponent<InputField>();
            Text text = go.GetComponent<Text>();
            if (button != null && button.enabled)
            {
                Text label = go.GetComponentsInChildren<Text>().FirstOrDefault(t => t.enabled && t.text != "");
                sb.Append("\nbutton ").Append(path).Append(label != null ? ": " + OneLine(label.text) : "");
            }
            else if (input != null && input.enabled) sb.Append("\ninput ").Append(path).Append(": ").Append(OneLine(input.text));
            else if (go.GetComponent<Toggle>() != null && go.GetComponent<Toggle>().enabled) sb.Append("\ntoggle ").Append(path).Append(go.GetComponent<Toggle>().isOn ? ": on" : ": off");
            else if (text != null && text.enabled && text.text != "" && go.GetComponentInParent<Button>() == null && go.GetComponentInParent<InputField>() == null)
                sb.Append("\ntext ").Append(path).Append(": ").Append(OneLine(text.text));
            foreach (Transform child in go.transform.Cast<Transform>().ToList()) Walk(child.gameObject, path + "/" + child.name, sb);
        }

        static string OneLine(string s) { return s.Replace("\r", "").Replace("\n", " / "); }

        // ---- click Type[@object].Method [arg]: calls that public handler as the scene's button would ----
        string Click(string rest)
        {
            int sp = rest.IndexOf(' ');
            string target = sp < 0 ? rest : rest.Substring(0, sp), arg = sp < 0 ? null : rest.Substring(sp + 1).Trim();
            int dot = target.LastIndexOf('.');
            if (dot <= 0) return "usage: click Type.Method [arg]";
            string spec = target.Substring(0, dot), method = target.Substring(dot + 1);
            System.Type type;
            Component c = Named(spec, out type);
            if (type == null) return "no type " + spec;

            foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            {
                if (m.Name != method || (!m.IsStatic && c == null)) continue;
                ParameterInfo[] ps = m.GetParameters();
                string[] args = arg == null || arg == "" ? new string[0] : ps.Length <= 1 ? new[] { arg.Trim('"') } : Words(arg);
                if (args.Length > ps.Length || ps.Count(p => !p.IsOptional) > args.Length) continue;
                object[] values = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++) values[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType, c) : ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
                object result = null;
                try { result = m.Invoke(m.IsStatic ? null : c, values); }
                catch (TargetInvocationException e) { EngineLoop.Errors.Add(e.InnerException); Debug.LogException(e.InnerException); }
                IEnumerator routine = result as IEnumerator;
                if (routine != null && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine(routine);
                EngineLoop.Run(SettleSeconds);
                return "clicked " + target + (arg != null ? " " + arg : "") + (result != null && routine == null ? " -> " + result : "")
                    + "; scene " + SceneManager.GetActiveScene().name;
            }
            return c == null && typeof(Component).IsAssignableFrom(type) ? "no active " + spec
                : "no public " + spec + "." + method + " taking " + (arg == null ? "no argument" : "\"" + arg + "\"");
        }

        // Arguments split at spaces, a "quoted text" being one.
        static string[] Words(string s)
        {
            return System.Text.RegularExpressions.Regex.Matches(s, "\"([^\"]*)\"|(\\S+)").Cast<System.Text.RegularExpressions.Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
        }

        // A typed argument as the parameter's type; an object parameter is a field of the component, or an object by name.
        static object Convert(string s, System.Type t, Component c)
        {
            if (s == "null") return null;
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (typeof(Object).IsAssignableFrom(t))
            {
                FieldInfo f = c == null ? null : FindField(c.GetType(), s);
                object v = f != null ? f.GetValue(c) : GameObject.Find(s);
                GameObject go = v as GameObject ?? (v is Component ? ((Component)v).gameObject : null);
                if (t.IsInstanceOfType(v)) return v;
                if (go == null) throw new ArgumentException("no object " + s);
                return t == typeof(GameObject) ? go : (object)go.GetComponent(t);
            }
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        // ---- press path: a pointer click on the active Button (or Toggle) whose path (as screen shows it) ends so ----
        string Press(string path)
        {
            foreach (Selectable b in Object.FindObjectsOfType<Selectable>().Where(x => x is Button || x is Toggle))   // a toggle is pressed on/off
            {
                string full = b.name;
                for (Transform t = b.transform.parent; t != null; t = t.parent) full = t.name + "/" + full;
                if (full != path && !full.EndsWith("/" + path)) continue;
                if (!b.enabled || !b.IsInteractable()) return "button " + full + " is not interactable";
                try { ((IPointerClickHandler)b).OnPointerClick(null); }
                catch (Exception e) { EngineLoop.Errors.Add(e); Debug.LogException(e); }
                EngineLoop.Run(SettleSeconds);
                return "pressed " + full + "; scene " + SceneManager.GetActiveScene().name;
            }
            // Else an on-screen (OnGUI) button of that label, if some live script draws one.
            if (Object.FindObjectsOfType<MonoBehaviour>().Any(m => m.GetType().GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null))
            {
                GUI.PressedButton = path;
                EngineLoop.Run(SettleSeconds);
                return "pressed on-screen " + path + "; scene " + SceneManager.GetActiveScene().name;
            }
            return "no active button " + path;
        }

        // ---- show Type.member: the value of a field or property of the active component (or a static one) ----
        string Show(string target)
        {
            int dot = target.LastIndexOf('.');
            System.Type type = dot > 0 ? FindType(target.Substring(0, dot)) : null;
            if (type == null) return "usage: show Type.member";
            string name = target.Substring(dot + 1);
            Component c = FindComponent(type);
            FieldInfo f = FindField(type, name);
            PropertyInfo p = f == null ? type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static) : null;
            bool isStatic = f != null ? f.IsStatic : p != null && p.GetGetMethod(true).IsStatic;
            if (f == null && p == null) return "no member " + target;
            if (!isStatic && c == null) return "no active " + type.Name;
            object v = f != null ? f.GetValue(isStatic ? null : c) : p.GetValue(isStatic ? null : c, null);
            IEnumerable list = v as IEnumerable;
            return target + " = " + (v is string || list == null ? (v ?? "null").ToString() : "[" + string.Join(", ", list.Cast<object>()) + "]");
        }

        // ---- drag From [x1 x2] [Onto]: the event system's part of a drag: pointer down and begin-drag on From's object at x1,
        // drag to x2, pointer up, a drop on Onto's object (or the nearest parent that takes one), end-drag ----
        string Drag(string rest)
        {
            string[] w = Words(rest);
            float x;
            bool moved = w.Length >= 3 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
            string x1 = moved ? w[1] : "0", x2 = moved ? w[2] : "0", ontoSpec = w.Length == (moved ? 4 : 2) ? w[w.Length - 1] : null;
            System.Type type;
            Component c = w.Length > 0 && w.Length <= (moved ? 4 : 2) ? Named(w[0], out type) : null, onto = ontoSpec == null ? null : Named(ontoSpec, out type);
            if (c == null) return "usage: drag Type [x1 x2] [OntoType] (active components, named as click names them)";
            if (ontoSpec != null && onto == null) return "no active " + ontoSpec;
            GameObject go = c.gameObject;
            Func<string, PointerEventData> at = p => new PointerEventData(EventSystem.current) { position = new Vector2(float.Parse(p, CultureInfo.InvariantCulture), 0), pointerDrag = go };
            try
            {
                Send<IPointerDownHandler>(go, h => h.OnPointerDown(at(x1)));
                Send<IBeginDragHandler>(go, h => h.OnBeginDrag(at(x1)));
                Send<IDragHandler>(go, h => h.OnDrag(at(x2)));
                Send<IPointerUpHandler>(go, h => h.OnPointerUp(at(x2)));
                for (Transform t = onto == null ? null : onto.transform; t != null && !Send<IDropHandler>(t.gameObject, h => h.OnDrop(at(x2))); t = t.parent) { }
                Send<IEndDragHandler>(go, h => h.OnEndDrag(at(x2)));
            }
            catch (Exception e) { EngineLoop.Errors.Add(e); Debug.LogException(e); }
            EngineLoop.Step();
            return "dragged " + w[0] + (moved ? " from " + x1 + " to " + x2 : "") + (onto != null ? " onto " + ontoSpec : "");
        }

        // An event to every enabled handler on the object, as the event system sends it; false if none takes it.
        static bool Send<T>(GameObject go, Action<T> call) where T : class
        {
            List<T> handlers = go.GetComponents<T>().Where(h => !(h is Behaviour) || ((Behaviour)(object)h).isActiveAndEnabled).ToList();
            foreach (T h in handlers) call(h);
            return handlers.Count > 0;
        }

        // ---- type Type.field text: sets the text of that InputField (a Slider's value, a Toggle's on/off) of the active component ----
        string TypeText(string rest)
        {
            int sp = rest.IndexOf(' ');
            string target = sp < 0 ? rest : rest.Substring(0, sp), text = sp < 0 ? "" : rest.Substring(sp + 1);
            int dot = target.LastIndexOf('.');
            if (dot <= 0) return "usage: type Type.field text";
            System.Type type;
            Component c = Named(target.Substring(0, dot), out type);
            if (c == null) return "no active " + target.Substring(0, dot);
            FieldInfo f = FindField(type, target.Substring(dot + 1));
            object field = f == null ? null : f.GetValue(c);
            InputField input = field as InputField;
            if (field is Slider || field is Toggle)   // a slider's value, a toggle's true/false
            {
                if (field is Slider) ((Slider)field).value = float.Parse(text, CultureInfo.InvariantCulture);
                else ((Toggle)field).isOn = bool.Parse(text);
                EngineLoop.Run(SettleSeconds);
                return "set " + target + ": " + text;
            }
            if (input == null) return "no InputField, Slider or Toggle " + target;
            input.text = text;
            EngineLoop.Step();
            return "typed " + target + ": " + input.text;
        }

        // ---- lookups ----
        static System.Type FindType(string name)
        {
            List<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            assemblies.Remove(typeof(PreloadController).Assembly);
            assemblies.Insert(0, typeof(PreloadController).Assembly);   // the game's own classes first
            foreach (Assembly a in assemblies)
            {
                System.Type t = a.GetType(name);
                if (t != null) return t;
            }
            foreach (Assembly a in assemblies)
            {
                System.Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                System.Type found = types.FirstOrDefault(t => t.Name == name);
                if (found != null) return found;
            }
            return null;
        }

        // "Type[@object or @field=value][#n]": the type, and its active component so named; with #n the n-th enabled one (from 0,
        // in scene order), as where several objects share a name (the formation's nine cells: FleetManageShipDrop#4 is the middle one).
        static Component Named(string spec, out System.Type type)
        {
            int hash = spec.IndexOf('#'), index = hash > 0 ? int.Parse(spec.Substring(hash + 1)) : -1;
            if (hash > 0) spec = spec.Substring(0, hash);
            int at = spec.IndexOf('@');
            type = FindType(at > 0 ? spec.Substring(0, at) : spec);
            return type == null ? null : FindComponent(type, at > 0 ? spec.Substring(at + 1) : null, index);
        }

        /// <summary>The active component of that type (an enabled one first; index >= 0: the index-th enabled one), in the scene
        /// or kept across scenes.</summary>
        public static Component FindComponent(System.Type type, string objectName = null, int index = -1)
        {
            if (!typeof(Component).IsAssignableFrom(type)) return null;
            Component found = null;
            foreach (Object o in Object.FindObjectsOfType(type))
            {
                Component c = (Component)o;
                if (objectName != null && c.gameObject.name != objectName && !HasFieldValue(c, objectName)) continue;
                if (index >= 0) { if ((!(c is Behaviour) || ((Behaviour)c).enabled) && index-- == 0) return c; continue; }
                if (!(c is Behaviour) || ((Behaviour)c).enabled) return c;
                if (found == null) found = c;
            }
            return found;
        }

        // "field=value": the component's field (e.g. an icon's inventoryId) has that value, as the object's name would tell.
        static bool HasFieldValue(Component c, string selector)
        {
            int eq = selector.IndexOf('=');
            FieldInfo f = eq > 0 ? FindField(c.GetType(), selector.Substring(0, eq)) : null;
            return f != null && System.Convert.ToString(f.GetValue(c), CultureInfo.InvariantCulture) == selector.Substring(eq + 1);
        }

        static FieldInfo FindField(System.Type type, string name)
        {
            for (System.Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        static string Describe(Exception e)
        {
            string at = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l != "") ?? "";
            return e.GetType().Name + ": " + e.Message + (at != "" ? " (" + at + ")" : "");
        }
    }
}
