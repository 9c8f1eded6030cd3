// Stand-in for Fisobs, the mod that lets others add items to Rain World: a small working replacement.
// It keeps each fisob by its type, gives an item's save string with its custom data, loads that string back
// and spawns sandbox unlocks through the fisob's Parse, and answers the game's questions from the fisob's Properties.
using System;
using System.Collections.Generic;
using Fisobs.Items;
using Fisobs.Sandbox;
using MultiplayerUnlocks;

namespace Fisobs.Core
{
    public abstract class Fisob(AbstractPhysicalObject.AbstractObjectType type)
    {
        public readonly AbstractPhysicalObject.AbstractObjectType Type = type;
        internal readonly List<SandboxUnlock> unlocks = new();

        public SandboxPerformanceCost SandboxPerformanceCost { get; set; }

        public void RegisterUnlock(SandboxUnlockID type, SandboxUnlockID parent = null, int data = 0) => unlocks.Add(new SandboxUnlock(type));

        public abstract AbstractPhysicalObject Parse(World world, EntitySaveData entitySaveData, SandboxUnlock unlock);

        public virtual ItemProperties Properties(PhysicalObject forObject) => null;
    }

    public readonly struct EntitySaveData(AbstractPhysicalObject.AbstractObjectType type, EntityID id, WorldCoordinate pos, string customData)
    {
        public readonly AbstractPhysicalObject.AbstractObjectType Type = type;
        public readonly EntityID ID = id;
        public readonly WorldCoordinate Pos = pos;
        public readonly string CustomData = customData;
    }

    public static class Content
    {
        static readonly Dictionary<AbstractPhysicalObject.AbstractObjectType, Fisob> fisobs = new();

        public static void Register(Fisob fisob) => fisobs.Add(fisob.Type, fisob);

        internal static ItemProperties Properties(PhysicalObject obj) => fisobs.TryGetValue(obj.abstractPhysicalObject.type, out Fisob fisob) ? fisob.Properties(obj) : null;

        // The game loading a saved object: a registered fisob parses its own type, with its custom data.
        public static AbstractPhysicalObject Load(World world, string save)
        {
            string[] parts = save.Split(new[] { "<oA>" }, StringSplitOptions.None);
            int[] id = Array.ConvertAll(parts[0].Split('.'), s => int.TryParse(s, out int n) ? n : 0), pos = Array.ConvertAll(parts[2].Split('.'), int.Parse);
            EntitySaveData data = new(new(parts[1]), new EntityID(id[1], id[2]), new WorldCoordinate(pos[0], pos[1], pos[2], pos[3]), parts.Length > 3 ? parts[3] : "");
            return fisobs.TryGetValue(data.Type, out Fisob fisob) ? fisob.Parse(world, data, null) : new AbstractPhysicalObject(world, data.Type, null, data.Pos, data.ID);
        }

        // The sandbox spawning an unlock: the fisob that registered it parses it, with that unlock.
        public static AbstractPhysicalObject Spawn(World world, SandboxUnlockID unlockID, WorldCoordinate pos, EntityID id)
        {
            foreach (Fisob fisob in fisobs.Values)
                foreach (SandboxUnlock unlock in fisob.unlocks)
                    if (unlock.Type == unlockID)
                        return fisob.Parse(world, new EntitySaveData(fisob.Type, id, pos, ""), unlock);
            return null;
        }
    }

    public static class Ext
    {
        // The game's save string of an object (ID, type, position), with the fisob's custom data after it.
        public static string SaveToString(this AbstractPhysicalObject self, string customData) => string.Join("<oA>", self.ID, self.type, self.pos, customData);
    }
}

namespace Fisobs.Items
{
    public abstract class ItemProperties
    {
        public virtual void Throwable(Player player, ref bool throwable) { }
        public virtual void ScavCollectScore(Scavenger scavenger, ref int score) { }
        public virtual void ScavWeaponPickupScore(Scavenger scav, ref int score) { }
        public virtual void ScavWeaponUseScore(Scavenger scav, ref int score) { }
        public virtual void Grabability(Player player, ref Player.ObjectGrabability grabability) { }
    }
}

namespace Fisobs.Sandbox
{
    public sealed class SandboxUnlock(SandboxUnlockID type)
    {
        public SandboxUnlockID Type { get; } = type;
    }

    public readonly struct SandboxPerformanceCost(float linear, float exponential);
}
