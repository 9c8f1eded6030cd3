/*
 * Draws a fuel dial in the lower right of the HUD for the player who owns it, plus a three-part
 * icon for a worn fuel backpack. Update runs once per game tick. It reads fuel from a Flamethrower
 * held in either hand, or else from the player's entry in FuelBackpack.backpacksOnPlayers, turns
 * that fuel into a needle angle in Ammo, and steps the fade in or out. Draw runs each frame and
 * blends each previous-tick value (lastPos, lastFade, LastAmmo) with the current one by
 * timeStacker, so Update must store both before Draw uses them. ClearSprites takes every created
 * sprite back out of the container.
 */
using UnityEngine;
using DinoLib.Extenions;

namespace Flamethrower
{
    public class FlamethrowerGauge : HUD.HudPart
    {
        public Vector2 pos;

        public Vector2 lastPos;

        public FSprite mainGaugeSprite;

        public FSprite arrowGaugeSprite;

        public FSprite[] backpackSprites;

        public float lastFade;

        public float fade;

        public int remainVisibleCounter;

        public bool backpackOn;

        /// <summary>
        /// Colour code per backpack tank that Draw reads: 2 is the tank being drawn from, 1 a tank
        /// with fuel waiting, 0 empty, and -1 hidden; Update sets it from each tank's fuel.
        /// </summary>
        public int[] backpackTankState;

        /// <summary>
        /// Needle angle in degrees for the arrow sprite, not a fuel count: -90 at no fuel, 0 at
        /// 750, 90 at 1500.
        /// </summary>
        public float Ammo;

        public float LastAmmo;

