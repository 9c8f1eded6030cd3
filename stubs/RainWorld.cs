// Stand-in for Rain World itself: the game classes and members that the plug-in and the other stand-ins call, and only those.
// A plain game: no physics beyond position and velocity, no rendering beyond sprite properties, no sound beyond a record of what was played.
using System;
using System.Collections.Generic;
using System.Linq;
using RWCustom;
using UnityEngine;

public class ExtEnum<T> where T : ExtEnum<T>
{
    public static readonly List<string> values = new();
    public readonly string value;

    public ExtEnum(string value, bool register)
    {
        this.value = value;
        if (register && !values.Contains(value))
            values.Add(value);
    }

    public override bool Equals(object obj) => obj is T other && other.value == value;
    public override int GetHashCode() => value.GetHashCode();
    public override string ToString() => value;
    public static bool operator ==(ExtEnum<T> a, ExtEnum<T> b) => a?.value == b?.value;
    public static bool operator !=(ExtEnum<T> a, ExtEnum<T> b) => !(a == b);
}

public class SoundID(string value, bool register = false) : ExtEnum<SoundID>(value, register)
{
    public static readonly SoundID Vulture_Jet_LOOP = new(nameof(Vulture_Jet_LOOP), true);
    public static readonly SoundID Gate_Clamp_Lock = new(nameof(Gate_Clamp_Lock), true);
    public static readonly SoundID Slugcat_Stash_Spear_On_Back = new(nameof(Slugcat_Stash_Spear_On_Back), true);
    public static readonly SoundID Slugcat_Throw_Creature = new(nameof(Slugcat_Throw_Creature), true);
    public static readonly SoundID Bomb_Explode = new(nameof(Bomb_Explode), true);
}

public class RainWorld : MonoBehaviour
{
    public Options options = new();

    /// <summary>
    /// Its own body is empty, so only the plug-in's hooks do anything; the game's PostModsInit does
    /// its own work after mods load.
    /// </summary>
    public void PostModsInit() => On.RainWorld.Run(this, self => { });
}

public class Options
{
    public Vector2 ScreenSize = new(1366f, 768f);
}

public class RainWorldGame
{
    int nextID;

    public EntityID GetNewID() => new(-1, nextID++);
}

public struct EntityID(int spawner, int number)
{
    public int spawner = spawner, number = number;

    public override string ToString() => $"ID.{spawner}.{number}";
}

public struct WorldCoordinate(int room, int x, int y, int abstractNode)
{
    public int room = room, x = x, y = y, abstractNode = abstractNode;

    public IntVector2 Tile => new(x, y);
    public override string ToString() => $"{room}.{x}.{y}.{abstractNode}";
}

public class World(RainWorldGame game)
{
    public readonly RainWorldGame game = game;
    public readonly List<AbstractRoom> abstractRooms = new();

    /// <summary>
    /// Indexes the list by the coordinate's room number directly; the game's World subtracts the
    /// index of its first room.
    /// </summary>
    public AbstractRoom GetAbstractRoom(WorldCoordinate pos) => abstractRooms[pos.room];
}

public class AbstractRoom
{
    public readonly int index;
    public readonly List<AbstractPhysicalObject> entities = new();
    public Room realizedRoom;

    public AbstractRoom(World world)
    {
        index = world.abstractRooms.Count;
        world.abstractRooms.Add(this);
    }

    public void AddEntity(AbstractPhysicalObject entity) => entities.Add(entity);
    public void RemoveEntity(AbstractPhysicalObject entity) => entities.Remove(entity);
}

public class Room
{
    public readonly World world;
    public readonly RainWorldGame game;
    public readonly AbstractRoom abstractRoom;
    public readonly List<UpdatableAndDeletable> updateList = new();
    public readonly List<PhysicalObject>[] physicalObjects = [new(), new(), new()];
    public readonly List<ChunkSoundEmitter> soundsPlayed = new();

