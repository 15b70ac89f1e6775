// Stand-in for the game's session (Verse): Game with its components, Current, Find, TickManager and
// saving and loading a game.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using RimWorld.Planet;

namespace Verse
{
    public abstract class GameComponent : IExposable
    {
        public virtual void GameComponentTick() { }
        public virtual void ExposeData() { }
    }

    public static class Current
    {
        public static Game Game;
    }

    public class Game : IExposable
    {
        public List<GameComponent> components = new List<GameComponent>();
        public List<Map> maps = new List<Map>();
        public TickManager tickManager = new TickManager();
        public World world = new World();

        public Game() { Current.Game = this; }

        public T GetComponent<T>() where T : GameComponent => components.OfType<T>().FirstOrDefault();

        /// <summary>Starts a new game: the player's and two other factions and one map.</summary>
        public void InitNewGame(int mapSize)
        {
            var fm = world.factionManager;
            fm.Add(new Faction { name = "Colony", isPlayer = true });
            var pirates = fm.Add(new Faction { name = "Pirates" });
            fm.Add(new Faction { name = "Outlanders" });
            pirates.SetHostileTo(fm.OfPlayer);
            maps.Add(new Map(mapSize, mapSize));
            FinalizeInit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FinalizeInit()
        {
            Current.Game = this;
            for (int i = 0; i < maps.Count; i++) maps[i].uniqueID = i;
        }

        public void ExposeData()
        {
            // Of the world only the factions are saved, so world pawns and world objects such as
            // caravans start empty after loading, while the game saves the whole world.
            Scribe_Values.Look(ref tickManager.ticksGameInt, "ticksGame");
            Scribe_Collections.Look(ref world.factionManager.AllFactions, "factions", LookMode.Deep);
            Scribe_Collections.Look(ref maps, "maps", LookMode.Deep);
            Scribe_Collections.Look(ref components, "components", LookMode.Deep, this);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                maps ??= new List<Map>();
                components ??= new List<GameComponent>();
                world.factionManager.AllFactions ??= new List<Faction>();
            }
        }
    }

    public static class GameDataSaveLoader
    {
        public static void SaveGame(string path) => Scribe.SaveToFile(Current.Game, path, "game");

        /// <summary>Loads a saved game into a new Game and finishes its initialisation, as the game does.</summary>
        public static Game LoadGame(string path)
        {
            var game = new Game();
            Scribe.LoadFromFile(game, path);
            game.FinalizeInit();
            return game;
        }
    }

    public class TickManager
    {
        internal int ticksGameInt;
        public int TicksGame => ticksGameInt;

        /// <summary>One game tick: things on the maps, pawns in caravans, then the game components.</summary>
        public void DoSingleTick()
        {
            ticksGameInt++;
            var game = Current.Game;
            foreach (var map in game.maps.ToList()) map.MapTick();
            foreach (var caravan in game.world.worldObjects.Caravans.ToList())
                foreach (var p in caravan.PawnsListForReading.ToList()) p.DoTick();
            foreach (var c in game.components.ToList()) c.GameComponentTick();
        }

        public void DoTicks(int count) { for (int i = 0; i < count; i++) DoSingleTick(); }
    }

    public static class Find
    {
        public static TickManager TickManager => Current.Game?.tickManager;
        public static List<Map> Maps => Current.Game.maps;
        /// <summary>
        /// The first map stands in for the current one; the game returns the map the player is
        /// viewing, which may be any of them.
        /// </summary>
        public static Map CurrentMap => Current.Game.maps.FirstOrDefault();
        public static FactionManager FactionManager => Current.Game?.world.factionManager;
        public static WorldPawns WorldPawns => Current.Game.world.worldPawns;
        public static WorldObjectsHolder WorldObjects => Current.Game.world.worldObjects;
    }
}
