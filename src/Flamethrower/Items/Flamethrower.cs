/*
 * Defines the single-tank flamethrower item and the shared base class for the carryable fire
 * items. AbstractFlamethrower holds the lasting Fuel count; FlamethrowerFisob.Parse rebuilds it
 * from saved custom data, and Realize creates the Flamethrower in the room. FlamethrowerItem, also
 * used by GasTank and LiquidFlamethrower, gives one body chunk, the sprite container placement and
 * the Jet/StopJet pair that a subclass calls once per tick. Flamethrower.Update reads the holder's
 * input each tick, either to spend fuel on the jet or, with pick-up held alone, to swap tanks.
 * Fuel -1 means no tank is fitted, and 0 means a fitted but empty tank.
 */
using Fisobs.Core;
using Fisobs.Items;
using Fisobs.Sandbox;
using MultiplayerUnlocks;
using static Flamethrower.FlamethrowerUnlocks;
using DinoLib.Misc;
using DinoLib.Fire;
using UnityEngine;

namespace Flamethrower
{

    public class AbstractFlamethrower : AbstractPhysicalObject
    {
        /// <summary>
        /// Remaining jet ticks; each firing tick spends one. 1500 is the full load given by default
        /// and in sandbox. -1 marks no tank fitted, which shows the unloaded sprite and allows a
        /// new tank to be fitted.
        /// </summary>
        public int Fuel;

        public AbstractFlamethrower(World world, WorldCoordinate pos, EntityID ID) : base(world, FlamethrowerFisob.Flamethrower, null, pos, ID)
        {
        }

        public override void Realize()
        {
            base.Realize();
            // Builds the Flamethrower only if realizedObject is still null after base.Realize.
            realizedObject ??= new Flamethrower(this, Room.realizedRoom.MiddleOfTile(pos.Tile), Vector2.zero);
        }

        public override string ToString()
        {
            // Fuel is the only custom field; FlamethrowerFisob.Parse reads it back as one integer.
            return this.SaveToString($"{Fuel}");
        }
    }

    class FlamethrowerFisob : Fisob
    {
        public static readonly AbstractPhysicalObject.AbstractObjectType Flamethrower = new("Flamethrower", true);
        public static readonly SandboxUnlockID FlamethrowerUnlock = new("FlamethrowerUnlock", true);

        public FlamethrowerFisob() : base(Flamethrower)
        {
            SandboxPerformanceCost = new SandboxPerformanceCost(0.35f, 0f);
            // Ties this sandbox unlock to the scavenger bomb unlock.
            RegisterUnlock(FlamethrowerUnlock, SandboxUnlockID.ScavengerBomb, 0);
        }

        public override AbstractPhysicalObject Parse(World world, EntitySaveData entitySaveData, SandboxUnlock? unlock)
        {
            AbstractFlamethrower abstr = new(world, entitySaveData.Pos, entitySaveData.ID) {
                Fuel= int.TryParse(entitySaveData.CustomData, out int _fuel) ? _fuel : 1500,};
            if (unlock is not null)
            {
                // Sandbox-spawned flamethrowers always start full, whatever the saved text says.
                abstr.Fuel = 1500;
            }
            return abstr;
        }

        public override ItemProperties Properties(PhysicalObject forObject)
        {
            return new FlamethrowerProperties();
        }
    }

    public class FlamethrowerProperties : ItemProperties
    {
        public override void Throwable(Player player, ref bool throwable)
        {
            throwable = true;
        }

        public override void ScavCollectScore(Scavenger scavenger, ref int score)
        {
            // Scavengers give it a collect score, while the weapon pickup and use scores below are
            // zero.
            score = 5;
        }

        public override void ScavWeaponPickupScore(Scavenger scav, ref int score)
        {
            score = 0;
        }

        public override void ScavWeaponUseScore(Scavenger scav, ref int score)
        {
            score = 0;
        }

