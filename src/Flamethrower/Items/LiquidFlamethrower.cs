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
            return this.SaveToString($"");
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
            AbstractLiquidFlamethrower abstr = new(world, entitySaveData.Pos, entitySaveData.ID);
            return abstr;
        }

        public override ItemProperties Properties(PhysicalObject forObject)
        {
            return new FlamethrowerProperties();
        }
    }
}
