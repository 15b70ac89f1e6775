// Stand-in for the game's def types, DefDatabase and XML def loader (Verse): element name = def type,
// child elements = fields set by reflection, def references by defName, <li Class="..."> lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using RimWorld;

namespace Verse
{
    public class Def
    {
        public string defName, label, description;
        public string LabelCap => string.IsNullOrEmpty(label) ? defName : char.ToUpper(label[0]) + label.Substring(1);
        public override string ToString() => defName;
    }

    public class BuildableDef : Def
    {
        public ThingDef blueprintDef, frameDef;
    }

    public enum Traversability { Standable, PassThroughOnly, Impassable }
    public enum TickerType { Never, Normal, Rare, Long }

    public class ThingDef : BuildableDef
    {
        public Type thingClass = typeof(ThingWithComps);
        public List<CompProperties> comps = new List<CompProperties>();
        public bool useHitPoints = true;
        public int maxHitPoints = 100;
        public BuildingProperties building;
        public PlantProperties plant;
        public RaceProperties race;
        public BuildableDef entityDefToBuild;
        public List<string> stuffCategories;
        public string stuffCategory;
        public List<ThingCategoryDef> thingCategories;
        public Traversability passability;
        public TickerType tickerType = TickerType.Never;
        public IntVec2 size = IntVec2.One;
        public bool MadeFromStuff => stuffCategories != null && stuffCategories.Count > 0;
    }

    public class BuildingProperties
    {
        public ThingDef mineableThing;
    }

    public class PlantProperties { }

    public class TerrainDef : BuildableDef { }

