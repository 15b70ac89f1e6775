// Stand-in for the game's maps and cells (Verse): thing and terrain grids, map pawns, fog, rooms with
// temperatures (found by flood fill between impassable things), plants, deep resources.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);
        public bool IsValid => y >= 0;
        public IntVec3 Cell => this;
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public bool Equals(IntVec3 o) => this == o;
        public override bool Equals(object o) => o is IntVec3 v && this == v;
        public override int GetHashCode() => (x * 397) ^ (z * 7919) ^ y;
        public override string ToString() => $"({x}, {y}, {z})";
        public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, 0f, z + 0.5f);
        public float DistanceTo(IntVec3 o) => (float)Math.Sqrt((x - o.x) * (x - o.x) + (z - o.z) * (z - o.z));
        public bool InHorDistOf(IntVec3 o, float maxDist) => (x - o.x) * (x - o.x) + (z - o.z) * (z - o.z) <= maxDist * maxDist;
    }

    public struct IntVec2
    {
        public int x, z;
        public IntVec2(int x, int z) { this.x = x; this.z = z; }
        public static readonly IntVec2 One = new IntVec2(1, 1);
        public static IntVec2 FromString(string s) { var p = s.Trim('(', ')').Split(','); return new IntVec2(int.Parse(p[0]), int.Parse(p[1])); }
    }

    public struct Rot4
    {
        public byte rotInt;
        public static Rot4 North => new Rot4();
    }

    public enum DestroyMode { Vanish, WillReplace, KillFinalize, Deconstruct, FailConstruction, Cancel, Refund }
    public enum WipeMode { Vanish, FullRefund, VanishOrMoveAside }

    public class Room
    {
        public float Temperature { get; set; }
        public bool TouchesMapEdge;
        public int CellCount;
    }

    public class ThingGrid
    {
        private readonly Map map;
        private readonly List<Thing>[] grid;
        public ThingGrid(Map map) { this.map = map; grid = new List<Thing>[map.Size.x * map.Size.z]; }
        public List<Thing> ThingsListAt(IntVec3 c) => grid[map.CellIndex(c)] ??= new List<Thing>();
    }

    public class TerrainGrid
    {
        private readonly Map map;
        private readonly TerrainDef[] grid;
        public TerrainGrid(Map map) { this.map = map; grid = new TerrainDef[map.Size.x * map.Size.z]; }
        public TerrainDef TerrainAt(IntVec3 c) => grid[map.CellIndex(c)] ?? map.baseTerrain;
        public void SetTerrain(IntVec3 c, TerrainDef def) => grid[map.CellIndex(c)] = def;
    }

    public class FogGrid
    {
        private readonly HashSet<IntVec3> fogged = new HashSet<IntVec3>();
        public bool IsFogged(IntVec3 c) => fogged.Contains(c);
        public void SetFogged(IntVec3 c, bool fog) { if (fog) fogged.Add(c); else fogged.Remove(c); }
    }

    public class DeepResourceGrid
    {
        private readonly Dictionary<IntVec3, (ThingDef def, int count)> cells = new Dictionary<IntVec3, (ThingDef, int)>();
        public ThingDef ThingDefAt(IntVec3 c) => cells.TryGetValue(c, out var v) ? v.def : null;
        public int CountAt(IntVec3 c) => cells.TryGetValue(c, out var v) ? v.count : 0;
        public void SetAt(IntVec3 c, ThingDef def, int count) { if (def == null || count <= 0) cells.Remove(c); else cells[c] = (def, count); }
    }

    public class MapPawns
    {
        private readonly Map map;
        public MapPawns(Map map) { this.map = map; }
        public List<Pawn> AllPawnsSpawned => map.listerThings.OfType<Pawn>().ToList();
        /// <summary>
        /// Same as the spawned pawns here; in the game AllPawns also counts the map's unspawned
        /// pawns, such as those held in containers.
        /// </summary>
        public List<Pawn> AllPawns => AllPawnsSpawned;
        public List<Pawn> FreeColonists => AllPawnsSpawned.Where(p => p.IsColonist).ToList();
    }

    public class Map : IExposable
    {
        public IntVec3 Size;
        public int uniqueID;
        public float outdoorTemperature = 21f;
        public TerrainDef baseTerrain;
        public ThingGrid thingGrid;
        public TerrainGrid terrainGrid;
        public FogGrid fogGrid = new FogGrid();
        public DeepResourceGrid deepResourceGrid = new DeepResourceGrid();
        public MapPawns mapPawns;
        public Verse.AI.Group.LordManager lordManager = new Verse.AI.Group.LordManager();
        public readonly List<Thing> listerThings = new List<Thing>();
        private Room[] rooms;
        private List<Thing> savedThings;

        public Map() { }
        public Map(int sizeX, int sizeZ) { Size = new IntVec3(sizeX, 1, sizeZ); Init(); }

        private void Init()
        {
            baseTerrain = DefDatabase<TerrainDef>.GetNamedSilentFail("Soil");
            thingGrid = new ThingGrid(this);
            terrainGrid = new TerrainGrid(this);
            mapPawns = new MapPawns(this);
        }

        public int CellIndex(IntVec3 c) => c.z * Size.x + c.x;
        public IEnumerable<IntVec3> AllCells { get { for (int z = 0; z < Size.z; z++) for (int x = 0; x < Size.x; x++) yield return new IntVec3(x, 0, z); } }

        internal void Notify_ThingAdded(Thing t) { listerThings.Add(t); foreach (var c in t.OccupiedCells(this)) thingGrid.ThingsListAt(c).Add(t); if (t.def.passability == Traversability.Impassable) DirtyRooms(); }
        internal void Notify_ThingRemoved(Thing t) { listerThings.Remove(t); foreach (var c in t.OccupiedCells(this)) thingGrid.ThingsListAt(c).Remove(t); if (t.def.passability == Traversability.Impassable) DirtyRooms(); }

        private void DirtyRooms()
        {
            if (rooms == null) return;
            var old = rooms;
            rooms = null;
            BuildRooms(old);
        }

        public Room GetRoom(IntVec3 c)
        {
            if (rooms == null) BuildRooms(null);
            return rooms[CellIndex(c)];
        }

        /// <summary>Flood fills the passable cells into rooms; a new room keeps the temperature of the old
        /// room its first cell was in.</summary>
        private void BuildRooms(Room[] old)
        {
            rooms = new Room[Size.x * Size.z];
            foreach (var start in AllCells)
            {
                // Only impassable things bound rooms, so doors and other pass-through things join
                // the rooms on both sides, unlike the game, where doors separate rooms.
                if (rooms[CellIndex(start)] != null || !start.Walkable(this)) continue;
                // Enclosed rooms keep their temperature except when heat is pushed or rooms are
                // rebuilt; in the game they also drift toward the outdoor temperature over time.
                var room = new Room { Temperature = old?[CellIndex(start)]?.Temperature ?? outdoorTemperature };
                var queue = new Queue<IntVec3>();
                queue.Enqueue(start);
                rooms[CellIndex(start)] = room;
                while (queue.Count > 0)
                {
                    var c = queue.Dequeue();
                    room.CellCount++;
                    if (c.x == 0 || c.z == 0 || c.x == Size.x - 1 || c.z == Size.z - 1) room.TouchesMapEdge = true;
                    foreach (var n in GenAdjFast.AdjacentCellsCardinal(c))
                        if (n.InBounds(this) && rooms[CellIndex(n)] == null && n.Walkable(this)) { rooms[CellIndex(n)] = room; queue.Enqueue(n); }
                }
                if (room.TouchesMapEdge) room.Temperature = outdoorTemperature;
            }
        }

        /// <summary>Ticks the spawned things whose def asks for a tick each game tick.</summary>
        public void MapTick()
        {
            // Things with Rare or Long tickers never tick in this stub; the game ticks them every
            // 250 and every 2000 ticks.
            foreach (var t in listerThings.ToList())
                if (t.Spawned && t.Map == this && t.def.tickerType == TickerType.Normal) t.DoTick();
        }

        public void ExposeData()
        {
            // Only size, ID and things are saved; terrain, fog, deep resources and room
            // temperatures come back at their defaults after loading, unlike the game, which saves
            // them.
            Scribe_Values.Look(ref Size, "size");
            Scribe_Values.Look(ref uniqueID, "uniqueID");
            if (Scribe.mode == LoadSaveMode.LoadingVars) Init();
            if (Scribe.mode == LoadSaveMode.Saving) savedThings = listerThings.ToList();
            Scribe_Collections.Look(ref savedThings, "things", LookMode.Deep);
            if (Scribe.mode == LoadSaveMode.PostLoadInit && savedThings != null)
                foreach (var t in savedThings) GenSpawn.Spawn(t, t.Position, this, t.Rotation, WipeMode.Vanish, true);
        }
    }

    public static class GridsUtility
    {
        public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
        public static List<Thing> GetThingList(this IntVec3 c, Map map) => map.thingGrid.ThingsListAt(c);
        public static Plant GetPlant(this IntVec3 c, Map map) => c.GetThingList(map).OfType<Plant>().FirstOrDefault();
        public static Room GetRoom(this IntVec3 c, Map map) => c.InBounds(map) ? map.GetRoom(c) : null;
        public static bool Walkable(this IntVec3 c, Map map) => c.InBounds(map) && !c.GetThingList(map).Any(t => t.def.passability == Traversability.Impassable);
        public static bool Standable(this IntVec3 c, Map map) => c.Walkable(map) && !c.GetThingList(map).Any(t => t.def.passability == Traversability.PassThroughOnly);
        public static bool Fogged(this IntVec3 c, Map map) => map.fogGrid.IsFogged(c);
    }

    public static class GenRadial
    {
        public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius, bool useCenter)
        {
            int r = (int)Math.Ceiling(radius);
            var cells = new List<IntVec3>();
            for (int dx = -r; dx <= r; dx++)
                for (int dz = -r; dz <= r; dz++)
                    if (dx * dx + dz * dz <= radius * radius && (useCenter || dx != 0 || dz != 0))
                        cells.Add(new IntVec3(center.x + dx, 0, center.z + dz));
            return cells.OrderBy(c => c.DistanceTo(center));
        }
    }

    public static class GenAdjFast
    {
        public static List<IntVec3> AdjacentCellsCardinal(IntVec3 c) => new List<IntVec3>
        {
            new IntVec3(c.x, 0, c.z + 1), new IntVec3(c.x + 1, 0, c.z), new IntVec3(c.x, 0, c.z - 1), new IntVec3(c.x - 1, 0, c.z)
        };
    }

    public static class CellFinder
    {
        /// <summary>
        /// maxTries is ignored: every cell of the square is checked, so a cell is found whenever
        /// any passes the validator, whereas the game gives up after a limited number of random
        /// tries.
        /// </summary>
        public static bool TryFindRandomCellNear(IntVec3 root, Map map, int squareRadius, Predicate<IntVec3> validator, out IntVec3 result, int maxTries = -1)
        {
            var cells = new List<IntVec3>();
            for (int dx = -squareRadius; dx <= squareRadius; dx++)
                for (int dz = -squareRadius; dz <= squareRadius; dz++)
                {
                    var c = new IntVec3(root.x + dx, 0, root.z + dz);
                    if (c.InBounds(map) && (validator == null || validator(c))) cells.Add(c);
                }
            result = cells.Count > 0 ? cells.RandomElement() : root;
            return cells.Count > 0;
        }

        public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius, Predicate<IntVec3> extraValidator = null) =>
            TryFindRandomCellNear(root, map, radius, c => c.Walkable(map) && c.InHorDistOf(root, radius) && (extraValidator == null || extraValidator(c)), out var r) ? r : root;
    }

    public static class GenTemperature
    {
        /// <summary>Heat energy spread over an enclosed room; rooms open to the map edge take the outdoor
        /// temperature, so heat pushed there is lost.</summary>
        public static bool PushHeat(IntVec3 c, Map map, float energy)
        {
            var room = c.GetRoom(map);
            if (room == null || room.TouchesMapEdge) return false;
            room.Temperature += energy / room.CellCount;
            return true;
        }
    }
}
