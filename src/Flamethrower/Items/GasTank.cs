/*
 * Defines the fuel tank item in two kinds, gas and liquid, which share one abstract class and one
 * realized class. AbstractGasTank keeps Fuel, Exploded and Liquid; its Liquid flag chooses both
 * the registered object type and the sprite set of the GasTank it realizes. GasTankFisob and
 * LiquidTankFisob each rebuild the abstract tank from the "Fuel;Exploded;Liquid" text that
 * ToString writes. A Flamethrower loads only unexploded gas tanks, and a hit from a weapon sets
 * Exploded, which is then saved with the tank.
 */
using Fisobs.Core;
using Fisobs.Items;
using Fisobs.Sandbox;
using MultiplayerUnlocks;
using static Flamethrower.FlamethrowerUnlocks;
using DinoLib.Misc;
using DinoLib.Fire;
using UnityEngine;

namespace Flamethrower;

public class AbstractGasTank : AbstractPhysicalObject
{
    /// <summary>
    /// Fuel handed to a flamethrower when the tank is loaded; 1500 is full.
    /// </summary>
    public int Fuel;
    public bool Exploded;
    public bool Liquid;
    /// <summary>
    /// The liquid flag picks the object type passed to the base, so a liquid tank is registered
    /// under LiquidTankFisob's type.
    /// </summary>
    public AbstractGasTank(World world, WorldCoordinate pos, EntityID ID, bool liquid) 
        : base(world, liquid? LiquidTankFisob.FlamethrowerLiquidTank : GasTankFisob.FlamethrowerGasTank, null, pos, ID) 
        => Liquid = liquid;

    public override void Realize()
    {
        base.Realize();
        // Passes Liquid on, so a tank whose saved text says liquid is realized with liquid
        // sprites.
        realizedObject ??= new GasTank(this, Room.realizedRoom.MiddleOfTile(pos.Tile), Vector2.zero, Liquid);
    }

    public override string ToString()
    {
        // Three fields joined by ';', in the order in which both Parse methods split them.
        return this.SaveToString($"{Fuel};{Exploded};{Liquid}");
    }
}

public class GasTank : FlamethrowerItem, IDrawable
{
    /// <summary>
    /// Copy of the abstract Liquid flag at creation; it chooses the sprites and keeps a
    /// Flamethrower from loading this tank.
    /// </summary>
    public bool liquid;
    public AbstractGasTank Abstr { get; }

    public GasTank(AbstractGasTank abstr, Vector2 pos, Vector2 vel, bool liquid) : base(abstr)
    {
        Abstr = abstr;
        this.liquid = liquid;
    }

    public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {
    }

    public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        string name = liquid ? "FlamethrowerLiquidTank" : "FlamethrowerGasTank";
        // Index 0 is the intact tank, 1 the same name plus "Exploded"; DrawSprites shows exactly
        // one of them.
        sLeaser.sprites = new FSprite[] { new FSprite(name), new FSprite(name + "Exploded") };
        AddToContainer(sLeaser, rCam, null);
    }

    public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        foreach (FSprite sprite in sLeaser.sprites)
        {
            sprite.x = Mathf.Lerp(firstChunk.lastPos.x, firstChunk.pos.x, timeStacker) - camPos.x;
            sprite.y = Mathf.Lerp(firstChunk.lastPos.y, firstChunk.pos.y, timeStacker) - camPos.y;
        }
        sLeaser.sprites[0].isVisible = !Abstr.Exploded;
        sLeaser.sprites[1].isVisible = Abstr.Exploded;
        if (slatedForDeletetion || room != rCam.room)
        {
            sLeaser.CleanSpritesAndRemove();
        }
    }

    // A weapon hitting the tank makes it explode, once: a burst of fire and a bang; no flamethrower or backpack takes its fuel after.
    public override void HitByWeapon(Weapon weapon)
    {
        base.HitByWeapon(weapon);
        if (Abstr.Exploded)
        {
            return;
        }
        Abstr.Exploded = true;
        for (int i = 0; i < 12; i++)
        {
            // Up plus a random sideways part from -1 to 1, normalized, so the 12 fires spread up
            // to 45 degrees either side of straight up, at speed 10.
            Vector2 dir = (Vector2.up + Vector2.right * (Random.value - 0.5f) * 2f).normalized;
            room.AddObject(new Fire(this, firstChunk.pos, dir * 10f, Color.yellow, Color.red, 60, 0, false, false));
        }
        room.PlaySound(SoundID.Bomb_Explode, firstChunk);
    }
}