    public class ThingCategoryDef : Def { }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(HediffWithComps);
        public List<HediffCompProperties> comps;
        public bool isBad = true;
        public bool chronic;
        public float initialSeverity = 0.5f;
        public float bleedRate;
        public List<HediffStage> stages;
    }

    public class HediffStage
    {
        public List<PawnCapacityModifier> capMods;
    }

    public class PawnCapacityModifier
    {
        public PawnCapacityDef capacity;
        public float setMax = 999f;
    }

    public class PawnCapacityDef : Def { }

    public class DamageDef : Def
    {
        public HediffDef hediff;
        private DamageWorker worker;
        public DamageWorker Worker => worker ??= new DamageWorker();
    }

    public class MentalStateDef : Def { }
    public class NeedDef : Def
    {
        public Type needClass = typeof(Need);
        public float fallPerInterval;
    }

    public class PawnKindDef : Def
    {
        public ThingDef race;
        public float combatPower = 100f;
        public RaceProperties RaceProps => race.race;
    }

    public enum Intelligence { Animal, Humanlike }

    public class RaceProperties
    {
        public Intelligence intelligence;
        public FleshTypeDef fleshType;
        public float baseHealthScale = 1f;
        public bool Animal => intelligence == Intelligence.Animal;
        public bool Humanlike => intelligence == Intelligence.Humanlike;
        public FleshTypeDef FleshType => fleshType;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();
        private static readonly Dictionary<string, T> byName = new Dictionary<string, T>();
        public static IEnumerable<T> AllDefs => defs;
        public static List<T> AllDefsListForReading => defs;

        public static void Add(T def)
        {
            // A duplicate defName silently replaces the earlier def here. The game logs an error
            // for a duplicate def.
            if (byName.TryGetValue(def.defName, out var old)) defs.Remove(old);
            defs.Add(def);
            byName[def.defName] = def;
        }

        public static T GetNamedSilentFail(string defName) =>
            defName != null && byName.TryGetValue(defName, out var d) ? d : null;

        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            var d = GetNamedSilentFail(defName);
            if (d == null && errorOnFail) Log.Error($"Failed to find {typeof(T).Name} named {defName}.");
            return d;
        }
    }

    /// <summary>Reads Defs XML into the DefDatabases, the way the game loads a mod's Defs folder.</summary>
    public static class DefLoader
    {
        private static readonly Dictionary<string, List<Def>> allByName = new Dictionary<string, List<Def>>();

        public static void LoadFolder(string defsDir)
        {
            if (!Directory.Exists(defsDir)) return;
            LoadDocuments(Directory.GetFiles(defsDir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f)
                .Select(f => { var d = new XmlDocument(); d.Load(f); return d; }).ToList());
        }

        public static void LoadDocuments(List<XmlDocument> docs)
        {
            var pending = new List<(Def, XmlElement)>();
            foreach (var doc in docs)
                foreach (XmlElement el in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    var type = FindType(el.Name);
                    if (type == null || !typeof(Def).IsAssignableFrom(type)) { Log.Error($"Unknown def type {el.Name}"); continue; }
                    var def = (Def)Activator.CreateInstance(type);
                    def.defName = el["defName"]?.InnerText;
                    Register(def);
                    pending.Add((def, el));
                }
            foreach (var (def, el) in pending) Fill(def, el);
        }

        public static void Register(Def def)
        {
            if (!allByName.TryGetValue(def.defName, out var list)) allByName[def.defName] = list = new List<Def>();
            list.RemoveAll(d => d.GetType() == def.GetType());
            list.Add(def);
            for (var t = def.GetType(); t != typeof(Def); t = t.BaseType)
                typeof(DefDatabase<>).MakeGenericType(t).GetMethod("Add").Invoke(null, new object[] { def });
        }

        public static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var t = types.FirstOrDefault(x => x.FullName == name) ?? types.FirstOrDefault(x => x.Name == name);
                if (t != null) return t;
            }
            return null;
        }

        private static FieldInfo FindField(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        private static void Fill(object obj, XmlElement el)
        {
            foreach (XmlElement child in el.ChildNodes.OfType<XmlElement>())
            {
                var field = FindField(obj.GetType(), child.Name);
                if (field == null) { Log.Error($"{obj.GetType().Name} has no field {child.Name}"); continue; }
                field.SetValue(obj, Parse(field.FieldType, child));
            }
        }

        private static object Parse(Type type, XmlElement el)
        {
            string text = el.InnerText.Trim();
            if (type == typeof(string)) return text;
            if (type == typeof(Type)) return FindType(text) ?? throw new InvalidOperationException("Unknown type " + text);
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(IntVec2)) return IntVec2.FromString(text);
            if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (typeof(Def).IsAssignableFrom(type))
                return allByName.TryGetValue(text, out var list) ? list.FirstOrDefault(type.IsInstanceOfType) : null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (XmlElement li in el.ChildNodes.OfType<XmlElement>())
                    list.Add(Parse(type.GetGenericArguments()[0], li));
                return list;
            }
            var cls = el.GetAttribute("Class");
            var obj = Activator.CreateInstance(string.IsNullOrEmpty(cls) ? type : FindType(cls));
            Fill(obj, el);
            return obj;
        }

        /// <summary>Fills every static field of each [DefOf] class with the def of the same name.</summary>
        public static void BindDefOfs()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types.Where(x => x.IsDefined(typeof(DefOf), false)))
                    foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                        if (allByName.TryGetValue(f.Name, out var list)) f.SetValue(null, list.FirstOrDefault(f.FieldType.IsInstanceOfType));
            }
        }

        /// <summary>Implied defs: a blueprint and a frame for each building and terrain.</summary>
        public static void GenerateImpliedDefs()
        {
            var buildables = DefDatabase<ThingDef>.AllDefs.Where(d => d.building != null && d.entityDefToBuild == null && d.blueprintDef == null).Cast<BuildableDef>()
                .Concat(DefDatabase<TerrainDef>.AllDefs.Where(d => d.blueprintDef == null)).ToList();
            foreach (var b in buildables)
            {
                var size = (b as ThingDef)?.size ?? IntVec2.One;
                // Implied names here end in _Blueprint and _Frame. The game prefixes them with
                // Blueprint_ and Frame_ instead.
                b.blueprintDef = new ThingDef { defName = b.defName + "_Blueprint", label = b.label + " (blueprint)", thingClass = typeof(Blueprint_Build), entityDefToBuild = b, useHitPoints = false, size = size };
                b.frameDef = new ThingDef { defName = b.defName + "_Frame", label = b.label + " (building)", thingClass = typeof(Frame), entityDefToBuild = b, building = new BuildingProperties(), size = size };
                Register(b.blueprintDef);
                Register(b.frameDef);
            }
        }
    }
}
