// Stands in for the game: a world of peds and vehicles that the host and the tests fill, and the
// script base class whose events they raise. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.UI;

namespace GTA
{
    public class Script
    {
        public event EventHandler Tick;
        public event EventHandler Aborted;
        public int Interval { get; set; }

        /// <summary>What the game does each frame; Drawn then holds what this tick drew.</summary>
        public void RaiseTick()
        {
            Drawn.Texts.Clear();
            Drawn.Rects.Clear();
            Tick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>What the game does when it unloads scripts.</summary>
        public void RaiseAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>What the script drew in the last tick: text elements, and DRAW_RECT's arguments.</summary>
    public static class Drawn
    {
        public static readonly List<TextElement> Texts = new List<TextElement>();
        public static readonly List<object[]> Rects = new List<object[]>();

        /// <summary>The captions drawn at each height, top first, those of one row joined by a space.</summary>
        public static string[] Rows() => Texts.GroupBy(t => t.Position.Y).OrderBy(r => r.Key)
            .Select(r => string.Join(" ", r.Select(t => t.Caption))).ToArray();
    }

    public class Entity
    {
        private static int lastHandle;
        public int Handle { get; } = ++lastHandle;
        public bool IsDead { get; set; }
    }

    public class Ped : Entity
    {
        internal Entity Killer;
        internal readonly HashSet<int> HurtBy = new HashSet<int>();

        public void Hurt(Entity by) => HurtBy.Add(by.Handle);

        /// <summary>Kills this ped; by is the source of death, or null when there is none.</summary>
        public void Kill(Entity by)
        {
            if (by != null) Hurt(by);
            Killer = by;
            IsDead = true;
        }
    }

    public class Vehicle : Entity
    {
        public Ped Driver { get; set; }
    }

    public static class World
    {
        private static readonly List<Entity> entities = new List<Entity>();
        internal static Ped Player;

        static World() => Clear();

        /// <summary>Empties the world and puts a new player's ped into it.</summary>
        public static void Clear()
        {
            entities.Clear();
            Player = CreatePed();
        }

        public static Ped CreatePed() => Add(new Ped());

        public static Vehicle CreateVehicle(Ped driver) => Add(new Vehicle { Driver = driver });

        private static T Add<T>(T entity) where T : Entity
        {
            entities.Add(entity);
            return entity;
        }

        public static Ped[] GetAllPeds() => entities.OfType<Ped>().ToArray();

        internal static Entity Find(int handle) => entities.FirstOrDefault(e => e.Handle == handle);
    }

    public static class Game
    {
        public static Player Player { get; } = new Player();
    }

    public class Player
    {
        public Ped Character => World.Player;
    }
}