public class GasTankFisob : Fisob
{
    public static readonly AbstractPhysicalObject.AbstractObjectType FlamethrowerGasTank = new("FlamethrowerGasTank", true);
    public static readonly SandboxUnlockID GasTankUnlock = new("FlamethrowerGasTankUnlock", true);

    /// <summary>
    /// One shared properties object is returned for every tank, whereas FlamethrowerFisob makes a
    /// new one per call.
    /// </summary>
    public readonly GasTankProperties properties = new();

    public GasTankFisob() : base(FlamethrowerGasTank)
    {
        SandboxPerformanceCost = new SandboxPerformanceCost(0.35f, 0f);
        // Both tank unlocks hang off the flamethrower unlock.
        RegisterUnlock(GasTankUnlock, FlamethrowerFisob.FlamethrowerUnlock, 0);
    }

    public override AbstractPhysicalObject Parse(World world, EntitySaveData entitySaveData, SandboxUnlock? unlock)
    {
        string save = entitySaveData.CustomData;
        if (string.IsNullOrEmpty(save))
        {
            // Empty custom data means a full, unexploded gas tank.
            save = "1500;false;false";
        }
        string[] array = save.Split(';');
        // Built with liquid false, so the object type is the gas tank; the object initializer then
        // sets Liquid from the third field.
        AbstractGasTank abstr = new(world, entitySaveData.Pos, entitySaveData.ID, false)
        {
            Fuel = int.TryParse(array[0], out int _fuel) ? _fuel : 1500,
            Exploded = bool.TryParse(array[1], out bool _exploded) ? _exploded : false,
            Liquid = bool.TryParse(array[2], out bool _liquid) ? _liquid : false,
        };
        // Sandbox spawns always start full, and a liquid tank unlock marks the tank liquid.
        if (unlock is not null)
        {
            abstr.Fuel = 1500;
            if (unlock.Type == LiquidTankFisob.LiquidTankUnlock)
            {
                abstr.Liquid = true;
            }
        }
        return abstr;
    }

    public override ItemProperties Properties(PhysicalObject forObject)
    {
        return properties;
    }
}

public class LiquidTankFisob : Fisob
{
    public static readonly AbstractPhysicalObject.AbstractObjectType FlamethrowerLiquidTank = new("FlamethrowerLiquidTank", true);
    public static readonly SandboxUnlockID LiquidTankUnlock = new("FlamethrowerLiquidTankUnlock", true);

    public readonly GasTankProperties properties = new();

    public LiquidTankFisob() : base(FlamethrowerLiquidTank)
    {
        SandboxPerformanceCost = new SandboxPerformanceCost(0.35f, 0f);
        RegisterUnlock(LiquidTankUnlock, FlamethrowerFisob.FlamethrowerUnlock, 0);
    }

    public override AbstractPhysicalObject Parse(World world, EntitySaveData entitySaveData, SandboxUnlock? unlock)
    {
        string save = entitySaveData.CustomData;
        if (string.IsNullOrEmpty(save))
        {
            // Empty custom data means a full, unexploded liquid tank.
            save = "1500;false;true";
        }
        string[] array = save.Split(';');
        // Constructed with liquid true for the liquid object type; the Liquid field still comes
        // from the text and falls back to false if the third field does not parse.
        AbstractGasTank abstr = new(world, entitySaveData.Pos, entitySaveData.ID, true)
        {
            Fuel = int.TryParse(array[0], out int _fuel) ? _fuel : 1500,
            Exploded = bool.TryParse(array[1], out bool _exploded) ? _exploded : false,
            Liquid = bool.TryParse(array[2], out bool _liquid) ? _liquid : false,
        };
        if (unlock is not null)
        {
            abstr.Fuel = 1500;
            if (unlock.Type == LiquidTankUnlock)
            {
                abstr.Liquid = true;
            }
        }
        return abstr;
    }

    public override ItemProperties Properties(PhysicalObject forObject)
    {
        return properties;
    }
}

public class GasTankProperties : ItemProperties
{
    public override void Throwable(Player player, ref bool throwable)
    {
        throwable = true;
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
        // One-handed, unlike the flamethrowers' BigOneHand.
        grabability = Player.ObjectGrabability.OneHand;
    }
}
