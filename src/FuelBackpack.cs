/*
 * Implements a carryable fuel backpack with two tank slots, kept in its abstract object's Fuel
 * array, where a negative value marks an empty slot. While a player holds it, Update reads that
 * player's input: pickup alone loads nearby liquid gas tanks, pickup with up held for 30 frames
 * puts it on the player's back, and throw ejects a loaded slot as a new liquid tank. While it is
 * worn, Update pins it to the player and keeps backPos and rotation, which DrawSprites
 * interpolates and BackpackCable reads to anchor a chain of points running to a flamethrower.
 */
using System.Collections.Generic;
using System.Linq;
using RWCustom;
using UnityEngine;

namespace Flamethrower;
public class FuelBackpack : PlayerCarryableItem, IDrawable
{
    /// <summary>
    /// The abstract backpack; its Fuel array is read at indexes 0 and 1 throughout, each negative
    /// when that slot holds no tank.
    /// </summary>
    public AbstractFuelBackpack Abstr
    {
        get;
    }
    /// <summary>
    /// One body chunk with no connections; the gravity of 0.9 set here is the value that taking the
    /// backpack off restores after wearing it sets gravity to 0.
    /// </summary>
    public FuelBackpack(AbstractFuelBackpack abstr, Vector2 pos, Vector2 vel) : base(abstr)
    {
        Abstr = abstr;
        base.bodyChunks = new BodyChunk[1];
        base.bodyChunks[0] = new BodyChunk(this, 0, Vector2.zero, 10f, 0.35f);
        base.bodyChunkConnections = new PhysicalObject.BodyChunkConnection[0];
        base.airFriction = 0.999f;
        base.gravity = 0.9f;
        this.bounce = 0f;
        this.surfaceFriction = 0.4f;
        this.collisionLayer = 1;
        base.waterFriction = 0.98f;
        base.buoyancy = 0.4f;
        base.firstChunk.loudness = 4f;
    }

    public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {

    }

    public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {

        // Eight sprites in two sets: 0 and 1 are the full and empty bodies and 4 and 5 the left
        // and right tanks for the ground, while 2, 3, 6 and 7 repeat those images for the back.
        sLeaser.sprites = new FSprite[8];
        sLeaser.sprites[0] = new FSprite("FullLiquidFlamethrowerBackpack", true);
        sLeaser.sprites[1] = new FSprite("EmptyLiquidFlamethrowerBackpack", true);
        sLeaser.sprites[2] = new FSprite("FullLiquidFlamethrowerBackpack", true);
        sLeaser.sprites[3] = new FSprite("EmptyLiquidFlamethrowerBackpack", true);
        sLeaser.sprites[4] = new FSprite("LeftLiquidFlamethrowerBackpack", true);
        sLeaser.sprites[5] = new FSprite("RightLiquidFlamethrowerBackpack", true);
        sLeaser.sprites[6] = new FSprite("LeftLiquidFlamethrowerBackpack", true);
        sLeaser.sprites[7] = new FSprite("RightLiquidFlamethrowerBackpack", true);
        sLeaser.sprites[0].scale = 1.1f;
        sLeaser.sprites[1].scale = 1.1f;
        sLeaser.sprites[2].scale = 1.1f;
        sLeaser.sprites[3].scale = 1.1f;
        sLeaser.sprites[4].scale = 1.1f;
        sLeaser.sprites[5].scale = 1.1f;
        sLeaser.sprites[6].scale = 1.1f;
        sLeaser.sprites[7].scale = 1.1f;
        // Every sprite starts hidden, here and after the anchors below; DrawSprites sets
        // visibility each frame.
        sLeaser.sprites[2].isVisible = false;
        sLeaser.sprites[3].isVisible = false;
        sLeaser.sprites[0].isVisible = false;
        sLeaser.sprites[1].isVisible = false;
        // The back sprites are anchored a quarter of the way up, so they rotate about a point
        // below their centre while following backPos.
        sLeaser.sprites[2].anchorY = 0.25f;
        sLeaser.sprites[3].anchorY = 0.25f;
        sLeaser.sprites[6].anchorY = 0.25f;
        sLeaser.sprites[7].anchorY = 0.25f;
        sLeaser.sprites[4].isVisible = false;
        sLeaser.sprites[5].isVisible = false;
        sLeaser.sprites[6].isVisible = false;
        sLeaser.sprites[7].isVisible = false;



        AddToContainer(sLeaser, rCam, null);
    }