        public override void Grabability(Player player, ref Player.ObjectGrabability grabability)
        {
            grabability = Player.ObjectGrabability.BigOneHand;
        }
    }

    // The body, the placing in a room and the sprite container that the flamethrowers and the tanks share, and the jet of the flamethrowers.
    public class FlamethrowerItem : PlayerCarryableItem
    {
        public bool firing;
        public Vector2 facingDir = Vector2.right;
        private ChunkSoundEmitter emitter;

        public FlamethrowerItem(AbstractPhysicalObject abstr) : base(abstr)
        {
            bodyChunks = new BodyChunk[1];
            // One chunk of radius 10 and mass 0.35 at the origin; PlaceInRoom later moves it to
            // its real spot.
            bodyChunks[0] = new BodyChunk(this, 0, Vector2.zero, 10f, 0.35f);
            bodyChunkConnections = new BodyChunkConnection[0];
            airFriction = 0.999f;
            gravity = 0.9f;
            bounce = 0f;
            surfaceFriction = 0.4f;
            collisionLayer = 1;
            waterFriction = 0.98f;
            buoyancy = 0f;
            firstChunk.loudness = 4f;
        }

        public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            // A null container means the room camera's Items layer.
            newContatiner ??= rCam.ReturnFContainer("Items");
            // Walks the sprites from last to first, so sprite 0 is added last and drawn on top.
            // The flamethrowers rely on this to lay their overlay (index 0) over the body.
            for (int i = sLeaser.sprites.Length - 1; i >= 0; i--)
            {
                sLeaser.sprites[i].RemoveFromContainer();
                newContatiner.AddChild(sLeaser.sprites[i]);
            }
        }

        public override void PlaceInRoom(Room placeRoom)
        {
            base.PlaceInRoom(placeRoom);
            for (int i = 0; i < bodyChunks.Length; i++)
            {
                // Snaps every chunk to the middle of the abstract object's tile; HardSetPosition
                // also moves the last position, so drawing does not interpolate from the old spot.
                bodyChunks[i].HardSetPosition(placeRoom.MiddleOfTile(abstractPhysicalObject.pos));
            }
            NewRoom(placeRoom);
        }

        // One tick of the jet: a fire from the muzzle the facing way, and the jet sound kept going.
        protected void Jet(Player player)
        {
            firing = true;
            // The fire starts at firePos and moves at speed 20 along fireDir.
            room.AddObject(new Fire(player, firePos, fireDir * 20f, Color.yellow, Color.red, 90, 0, false, false));
            if (emitter is null)
            {
                // The first tick creates a looping emitter on the body chunk at volume 1.25 and
                // pitch 0.5. requireActiveUpkeep makes it depend on alive being set every tick,
                // which both Jet and StopJet do.
                emitter = room.PlaySound(SoundID.Vulture_Jet_LOOP, firstChunk, true, 1.25f, 0.5f);
                emitter.requireActiveUpkeep = true;
            }
            else
            {
                // Later ticks reset the volume to 1, cancelling any fade that StopJet began.
                emitter.alive = true;
                emitter.volume = 1f;
                emitter.pitch = 0.5f;
            }
        }

        // A tick without the jet: its sound fades out.
        protected void StopJet()
        {
            if (emitter is not null)
            {
                // Each tick keeps 70% of the volume, so from 1 it takes 13 ticks to reach 0.01.
                // The emitter is then allowed to die and is dropped, so the next Jet makes a new
                // one.
                emitter.volume = Mathf.Lerp(emitter.volume, 0f, 0.3f);
                emitter.alive = true;
                if (emitter.volume <= 0.01f)
                {
                    emitter.alive = false;
                    emitter = null;
                }
            }
            firing = false;
        }

