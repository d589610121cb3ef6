// Stand-in for the Unity engine's inner workings (no public Unity type): the object registry, messages sent
// by reflection in Unity's order, activation/destroy, coroutines, Instantiate's deep copy, and the blank
// placeholders that a deserialized scene or prefab would hold in its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Stack<List<GameObject>> building = new Stack<List<GameObject>>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> delayedDestroys = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<string, Dictionary<Type, MethodInfo>> byMessage = new Dictionary<string, Dictionary<Type, MethodInfo>>();
        static readonly Dictionary<Type, List<FieldInfo>> serializedFields = new Dictionary<Type, List<FieldInfo>>();
        internal static bool inEndOfFrame;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxFillDepth = 3;

        // ---------- registry ----------
        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (building.Count > 0) building.Peek().Add(go);
        }

        /// <summary>Live scene objects (not destroyed, not prefab assets), active or not.</summary>
        internal static List<GameObject> LiveObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in objects) if (!go.destroyed && !go.IsAsset) list.Add(go);
            return list;
        }

        /// <summary>Objects of a type: on active scene objects, or (all) on every object incl. inactive and prefab assets (scene ones first).</summary>
        internal static List<Object> FindAll(Type type, bool all)
        {
            var found = new List<Object>();
            var assets = new List<Object>();
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed) continue;
                bool asset = go.IsAsset;
                if (!all && (asset || !go.activeInHierarchy)) continue;
                var into = asset ? assets : found;
                if (type.IsInstanceOfType(go)) into.Add(go);
                else foreach (var c in go.components) if (type.IsInstanceOfType(c)) into.Add(c);
            }
            found.AddRange(assets);
            return found;
        }

        internal static bool IsGameType(Type t) { return t.Assembly != typeof(Engine).Assembly; }

        // ---------- messages ----------
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var mi in t.GetMethods(Declared))
                    if (mi.Name == name && mi.GetParameters().Length == argc && !mi.IsGenericMethodDefinition) { m = mi; break; }
            return methods[key] = m;
        }

        /// <summary>Sends a message (private methods too); an exception is logged and the engine goes on, as Unity does.</summary>
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            var m = FindMethod(mb.GetType(), message, args.Length);
            if (m != null) Invoke(mb, m, args);
        }

        static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                if (m.Invoke(mb, args) is IEnumerator e) StartCoroutine(mb, e, null);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.go.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.go.activeInHierarchy) { mb.onEnabled = true; Send(mb, "OnEnable"); }
        }

        static void Sleep(MonoBehaviour mb)
        {
            StopCoroutines(c => c.owner == mb);
            if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
        }

        internal static void ComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null) behaviours.Add(mb);
            if (building.Count > 0) { var l = building.Peek(); if (!l.Contains(c.go)) l.Add(c.go); return; }
            if (mb != null) Wake(mb);
        }

        internal static void ActivationChanged(GameObject go, bool before)
        {
            bool now = go.activeInHierarchy;
            if (now == before) return;
            if (!now) DeactivateTree(go);
            else if (building.Count > 0) { var l = building.Peek(); if (!l.Contains(go)) l.Add(go); }
            else ActivateTree(go);
        }

        static void ActivateTree(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) Wake(mb);
            foreach (var t in go.transform.children.ToArray()) ActivateTree(t.gameObject);
        }

        static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) Sleep(mb);
            foreach (var t in go.transform.children.ToArray()) DeactivateTree(t.gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || mb.go == null || !mb.go.activeInHierarchy) return;
            if (mb.enabled && !mb.onEnabled) { mb.onEnabled = true; Send(mb, "OnEnable"); }
            else if (!mb.enabled && mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
        }

        /// <summary>Sends a message to every active, enabled behaviour (started ones only, for the per-frame messages).</summary>
        internal static void Broadcast(string message, bool startedOnly, params object[] args)
        {
            if (!byMessage.TryGetValue(message, out var table)) byMessage[message] = table = new Dictionary<Type, MethodInfo>();
            foreach (var mb in behaviours.ToArray())
            {
                if (!mb.onEnabled || mb.destroyed || (startedOnly && !mb.started)) continue;
                var t = mb.GetType();
                if (!table.TryGetValue(t, out var m)) table[t] = m = FindMethod(t, message, args.Length);
                if (m != null) Invoke(mb, m, args);
            }
        }

        internal static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var mb in behaviours.ToArray())
                    if (!mb.started && mb.onEnabled && !mb.destroyed) { mb.started = true; any = true; Send(mb, "Start"); }
                if (!any) break;
            }
        }

        // ---------- building (scene, prefab, clone): no Awake until the build ends ----------
        internal static List<GameObject> BeginBuild()
        {
            var l = new List<GameObject>();
            building.Push(l);
            return l;
        }

        /// <summary>Ends a build: fills placeholders (if asked) while still building, then wakes what is active (or hands it to an outer build).</summary>
        internal static void EndBuild(List<GameObject> built, bool fill)
        {
            try { if (fill) Fill(built); }
            finally { building.Pop(); }
            if (building.Count > 0) { building.Peek().AddRange(built); return; }
            foreach (var go in built.ToArray()) ActivateTree(go);
        }

        internal static void Clear()
        {
            objects.Clear();
            behaviours.Clear();
            StopCoroutines(c => true);
            destroyQueue.Clear();
            delayedDestroys.Clear();
            building.Clear();
        }

        // ---------- destroy ----------
        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (t > 0f) delayedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
            else if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        /// <summary>Destroy was called on the object this frame (it goes at the frame's end).</summary>
        internal static bool IsDestroying(GameObject go) { return destroyQueue.Contains(go); }

        internal static void ProcessDestroys()
        {
            for (int i = delayedDestroys.Count - 1; i >= 0; i--)
                if (delayedDestroys[i].Key <= Time.time) { Destroy(delayedDestroys[i].Value, 0); delayedDestroys.RemoveAt(i); }
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is Transform tr) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) DeactivateTree(go);
                DestroyTree(go);
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) { Sleep(mb); if (mb.awoken) Send(mb, "OnDestroy"); behaviours.Remove(mb); }
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) { StopCoroutines(x => x.owner == mb); if (mb.awoken) Send(mb, "OnDestroy"); }
            foreach (var t in go.transform.children.ToArray()) DestroyTree(t.gameObject);
            foreach (var c in go.components) { c.destroyed = true; if (c is MonoBehaviour mb) behaviours.Remove(mb); }
            go.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>Destroys every scene root that is not DontDestroyOnLoad (scene change).</summary>
        internal static void DestroyScene()
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parentTransform == null && !go.isAsset && !go.dontDestroy) DestroyNow(go);
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (mb.go == null || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, root = routine, method = method };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            for (int i = coroutines.Count - 1; i >= 0; i--)
                if (match(coroutines[i])) { coroutines[i].done = true; coroutines.RemoveAt(i); }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; coroutines.Remove(c); return; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; coroutines.Remove(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                c.readyFrame = y is WaitForEndOfFrame && !inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }

        /// <summary>Resumes the coroutines whose wait is over: the normal pass after Update, or the end-of-frame pass.</summary>
        internal static void RunCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { StopCoroutines(x => x == c); continue; }
                if (endOfFrame != c.wait is WaitForEndOfFrame || Time.frameCount < c.readyFrame) continue;
                bool ready = c.wait is WaitForSeconds ? Time.time >= c.until
                    : c.wait is Coroutine co ? co.done
                    : c.wait is AsyncOperation op ? op.isDone : true;
                if (ready) Advance(c);
            }
            inEndOfFrame = false;
        }

        // ---------- Instantiate ----------
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (src == null)
            {
                var copy = original.ShallowCopy();
                CopyFields(original, copy, map, true, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var built = BeginBuild();
            try
            {
                var root = CopyTree(src, map);
                foreach (var kv in new List<KeyValuePair<Object, Object>>(map))
                    if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, !IsGameType(kv.Key.GetType()), 0);
                root.name = src.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            }
            finally { EndBuild(built, false); }
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.selfActive = src.selfActive;
            map[src] = go;
            map[src.transform] = go.transform;
            for (int i = 1; i < src.components.Count; i++)
            {
                var c = (Component)Activator.CreateInstance(src.components[i].GetType(), true);
                go.Attach(c);
                ComponentAdded(c);
                map[src.components[i]] = c;
            }
            foreach (var child in src.transform.children)
            {
                var t = CopyTree(child.gameObject, map).transform;
                t.parentTransform = go.transform;
                go.transform.children.Add(t);
            }
            return go;
        }

        sealed class Skip { internal static readonly Skip Value = new Skip(); }

        /// <summary>Copies fields: every field for engine types (all), only serialized ones for the game's; references to copied objects are remapped.</summary>
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool all, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool every = all || !IsGameType(t);
                    if (!every && !IsSerialized(f)) continue;
                    var v = CloneValue(f.GetValue(src), map, every, depth);
                    if (!(v is Skip)) f.SetValue(dst, v);
                }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, bool all, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (v is string || t.IsValueType) return v;
            if (v is Delegate) return Skip.Value;
            if (depth > 8) return all ? v : Skip.Value;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CloneValue(a.GetValue(i), map, all, depth + 1); n.SetValue(e is Skip ? null : e, i); }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var c = CloneValue(e, map, all, depth + 1); if (!(c is Skip)) n.Add(c); }
                return n;
            }
            if (v is IDictionary d)
            {
                if (!all) return Skip.Value;
                var n = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) { var c = CloneValue(e.Value, map, all, depth + 1); if (!(c is Skip)) n[e.Key] = c; }
                return n;
            }
            if (IsSerializableClass(t) || !IsGameType(t))
            {
                var n = t.GetConstructor(Declared, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, map, all, depth + 1);
                return n;
            }
            return all ? v : Skip.Value;
        }

        static bool IsSerializableClass(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && IsGameType(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        static bool HasAttribute(MemberInfo m, string name)
        {
            foreach (var a in m.GetCustomAttributes(true)) if (a.GetType().Name == name || a.GetType().Name == name + "Attribute") return true;
            return false;
        }

        static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || HasAttribute(f, "SerializeField"));
        }

        // ---------- placeholders for serialized fields ----------
        static List<FieldInfo> SerializedFields(Type type)
        {
            if (serializedFields.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && IsGameType(t); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (IsSerialized(f) && !f.IsLiteral && !HasAttribute(f, "HideInInspector")
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.FieldType.IsInterface)
                        list.Add(f);
            return serializedFields[type] = list;
        }

        /// <summary>Fills the null serialized fields of the game components on the given objects (see EngineHost.Fill).</summary>
        internal static void Fill(List<GameObject> gos)
        {
            var scene = new List<Component>();
            foreach (var go in objects) if (!go.destroyed && !go.IsAsset) scene.AddRange(go.components);
            foreach (var go in gos.ToArray())
                if (!go.destroyed)
                    foreach (var c in go.components.ToArray())
                        if (IsGameType(c.GetType())) FillObject(c, go, 0, scene);
        }

        static void FillObject(object target, GameObject owner, int depth, List<Component> scene)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                var v = EngineHost.FieldPlaceholder?.Invoke(f, owner) ?? Placeholder(f.FieldType, f.Name, owner, depth, scene, false);
                if (v != null) f.SetValue(target, v);
            }
        }

        static object Placeholder(Type t, string name, GameObject owner, int depth, List<Component> scene, bool element)
        {
            if (t == typeof(string)) return "";
            if (t == typeof(GameObject)) return Child(owner, name);
            if (typeof(Component).IsAssignableFrom(t)) return ComponentPlaceholder(t, name, owner, depth, scene, element);
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null) return null;
                var asset = (Object)Activator.CreateInstance(t);
                asset.name = name;
                return asset;
            }
            Type itemType = t.IsArray ? t.GetElementType()
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (itemType != null)
            {
                int n = typeof(Object).IsAssignableFrom(itemType) || IsSerializableClass(itemType) ? EngineHost.PlaceholderCount : 0;
                var items = new List<object>();
                for (int i = 0; i < n; i++) items.Add(Placeholder(itemType, name + i, owner, depth, scene, true));
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(itemType, n);
                    for (int i = 0; i < n; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (IsSerializableClass(t) && depth < MaxFillDepth && t.GetConstructor(Declared, null, Type.EmptyTypes, null) != null)
            {
                var o = Activator.CreateInstance(t, true);
                FillObject(o, owner, depth + 1, scene);
                return o;
            }
            return null;
        }

        static GameObject Child(GameObject owner, string name)
        {
            var g = new GameObject(name);
            g.transform.SetParent(owner.transform, false);
            return g;
        }

        static Type Concrete(Type t)
        {
            if (!t.IsAbstract) return t;
            foreach (var s in t.Assembly.GetTypes()) if (!s.IsAbstract && t.IsAssignableFrom(s)) return s;
            return null;
        }

        static object ComponentPlaceholder(Type t, string name, GameObject owner, int depth, List<Component> scene, bool element)
        {
            if (IsGameType(t) && !element)
            {
                var local = Array.FindAll(owner.transform.root.GetComponentsInChildren<Component>(true), c => t.IsInstanceOfType(c));
                if (local.Length == 1) return local[0];
                var inScene = scene.FindAll(c => t.IsInstanceOfType(c));
                if (inScene.Count == 1) return inScene[0];
            }
            if (IsGameType(t))
            {
                var ct = Concrete(t);
                if (depth >= MaxFillDepth || ct == null) return null;
                var holder = Child(owner, name);
                holder.selfActive = false;
                var comp = holder.AddComponent(ct);
                if (!element) scene.Add(comp);
                FillObject(comp, holder, depth + 1, scene);
                return comp;
            }
            var child = Child(owner, name);
            if (t.IsAssignableFrom(typeof(RectTransform))) return child.transform;
            var concrete = Concrete(t);
            return concrete == null ? null : child.AddComponent(concrete);
        }
    }
}