    public Room(World world, AbstractRoom abstractRoom)
    {
        this.world = world;
        game = world.game;
        this.abstractRoom = abstractRoom;
        abstractRoom.realizedRoom = this;
    }

    public void AddObject(UpdatableAndDeletable obj)
    {
        obj.room = this;
        updateList.Add(obj);
        if (obj is PhysicalObject physical)
            physicalObjects[physical.collisionLayer].Add(physical);
    }

    // One tick: each object updated once, then what is slated for deletion dropped.
    public void Update(bool eu)
    {
        foreach (UpdatableAndDeletable obj in updateList.ToArray())
            if (!obj.slatedForDeletetion)
                obj.Update(eu);
        updateList.RemoveAll(obj => obj.slatedForDeletetion);
        foreach (List<PhysicalObject> layer in physicalObjects)
            layer.RemoveAll(obj => obj.slatedForDeletetion);
    }

    public Vector2 MiddleOfTile(IntVector2 tile) => new(tile.x * 20f + 10f, tile.y * 20f + 10f);
    public Vector2 MiddleOfTile(WorldCoordinate pos) => MiddleOfTile(pos.Tile);
    public WorldCoordinate GetWorldCoordinate(Vector2 pos) => new(abstractRoom.index, (int)Math.Floor(pos.x / 20f), (int)Math.Floor(pos.y / 20f), -1);

    public ChunkSoundEmitter PlaySound(SoundID soundId, BodyChunk chunk) => PlaySound(soundId, chunk, false, 1f, 1f);

    /// <summary>
    /// Plays nothing: the chunk and the loop flag are ignored and the emitter is only kept in
    /// soundsPlayed, while the game's emitter follows the chunk and makes a sound.
    /// </summary>
    public ChunkSoundEmitter PlaySound(SoundID soundId, BodyChunk chunk, bool loop, float vol, float pitch)
    {
        ChunkSoundEmitter emitter = new(soundId, vol, pitch);
        soundsPlayed.Add(emitter);
        return emitter;
    }
}

public class ChunkSoundEmitter(SoundID soundId, float volume, float pitch)
{
    public readonly SoundID soundId = soundId;
    public float volume = volume, pitch = pitch;
    public bool alive = true, requireActiveUpkeep;
}

public class AbstractPhysicalObject(World world, AbstractPhysicalObject.AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID)
{
    public class AbstractObjectType(string value, bool register = false) : ExtEnum<AbstractObjectType>(value, register);

    public class AbstractObjectStick(AbstractPhysicalObject A, AbstractPhysicalObject B)
    {
        public void Deactivate()
        {
            A.stuckObjects.Remove(this);
            B.stuckObjects.Remove(this);
        }
    }

    public World world = world;
    public AbstractObjectType type = type;
    public PhysicalObject realizedObject = realizedObject;
    public WorldCoordinate pos = pos;
    public EntityID ID = ID;
    public readonly List<AbstractObjectStick> stuckObjects = new();

    public AbstractRoom Room => world.GetAbstractRoom(pos);

    // The game realizes no object of a type it does not know: mods do, through the hook.
    public virtual void Realize() => On.AbstractPhysicalObject.Run(this, self => { });

    public void RealizeInRoom()
    {
        Realize();
        realizedObject?.PlaceInRoom(Room.realizedRoom);
    }
}

/// <summary>
/// Every abstract creature gets the type "Slugcat" and realizes as a Player; the game's creatures
/// have the Creature object type and are realized according to their template.
/// </summary>
public class AbstractCreature(World world, WorldCoordinate pos, EntityID ID) : AbstractPhysicalObject(world, new AbstractObjectType("Slugcat"), null, pos, ID)
{
    public override void Realize() => realizedObject ??= new Player(this, world);
}

public class UpdatableAndDeletable
{
    public Room room;
    public bool slatedForDeletetion;