        /// <summary>
        /// 50 units ahead of the chunk along facingDir.
        /// </summary>
        private Vector2 firePos { get { return firstChunk.pos + facingDir * 50f; } }
        /// <summary>
        /// Adds a random vertical tilt of up to 0.125 before normalizing; facing (1,0), this
        /// spreads shots by about 7 degrees above or below level.
        /// </summary>
        private Vector2 fireDir { get { return (facingDir + Vector2.up * (Random.value - 0.5f) / 4f).normalized; } }
    }

    public class Flamethrower : FlamethrowerItem, IDrawable
    {
        public AbstractFlamethrower Abstr {get;}
        /// <summary>
        /// Ticks that pick-up has been held alone while a tank is fitted; at 60 the tank comes off,
        /// and the count resets to 0 when the hold breaks.
        /// </summary>
        private int dettachCounter;

        public Flamethrower(AbstractFlamethrower abstr, Vector2 pos, Vector2 vel) : base(abstr)
        {
            Abstr = abstr;
        }

        #region IDrawable
        public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
        }

        public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            // Index 0 is the overlay shown while firing, 1 the loaded body and 2 the unloaded
            // body; the reverse order in AddToContainer puts 0 on top.
            sLeaser.sprites = new FSprite[3];
            sLeaser.sprites[1] = new FSprite("Flamethrower");
            sLeaser.sprites[0] = new FSprite("FlamethrowerOverlay");
            sLeaser.sprites[2] = new FSprite("FlamethrowerUnloaded");
            sLeaser.sprites[1].isVisible = true;
            sLeaser.sprites[0].isVisible = false;
            sLeaser.sprites[2].isVisible = false;
            sLeaser.sprites[0].scale = 0.15f;
            sLeaser.sprites[1].scale = 0.15f;
            sLeaser.sprites[2].scale = 0.15f;
            sLeaser.sprites[0].anchorY = 0.75f;
            sLeaser.sprites[1].anchorY = 0.75f;
            sLeaser.sprites[2].anchorY = 0.75f;
            sLeaser.sprites[0].anchorX = 0.75f;
            sLeaser.sprites[1].anchorX = 0.75f;
            sLeaser.sprites[2].anchorX = 0.75f;
            AddToContainer(sLeaser, rCam, null);
        }

        public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            sLeaser.sprites[2].x = Mathf.Lerp(firstChunk.lastPos.x, firstChunk.pos.x, timeStacker) - camPos.x;
            sLeaser.sprites[2].y = Mathf.Lerp(firstChunk.lastPos.y, firstChunk.pos.y, timeStacker) - camPos.y;
            sLeaser.sprites[1].x = Mathf.Lerp(firstChunk.lastPos.x, firstChunk.pos.x, timeStacker) - camPos.x;
            sLeaser.sprites[1].y = Mathf.Lerp(firstChunk.lastPos.y, firstChunk.pos.y, timeStacker) - camPos.y;
            sLeaser.sprites[0].x = Mathf.Lerp(firstChunk.lastPos.x, firstChunk.pos.x, timeStacker) - camPos.x;
            sLeaser.sprites[0].y = Mathf.Lerp(firstChunk.lastPos.y, firstChunk.pos.y, timeStacker) - camPos.y;
            sLeaser.sprites[0].isVisible = firing;
            // Exactly one body sprite shows: the loaded one for Fuel 0 or more, the unloaded one
            // for negative fuel.
            sLeaser.sprites[1].isVisible = Abstr.Fuel >= 0;
            sLeaser.sprites[2].isVisible = Abstr.Fuel < 0;
            // Mirrors every sprite through the sign of scaleX: facing left uses +0.15, facing
            // right uses -0.15.
            if (facingDir.x < 0)
            {
                sLeaser.sprites[0].scaleX = 0.15f;
                sLeaser.sprites[1].scaleX = 0.15f;
                sLeaser.sprites[2].scaleX = 0.15f;
            }
            else
            {
                sLeaser.sprites[0].scaleX = -0.15f;
                sLeaser.sprites[1].scaleX = -0.15f;
                sLeaser.sprites[2].scaleX = -0.15f;
            }
            // Once the item is deleted or leaves the camera's room, the sprites are released.
            if (slatedForDeletetion || !(room == rCam.room))
            {
                sLeaser.CleanSpritesAndRemove();
            }
        }
        #endregion

        public override void Update(bool eu)
        {
            base.Update(eu);
            // Only the first grasp's grabber is read, and only if it is a Player.
            if (grabbedBy.Count > 0)
            {
                if (grabbedBy[0].grabber is Player player)
                {
                    Player.InputPackage input = player.input[0];
                    if (input.x != 0)
                    {
                        // facingDir keeps y at 0 and x at -1 or 1, so it stays a unit vector; with
                        // no horizontal input the last facing is kept.
                        facingDir.x = input.x;
                    }
                    // Throw fires only while Fuel is above 0; each firing tick costs 1, so a full
                    // 1500 gives 1500 ticks of jet.
                    if (input.thrw && Abstr.Fuel > 0)
                    {
                        Abstr.Fuel--;
                        Jet(player);

                    }
                    else
                    {
                        StopJet();
                        // Pick-up with no direction held is the tank-swap gesture; any other input
                        // resets the detach count below.
                        if (input.pckp && input.x == 0 && input.y == 0)
                        {
                            // Fitting a tank needs no tank fitted and a zero counter. After a
                            // detach the counter stays nonzero while pick-up is still held, so the
                            // same press cannot refit a tank straight away.
                            if (Abstr.Fuel < 0 && dettachCounter == 0)
                            {
                                for (int i = 0; i < room.physicalObjects.Length; i++)
                                {
                                    for (int j = 0; j < room.physicalObjects[i].Count; j++)
                                    {
                                        if (!room.physicalObjects[i][j].slatedForDeletetion)
                                        {
                                            if (room.physicalObjects[i][j] is GasTank gas)
                                            {
                                                if (!gas.liquid)
                                                {
                                                    float distance = Vector2.Distance(player.mainBodyChunk.pos, room.physicalObjects[i][j].firstChunk.pos);
                                                    // Only unexploded, non-liquid tanks within 45 units
                                                    // of the player's main chunk are taken.
                                                    if (distance <= 45f && !gas.Abstr.Exploded)
                                                    {
                                                        // Clamped to 0, so even a tank holding negative fuel
                                                        // leaves the flamethrower counted as fitted.
                                                        Abstr.Fuel = Mathf.Max(gas.Abstr.Fuel, 0);
                                                        room.PlaySound(SoundID.Gate_Clamp_Lock, player.mainBodyChunk, false, 0.5f, 2.5f);
                                                        gas.Destroy();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                dettachCounter++;
                                (player.graphicsModule as PlayerGraphics).blink = 5;
                                // After 60 ticks of holding, the fitted tank is dropped at the
                                // flamethrower's spot as a new gas tank with the remaining fuel (0
                                // if empty), and Fuel becomes -1. The test is ==, so holding
                                // longer does not drop a second tank.
                                if (dettachCounter == 60)
                                {
                                    AbstractGasTank abstrgas = new(room.world, room.GetWorldCoordinate(firstChunk.pos), room.game.GetNewID(), false)
                                    {
                                        Fuel = Mathf.Max(Abstr.Fuel, 0)
                                    };
                                    // Registered with the abstract room, then realized into the
                                    // current room.
                                    room.abstractRoom.entities.Add(abstrgas);
                                    abstrgas.RealizeInRoom();
                                    Abstr.Fuel = -1;
                                    room.PlaySound(SoundID.Gate_Clamp_Lock, player.mainBodyChunk, false, 0.5f, 2.5f);
                                }
                            }
                        }
                        else
                        {
                            // Letting go before 60 ticks cancels the detach.
                            if (dettachCounter > 0)
                            {
                                dettachCounter = 0;
                            }
                        }
                    }
                }
            }
        }
    }
}