        private Flamethrower gunRef()
        {
            // Checks both hands; if both hold a Flamethrower the second hand wins. A
            // LiquidFlamethrower derives from FlamethrowerItem, not Flamethrower, so it is not
            // found here.
            Flamethrower result = null;
            Player player = ThePlayer();
            if (player is not null)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (player.grasps[i] is not null && player.grasps[i].grabbed is Flamethrower)
                    {
                        result = player.grasps[i].grabbed as Flamethrower;
                    }
                }
            }
            return result;
        }

        public FlamethrowerGauge(HUD.HUD hud, FContainer fContainer) : base(hud)
        {
            lastPos = pos;
            LastAmmo = Ammo;
            mainGaugeSprite = new FSprite("FlamethrowerGauge");
            // Both dial sprites share this anchor, so the arrow turns about the same pivot near
            // the bottom of the dial.
            mainGaugeSprite.anchorY = 0.12f;
            mainGaugeSprite.scale = 0.3f;
            fContainer.AddChild(mainGaugeSprite);
            arrowGaugeSprite = new FSprite("FlamethrowerGaugeArrow");
            arrowGaugeSprite.anchorY = 0.12f;
            arrowGaugeSprite.scale = 0.3f;
            fContainer.AddChild(arrowGaugeSprite);

            // Index order matters: Draw colours slots 0 and 1 from backpackTankState and always
            // paints slot 2 black.
            backpackSprites = [new FSprite("LeftLiquidFlamethrowerBackpack"), new FSprite("RightLiquidFlamethrowerBackpack"), new FSprite("EmptyLiquidFlamethrowerBackpack")];
            for (int i = 0; i < backpackSprites.Length; i++)
            {
                backpackSprites[i].scale = 2f;
                fContainer.AddChild(backpackSprites[i]);
            }
            backpackTankState = new int[2];
        }

        public override void Update()
        {
            LastAmmo = Ammo;
            lastPos = pos;
            // Sits 90 units left of the right screen edge and 10 up; it is recomputed each tick,
            // so a change of screen size is followed.
            pos = new Vector2(hud.rainWorld.options.ScreenSize.x - 90f, 10f);
            Flamethrower gun = gunRef();
            // A held Flamethrower takes priority over a worn backpack.
            if (gun is not null)
            {
                // Maps fuel 0..1500 onto -90..90 degrees. For example 750 gives 0, and an unloaded
                // gun with Fuel -1 gives about -90.1.
                Ammo = gun.Abstr.Fuel / 1500f * 180f - 90f;
            }
            else if (FuelBackpack.backpacksOnPlayers.ContainsKey(ThePlayer()))
            {
                backpackOn = true;
                // Tank 0 is read while it has fuel, otherwise tank 1, the same order in which
                // LiquidFlamethrower drains them.
                int tankIndex = 1;
                backpackTankState[0] = 0;
                backpackTankState[1] = 0;
                if (FuelBackpack.backpacksOnPlayers[ThePlayer()].Abstr.Fuel[0] > 0)
                {
                    tankIndex = 0;
                    backpackTankState[0] = 2;
                }
                else
                {
                    backpackTankState[1] = 2;
                }
                Ammo = FuelBackpack.backpacksOnPlayers[ThePlayer()].Abstr.Fuel[tankIndex] / 1500f * 180f - 90f;
                // An empty tank takes its own fuel value as its code (0 shows red, -1 hides it); a
                // fuelled tank keeps 2 if it is the one in use, else 1. E.g. Fuel {0, 800} gives
                // states {0, 2} and a needle at 800/1500*180-90 = 6 degrees.
                backpackTankState[0] = (FuelBackpack.backpacksOnPlayers[ThePlayer()].Abstr.Fuel[0] <= 0) 
                    ? FuelBackpack.backpacksOnPlayers[ThePlayer()].Abstr.Fuel[0] 
                    : (backpackTankState[0] == 2) ? 2 : 1;
                backpackTankState[1] = (FuelBackpack.backpacksOnPlayers[ThePlayer()].Abstr.Fuel[1] <= 0) 
                    ? FuelBackpack.backpacksOnPlayers[ThePlayer()].Abstr.Fuel[1] 
                    : (backpackTankState[1] == 2) ? 2 : 1;
            }
            else
            {
                backpackOn = false;
            }

            lastFade = fade;
            if (gun is not null || FuelBackpack.backpacksOnPlayers.ContainsKey(ThePlayer()))
            {
                // Fades in by 0.1 a tick, reaching full in 10 ticks, but never drops below the
                // food meter's fade, so the dial shows whenever the food meter does.
                fade = Mathf.Max(Mathf.Min(1f, fade + 0.1f), hud.foodMeter.fade);
            }
            else
            {
                fade = Mathf.Max(0f, fade - 0.1f);
            }
            if (hud.HideGeneralHud)
            {
                // Hiding the general HUD overrides both branches.
                fade = 0f;
            }
        }

        public Vector2 DrawPos(float timeStacker)
        {
            return Vector2.Lerp(lastPos, pos, timeStacker);
        }

        public override void Draw(float timeStacker)
        {

            // Raising the blended fade to the power 1.5 makes the fade-in slow at first; the Max
            // keeps the base from going negative.
            float alpha = Mathf.Pow(Mathf.Max(0f, Mathf.Lerp(lastFade, fade, timeStacker)), 1.5f);
            mainGaugeSprite.x = DrawPos(timeStacker).x;
            mainGaugeSprite.y = DrawPos(timeStacker).y;
            mainGaugeSprite.alpha = alpha;
            arrowGaugeSprite.x = DrawPos(timeStacker).x;
            arrowGaugeSprite.y = DrawPos(timeStacker).y;
            // Interpolating the angle smooths the needle between ticks.
            arrowGaugeSprite.rotation = Mathf.Lerp(LastAmmo, Ammo, timeStacker);
            arrowGaugeSprite.alpha = alpha;

            for (int i = 0; i < backpackSprites.Length; i++)
            {
                // Set before the switch, so that state -1 can still hide a tank slot while the
                // backpack is on.
                backpackSprites[i].isVisible = backpackOn;
                // The backpack icon sits 120 units left of the dial and 20 units up.
                backpackSprites[i].x = Mathf.Lerp(lastPos.x - 120f, pos.x - 120f, timeStacker);
                backpackSprites[i].y = Mathf.Lerp(lastPos.y + 20f, pos.y + 20f, timeStacker);
                backpackSprites[i].alpha = alpha;
                if (i != 2)
                {
                    switch (backpackTankState[i])
                    {
                        case -1:
                            backpackSprites[i].isVisible = false;
                            break;
                        case 0:
                            backpackSprites[i].color = Color.red;
                            break;
                        case 1:
                            backpackSprites[i].color = Color.green;
                            break;
                        case 2:
                            backpackSprites[i].color = Color.blue;
                            break;
                    }
                }
                else
                {
                    backpackSprites[i].color = Color.black;
                }
            }
        }

        public override void ClearSprites()
        {
            base.ClearSprites();
            mainGaugeSprite.RemoveFromContainer();
            arrowGaugeSprite.RemoveFromContainer();
            for (int i = 0; i < backpackSprites.Length; i++)
            {
                backpackSprites[i].RemoveFromContainer();
            }
        }

        public Player ThePlayer()
        {
            return hud.owner as Player;
        }
    }
}