    public virtual void Update(bool eu) { }
    public virtual void Destroy() => slatedForDeletetion = true;
}

public class BodyChunk(PhysicalObject owner, int index, Vector2 pos, float rad, float mass)
{
    public Vector2 pos = pos, lastPos = pos, vel;
    public float loudness;
    public bool collideWithObjects = true;

    public void HardSetPosition(Vector2 newPos)
    {
        pos = lastPos = newPos;
        vel = Vector2.zero;
    }
}

public class PhysicalObject(AbstractPhysicalObject abstractPhysicalObject) : UpdatableAndDeletable
{
    public class BodyChunkConnection { }

    public readonly AbstractPhysicalObject abstractPhysicalObject = abstractPhysicalObject;
    public BodyChunk[] bodyChunks;
    public BodyChunkConnection[] bodyChunkConnections;
    public float airFriction, gravity, bounce, surfaceFriction, waterFriction, buoyancy;
    public int collisionLayer;
    public readonly List<Creature.Grasp> grabbedBy = new();
    public GraphicsModule graphicsModule;

    public BodyChunk firstChunk => bodyChunks[0];

    public bool CollideWithObjects
    {
        get => firstChunk.collideWithObjects;
        set { foreach (BodyChunk chunk in bodyChunks) chunk.collideWithObjects = value; }
    }

    /// <summary>
    /// Only moves each chunk by its velocity: gravity, the friction and bounce fields, and
    /// collisions with terrain or objects are all ignored, unlike the game's physics.
    /// </summary>
    public override void Update(bool eu)
    {
        foreach (BodyChunk chunk in bodyChunks)
        {
            chunk.lastPos = chunk.pos;
            chunk.pos += chunk.vel;
        }
    }

    public virtual void PlaceInRoom(Room placeRoom) => placeRoom.AddObject(this);
    public virtual void NewRoom(Room newRoom) => room = newRoom;
    public virtual void HitByWeapon(Weapon weapon) { }
}

public class PlayerCarryableItem(AbstractPhysicalObject abstractPhysicalObject) : PhysicalObject(abstractPhysicalObject);

public class Weapon : PlayerCarryableItem
{
    public Weapon(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject) => bodyChunks = [new BodyChunk(this, 0, Vector2.zero, 5f, 0.1f)];
}

public class Scavenger;

public class GraphicsModule;

public class GenericBodyPart
{
    public Vector2 pos;
}

public class PlayerGraphics : GraphicsModule
{
    public readonly GenericBodyPart head = new();
    public int blink, swallowing;
}

public class Creature(AbstractCreature abstractCreature) : PhysicalObject(abstractCreature)
{
    public class Grasp(Creature grabber, PhysicalObject grabbed, int graspUsed)
    {
        public enum Shareability { CanNotShare }

        public readonly Creature grabber = grabber;
        public readonly PhysicalObject grabbed = grabbed;

        public void Release()
        {
            grabber.grasps[graspUsed] = null;
            grabbed.grabbedBy.Remove(this);
        }
    }

    public readonly Grasp[] grasps = new Grasp[2];

    public AbstractCreature abstractCreature => abstractPhysicalObject as AbstractCreature;
    public BodyChunk mainBodyChunk => bodyChunks[0];

    /// <summary>
    /// Always succeeds and puts the new grasp in that hand without releasing one already there; the
    /// arguments after the hand are ignored, while the game weighs shareability and dominance.
    /// </summary>
    public virtual bool Grab(PhysicalObject obj, int graspUsed, int chunkGrabbed, Grasp.Shareability shareability, float dominance, bool overrideEquallyDominant, bool pacifying)
    {
        grasps[graspUsed] = new Grasp(this, obj, graspUsed);
        obj.grabbedBy.Add(grasps[graspUsed]);
        return true;
    }
}

public class Player : Creature
{
    public struct InputPackage
    {
        public int x, y;
        public bool thrw, pckp;
    }

