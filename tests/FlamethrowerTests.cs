/*
 * Drives the flamethrower mod end to end through a Host object. Each test spawns items in the
 * host's room and drives the player with Tick calls that carry input flags. It then asserts on
 * fuel values, room contents, sounds played and sprite state. Helpers count Fire objects, build a
 * plain spear, and round-trip an abstract object through its save string. Within a test, grabs and
 * ticks must come before the assertions that read their results.
 */
using System;
using System.IO;
using System.Linq;
using DinoLib.Fire;
using Fisobs.Core;
using UnityEngine;
using Xunit;

// The plug-in and the stand-in game hold static state, as the real ones do: one start for all tests, run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Flamethrower.Tests;

// One test for each thing the mod does, through the plug-in as the host joins it (example/Host.cs), with the branches each rests on.
public class FlamethrowerTests
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test starts with its own Host,
    /// room and player.
    /// </summary>
    readonly Host host = new();

    /// <summary>
    /// Recounted on every read, so it reflects fires added by the ticks since the last read.
    /// </summary>
    int Fires => host.room.updateList.OfType<Fire>().Count();

    /// <summary>
    /// An ordinary Weapon on a plain abstract object, used both as the item the throw guard lets go
    /// and as what hits a tank.
    /// </summary>
    Weapon Spear() => new(new AbstractPhysicalObject(host.world, new("Spear"), null, default, default));

    /// <summary>
    /// Saves a bare abstract object of the given type with custom data appended, then reloads it,
    /// so the registered fisob decides both the returned class and how the data is parsed.
    /// </summary>
    AbstractPhysicalObject Load(AbstractPhysicalObject.AbstractObjectType type, string customData)
        => Content.Load(host.world, new AbstractPhysicalObject(host.world, type, null, default, default).SaveToString(customData));

    /// <summary>
    /// Holds the backpack with up and pickup pressed for 30 ticks; the backpack test shows 29 ticks
    /// leave it in hand and the 30th puts it on the back.
    /// </summary>
    void PutBackpackOn(FuelBackpack backpack)
    {
        host.Grab(backpack);
        host.Tick(30, y: 1, pckp: true);
    }

    [Fact]
    public void PluginStart_RegistersFisobsHudPartAndBackpackTable()
    {
        // A registered type loads as a subclass; an unknown type would come back as the plain
        // AbstractPhysicalObject and fail this check.
        foreach (var type in new[] { FlamethrowerFisob.Flamethrower, GasTankFisob.FlamethrowerGasTank, LiquidTankFisob.FlamethrowerLiquidTank, LiquidFlamethrowerFisob.LiquidFlamethrower, FuelBackpackFisob.FuelBackpack })
            Assert.IsNotType<AbstractPhysicalObject>(Load(type, ""));
        // Exactly one gauge, so a second registration of the HUD part would show up here.
        Assert.Single(host.hud.parts.OfType<FlamethrowerGauge>());
        Assert.NotNull(FuelBackpack.backpacksOnPlayers);
    }

    [Fact]
    public void PostModsInit_LoadsEverySprite_AndAMissingFileFails()
    {
        string[] files = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Flamethrower"), "*.png");
        // Each of the 15 sprite files must be registered under its file name without the
        // extension.
        Assert.Equal(15, files.Length);
        Assert.All(files, file => Assert.True(Futile.atlasManager.DoesContainElementWithName(Path.GetFileNameWithoutExtension(file))));
        // Moving one file away and running PostModsInit again shows that a missing sprite throws.
        // The finally moves it back so later tests still find all 15.
        File.Move(files[0], files[0] + ".away");
        try
        {
            Assert.Throws<FileNotFoundException>(() => new RainWorld().PostModsInit());
        }
        finally
        {
            File.Move(files[0] + ".away", files[0]);
        }
    }

    [Fact]
    public void PlainItemsRealize_AsModItemsWithFullFuel()
    {
        Assert.Equal(1500, host.Spawn<Flamethrower>("Flamethrower").Abstr.Fuel);
        GasTank gas = host.Spawn<GasTank>("FlamethrowerGasTank"), liquid = host.Spawn<GasTank>("FlamethrowerLiquidTank");
        // Both tank kinds are GasTank objects, told apart only by the liquid flag, and each starts
        // full at 1500.
        Assert.Equal((1500, false, 1500, true), (gas.Abstr.Fuel, gas.liquid, liquid.Abstr.Fuel, liquid.liquid));
        Assert.Equal(new[] { 1500, 1500 }, host.Spawn<FuelBackpack>("FlamethrowerFuelBackpack").Abstr.Fuel);
        Assert.IsType<AbstractLiquidFlamethrower>(host.Spawn<LiquidFlamethrower>("LiquidFlamethrower").abstractPhysicalObject);
        // No plain abstract object is left in the room, so every spawn above was turned into its
        // mod item.
        Assert.DoesNotContain(host.room.abstractRoom.entities, entity => entity.GetType() == typeof(AbstractPhysicalObject));
    }

    [Fact]
    public void SaveAndLoad_KeepFuelExplodedLiquid()
    {
        // Fuel 700, exploded and liquid all survive ToString and Load, and the liquid flag alone
        // makes the reloaded type the liquid tank.
        var tank = (AbstractGasTank)Content.Load(host.world, new AbstractGasTank(host.world, default, default, true) { Fuel = 700, Exploded = true }.ToString());
        Assert.Equal((700, true, true, LiquidTankFisob.FlamethrowerLiquidTank), (tank.Fuel, tank.Exploded, tank.Liquid, tank.type));
        Assert.Equal(42, ((AbstractFlamethrower)Content.Load(host.world, new AbstractFlamethrower(host.world, default, default) { Fuel = 42 }.ToString())).Fuel);
        // The -1 of an empty slot is kept as is through the round trip.
        Assert.Equal(new[] { 3, -1 }, ((AbstractFuelBackpack)Content.Load(host.world, new AbstractFuelBackpack(host.world, default, default) { Fuel = [3, -1] }.ToString())).Fuel);
    }

    [Fact]
    public void EmptyOrUnreadableSave_GivesDefaults_SandboxUnlockAFullLiquidTank()
    {
        // Unparsable fields fall back to full fuel, not exploded and not liquid.
        var gas = (AbstractGasTank)Load(GasTankFisob.FlamethrowerGasTank, "x;y;z");
        Assert.Equal((1500, false, false), (gas.Fuel, gas.Exploded, gas.Liquid));
        // Empty data on the liquid type still gives a liquid tank, so the type sets the flag.
        Assert.True(((AbstractGasTank)Load(LiquidTankFisob.FlamethrowerLiquidTank, "")).Liquid);
        Assert.Equal(1500, ((AbstractFlamethrower)Load(FlamethrowerFisob.Flamethrower, "")).Fuel);
        // Two unreadable backpack fields give two full slots.
        Assert.Equal(new[] { 1500, 1500 }, ((AbstractFuelBackpack)Load(FuelBackpackFisob.FuelBackpack, "a;b")).Fuel);
        // Spawning the sandbox unlock id gives a full liquid tank typed as the liquid tank, not as
        // the unlock.
        var unlocked = (AbstractGasTank)Content.Spawn(host.world, LiquidTankFisob.LiquidTankUnlock, default, default);
        Assert.Equal((1500, true, LiquidTankFisob.FlamethrowerLiquidTank), (unlocked.Fuel, unlocked.Liquid, unlocked.type));
    }

    [Fact]
    public void ItemProperties_AsTheGameAsks_BackpackOnABackCannotBeGrabbed()
    {
        Player player = host.player;
        foreach (PhysicalObject gun in new PhysicalObject[] { host.Spawn<Flamethrower>("Flamethrower"), host.Spawn<LiquidFlamethrower>("LiquidFlamethrower") })
            Assert.Equal((Player.ObjectGrabability.BigOneHand, true), (player.Grabability(gun), player.IsObjectThrowable(gun)));
        GasTank tank = host.Spawn<GasTank>("FlamethrowerLiquidTank");
        Assert.Equal((Player.ObjectGrabability.OneHand, true), (player.Grabability(tank), player.IsObjectThrowable(tank)));
        FuelBackpack backpack = host.Spawn<FuelBackpack>("FlamethrowerFuelBackpack");
        Assert.Equal((Player.ObjectGrabability.BigOneHand, false), (player.Grabability(backpack), player.IsObjectThrowable(backpack)));
        PutBackpackOn(backpack);
        // Once worn, the backpack cannot be grabbed, so a grab cannot pull it off a back.
        Assert.Equal(Player.ObjectGrabability.CantGrab, player.Grabability(backpack));
    }

    [Fact]
    public void ThrowGuard_KeepsGunsAndBackpack_ThrowsAnythingElse()
    {
        Weapon spear = Spear();
        foreach (PhysicalObject held in new PhysicalObject[] { host.Spawn<Flamethrower>("Flamethrower"), host.Spawn<LiquidFlamethrower>("LiquidFlamethrower"), host.Spawn<FuelBackpack>("FlamethrowerFuelBackpack"), spear })
        {
            // Each item goes into hand 0 and is thrown; only the spear should leave the grasp.
            host.Grab(held);
            host.player.ThrowObject(0, false);
            Assert.Equal(held == spear, held.grabbedBy.Count == 0);
            // Frees hand 0 for the next item; after the spear's throw the grasp is already null.
            host.player.grasps[0]?.Release();
        }
        // The spear really flew rather than just being dropped.
        Assert.True(spear.firstChunk.vel.x > 0f);
    }

    [Fact]
    public void Firing_SpendsFuel_AddsFireAtTheMuzzle_SoundLoopsThenFades()
    {
        Flamethrower gun = host.Spawn<Flamethrower>("Flamethrower");
        host.Grab(gun);
        host.Tick(x: -1, thrw: true);
        Fire fire = host.room.updateList.OfType<Fire>().Single();
        // One tick of fire spends one unit, 1500 to 1499. The fire starts 50 units left of the
        // gun's first chunk and moves left, following the left input.
        Assert.Equal((1499, gun.firstChunk.pos.x - 50f, true), (gun.Abstr.Fuel, fire.pos.x, fire.vel.x < 0f));
        host.Tick(thrw: true);
        ChunkSoundEmitter jet = host.room.soundsPlayed.Single(s => s.soundId == SoundID.Vulture_Jet_LOOP);
        // The second tick spends 1498, adds a second fire and holds the jet loop at full volume.
        Assert.Equal((1498, 2, 1f), (gun.Abstr.Fuel, Fires, jet.volume));
        host.Tick();
        // A tick without throw stops firing and lowers the loop's volume instead of cutting it.
        Assert.True(jet.volume < 1f && !gun.firing);
        gun.Abstr.Fuel = 0;
        host.Tick(thrw: true);
        // With 0 fuel, throw adds no fire and fuel stays 0 rather than going negative.
        Assert.Equal((0, 2, false), (gun.Abstr.Fuel, Fires, gun.firing));
    }

    [Fact]
    public void Reload_TakesANearGasTank_NotALiquidOrFarOne()
    {
        Flamethrower gun = host.Spawn<Flamethrower>("Flamethrower");
        // -1 marks a gun with no tank loaded.
        gun.Abstr.Fuel = -1;
        host.Grab(gun);
        // A liquid tank, and a gas tank spawned with 13, are both passed over, so two tanks
        // remain.
        host.Spawn<GasTank>("FlamethrowerLiquidTank");
        host.Spawn<GasTank>("FlamethrowerGasTank", 13);
        host.Tick(pckp: true);
        Assert.Equal((-1, 2), (gun.Abstr.Fuel, host.room.updateList.OfType<GasTank>().Count()));
        // With 12 the gas tank is near enough: the gun takes its 700, the tank leaves the update
        // list, and the clamp sound plays last.
        GasTank near = host.Spawn<GasTank>("FlamethrowerGasTank", 12);
        near.Abstr.Fuel = 700;
        host.Tick(pckp: true);
        Assert.Equal((700, false, SoundID.Gate_Clamp_Lock), (gun.Abstr.Fuel, host.room.updateList.Contains(near), host.room.soundsPlayed.Last().soundId));
    }

    [Fact]
    public void PickupFor60Ticks_TakesTheTankOut()
    {
        Flamethrower gun = host.Spawn<Flamethrower>("Flamethrower");
        host.Grab(gun);
        // Ten firing ticks spend 10, leaving 1490.
        host.Tick(10, thrw: true);
        // 59 ticks of pickup are one short of ejecting the tank.
        host.Tick(59, pckp: true);
        Assert.Empty(host.room.updateList.OfType<GasTank>());
        // On the 60th tick a gas tank holding the gun's 1490 drops out, and the gun goes to -1.
        host.Tick(pckp: true);
        Assert.Equal((1490, false, -1), (host.room.updateList.OfType<GasTank>().Single().Abstr.Fuel, host.room.updateList.OfType<GasTank>().Single().liquid, gun.Abstr.Fuel));
    }

    [Fact]
    public void GasTank_ExplodesOnceWhenHit_ThenNoFlamethrowerTakesIt()
    {
        GasTank tank = host.Spawn<GasTank>("FlamethrowerGasTank");
        // One tick lets the tank be drawn before its sprite name is read.
        host.Tick();
        Assert.Equal("FlamethrowerGasTank", host.Shown(tank));
        tank.HitByWeapon(Spear());
        // Counted after the first hit, so the second hit must add no fire and the explosion sound
        // plays once.
        int fires = Fires;
        tank.HitByWeapon(Spear());
        Assert.Equal((true, true, fires), (tank.Abstr.Exploded, fires > 0, Fires));
        Assert.Single(host.room.soundsPlayed, s => s.soundId == SoundID.Bomb_Explode);
        Flamethrower gun = host.Spawn<Flamethrower>("Flamethrower");
        gun.Abstr.Fuel = -1;
        host.Grab(gun);
        // An exploded tank in reach is not loaded: the gun stays at -1 and the tank shows its
        // exploded sprite.
        host.Tick(pckp: true);
        Assert.Equal((-1, "FlamethrowerGasTankExploded"), (gun.Abstr.Fuel, host.Shown(tank)));
    }

    [Fact]
    public void Backpack_OnTheBack_BackInHand_TakeATankOut_FillTheSlot()
    {
        FuelBackpack backpack = host.Spawn<FuelBackpack>("FlamethrowerFuelBackpack");
        host.Grab(backpack);
        host.Tick(29, y: 1, pckp: true);
        Assert.Null(backpack.playerOnBackOf);
        // The 30th tick moves it onto the back: listed in the table, one stuck object, no
        // grabbers, and the stash sound.
        host.Tick(y: 1, pckp: true);
        Assert.Same(backpack, FuelBackpack.backpacksOnPlayers[host.player]);
        Assert.Equal((1, 0, SoundID.Slugcat_Stash_Spear_On_Back), (host.player.abstractCreature.stuckObjects.Count, backpack.grabbedBy.Count, host.room.soundsPlayed.Last().soundId));
        // An idle tick ends the up press; then 30 ticks of pickup alone bring it back into hand 0
        // and undo the table entry and the stuck object.
        host.Tick();
        host.Tick(30, pckp: true);
        Assert.Equal((true, false, 0), (host.player.grasps[0]?.grabbed == backpack, FuelBackpack.backpacksOnPlayers.ContainsKey(host.player), host.player.abstractCreature.stuckObjects.Count));
        // Throw with the backpack in hand ejects slot 0 as a full liquid tank and marks that slot
        // -1.
        host.Tick(thrw: true);
        GasTank tank = host.room.updateList.OfType<GasTank>().Single();
        Assert.Equal((true, 1500, -1), (tank.liquid, tank.Abstr.Fuel, backpack.Abstr.Fuel[0]));
        // After an idle tick and a pickup tick, the tank goes back into the empty slot with its
        // 900 and is slated for deletion.
        tank.Abstr.Fuel = 900;
        host.Tick();
        host.Tick(pckp: true);
        Assert.Equal((900, true), (backpack.Abstr.Fuel[0], tank.slatedForDeletetion));
    }

    [Fact]
    public void LiquidFlamethrower_FiresFromTheBackpack_JoinedByACable()
    {
        LiquidFlamethrower gun = host.Spawn<LiquidFlamethrower>("LiquidFlamethrower");
        host.Grab(gun);
        host.Tick(thrw: true);
        // Without a worn backpack the liquid gun makes no fire and no cable.
        Assert.Equal((0, false), (Fires, host.room.updateList.OfType<FuelBackpack.BackpackCable>().Any()));
        host.player.grasps[0].Release();
        FuelBackpack backpack = host.Spawn<FuelBackpack>("FlamethrowerFuelBackpack");
        PutBackpackOn(backpack);
        host.Grab(gun);
        backpack.Abstr.Fuel[0] = 2;
        // Slot 0 holds 2, so three firing ticks take 2 from slot 0 and then 1 from slot 1, 1500 to
        // 1499, making three fires.
        host.Tick(3, thrw: true);
        Assert.Equal((0, 1499, 3), (backpack.Abstr.Fuel[0], backpack.Abstr.Fuel[1], Fires));
        FuelBackpack.BackpackCable cable = host.room.updateList.OfType<FuelBackpack.BackpackCable>().Single();
        // Moving the player by (60, 20) and ticking shows the cable's ends follow: the first
        // segment sits at the backpack offset and the last at the gun offset.
        foreach (BodyChunk chunk in host.player.bodyChunks)
            chunk.pos += new Vector2(60f, 20f);
        host.Tick();
        Assert.Equal((cable.offsetBackpack, cable.offsetFlamethrower), (cable.segments[0], cable.segments.Last()));
        // Letting go of the gun removes the cable after one tick.
        host.player.grasps[0].Release();
        host.Tick();
        Assert.Empty(host.room.updateList.OfType<FuelBackpack.BackpackCable>());
    }

    [Fact]
    public void Drawing_ShowsEachItemBySpriteAndState()
    {
        Flamethrower gun = host.Spawn<Flamethrower>("Flamethrower");
        host.Grab(gun);
        host.Tick(x: -1, thrw: true);
        // While firing, the overlay is drawn over the gun sprite, with sprite 1 at an x scale of
        // 0.15.
        Assert.Equal(("FlamethrowerOverlay Flamethrower", 0.15f), (host.Shown(gun), host.camera.spriteLeasers.Single(s => s.drawableObject == gun).sprites[1].scaleX));
        gun.Abstr.Fuel = -1;
        host.Tick();
        Assert.Equal("FlamethrowerUnloaded", host.Shown(gun));
        host.player.grasps[0].Release();

        FuelBackpack backpack = host.Spawn<FuelBackpack>("FlamethrowerFuelBackpack", 11);
        backpack.Abstr.Fuel[1] = -1;
        host.Tick();
        FSprite[] sprites = host.camera.spriteLeasers.Single(s => s.drawableObject == backpack).sprites;
        // With slot 1 empty and the pack on the ground, sprites 1 and 4 of the first eight are
        // visible; worn, they are 3 and 6.
        Assert.Equal(new[] { 1, 4 }, Enumerable.Range(0, 8).Where(i => sprites[i].isVisible));
        PutBackpackOn(backpack);
        Assert.Equal(new[] { 3, 6 }, Enumerable.Range(0, 8).Where(i => sprites[i].isVisible));

        LiquidFlamethrower liquidGun = host.Spawn<LiquidFlamethrower>("LiquidFlamethrower");
        host.Grab(liquidGun);
        host.Tick(2, thrw: true);
        Assert.Equal("LiquidFlamethrowerOverlay LiquidFlamethrower", host.Shown(liquidGun));
        FuelBackpack.BackpackCable cable = host.room.updateList.OfType<FuelBackpack.BackpackCable>().Single();
        // The cable has one sprite per segment, placed at that segment's x.
        Assert.Equal(cable.segments.Select(p => p.x), host.camera.spriteLeasers.Single(s => s.drawableObject == cable).sprites.Select(s => s.x));
        GasTank liquidTank = host.Spawn<GasTank>("FlamethrowerLiquidTank");
        host.Tick();
        Assert.Equal("FlamethrowerLiquidTank", host.Shown(liquidTank));
    }

    [Fact]
    public void Gauge_ArrowAndTankColours_FadesWithWhatIsHeld_HidesWithTheHud()
    {
        FlamethrowerGauge gauge = host.Gauge;
        Flamethrower gun = host.Spawn<Flamethrower>("Flamethrower");
        gun.Abstr.Fuel = 375;
        host.Grab(gun);
        // 375 of 1500 puts the arrow at -45 degrees, and 11 ticks of holding bring it to full
        // alpha.
        host.Tick(11);
        Assert.Equal(-45f, gauge.arrowGaugeSprite.rotation, 3);
        Assert.Equal(1f, gauge.arrowGaugeSprite.alpha);
        host.player.grasps[0].Release();
        // Eleven ticks after letting go, the gauge has faded out.
        host.Tick(11);
        Assert.Equal(0f, gauge.arrowGaugeSprite.alpha);

        FuelBackpack backpack = host.Spawn<FuelBackpack>("FlamethrowerFuelBackpack");
        PutBackpackOn(backpack);
        backpack.Abstr.Fuel[0] = 750;
        host.Tick();
        // A worn backpack slot at 750 of 1500 turns the arrow to 0, and the slots show blue and
        // green.
        Assert.Equal(0f, gauge.arrowGaugeSprite.rotation, 3);
        Assert.Equal((Color.blue, Color.green), (gauge.backpackSprites[0].color, gauge.backpackSprites[1].color));
        // A slot at 0 turns red, and a -1 slot hides its tank sprite.
        backpack.Abstr.Fuel = [0, -1];
        host.Tick();
        Assert.Equal((Color.red, false), (gauge.backpackSprites[0].color, gauge.backpackSprites[1].isVisible));
        Assert.True(gauge.arrowGaugeSprite.alpha > 0f);
        // Hiding the HUD drops the arrow to zero alpha within one tick, even with the backpack
        // worn.
        host.hud.HideGeneralHud = true;
        host.Tick();
        Assert.Equal(0f, gauge.arrowGaugeSprite.alpha);
    }
}
