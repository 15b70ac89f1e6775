// Stand-in for the game's mod loading, settings, output and settings-window widgets (Verse).
// Output (messages, motes, log) is printed to the console and kept for tests; widgets lay out rows
// and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }

    public class ModContentPack
    {
        public string RootDir;
        public string FolderName => new DirectoryInfo(RootDir).Name;
        public ModContentPack(string rootDir) { RootDir = rootDir; }
    }

    public abstract class ModSettings : IExposable
    {
        public Mod Mod;
        public virtual void ExposeData() { }
        public void Write() => LoadedModManager.WriteModSettings(Mod.Content, GetType().Name, this);
    }

    public abstract class Mod
    {
        private ModSettings modSettings;
        public ModContentPack Content { get; }
        protected Mod(ModContentPack content) { Content = content; }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = LoadedModManager.ReadModSettings<T>(Content);
                modSettings.Mod = this;
            }
            return (T)modSettings;
        }

        public virtual void WriteSettings() => modSettings?.Write();
        public virtual string SettingsCategory() => "";
        public virtual void DoSettingsWindowContents(Rect inRect) { }
    }

    /// <summary>The game's part in starting mods: defs, mod classes, settings files, startup classes.</summary>
    public static class LoadedModManager
    {
        public static string ConfigFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "StandInGame", "Config");
        public static readonly List<Mod> RunningMods = new List<Mod>();
        private static readonly HashSet<string> loadedDirs = new HashSet<string>();

        public static string SettingsFilePath(ModContentPack content, string typeName) =>
            Path.Combine(ConfigFolder, $"Mod_{content.FolderName}_{typeName}.xml");

        public static T ReadModSettings<T>(ModContentPack content) where T : ModSettings, new()
        {
            var path = SettingsFilePath(content, typeof(T).Name);
            var holder = new SettingsBlock<T>();
            if (File.Exists(path))
            {
                try { Scribe.LoadFromFile(holder, path); }
                catch (Exception e) { Log.Warning($"Could not load settings {path}: {e.Message}"); holder.settings = null; }
            }
            return holder.settings ?? new T();
        }

        public static void WriteModSettings<T>(ModContentPack content, string typeName, T settings) where T : ModSettings
        {
            var holder = new SettingsBlock<ModSettings> { settings = settings };
            Scribe.SaveToFile(holder, SettingsFilePath(content, typeName), "SettingsBlock");
        }

        private class SettingsBlock<T> : IExposable where T : ModSettings
        {
            public T settings;
            public void ExposeData() => Scribe_Deep.Look(ref settings, "ModSettings");
        }

        /// <summary>Loads the game's own defs and then the mod folder: constructs its Mod classes, loads its
        /// Defs, binds DefOfs and runs its [StaticConstructorOnStartup] classes.</summary>
        public static List<Mod> LoadMod(string rootDir, Assembly assembly)
        {
            rootDir = Path.GetFullPath(rootDir);
            if (loadedDirs.Count == 0)
            {
                var doc = new XmlDocument();
                using (var s = typeof(Def).Assembly.GetManifestResourceStream("CoreDefs.xml")) doc.Load(s);
                DefLoader.LoadDocuments(new List<XmlDocument> { doc });
            }
            var content = new ModContentPack(rootDir);
            var mods = assembly.GetTypes().Where(t => typeof(Mod).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (Mod)Activator.CreateInstance(t, content)).ToList();
            RunningMods.AddRange(mods);
            if (loadedDirs.Add(rootDir))
            {
                DefLoader.LoadFolder(Path.Combine(rootDir, "Defs"));
                DefLoader.GenerateImpliedDefs();
                DefLoader.BindDefOfs();
            }
            foreach (var t in assembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            return mods;
        }
    }

    public static class Log
    {
        public static readonly List<string> Lines = new List<string>();
        private static void Write(string s) { Lines.Add(s); Console.WriteLine(s); }
        public static void Message(string text) => Write(text);
        public static void Warning(string text) => Write("[Warning] " + text);
        public static void Error(string text) => Write("[Error] " + text);
    }

    public static class Rand
    {
        private static System.Random random = new System.Random();
        public static int Seed { set => random = new System.Random(value); }
        public static float Value => (float)random.NextDouble();
        public static bool Chance(float chance) => chance >= 1f || (chance > 0f && Value < chance);
        public static int RangeInclusive(int min, int max) => max <= min ? min : random.Next(min, max + 1);
        public static int Range(int min, int maxExclusive) => maxExclusive <= min ? min : random.Next(min, maxExclusive);
    }

    public static class GenCollection
    {
        public static T RandomElement<T>(this IEnumerable<T> source)
        {
            var list = source as IList<T> ?? source.ToList();
            // An empty source gives default silently here. The game logs a warning before
            // returning default.
            return list.Count == 0 ? default : list[Rand.Range(0, list.Count)];
        }
    }

    public class LookTargets
    {
        public Thing thing;
        public static implicit operator LookTargets(Thing t) => new LookTargets { thing = t };
    }

    public static class Messages
    {
        public static readonly List<(string text, RimWorld.MessageTypeDef def)> Received = new List<(string, RimWorld.MessageTypeDef)>();

        public static void Message(string text, RimWorld.MessageTypeDef def, bool historical = true) => Message(text, null, def, historical);

        /// <summary>
        /// lookTargets and historical are ignored. The message is recorded and printed instead of
        /// being shown in the game's message stack.
        /// </summary>
        public static void Message(string text, LookTargets lookTargets, RimWorld.MessageTypeDef def, bool historical = true)
        {
            Received.Add((text, def));
            Console.WriteLine($"[Message {def?.defName}] {text}");
        }
    }

    public static class MoteMaker
    {
        public static readonly List<(string text, Vector3 loc)> Thrown = new List<(string, Vector3)>();

        /// <summary>
        /// Nothing is spawned on the map, and the fadeout time is ignored. The text and location
        /// are recorded and printed.
        /// </summary>
        public static void ThrowText(Vector3 loc, Map map, string text, float timeBeforeStartFadeout = -1f)
        {
            Thrown.Add((text, loc));
            Console.WriteLine($"[Mote at ({(int)loc.x}, {(int)loc.z})] {text}");
        }
    }

    public abstract class Gizmo { }

    public abstract class Command : Gizmo
    {
        public string defaultLabel, defaultDesc;
        public Texture2D icon;
        public abstract void ProcessInput();
    }

    public class Command_Action : Command
    {
        public Action action;
        /// <summary>
        /// Only the action is invoked here. The game's command also runs the base input handling,
        /// such as the click sound.
        /// </summary>
        public override void ProcessInput() => action();
    }

    public static class SolidColorMaterials
    {
        public static Texture2D SimpleSolidColorTexture(Color col) => new Texture2D { color = col };
    }

    /// <summary>Widgets of the settings window: rows are recorded, sliders and buttons take the
    /// input that the caller set for them.</summary>
    public static class Widgets
    {
        public static readonly List<string> Rows = new List<string>();
        /// <summary>Values the user drags sliders to, by the slider's index in the pass.</summary>
        public static readonly Dictionary<int, float> SliderInput = new Dictionary<int, float>();
        /// <summary>Labels of the buttons the user clicks on this pass.</summary>
        public static readonly HashSet<string> ClickedButtons = new HashSet<string>();
        internal static int sliderIndex;

        /// <summary>
        /// Nothing is drawn or scrolled here. The call only clears the recorded rows and resets the
        /// slider index, so each settings pass starts its rows and slider numbering from zero.
        /// </summary>
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true)
        {
            Rows.Clear();
            sliderIndex = 0;
        }

        public static void EndScrollView() { }
    }

    public class Listing_Standard
    {
        private Rect rect;
        private float curY;
        public float CurHeight => curY;

        public void Begin(Rect rect) { this.rect = rect; curY = 0f; }
        public void End() { }
        public void Label(string label) { Widgets.Rows.Add(label); curY += 24f; }
        public void GapLine(float gapHeight = 12f) { Widgets.Rows.Add("----"); curY += gapHeight; }
        public void Gap(float gapHeight = 12f) { curY += gapHeight; }

        public float Slider(float val, float min, float max)
        {
            int index = Widgets.sliderIndex++;
            // The value comes from SliderInput for this slider's index, if the caller set one, and
            // is then clamped into min..max. Index 0 set to 5 on a 0..1 slider returns 1.
            if (Widgets.SliderInput.TryGetValue(index, out var input)) val = input;
            val = Mathf.Clamp(val, min, max);
            Widgets.Rows.Add($"[slider {index}: {val} in {min}..{max}]");
            curY += 22f;
            return val;
        }

        public bool ButtonText(string label, string highlightTag = null)
        {
            Widgets.Rows.Add($"[button {label}]");
            curY += 30f;
            // A click is simulated here: the button reports true only when its label is in
            // ClickedButtons.
            return Widgets.ClickedButtons.Contains(label);
        }
    }
}
