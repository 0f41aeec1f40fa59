// Stand-in only (no Unity counterpart): the engine's frame loop, scene table, serialized-field filling and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float FrameTime = 0.05f;
        public static bool QuitRequested;
        public static List<Exception> Errors = new List<Exception>();

        internal class Invocation { public MonoBehaviour owner; public string method; public float time, rate; }
        class SceneEntry { public string name; public Type[] types; }

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<MonoBehaviour> s_PendingAwake = new List<MonoBehaviour>();
        static readonly List<SceneEntry> s_Scenes = new List<SceneEntry>();
        static readonly Dictionary<string, int> s_ArrayCounts = new Dictionary<string, int>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static bool s_InFrame, s_InEndOfFrame, s_BuildingTemplate;
        static int s_Defer;
        static int s_PendingScene = -1;
        internal static int s_ActiveScene = -1;

        public static IEnumerable<GameObject> AllGameObjects
        {
            get { return s_Objects.FindAll(g => !g.m_Template && !g.m_Destroyed); }
        }

        // ---- frames ----
        public static void Step()
        {
            if (s_PendingScene >= 0) LoadPendingScene();
            // Every frame moves time on by the same FrameTime, whereas in Unity the length of a
            // frame follows real time.
            Time.Advance(FrameTime);
            Input.BeginFrame();
            s_InFrame = true;
            try
            {
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                    if (b.m_OnEnableCalled && !b.m_Started && !b.m_Destroyed) { b.m_Started = true; CallMessage(b, "Start", null); }
                // FixedUpdate runs exactly once per Step in this stub, unlike Unity, where it runs
                // on its own fixed timestep and so may run zero or several times in one frame.
                RunUpdate("FixedUpdate");
                RunUpdate("Update");
                RunInvokes();
                RunCoroutines(false);
                RunUpdate("LateUpdate");
                RunUpdate("OnGUI");   // once a frame (no layout/repaint events); GUI.Button is true for the pressed label
                GUI.PressedButton = null;
                s_InEndOfFrame = true;
                RunCoroutines(true);
                foreach (KeyValuePair<Object, float> d in s_PendingDestroy.ToArray())
                    if (Time.Reached(d.Value)) { s_PendingDestroy.Remove(d); DestroyNow(d.Key); }
            }
            finally { s_InFrame = false; s_InEndOfFrame = false; }
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (float t = 0f; !condition(); t += FrameTime)
            {
                if (t >= maxSeconds - 1e-4f || QuitRequested) return false;
                Step();
            }
            return true;
        }

        static void RunUpdate(string message)
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (b.m_OnEnableCalled && b.m_Started && !b.m_Destroyed) CallMessage(b, message, null);
        }

        static void RunInvokes()
        {
            foreach (Invocation i in s_Invokes.ToArray())
            {
                if (!Time.Reached(i.time) || !s_Invokes.Contains(i)) continue;
                if (i.owner.m_Destroyed) { s_Invokes.Remove(i); continue; }
                if (i.rate < 0f) s_Invokes.Remove(i); else i.time += Math.Max(i.rate, 1e-4f);
                MethodInfo m = FindMethod(i.owner.GetType(), i.method);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called."); continue; }
                Invoke(i.owner, m, null);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate)
        {
            s_Invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + delay, rate = rate });
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                MonoBehaviour o = co.m_Owner;
                if (o.m_Destroyed || o.m_GameObject == null || !o.m_GameObject.activeInHierarchy) { co.Stop(); continue; }
                if (co.CanResume(endOfFrame)) co.Advance();
            }
        }

        // ---- calling the game's messages by reflection ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> cache;
            if (!s_Methods.TryGetValue(type, out cache)) s_Methods[type] = cache = new Dictionary<string, MethodInfo>();
            MethodInfo found;
            if (cache.TryGetValue(name, out found)) return found;
            for (int args = 0; args <= 1 && found == null; args++)   // the parameterless form first
                for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethodDefinition) { found = m; break; }
            cache[name] = found;
            return found;
        }

        internal static void CallMessage(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m != null) Invoke(b, m, arg);
        }

        static void Invoke(MonoBehaviour b, MethodInfo m, object arg)
        {
            object r;
            try { r = m.Invoke(b, m.GetParameters().Length == 1 ? new object[] { arg } : null); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); return; }
            catch (ArgumentException e) { Report(e); return; }
            IEnumerator routine = r as IEnumerator;   // e.g. IEnumerator Start()
            if (routine != null && !b.m_Destroyed) b.StartCoroutine(routine);
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Errors.Add(e);
            Debug.LogException(e);
        }

        // ---- activation: Awake, OnEnable, OnDisable ----
        internal static void Refresh(MonoBehaviour b)
        {
            GameObject go = b.m_GameObject;
            if (b.m_Destroyed || go == null || go.m_Template) return;
            if (s_Defer > 0) { if (!s_PendingAwake.Contains(b)) s_PendingAwake.Add(b); return; }
            bool active = go.activeInHierarchy;
            if (active && !b.m_Awoken)
            {
                b.m_Awoken = true;
                s_Behaviours.Add(b);
                CallMessage(b, "Awake", null);
                if (b.m_Destroyed) return;
                active = go.activeInHierarchy;
            }
            bool on = active && b.m_Enabled && b.m_Awoken;
            if (on && !b.m_OnEnableCalled) { b.m_OnEnableCalled = true; CallMessage(b, "OnEnable", null); }
            else if (!on && b.m_OnEnableCalled) { b.m_OnEnableCalled = false; CallMessage(b, "OnDisable", null); }
            if (!active) b.StopAllCoroutines();
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) { MonoBehaviour b = c as MonoBehaviour; if (b != null) Refresh(b); }
            foreach (Transform child in go.transform.m_Children.ToArray()) RefreshTree(child.gameObject);
        }

        static void FlushPending()
        {
            if (s_Defer > 0) return;
            while (s_PendingAwake.Count > 0)
            {
                MonoBehaviour b = s_PendingAwake[0];
                s_PendingAwake.RemoveAt(0);
                Refresh(b);
            }
        }

        // ---- destroying ----
        internal static void ScheduleDestroy(Object o, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            GameObject go = o as GameObject;
            if (go != null)
            {
                Transform p = go.transform.parent;
                if (p != null) p.m_Children.Remove(go.transform);
                DestroyTree(go);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component)
            {
                Component c = (Component)o;
                DestroyComponent(c);
                if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
            }
            else o.m_Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
            foreach (Transform child in go.transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && !b.m_Destroyed)
            {
                if (b.m_OnEnableCalled) { b.m_OnEnableCalled = false; CallMessage(b, "OnDisable", null); }
                b.StopAllCoroutines();
                if (b.m_Awoken) CallMessage(b, "OnDestroy", null);
                s_Behaviours.Remove(b);
                s_Invokes.RemoveAll(i => i.owner == b);
            }
            c.m_Destroyed = true;
        }

        // ---- scenes ----
        public static void RegisterScene(string name, params Type[] components)
        {
            s_Scenes.Add(new SceneEntry { name = name, types = components });
        }

        internal static int SceneCount { get { return s_Scenes.Count; } }
        internal static string SceneName(int index) { return index >= 0 && index < s_Scenes.Count ? s_Scenes[index].name : ""; }
        internal static int SceneIndex(string name) { return s_Scenes.FindIndex(s => s.name == name); }

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= s_Scenes.Count)
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
            else s_PendingScene = index;
        }

        /// <summary>
        /// No scene file is read: the scene is rebuilt as one new root GameObject per registered
        /// component type, named after that type, whereas Unity loads the scene asset with the
        /// objects saved in it.
        /// </summary>
        static void LoadPendingScene()
        {
            int index = s_PendingScene;
            s_PendingScene = -1;
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Template && !go.m_Destroyed && !go.m_DontDestroy && go.transform.parent == null) DestroyNow(go);
            s_ActiveScene = index;
            s_Defer++;
            try
            {
                List<Component> roots = new List<Component>();
                foreach (Type t in s_Scenes[index].types)
                    try { roots.Add(new GameObject(t.Name).AddComponent(t)); }
                    catch (Exception e) { Report(e); }
                foreach (Component c in roots)
                    try { FillFields(c, c.gameObject, 0); }
                    catch (Exception e) { Report(e); }
            }
            finally { s_Defer--; }
            FlushPending();
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (b.m_OnEnableCalled) CallMessage(b, "OnLevelWasLoaded", index);
        }

        // ---- serialized fields ----
        public static void SetArrayCount(Type owner, string field, int count) { s_ArrayCounts[owner.FullName + "." + field] = count; }

        public static void FillSerializedFields(Component c)
        {
            s_Defer++;
            try { FillFields(c, c.gameObject, 0); }
            finally { s_Defer--; }
            FlushPending();
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool IsSerialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }

        // Fills the null serialized fields of a game component (or of a [Serializable] object it holds), as a scene would.
        static void FillFields(object target, GameObject owner, int depth)
        {
            for (Type t = target.GetType(); t != null && !IsEngineType(t) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    if (f.FieldType == target.GetType() && target is Component) continue;   // a link to another of its kind is set at run time
                    int count;
                    if (!s_ArrayCounts.TryGetValue(target.GetType().FullName + "." + f.Name, out count)
                        && !s_ArrayCounts.TryGetValue(t.FullName + "." + f.Name, out count)) count = 0;
                    object v = MakeValue(f.FieldType, f.Name, owner, depth, count);
                    if (v != null) f.SetValue(target, v);
                }
        }

        static object MakeValue(Type ft, string name, GameObject owner, int depth, int count)
        {
            if (ft == typeof(string)) return "";
            // A GameObject field that is still null gets a new child object named after the field,
            // whereas in Unity an unassigned object reference stays null.
            if (ft == typeof(GameObject)) return NewChild(owner, name).gameObject;
            if (ft.IsArray)
            {
                if (ft.GetArrayRank() != 1) return null;
                Type et = ft.GetElementType();
                Array arr = Array.CreateInstance(et, count);
                for (int i = 0; i < count; i++) { object e = MakeValue(et, name + i, owner, depth, 0); if (e != null) arr.SetValue(e, i); }
                return arr;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(ft);
                Type et = ft.GetGenericArguments()[0];
                for (int i = 0; i < count; i++) list.Add(MakeValue(et, name + i, owner, depth, 0) ?? (et.IsValueType ? Activator.CreateInstance(et) : null));
                return list;
            }
            // A null component field gets a root object's component of that type, or else a new
            // child with one added, and other Object fields get a new blank asset; Unity would
            // leave all of these null.
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (!IsEngineType(ft))
                    foreach (GameObject go in s_Objects)   // a component that a root object carries is that one
                        if (!go.m_Template && !go.m_Destroyed && go.transform.parent == null)
                        {
                            Component shared = go.GetComponent(ft);
                            if (shared != null) return shared;
                        }
                if (ft.IsAbstract || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) return null;
                Transform child = NewChild(owner, name);
                Component c = child.gameObject.AddComponent(ft);
                if (!IsEngineType(ft) && depth < 3) FillFields(c, child.gameObject, depth + 1);
                return c;
            }
            if (typeof(Object).IsAssignableFrom(ft))
            {
                if (ft.IsAbstract || ft == typeof(Object)) return null;
                if (typeof(ScriptableObject).IsAssignableFrom(ft)) return ScriptableObject.CreateInstance(ft);
                Object asset = (Object)Activator.CreateInstance(ft, true);   // blank asset (Sprite, Material, ...)
                asset.name = name;
                return asset;
            }
            // Nested [Serializable] objects are filled only three levels deep in this stub, while
            // Unity's serializer goes ten levels deep.
            if (!IsEngineType(ft) && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null && depth < 3)
            {
                object o = Activator.CreateInstance(ft);
                FillFields(o, owner, depth + 1);
                return o;
            }
            return null;
        }

        static Transform NewChild(GameObject owner, string name)
        {
            GameObject go = new GameObject(name);
            go.m_Template = owner.m_Template;
            go.transform.SetParent(owner.transform, false);
            return go.transform;
        }

        // Builds a Resources prefab: never awakened, not in the scene.
        internal static GameObject MakeTemplate(string name, Type[] components)
        {
            bool was = s_BuildingTemplate;
            s_BuildingTemplate = true;
            try
            {
                GameObject go = new GameObject(name, components);
                foreach (Component c in go.m_Components) if (!(c is Transform)) FillFields(c, go, 0);
                return go;
            }
            finally { s_BuildingTemplate = was; }
        }

        // ---- Instantiate: a deep copy of the hierarchy, references inside it pointing at the copies ----
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (src == null)
            {
                // An object that is neither a GameObject nor a component is copied shallowly, so
                // its lists, arrays and nested objects are shared with the original, whereas
                // Unity's Instantiate copies the serialized data.
                Object copy = (Object)s_MemberwiseClone.Invoke(original, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>();
            bool was = s_BuildingTemplate;
            s_BuildingTemplate = false;
            s_Defer++;
            try
            {
                GameObject clone = CloneTree(src, map);
                clone.name = src.name + "(Clone)";
                foreach (KeyValuePair<object, object> p in map)
                    if (p.Key is Component && !(p.Key is Transform)) CopyFields((Component)p.Key, (Component)p.Value, map);
                if (parent != null) clone.transform.SetParent(parent, worldSpace);
                if (position.HasValue) { clone.transform.position = position.Value; clone.transform.rotation = rotation.Value; }
            }
            finally { s_Defer--; s_BuildingTemplate = was; }
            FlushPending();
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject g = new GameObject(src.name);
            g.m_ActiveSelf = src.m_ActiveSelf;
            g.layer = src.layer; g.tag = src.tag; g.hideFlags = src.hideFlags;
            map[src] = g;
            Transform st = src.transform, gt = g.transform;
            map[st] = gt;
            gt.localPosition = st.localPosition; gt.localRotation = st.localRotation; gt.localScale = st.localScale;
            RectTransform sr = (RectTransform)st, gr = (RectTransform)gt;
            gr.anchorMin = sr.anchorMin; gr.anchorMax = sr.anchorMax; gr.pivot = sr.pivot; gr.sizeDelta = sr.sizeDelta;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour) ((Behaviour)nc).m_Enabled = ((Behaviour)c).m_Enabled;
                map[c] = nc;
                g.AttachComponent(nc);
            }
            foreach (Transform child in st.m_Children) CloneTree(child.gameObject, map).transform.SetParent(gt, false);
            return g;
        }

        // Copies what the engine would have serialized: for game classes the public/[SerializeField] fields, for the
        // stand-in's own components every field; other values (dictionaries, events, private state) stay as constructed.
        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !(engine || IsSerialized(f))) continue;
                    if (f.GetValue(src) is Events.UnityEvent) { ((Events.UnityEvent)f.GetValue(src)).CopyCallsTo((Events.UnityEvent)f.GetValue(dst), map); continue; }
                    object v;
                    if (CloneValue(f.GetValue(src), map, engine, 0, out v)) f.SetValue(dst, v);
                }
            }
        }

        static bool CloneValue(object v, Dictionary<object, object> map, bool engine, int depth, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            object mapped;
            if (v is Object) { if (map.TryGetValue(v, out mapped)) result = mapped; return true; }
            Type t = v.GetType();
            bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            if (t.IsArray || list)
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                if (engine && !(et.IsValueType || et == typeof(string) || typeof(Object).IsAssignableFrom(et))) return false;
                IList src = (IList)v;
                IList copy = t.IsArray ? (IList)Array.CreateInstance(et, src.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < src.Count; i++)
                {
                    object e;
                    if (!CloneValue(src[i], map, engine, depth + 1, out e)) e = src[i];
                    if (t.IsArray) copy[i] = e; else copy.Add(e);
                }
                result = copy;
                return true;
            }
            if (engine || depth > 5 || !t.IsDefined(typeof(SerializableAttribute), false) || v is Delegate) return false;
            result = s_MemberwiseClone.Invoke(v, null);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object fv;
                if (IsSerialized(f) && CloneValue(f.GetValue(v), map, false, depth + 1, out fv)) f.SetValue(result, fv);
            }
            return true;
        }

        // ---- reset for tests ----
        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null) DestroyNow(go);
            s_Objects.Clear(); s_Behaviours.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
            s_PendingDestroy.Clear(); s_PendingAwake.Clear(); s_Scenes.Clear(); s_ArrayCounts.Clear();
            s_Defer = 0; s_PendingScene = -1; s_ActiveScene = -1; s_BuildingTemplate = false;
            QuitRequested = false;
            Application.OpenedURLs.Clear();
            Resources.Clear();
            Time.Reset();
            Input.Reset();
            Errors.Clear();
        }
    }
}