    public enum ObjectGrabability { CantGrab, OneHand, BigOneHand }

    public class AbstractOnBackStick(AbstractPhysicalObject player, AbstractPhysicalObject item) : AbstractPhysicalObject.AbstractObjectStick(player, item);

    // input[0] is this tick's, set by the host; input[1] the last tick's.
    public readonly InputPackage[] input = new InputPackage[10];

    public Player(AbstractCreature abstractCreature, World world) : base(abstractCreature)
    {
        bodyChunks = [new BodyChunk(this, 0, Vector2.zero, 9f, 0.35f), new BodyChunk(this, 1, Vector2.zero, 8f, 0.35f)];
        graphicsModule = new PlayerGraphics();
    }

    public override void PlaceInRoom(Room placeRoom)
    {
        base.PlaceInRoom(placeRoom);
        bodyChunks[0].HardSetPosition(placeRoom.MiddleOfTile(abstractPhysicalObject.pos));
        bodyChunks[1].HardSetPosition(bodyChunks[0].pos + Vector2.down * 17f);
    }

    // Moves, keeps what it holds in its hands, and throws the first throwable thing it holds when throw is pressed.
    public override void Update(bool eu)
    {
        base.Update(eu);
        (graphicsModule as PlayerGraphics).head.pos = bodyChunks[0].pos + Vector2.up * 5f;
        for (int i = 0; i < 2; i++)
            grasps[i]?.grabbed.firstChunk.HardSetPosition(mainBodyChunk.pos + Vector2.right * (i == 0 ? -10f : 10f));
        int thrown = Array.FindIndex(grasps, grasp => grasp != null && IsObjectThrowable(grasp.grabbed));
        if (input[0].thrw && !input[1].thrw && thrown >= 0)
            ThrowObject(thrown, eu);
        Array.Copy(input, 0, input, 1, input.Length - 1);
    }

    public void ThrowObject(int grasp, bool eu) => On.Player.Run(this, grasp, eu, (self, g, e) =>
    {
        PhysicalObject obj = self.grasps[g].grabbed;
        self.grasps[g].Release();
        // Releases the object and sends it at 40 to the right, or to the left when the x input is
        // below zero; y input and aim are ignored, and the game's throw also depends on the
        // object's kind.
        obj.firstChunk.vel = Vector2.right * (self.input[0].x < 0 ? -40f : 40f);
    });

    public ObjectGrabability Grabability(PhysicalObject obj)
    {
        // Everything is one-handed unless a fisob's properties say otherwise; the game's own
        // default differs by object.
        ObjectGrabability grabability = ObjectGrabability.OneHand;
        Fisobs.Core.Content.Properties(obj)?.Grabability(this, ref grabability);
        return grabability;
    }

    public bool IsObjectThrowable(PhysicalObject obj)
    {
        // Anything counts as throwable unless a fisob says otherwise, where the game refuses some
        // objects.
        bool throwable = true;
        Fisobs.Core.Content.Properties(obj)?.Throwable(this, ref throwable);
        return throwable;
    }
}

public interface IDrawable
{
    void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
    void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
    void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
}

public class CosmeticSprite : UpdatableAndDeletable, IDrawable
{
    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) { }
    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) { }
    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) { }

    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner ??= rCam.ReturnFContainer("Items");
        foreach (FSprite sprite in sLeaser.sprites)
            newContatiner.AddChild(sprite);
    }
}

public struct RoomPalette
{
    public Color blackColor;
}

public class RoomCamera(Room room)
{
    public class SpriteLeaser(IDrawable drawableObject)
    {
        public readonly IDrawable drawableObject = drawableObject;
        public FSprite[] sprites;
        public bool deleteMeNextFrame;

        public void CleanSpritesAndRemove()
        {
            deleteMeNextFrame = true;
            foreach (FSprite sprite in sprites)
                sprite.RemoveFromContainer();
        }
    }