    /// <summary>
    /// Positions are lerped from last to current values by timeStacker, then shifted by camPos into
    /// screen space; when worn they use backPos and rotation from Update, otherwise the body
    /// chunk's positions.
    /// </summary>
    public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        if (playerOnBackOf != null) {
            sLeaser.sprites[2].rotation = Mathf.Lerp(lastRotation, rotation, timeStacker);
            sLeaser.sprites[3].rotation = Mathf.Lerp(lastRotation, rotation, timeStacker);
            sLeaser.sprites[0].isVisible = false;
            sLeaser.sprites[1].isVisible = false;
            sLeaser.sprites[3].isVisible = true;
            sLeaser.sprites[4].isVisible = false;
            sLeaser.sprites[5].isVisible = false;
            // A tank sprite shows only while its slot is zero or more, so a slot emptied to -1
            // hides it while a loaded tank holding 0 fuel still shows.
            sLeaser.sprites[6].isVisible = Abstr.Fuel[0] >= 0;
            sLeaser.sprites[7].isVisible = Abstr.Fuel[1] >= 0;
            sLeaser.sprites[2].x = Mathf.Lerp(lastBackPos.x, backPos.x, timeStacker) - camPos.x;
            sLeaser.sprites[2].y = Mathf.Lerp(lastBackPos.y, backPos.y, timeStacker) - camPos.y;
            sLeaser.sprites[3].x = Mathf.Lerp(lastBackPos.x, backPos.x, timeStacker) - camPos.x;
            sLeaser.sprites[3].y = Mathf.Lerp(lastBackPos.y, backPos.y, timeStacker) - camPos.y;
            sLeaser.sprites[6].x = Mathf.Lerp(lastBackPos.x, backPos.x, timeStacker) - camPos.x;
            sLeaser.sprites[6].y = Mathf.Lerp(lastBackPos.y, backPos.y, timeStacker) - camPos.y;
            sLeaser.sprites[7].x = Mathf.Lerp(lastBackPos.x, backPos.x, timeStacker) - camPos.x;
            sLeaser.sprites[7].y = Mathf.Lerp(lastBackPos.y, backPos.y, timeStacker) - camPos.y;
        } else {
            sLeaser.sprites[1].isVisible = true;
            sLeaser.sprites[4].isVisible = Abstr.Fuel[0] >= 0;
            sLeaser.sprites[5].isVisible = Abstr.Fuel[1] >= 0;
            sLeaser.sprites[6].isVisible = false;
            sLeaser.sprites[7].isVisible = false;
            sLeaser.sprites[2].isVisible = false;
            sLeaser.sprites[3].isVisible = false;
            sLeaser.sprites[0].x = Mathf.Lerp(firstChunk.lastPos.x, firstChunk.pos.x, timeStacker) - camPos.x;
            sLeaser.sprites[0].y = Mathf.Lerp(firstChunk.lastPos.y, firstChunk.pos.y, timeStacker) - camPos.y;
            sLeaser.sprites[1].x = Mathf.Lerp(firstChunk.lastPos.x, firstChunk.pos.x, timeStacker) - camPos.x;
            sLeaser.sprites[1].y = Mathf.Lerp(firstChunk.lastPos.y, firstChunk.pos.y, timeStacker) - camPos.y;
            sLeaser.sprites[4].x = Mathf.Lerp(firstChunk.lastPos.x, firstChunk.pos.x, timeStacker) - camPos.x;
            sLeaser.sprites[4].y = Mathf.Lerp(firstChunk.lastPos.y, firstChunk.pos.y, timeStacker) - camPos.y;
            sLeaser.sprites[5].x = Mathf.Lerp(firstChunk.lastPos.x, firstChunk.pos.x, timeStacker) - camPos.x;
            sLeaser.sprites[5].y = Mathf.Lerp(firstChunk.lastPos.y, firstChunk.pos.y, timeStacker) - camPos.y;
        }
        // Being slated for deletion or leaving the camera's room releases the sprites.
        if (base.slatedForDeletetion || this.room != rCam.room)
        {
            sLeaser.CleanSpritesAndRemove();
        }
    }

    /// <summary>
    /// Frames that throw has been held while a slot is loaded; a tank is ejected only when this
    /// reaches 1, so each press ejects at most one, and loading waits while it is nonzero.
    /// </summary>
    int dettachCounter = 0;

    /// <summary>
    /// Ground sprites go to the given container, defaulting to Items; back sprites always go to
    /// Background whatever is passed.
    /// </summary>
    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        if (newContatiner == null)
        {
            newContatiner = rCam.ReturnFContainer("Items");
        }
        sLeaser.sprites[0].RemoveFromContainer();
        newContatiner.AddChild(sLeaser.sprites[0]);
        sLeaser.sprites[1].RemoveFromContainer();
        newContatiner.AddChild(sLeaser.sprites[1]);
        sLeaser.sprites[4].RemoveFromContainer();
        newContatiner.AddChild(sLeaser.sprites[4]);
        sLeaser.sprites[5].RemoveFromContainer();
        newContatiner.AddChild(sLeaser.sprites[5]);
        sLeaser.sprites[2].RemoveFromContainer();
        rCam.ReturnFContainer("Background").AddChild(sLeaser.sprites[2]);
        sLeaser.sprites[3].RemoveFromContainer();
        rCam.ReturnFContainer("Background").AddChild(sLeaser.sprites[3]);
        sLeaser.sprites[6].RemoveFromContainer();
        rCam.ReturnFContainer("Background").AddChild(sLeaser.sprites[6]);
        sLeaser.sprites[7].RemoveFromContainer();
        rCam.ReturnFContainer("Background").AddChild(sLeaser.sprites[7]);
    }

    /// <summary>
    /// Snaps the chunk to the centre of the abstract object's tile before NewRoom.
    /// </summary>
    public override void PlaceInRoom(Room placeRoom)
    {
        base.PlaceInRoom(placeRoom);
        for (int i = 0; i < base.bodyChunks.Length; i++)
        {
            base.bodyChunks[i].HardSetPosition(placeRoom.MiddleOfTile(base.abstractPhysicalObject.pos));
        }
        this.NewRoom(placeRoom);
    }

    /// <summary>
    /// The player wearing the backpack, or null while it lies loose or is held; this choice splits
    /// both Update and DrawSprites.
    /// </summary>
    public Player playerOnBackOf;
    /// <summary>
    /// Frames a hold gesture has lasted; reaching 30 puts the backpack on or takes it off.
    /// </summary>
    int backCounter = 0;

    Player.AbstractOnBackStick gripStick;
    /// <summary>
    /// Maps each wearing player to its backpack; created in the plugin's OnEnable, and Add throws
    /// for a player already present.
    /// </summary>
    public static Dictionary<Player,FuelBackpack> backpacksOnPlayers;

    public override void Update(bool eu)
    {
        if (playerOnBackOf == null) {
            // Only the first grasp is checked, and only a player holding it drives the input
            // below.
            if (grabbedBy.Count > 0) {
                if (grabbedBy[0].grabber is Player) {
                    Player p = grabbedBy[0].grabber as Player;
                    Player.InputPackage input = p.input[0];
                    // Pickup with no horizontal input starts both gestures and vertical input
                    // picks which; pickup with down does neither and leaves backCounter unchanged.
                    if (input.pckp && input.x == 0) {
                        if (input.y == 0) {
                            // fueling
                            if ((Abstr.Fuel[0] < 0 || Abstr.Fuel[1] < 0)) {
                                // Loading runs only while some slot is negative and throw is not
                                // held, scanning every object in the room for liquid gas tanks.
                                if (dettachCounter == 0) {
                                    for (int l = 0; l < this.room.physicalObjects.Length; l++)
                                    {
                                        for (int m = 0; m < this.room.physicalObjects[l].Count; m++)
                                        {
                                            if (!this.room.physicalObjects[l][m].slatedForDeletetion)
                                            {
                                                GasTank item = this.room.physicalObjects[l][m] as GasTank;
                                                if (item != null && item.liquid) {
                                                    float distance = Vector2.Distance(p.mainBodyChunk.pos, this.room.physicalObjects[l][m].firstChunk.pos);
                                                    // A tank within 45 units of the player's main chunk
                                                    // that has not exploded is consumed; for example one
                                                    // 40 units away loads and one 50 away does not.
                                                    if (distance <= 45f && !item.Abstr.Exploded)
                                                    {
                                                        // Slot 0 takes the value when it is negative,
                                                        // otherwise slot 1 does; negative tank fuel is
                                                        // stored as 0.
                                                        if (Abstr.Fuel[0] < 0)
                                                        {
                                                            Abstr.Fuel[0] = Mathf.Max(item.Abstr.Fuel, 0);
                                                        }
                                                        else {
                                                            Abstr.Fuel[1] = Mathf.Max(item.Abstr.Fuel, 0);
                                                        }
                                                        
                                                        room.PlaySound(SoundID.Gate_Clamp_Lock, p.mainBodyChunk,false,0.5f,2.5f);

                                                        item.Destroy();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (input.y > 0) {
                            // Counts frames of pickup plus up; at 30 the player lets go, a back
                            // stick is added, the player is recorded in backpacksOnPlayers and
                            // gravity is switched off.
                            backCounter++;
                            (p.graphicsModule as PlayerGraphics).blink = 5;
                            if (backCounter >= 30) {
                                grabbedBy[0].Release();
                                (p.graphicsModule as PlayerGraphics).swallowing = 10;
                                gripStick = new Player.AbstractOnBackStick(p.abstractCreature, Abstr);
                                p.abstractCreature.stuckObjects.Add(gripStick);
                                p.room.PlaySound(SoundID.Slugcat_Stash_Spear_On_Back, p.mainBodyChunk);
                                backpacksOnPlayers.Add(p, this);
                                playerOnBackOf = p;
                                this.gravity = 0;
                                rotation = Custom.AimFromOneVectorToAnother((playerOnBackOf.graphicsModule as PlayerGraphics).head.pos, playerOnBackOf.bodyChunks[0].pos);
                            }
                        }
                    }
                    else {
                        // Releasing pickup or pressing sideways resets the count, so the hold
                        // starts over.
                        if (backCounter > 0) {
                            backCounter = 0;
                        }
                    }
                    // Throw ejects a loaded tank rather than throwing the backpack; the plugin's
                    // throw hook keeps the backpack itself from being thrown.
                    if (input.thrw && (Abstr.Fuel[0] >= 0 || Abstr.Fuel[1] >= 0)) {
                        dettachCounter++;
                        if (dettachCounter == 1) {
                            // Slot 0 is emptied first; slot 1 only when slot 0 is already
                            // negative.
                            int tankIndex = 1;
                            if (Abstr.Fuel[0] >= 0) {
                                tankIndex = 0;
                            }
                            // The new abstract tank is liquid, placed at the backpack's chunk,
                            // added to the room's entities and realized at once, carrying the
                            // slot's fuel.
                            AbstractGasTank abstractObject = new AbstractGasTank(this.room.world, this.room.GetWorldCoordinate(this.firstChunk.pos), this.room.game.GetNewID(), true);
                            abstractObject.Fuel = Mathf.Max(Abstr.Fuel[tankIndex], 0);
                            this.room.abstractRoom.entities.Add(abstractObject);
                            abstractObject.RealizeInRoom();
                            Abstr.Fuel[tankIndex] = -1;
                            room.PlaySound(SoundID.Slugcat_Throw_Creature, p.mainBodyChunk, false, 0.5f, 2.5f);
                        }
                    }
                    else {
                        if (dettachCounter > 0) {
                            dettachCounter = 0;
                        }
                    }
                }
            }
            

        }
        else {
            // While worn, the chunk is pinned to the main body chunk with zero velocity, and the
            // previous rotation and backPos are kept for DrawSprites to interpolate.
            CollideWithObjects = false;
            Player.InputPackage input = playerOnBackOf.input[0];
            firstChunk.HardSetPosition(playerOnBackOf.mainBodyChunk.pos);
            firstChunk.vel = Vector2.zero;
            lastRotation = rotation;
            lastBackPos = backPos;
            // Rotation points from bodyChunks[1] toward the head, and backPos is their midpoint;
            // for example a body chunk at (0,0) and head at (0,20) give backPos (0,10).
            rotation = Custom.AimFromOneVectorToAnother(playerOnBackOf.bodyChunks[1].pos, (playerOnBackOf.graphicsModule as PlayerGraphics).head.pos);
            backPos = (playerOnBackOf.bodyChunks[1].pos+(playerOnBackOf.graphicsModule as PlayerGraphics).head.pos)/2;
            bool handsFree = true;
            // Both grasps must be empty for taking the backpack off.
            for (int hands = 0; hands < 2; hands++)
            {
                if (playerOnBackOf.grasps[hands] != null)
                {
                    handsFree = false;
                }
            }
            if (handsFree && input.pckp && input.x == 0 && input.y == 0)
            {
                backCounter++;
                (playerOnBackOf.graphicsModule as PlayerGraphics).blink = 5;
                if (backCounter >= 30)
                {
                    // After 30 frames of pickup with no direction and free hands, the stick is
                    // deactivated, the backpack goes into grasp 0, the map entry is removed, and
                    // collisions and gravity come back.
                    gripStick.Deactivate();
                    playerOnBackOf.Grab(this, 0, 0, Creature.Grasp.Shareability.CanNotShare, 1f, true, true);
                    playerOnBackOf.room.PlaySound(SoundID.Slugcat_Stash_Spear_On_Back, playerOnBackOf.mainBodyChunk);
                    (playerOnBackOf.graphicsModule as PlayerGraphics).swallowing = 10;
                    backpacksOnPlayers.Remove(playerOnBackOf);
                    playerOnBackOf = null;
                    firstChunk.collideWithObjects = true;
                    this.gravity = 0.9f;
                }
            }
            else
            {
                if (backCounter > 0)
                {
                    backCounter = 0;
                }
            }
        }
        
        base.Update(eu);
        // Set again after base.Update, so a worn backpack ends the frame with collisions off.
        if (playerOnBackOf != null) {
            CollideWithObjects = false;
        }
    }

    /// <summary>
    /// Current and previous values for the worn pose; Update changes them only while worn, so
    /// otherwise they keep their last worn values.
    /// </summary>
    public float rotation;
    public float lastRotation;
    public Vector2 backPos;
    public Vector2 lastBackPos;

    /// <summary>
    /// Cosmetic cable drawn as a chain of points from the backpack's back position to a
    /// flamethrower, with both ends reset on every update.
    /// </summary>
    public class BackpackCable: CosmeticSprite
    {
        public FuelBackpack backpack;
        public LiquidFlamethrower flamethrower;
        public List<Vector2> segments;

        /// <summary>
        /// The backpack end is backPos minus a 5-unit up vector rotated by the backpack's rotation.
        /// </summary>
        public Vector2 offsetBackpack
        {
            get
            {
                return (backpack.backPos - Custom.RotateAroundVector(Vector2.up * 5f, Vector2.zero, backpack.rotation));
            }
        }
        /// <summary>
        /// The gun end is 27 units along the flamethrower's facing direction from its chunk, then 6
        /// units down.
        /// </summary>
        public Vector2 offsetFlamethrower
        {
            get
            {
                return flamethrower.firstChunk.pos + flamethrower.facingDir * 27f-Vector2.up*6;
            }
        }
        /// <summary>
        /// Largest gap allowed between neighbouring points; with 26 points the cable spans at most
        /// 25 × 1.5 = 37.5 units.
        /// </summary>
        public float segmentDst
        {
            get
            {
                return 1.5f;
            }
        }

        int segmentAmount = 26;

        /// <summary>
        /// Adds itself to the room first, then spreads the points from the backpack end toward the
        /// gun end at i/26, so point 25 starts 25/26 of the way along and is snapped onto the gun
        /// on the first update.
        /// </summary>
        public BackpackCable(Room room,FuelBackpack backpack,LiquidFlamethrower flamethrower) { 

            room.AddObject(this);
            this.backpack = backpack;
            this.flamethrower = flamethrower;
            segments = new List<Vector2>();
            segmentAmount = 26;

            for (int i = 0; i < segmentAmount; i++) {
                segments.Add(Vector2.Lerp(offsetBackpack, offsetFlamethrower,((float)i/segmentAmount)));
            }
        }

        // Ends held at the backpack and the gun; each segment between kept at most segmentDst from the one before it, from both ends.
        public override void Update(bool eu)
        {
            base.Update(eu);
            segments[0] = offsetBackpack;
            segments[segmentAmount - 1] = offsetFlamethrower;
            for (int i = 1; i < segmentAmount - 1; i++)
            {
                Pull(i, i - 1);
            }
            for (int i = segmentAmount - 2; i > 0; i--)
            {
                Pull(i, i + 1);
            }
            // Keeps segment i in its direction from segment from, but no farther than segmentDst:
            // a point 4 units away moves to 1.5, and one 1 unit away stays. With the ends more
            // than 37.5 apart, the backward pass runs last, so the gaps from point 1 onward hold
            // and the gap between points 0 and 1 stretches.
            void Pull(int i, int from)
            {
                Vector2 d = segments[i] - segments[from];
                segments[i] = segments[from] + d.normalized * Mathf.Min(d.magnitude, segmentDst);
            }
        }

        /// <summary>
        /// One small white square per point, scaled 0.16, all in the Background container.
        /// </summary>
        public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            sLeaser.sprites = new FSprite[segmentAmount];

            for (int i = 0; i < this.segmentAmount; i++)
            {
                sLeaser.sprites[i] = new FSprite("Futile_White", true)
                {
                    scale = 0.16f
                };
            }

            AddToContainer(sLeaser, rCam, rCam.ReturnFContainer("Background"));
        }

        public override void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
            for (int i = 0; i < this.segmentAmount; i++)
            {
                sLeaser.sprites[i].color = palette.blackColor;
            }
        }

        /// <summary>
        /// Points are drawn at their current positions, with no timeStacker interpolation.
        /// </summary>
        public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            for (int i = 0; i < segments.Count; i++)
            {

                sLeaser.sprites[i].x = segments[i].x - camPos.x;
                sLeaser.sprites[i].y = segments[i].y - camPos.y;


            }

            if (this.slatedForDeletetion || this.room != rCam.room)
            {
                sLeaser.CleanSpritesAndRemove();
            }
        }
    }
}
