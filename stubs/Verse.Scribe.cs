// Stand-in for the game's save system (Verse Scribe): real XML save and load of values, lists,
// dictionaries, deep-saved IExposable objects, defs and references, with Scribe.mode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    public interface IExposable { void ExposeData(); }
    public interface ILoadReferenceable { string GetUniqueLoadID(); }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs, PostLoadInit }
    public enum LookMode { Undefined, Value, Deep, Reference, Def }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        internal static XElement curNode;
        private static readonly Dictionary<string, ILoadReferenceable> loaded = new Dictionary<string, ILoadReferenceable>();

        public static void SaveToFile(IExposable obj, string path, string rootName)
        {
            var root = new XElement(rootName);
            mode = LoadSaveMode.Saving;
            try { Enter(root, obj.ExposeData); }
            finally { mode = LoadSaveMode.Inactive; }
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            root.Save(path);
        }

        /// <summary>Loads into obj in the game's three passes: vars, cross references, post-load init.</summary>
        public static void LoadFromFile(IExposable obj, string path)
        {
            var root = XElement.Load(path);
            loaded.Clear();
            try
            {
                foreach (var m in new[] { LoadSaveMode.LoadingVars, LoadSaveMode.ResolvingCrossRefs, LoadSaveMode.PostLoadInit })
                {
                    mode = m;
                    Enter(root, obj.ExposeData);
                }
            }
            finally { mode = LoadSaveMode.Inactive; loaded.Clear(); }
        }

        internal static void Enter(XElement node, Action action)
        {
            var prev = curNode;
            curNode = node;
            try { action(); } finally { curNode = prev; }
        }

        internal static XElement Child(string label) => curNode?.Element(label);

        internal static void RegisterLoaded(object obj)
        {
            if (obj is ILoadReferenceable r) loaded[r.GetUniqueLoadID()] = r;
        }

        internal static ILoadReferenceable Resolve(string id) => id != null && loaded.TryGetValue(id, out var r) ? r : null;

        internal static string ToText(object v) => v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString();

        internal static object FromText(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s);
            if (t == typeof(IntVec3))
            {
                var p = s.Trim('(', ')').Split(',').Select(x => int.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
                return new IntVec3(p[0], p[1], p[2]);
            }
            if (typeof(Def).IsAssignableFrom(t))
                return typeof(DefDatabase<>).MakeGenericType(t).GetMethod("GetNamedSilentFail").Invoke(null, new object[] { s });
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        /// <summary>Saves or loads one item of a collection or a deep field under the given node.</summary>
        internal static object LookItem(XElement node, object value, Type type, LookMode lookMode, object[] ctorArgs)
        {
            if (lookMode == LookMode.Undefined)
                lookMode = typeof(IExposable).IsAssignableFrom(type) ? LookMode.Deep : typeof(Def).IsAssignableFrom(type) ? LookMode.Def : LookMode.Value;
            switch (mode)
            {
                case LoadSaveMode.Saving:
                    if (lookMode == LookMode.Deep)
                    {
                        if (value.GetType() != type) node.SetAttributeValue("Class", value.GetType().FullName);
                        Enter(node, ((IExposable)value).ExposeData);
                    }
                    else if (lookMode == LookMode.Reference) node.Value = ((ILoadReferenceable)value).GetUniqueLoadID();
                    else if (lookMode == LookMode.Def) node.Value = ((Def)value).defName;
                    else node.Value = ToText(value);
                    return value;
                case LoadSaveMode.LoadingVars:
                    if (lookMode == LookMode.Deep)
                    {
                        var cls = (string)node.Attribute("Class");
                        var t = cls == null ? type : DefLoader.FindType(cls);
                        var obj = ctorArgs != null && ctorArgs.Length > 0
                            ? Activator.CreateInstance(t, ctorArgs)
                            : Activator.CreateInstance(t, true);
                        Enter(node, ((IExposable)obj).ExposeData);
                        RegisterLoaded(obj);
                        return obj;
                    }
                    if (lookMode == LookMode.Reference) return null;
                    return FromText(node.Value, type);
                default:
                    if (lookMode == LookMode.Deep && value != null) Enter(node, ((IExposable)value).ExposeData);
                    else if (lookMode == LookMode.Reference && mode == LoadSaveMode.ResolvingCrossRefs) return Resolve(node.Value);
                    return value;
            }
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (forceSave || !Equals(value, defaultValue)) Scribe.curNode.Add(new XElement(label, Scribe.ToText(value)));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                var node = Scribe.Child(label);
                value = node == null ? defaultValue : (T)Scribe.FromText(node.Value, typeof(T));
            }
        }
    }

    public static class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def
        {
            if (Scribe.mode == LoadSaveMode.Saving) { if (value != null) Scribe.curNode.Add(new XElement(label, value.defName)); }
            else if (Scribe.mode == LoadSaveMode.LoadingVars) value = Scribe.Child(label) is XElement n ? DefDatabase<T>.GetNamedSilentFail(n.Value) : null;
        }
    }

    public static class Scribe_Deep
    {
        public static void Look<T>(ref T target, string label, params object[] ctorArgs)
        {
            XElement node;
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (target == null) return;
                Scribe.curNode.Add(node = new XElement(label));
            }
            else if ((node = Scribe.Child(label)) == null) return;
            target = (T)Scribe.LookItem(node, target, typeof(T), LookMode.Deep, ctorArgs);
        }
    }

    public static class Scribe_References
    {
        public static void Look<T>(ref T refee, string label) where T : class, ILoadReferenceable
        {
            if (Scribe.mode == LoadSaveMode.Saving) { if (refee != null) Scribe.curNode.Add(new XElement(label, refee.GetUniqueLoadID())); }
            else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs) refee = Scribe.Child(label) is XElement n ? Scribe.Resolve(n.Value) as T : null;
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode = LookMode.Undefined, params object[] ctorArgs)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (list == null) return;
                var node = new XElement(label);
                Scribe.curNode.Add(node);
                foreach (var item in list)
                {
                    var li = new XElement("li");
                    node.Add(li);
                    Scribe.LookItem(li, item, typeof(T), lookMode, ctorArgs);
                }
                return;
            }
            var n = Scribe.Child(label);
            if (n == null) { if (Scribe.mode == LoadSaveMode.LoadingVars) list = null; return; }
            var lis = n.Elements("li").ToList();
            if (Scribe.mode == LoadSaveMode.LoadingVars)
                list = lis.Select(li => (T)Scribe.LookItem(li, null, typeof(T), lookMode, ctorArgs)).ToList();
            else if (list != null)
                for (int i = 0; i < lis.Count && i < list.Count; i++)
                    list[i] = (T)Scribe.LookItem(lis[i], list[i], typeof(T), lookMode, ctorArgs);
        }

        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode = LookMode.Undefined, LookMode valueLookMode = LookMode.Undefined)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (dict == null) return;
                var node = new XElement(label);
                Scribe.curNode.Add(node);
                foreach (var kv in dict)
                {
                    XElement k = new XElement("key"), v = new XElement("value");
                    node.Add(new XElement("li", k, v));
                    Scribe.LookItem(k, kv.Key, typeof(K), keyLookMode, null);
                    Scribe.LookItem(v, kv.Value, typeof(V), valueLookMode, null);
                }
                return;
            }
            // Dictionaries are read only in the vars pass here, so Reference keys or values stay
            // null and deep values miss the later passes, whereas RimWorld resolves dictionary
            // references during its cross-reference pass.
            if (Scribe.mode != LoadSaveMode.LoadingVars) return;
            var n = Scribe.Child(label);
            if (n == null) { dict = null; return; }
            dict = new Dictionary<K, V>();
            foreach (var li in n.Elements("li"))
                dict[(K)Scribe.LookItem(li.Element("key"), null, typeof(K), keyLookMode, null)] =
                    (V)Scribe.LookItem(li.Element("value"), null, typeof(V), valueLookMode, null);
        }
    }
}