    public readonly Room room = room;
    public Vector2 pos;
    public RoomPalette currentPalette = new() { blackColor = Color.black };
    public readonly List<SpriteLeaser> spriteLeasers = new();
    readonly Dictionary<string, FContainer> containers = new();

    public FContainer ReturnFContainer(string layerName) => containers.TryGetValue(layerName, out FContainer container) ? container : containers[layerName] = new FContainer();

    // One frame: a SpriteLeaser for each drawable new in the room, then each drawn; one cleaned is gone.
    public void DrawUpdate(float timeStacker)
    {
        // New drawables are found by scanning the room's objects each frame; in the game,
        // Room.AddObject hands each new drawable to the cameras.
        foreach (IDrawable drawable in room.updateList.OfType<IDrawable>().Where(d => !spriteLeasers.Any(s => s.drawableObject == d)).ToList())
        {
            SpriteLeaser sLeaser = new(drawable);
            drawable.InitiateSprites(sLeaser, this);
            drawable.ApplyPalette(sLeaser, this, currentPalette);
            spriteLeasers.Add(sLeaser);
        }
        foreach (SpriteLeaser sLeaser in spriteLeasers)
            sLeaser.drawableObject.DrawSprites(sLeaser, this, timeStacker, pos);
        spriteLeasers.RemoveAll(s => s.deleteMeNextFrame);
    }
}

namespace HUD
{
    public class HudPart(HUD hud)
    {
        public HUD hud = hud;

        public virtual void Update() { }
        public virtual void Draw(float timeStacker) { }
        public virtual void ClearSprites() { }
    }

    public class FoodMeter(HUD hud) : HudPart(hud)
    {
        public float fade;
    }

    public class HUD(FContainer[] fContainers, RainWorld rainWorld, object owner)
    {
        public readonly FContainer[] fContainers = fContainers;
        public readonly RainWorld rainWorld = rainWorld;
        public readonly object owner = owner;
        public readonly List<HudPart> parts = new();
        public FoodMeter foodMeter;
        public bool HideGeneralHud;

        public void AddPart(HudPart part) => parts.Add(part);
        /// <summary>
        /// The single-player HUD here is only a food meter, where the game's also has the karma
        /// meter, the map and other parts.
        /// </summary>
        public void InitSinglePlayerHud(RoomCamera cam) => On.HUD.HUD.Run(this, cam, (self, c) => self.AddPart(self.foodMeter = new FoodMeter(self)));

        public void Update()
        {
            foreach (HudPart part in parts)
                part.Update();
        }

        public void Draw(float timeStacker)
        {
            foreach (HudPart part in parts)
                part.Draw(timeStacker);
        }
    }
}

namespace MultiplayerUnlocks
{
    public class SandboxUnlockID(string value, bool register = false) : ExtEnum<SandboxUnlockID>(value, register)
    {
        public static readonly SandboxUnlockID ScavengerBomb = new(nameof(ScavengerBomb), true);
    }
}

namespace RWCustom
{
    public struct IntVector2(int x, int y)
    {
        public int x = x, y = y;
    }

    public static class Custom
    {
        // Degrees from a towards b, clockwise from straight up, as Futile turns a sprite.
        public static float AimFromOneVectorToAnother(Vector2 a, Vector2 b) => (float)(Math.Atan2(b.x - a.x, b.y - a.y) * 180.0 / Math.PI);

        // vec turned clockwise by degrees about the point around.
        public static Vector2 RotateAroundVector(Vector2 vec, Vector2 around, float degrees)
        {
            double r = degrees * Math.PI / 180.0;
            Vector2 d = vec - around;
            return around + new Vector2((float)(d.x * Math.Cos(r) + d.y * Math.Sin(r)), (float)(d.y * Math.Cos(r) - d.x * Math.Sin(r)));
        }
    }
}
