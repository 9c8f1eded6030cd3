// The start: a short run of the mod as a player plays it, on the stand-ins in stubs/, printing after each step what the mod's code computed.
using System;
using System.Linq;
using DinoLib.Fire;
using Flamethrower;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Host's static initializer runs OnEnable and PostModsInit before this first Host builds its
    /// room, player, camera and HUD.
    /// </summary>
    static readonly Host host = new();
    /// <summary>
    /// How many entries of room.soundsPlayed the last report already printed, so each report lists
    /// only its own step's sounds.
    /// </summary>
    static int soundsSeen;

    static void Main()
    {
        // Spawn returns the last object of the asked type in the room's update list; guns and
        // backpack use the default tile 10, the tanks tiles 30 and 40.
        Flamethrower.Flamethrower gun = host.Spawn<Flamethrower.Flamethrower>("Flamethrower");
        GasTank gasTank = host.Spawn<GasTank>("FlamethrowerGasTank", 30);
        host.Spawn<GasTank>("FlamethrowerLiquidTank", 40);
        LiquidFlamethrower liquidGun = host.Spawn<LiquidFlamethrower>("LiquidFlamethrower");
        FuelBackpack backpack = host.Spawn<FuelBackpack>("FlamethrowerFuelBackpack");
        // One tick, so every item has been drawn once before the first report.
        host.Tick();
        Report("plug-in started, sprites loaded, one of each item realized", gun, backpack);

        host.Grab(gun);
        host.Tick(30, x: 1, thrw: true);
        Report("flamethrower held, throw held for 30 ticks", gun, backpack);
        host.Tick(20);
        // The first sound played in the room, read again after the throw button is released.
        Report($"throw let go for 20 ticks: jet sound volume {host.room.soundsPlayed.First().volume:F3}", gun, backpack);
        host.Tick(60, pckp: true);
        Report($"pickup held for 60 ticks: tank taken out with fuel {host.room.updateList.OfType<GasTank>().Last().Abstr.Fuel}", gun, backpack);
        // A tick with pickup released, then one with it held, so this press is apart from the
        // 60-tick hold before it.
        host.Tick();
        host.Tick(pckp: true);
        Report("pickup pressed by the tank: reloaded", gun, backpack);

        // Hand 0 is emptied first, since Grab defaults to that hand.
        host.player.grasps[0].Release();
        host.Grab(backpack);
        host.Tick(30, y: 1, pckp: true);
        Report($"backpack held, pickup and up for 30 ticks: on the back {FuelBackpack.backpacksOnPlayers.ContainsKey(host.player)}", gun, backpack);
        host.Grab(liquidGun);
        host.Tick(20, x: -1, thrw: true);
        Report($"liquid flamethrower held, throw held for 20 ticks: drawn as {host.Shown(liquidGun)}, cable of {host.room.updateList.OfType<FuelBackpack.BackpackCable>().Single().segments.Count} segments", gun, backpack);

        host.player.grasps[0].Release();
        host.Tick();
        host.Tick(30, pckp: true);
        Report($"gun dropped (cables left: {host.room.updateList.OfType<FuelBackpack.BackpackCable>().Count()}), pickup for 30 ticks: backpack in hand", gun, backpack);
        host.Tick(thrw: true);
        Report($"throw pressed: a liquid tank taken out with fuel {host.room.updateList.OfType<GasTank>().Last().Abstr.Fuel}", gun, backpack);
        host.Tick();
        host.Tick(pckp: true);
        Report("pickup pressed by the liquid tank: slot filled again", gun, backpack);

        // A Weapon built from a new "Spear" object at the tank's position is passed straight to
        // HitByWeapon.
        gasTank.HitByWeapon(new Weapon(new AbstractPhysicalObject(host.world, new("Spear"), null, gasTank.abstractPhysicalObject.pos, host.world.game.GetNewID())));
        host.Tick();
        Report($"a spear hits the gas tank: exploded {gasTank.Abstr.Exploded}, drawn as {host.Shown(gasTank)}", gun, backpack);
    }

    /// <summary>
    /// Prints the fuel counts, fires, new sounds, gauge state and shown sprites, then moves
    /// soundsSeen to the end of the list.
    /// </summary>
    static void Report(string step, Flamethrower.Flamethrower gun, FuelBackpack backpack)
    {
        FlamethrowerGauge gauge = host.Gauge;
        Console.WriteLine($"== {step}");
        Console.WriteLine($"   fuel: flamethrower {gun.Abstr.Fuel}, backpack {backpack.Abstr.Fuel[0]};{backpack.Abstr.Fuel[1]}; fires in the room: {host.room.updateList.OfType<Fire>().Count()}");
        Console.WriteLine($"   sounds played: {string.Join(", ", host.room.soundsPlayed.Skip(soundsSeen).Select(s => s.soundId))}");
        // Only the first two backpack sprites are listed, each hidden or named by Name.
        Console.WriteLine($"   gauge: arrow {gauge.arrowGaugeSprite.rotation:F1}, alpha {gauge.arrowGaugeSprite.alpha:F2}; tanks {string.Join(", ", gauge.backpackSprites.Take(2).Select(s => s.isVisible ? Name(s.color) : "hidden"))}");
        Console.WriteLine($"   sprites shown: flamethrower [{host.Shown(gun)}], backpack [{host.Shown(backpack)}]");
        soundsSeen = host.room.soundsPlayed.Count;
    }

    /// <summary>
    /// Checks blue, then green, then red: (0, 1, 1) reads blue, (1, 1, 0) green.
    /// </summary>
    static string Name(Color c) => c.b > 0.5f ? "blue (in use)" : c.g > 0.5f ? "green (full)" : c.r > 0.5f ? "red (empty)" : "black";
}
