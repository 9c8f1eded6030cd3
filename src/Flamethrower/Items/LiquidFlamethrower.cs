/*
 * Defines the liquid flamethrower, which has no fuel of its own and burns fuel from the
 * FuelBackpack its holder wears. Each tick, Update looks the holder up in
 * FuelBackpack.backpacksOnPlayers. While a backpack is found, it keeps a BackpackCable between
 * backpack and gun, and it drops the cable once the gun is let go or the backpack is gone. Throw
 * spends one unit from backpack tank 0 until that tank is empty, then from tank 1, through
 * FlamethrowerItem's Jet and StopJet. The abstract object saves no custom data, so Parse needs
 * none.
 */
using Fisobs.Core;
using Fisobs.Items;
using Fisobs.Sandbox;
using MultiplayerUnlocks;
using static Flamethrower.FlamethrowerUnlocks;

using DinoLib.Misc;
using DinoLib.Fire;
using UnityEngine;


using UnityEngine.Assertions.Must;

#pragma warning disable CS0618

namespace Flamethrower
{

    public class AbstractLiquidFlamethrower : AbstractPhysicalObject
    {
        public AbstractLiquidFlamethrower(World world, WorldCoordinate pos, EntityID ID) : base(world, LiquidFlamethrowerFisob.LiquidFlamethrower, null, pos, ID)
        {
        }

        public override void Realize()
        {
            base.Realize();
            realizedObject ??= new LiquidFlamethrower(this, Room.realizedRoom.MiddleOfTile(pos.Tile), Vector2.zero);
        }

        public override string ToString()
        {
            // Nothing to save, because the fuel lives in the backpack.
            return this.SaveToString("");
        }
    }

    public class LiquidFlamethrower : FlamethrowerItem, IDrawable
    {
        /// <summary>
        /// Made on the first tick the gun is held with a backpack on; destroyed and cleared once
        /// that stops.
        /// </summary>
        private FuelBackpack.BackpackCable cable;

        public LiquidFlamethrower(AbstractLiquidFlamethrower abstr, Vector2 pos, Vector2 vel) : base(abstr)
        {
        }

        #region IDrawable
        public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
        }

        public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            // The overlay comes first so AddToContainer puts it above the body; unlike
            // Flamethrower there is no unloaded sprite.
            sLeaser.sprites = new FSprite[] { new FSprite("LiquidFlamethrowerOverlay"), new FSprite("LiquidFlamethrower") };
            foreach (FSprite sprite in sLeaser.sprites)
            {
                sprite.scale = 0.15f;
                sprite.anchorX = 0.75f;
                sprite.anchorY = 0.75f;
            }
            AddToContainer(sLeaser, rCam, null);
        }

        public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            foreach (FSprite sprite in sLeaser.sprites)
            {
                sprite.x = Mathf.Lerp(firstChunk.lastPos.x, firstChunk.pos.x, timeStacker) - camPos.x;
                sprite.y = Mathf.Lerp(firstChunk.lastPos.y, firstChunk.pos.y, timeStacker) - camPos.y;
                // Same mirroring as Flamethrower: facing left uses +0.15, facing right uses -0.15.
                sprite.scaleX = facingDir.x < 0 ? 0.15f : -0.15f;
            }
            sLeaser.sprites[0].isVisible = firing;
            if (slatedForDeletetion || !(room == rCam.room))
            {
                sLeaser.CleanSpritesAndRemove();
            }
        }
        #endregion

        // Fires from the fuel backpack on the holder's back, joined to it by a cable; with no backpack on, it does not fire.
        public override void Update(bool eu)
        {
            base.Update(eu);
            FuelBackpack backpack = null;
            // Only the first grasp's grabber counts, and only if it is a Player.
            Player player = grabbedBy.Count > 0 ? grabbedBy[0].grabber as Player : null;
            if (player is not null && FuelBackpack.backpacksOnPlayers.TryGetValue(player, out backpack))
            {
                if (player.input[0].x != 0)
                {
                    facingDir.x = player.input[0].x;
                }
                cable ??= new FuelBackpack.BackpackCable(room, backpack, this);
            }
            else if (cable is not null)
            {
                cable.Destroy();
                cable = null;
            }
            // With no backpack, the lifted comparison is false and gives 1, but the null check
            // below stops any use of it. E.g. Fuel {0, 500} picks tank 1 and leaves 499 after one
            // firing tick.
            int tank = backpack?.Abstr.Fuel[0] > 0 ? 0 : 1;
            if (backpack is not null && player.input[0].thrw && backpack.Abstr.Fuel[tank] > 0)
            {
                backpack.Abstr.Fuel[tank]--;
                Jet(player);
            }
            else
            {
                StopJet();
            }
        }
    }

    class LiquidFlamethrowerFisob : Fisob
    {
        public static readonly AbstractPhysicalObject.AbstractObjectType LiquidFlamethrower = new("LiquidFlamethrower", true);
        public static readonly SandboxUnlockID LiquidFlamethrowerUnlock = new("LiquidFlamethrowerUnlock", true);

        public LiquidFlamethrowerFisob() : base(LiquidFlamethrower)
        {
            SandboxPerformanceCost = new SandboxPerformanceCost(0.35f, 0f);
            RegisterUnlock(LiquidFlamethrowerUnlock, SandboxUnlockID.ScavengerBomb, 0);
        }

        public override AbstractPhysicalObject Parse(World world, EntitySaveData entitySaveData, SandboxUnlock? unlock)
        {
            // Custom data is ignored.
            return new AbstractLiquidFlamethrower(world, entitySaveData.Pos, entitySaveData.ID);
        }

        public override ItemProperties Properties(PhysicalObject forObject)
        {
            // A new FlamethrowerProperties on each call, so the liquid gun shares the
            // flamethrower's big one-hand grab and scavenger scores.
            return new FlamethrowerProperties();
        }
    }
}
