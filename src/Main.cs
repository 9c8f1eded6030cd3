/*
 * Registers the flamethrower content through a BepInEx plugin that depends on Fisobs and DinoLib.
 * OnEnable registers five object types, hooks realization, throwing, HUD setup and post-mod init,
 * and creates the shared backpack map. The realize hook swaps plain abstract objects of these
 * types for the custom abstract classes with starting fuel, the throw hook stops the flamethrowers
 * and backpack from being thrown, and the resource hook loads the sprites the objects draw.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using DinoLib;
using Fisobs.Core;
using HUD;
using RWCustom;
using UnityEngine;
#pragma warning disable CS0618 // Type or member is obsolete
#pragma warning disable CS0436 // Type conflicts with imported type
namespace Flamethrower;

[BepInPlugin(GUID, Name, Version)]
[BepInDependency("fisobs")]
[BepInDependency("Dino.DinoLib")]
public class FlamethrowerMain : BaseUnityPlugin
{

    public const string GUID = "Dino.Flamethrower";
    public const string Name = "Flamethrower";
    public const string Version = "1.0.0";


    // Add hooks
    public void OnEnable()
    {
        // Assets load after the game's own post-mod init has run.
        On.RainWorld.PostModsInit += Resource;

        Fisobs.Core.Content.Register(new FlamethrowerFisob());
        Fisobs.Core.Content.Register(new GasTankFisob());
        Fisobs.Core.Content.Register(new LiquidTankFisob());
        Fisobs.Core.Content.Register(new LiquidFlamethrowerFisob());
        Fisobs.Core.Content.Register(new FuelBackpackFisob());

        On.AbstractPhysicalObject.Realize += RealizeHook;

        On.Player.ThrowObject += ThrowHook;

        On.HUD.HUD.InitSinglePlayerHud += PlayerHudHook;

        // Created here, before any backpack can be worn; FuelBackpack adds and removes entries as
        // players put it on and take it off.
        FuelBackpack.backpacksOnPlayers = new Dictionary<Player, FuelBackpack>();
    }

    /// <summary>
    /// After the normal single-player HUD is built, a gauge part is added in the HUD's second
    /// container.
    /// </summary>
    private void PlayerHudHook(On.HUD.HUD.orig_InitSinglePlayerHud orig, HUD.HUD self, RoomCamera cam) {
        orig(self, cam);
        self.AddPart(new FlamethrowerGauge(self, self.fContainers[1]));

    }

    /// <summary>
    /// The original throw runs for an empty grasp or any other object; for a Flamethrower,
    /// LiquidFlamethrower or FuelBackpack it is skipped, so throw input leaves them in hand.
    /// </summary>
    public void ThrowHook(On.Player.orig_ThrowObject orig, Player self, int grasp, bool eu) {
        if (self.grasps[grasp] == null || (!(self.grasps[grasp].grabbed is Flamethrower) && !(self.grasps[grasp].grabbed is LiquidFlamethrower) && !(self.grasps[grasp].grabbed is FuelBackpack))) {
            orig(self,grasp,eu);
        }
    }

    /// <summary>
    /// Runs after the original realize; when nothing was realized and the object has one of these
    /// types but not the matching custom class, a replacement with the same world, position and ID
    /// takes its place in the room and is realized.
    /// </summary>
    public void RealizeHook(On.AbstractPhysicalObject.orig_Realize orig, AbstractPhysicalObject self) {
        orig(self);
        if (self.realizedObject == null && self.type == LiquidFlamethrowerFisob.LiquidFlamethrower &&!(self is AbstractLiquidFlamethrower)) {
            AbstractLiquidFlamethrower liquidFlamethrower = new AbstractLiquidFlamethrower(self.world, self.pos, self.ID);
            self.Room.AddEntity(liquidFlamethrower);
            self.Room.RemoveEntity(self);
            liquidFlamethrower.RealizeInRoom();
        } else if (self.realizedObject == null && self.type == FlamethrowerFisob.Flamethrower && !(self is AbstractFlamethrower)) {
            AbstractFlamethrower flamethrower = new AbstractFlamethrower(self.world, self.pos, self.ID);
            // New flamethrowers and tanks start with 1500 fuel; the liquid flamethrower gets no
            // fuel value here.
            flamethrower.Fuel = 1500;
            self.Room.AddEntity(flamethrower);
            self.Room.RemoveEntity(self);
            flamethrower.RealizeInRoom();
        } else if (self.realizedObject == null && self.type == GasTankFisob.FlamethrowerGasTank && !(self is AbstractGasTank)) {
            AbstractGasTank tank = new AbstractGasTank(self.world, self.pos, self.ID, false);
            tank.Fuel = 1500;
            self.Room.AddEntity(tank);
            self.Room.RemoveEntity(self);
            tank.RealizeInRoom();
        } else if (self.realizedObject == null && self.type == LiquidTankFisob.FlamethrowerLiquidTank && !(self is AbstractGasTank)) {
            // The liquid tank is an AbstractGasTank with its liquid flag true, the kind the
            // backpack loads from.
            AbstractGasTank tank = new AbstractGasTank(self.world, self.pos, self.ID, true);
            tank.Fuel = 1500;
            self.Room.AddEntity(tank);
            self.Room.RemoveEntity(self);
            tank.RealizeInRoom();
        } else if (self.realizedObject == null && self.type == FuelBackpackFisob.FuelBackpack && !(self is AbstractFuelBackpack)) {
            AbstractFuelBackpack backpack = new AbstractFuelBackpack(self.world, self.pos, self.ID);
            // Both backpack slots start loaded with 1500.
            backpack.Fuel = new int[2] { 1500,1500 };
            self.Room.AddEntity(backpack);
            self.Room.RemoveEntity(self);
            backpack.RealizeInRoom();
        }
    }


    // Load any resources, such as sprites or sounds
    public void Resource(On.RainWorld.orig_PostModsInit orig, RainWorld self)
    {

        orig(self);
        // Assets come from a folder named after the plugin.
        string folder = Name;

        DCustom.LoadCustomAsset(Name, folder, false);
        DCustom.LoadCustomAsset("FlamethrowerOverlay", folder, false);
        DCustom.LoadCustomAsset("FlamethrowerUnloaded", folder, false);
        DCustom.LoadCustomAsset("FlamethrowerGasTank", folder, false);
        DCustom.LoadCustomAsset("FlamethrowerGasTankExploded", folder, false);
        DCustom.LoadCustomAsset("FlamethrowerGauge", folder, false);
        DCustom.LoadCustomAsset("FlamethrowerGaugeArrow", folder, false);
        DCustom.LoadCustomAsset("LiquidFlamethrower", folder, false);
        DCustom.LoadCustomAsset("LiquidFlamethrowerOverlay", folder, false);
        DCustom.LoadCustomAsset("FlamethrowerLiquidTank", folder, false);
        DCustom.LoadCustomAsset("FlamethrowerLiquidTankExploded", folder, false);
        DCustom.LoadCustomAsset("EmptyLiquidFlamethrowerBackpack", folder, false);
        DCustom.LoadCustomAsset("FullLiquidFlamethrowerBackpack", folder, false);
        DCustom.LoadCustomAsset("RightLiquidFlamethrowerBackpack", folder, false);
        DCustom.LoadCustomAsset("LeftLiquidFlamethrowerBackpack", folder, false);
    }
}
