/*
 * Defines a fuel backpack item with two fuel counters, kept on the abstract object and saved as
 * "first;second" text. ToString writes that text and the Fisob's Parse reads it back. The Fisob
 * also registers the item type and sandbox unlock and supplies BackpackProperties, which decides
 * throwing, grabbing and scavenger interest.
 */
using Fisobs.Core;
using Fisobs.Items;
using MultiplayerUnlocks;
using Fisobs.Sandbox;
using UnityEngine;
using System.Security.Policy;
using DinoLib.Actions;
using DinoLib.Misc;

#pragma warning disable 0618, CS0162

namespace Flamethrower;

public class AbstractFuelBackpack : AbstractPhysicalObject
{
    /// <summary>
    /// Two counters, index 0 and 1; ToString saves them and Parse restores them in the same order.
    /// </summary>
    public int[] Fuel;
    public AbstractFuelBackpack(World world, WorldCoordinate pos, EntityID ID) : base(world, FuelBackpackFisob.FuelBackpack, null, pos, ID)
    {
        Fuel = new int[2];
    }

    public override void Realize()
    {
        base.Realize();
        // ??= keeps any object already realized; a new one is placed at the middle of the tile of
        // pos.
        realizedObject ??= new FuelBackpack(this, Room.realizedRoom.MiddleOfTile(pos.Tile), Vector2.zero);
    }

    /// <summary>
    /// Null while the backpack is not realized.
    /// </summary>
    public Player playerOnBackof { get => realizedObject is not null ? (realizedObject as FuelBackpack).playerOnBackOf : null; }

    public override string ToString()
    {
        return this.SaveToString($"{Fuel[0]};{Fuel[1]}");
    }
}

public class FuelBackpackFisob : Fisob
{
    public static readonly AbstractPhysicalObject.AbstractObjectType FuelBackpack = new("FlamethrowerFuelBackpack", true);
    public static readonly SandboxUnlockID FuelBackpackUnlock = new("FlamethrowerFuelBackpackUnlock", true);
    public FuelBackpackFisob() : base(FuelBackpack)
    {
        SandboxPerformanceCost = new SandboxPerformanceCost(0.35f, 0f);
        // Ties this unlock to the flamethrower's unlock.
        RegisterUnlock(FuelBackpackUnlock, FlamethrowerFisob.FlamethrowerUnlock, 0);
    }

    public override AbstractPhysicalObject Parse(World world, EntitySaveData entitySaveData, SandboxUnlock? unlock)
    {
        string save = entitySaveData.CustomData;
        if (string.IsNullOrEmpty(save))
        {
            // Empty save data means both counters start at 1500.
            save = "1500;1500";
        }
        string[] array = save.Split(';');
        // Each field that fails to parse falls back to 1500 on its own, so "abc;200" gives [1500,
        // 200].
        AbstractFuelBackpack abstr = new(world, entitySaveData.Pos, entitySaveData.ID)
        {
            Fuel = [
                int.TryParse(array[0], out int _fuel1) ? _fuel1 : 1500,
                int.TryParse(array[1], out int _fuel2) ? _fuel2 : 1500
                ],
        };
        // Sandbox spawns start full whatever the saved data says.
        if (unlock is not null)
        {
            abstr.Fuel[0] = 1500;
            abstr.Fuel[1] = 1500;
        }
        return abstr;
    }

    public override ItemProperties Properties(PhysicalObject forObject)
    {
        return new BackpackProperties(forObject as FuelBackpack);
    }
}

public class BackpackProperties : ItemProperties
{
    private FuelBackpack owner;
    public BackpackProperties(FuelBackpack owner) : base()
    {
        this.owner = owner;
    }
    public override void Throwable(Player player, ref bool throwable)
    {
        // The backpack can never be thrown.
        throwable = false;
    }

    public override void ScavCollectScore(Scavenger scavenger, ref int score)
    {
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
        // A backpack worn on someone's back can't be grabbed; otherwise it is held as a big
        // one-handed object.
        if (owner.playerOnBackOf is not null)
        {
            grabability = Player.ObjectGrabability.CantGrab;
            return;
        }
        grabability = Player.ObjectGrabability.BigOneHand;
    }
}

#pragma warning restore CS0618
