// Stand-in for MonoMod HookGen's On.* hooks: for each game method the plug-in hooks, orig_X, hook_X and an event X.
// The stand-in game runs each of these methods through its hooks, later hooks wrapping earlier ones.
using System;

/// <summary>
/// These handlers are a plain event read on each call, so adding one patches nothing; it runs only
/// when a game class here calls Run, whereas MonoMod's On events detour the real method itself.
/// </summary>
internal static class HookChain
{
    internal static TOrig Wrap<TOrig, THook>(TOrig orig, THook hooks, Func<THook, TOrig, TOrig> bind) where THook : Delegate
    {
        foreach (THook hook in hooks?.GetInvocationList() ?? new Delegate[0])
            orig = bind(hook, orig);
        return orig;
    }
}

namespace On
{
    public static class RainWorld
    {
        public delegate void orig_PostModsInit(global::RainWorld self);
        public delegate void hook_PostModsInit(orig_PostModsInit orig, global::RainWorld self);
        public static event hook_PostModsInit PostModsInit;
        internal static void Run(global::RainWorld self, orig_PostModsInit orig) => HookChain.Wrap(orig, PostModsInit, (h, o) => s => h(o, s))(self);
    }

    public static class AbstractPhysicalObject
    {
        public delegate void orig_Realize(global::AbstractPhysicalObject self);
        public delegate void hook_Realize(orig_Realize orig, global::AbstractPhysicalObject self);
        public static event hook_Realize Realize;
        internal static void Run(global::AbstractPhysicalObject self, orig_Realize orig) => HookChain.Wrap(orig, Realize, (h, o) => s => h(o, s))(self);
    }

    public static class Player
    {
        public delegate void orig_ThrowObject(global::Player self, int grasp, bool eu);
        public delegate void hook_ThrowObject(orig_ThrowObject orig, global::Player self, int grasp, bool eu);
        public static event hook_ThrowObject ThrowObject;
        internal static void Run(global::Player self, int grasp, bool eu, orig_ThrowObject orig) => HookChain.Wrap(orig, ThrowObject, (h, o) => (s, g, e) => h(o, s, g, e))(self, grasp, eu);
    }
}

namespace On.HUD
{
    public static class HUD
    {
        public delegate void orig_InitSinglePlayerHud(global::HUD.HUD self, global::RoomCamera cam);
        public delegate void hook_InitSinglePlayerHud(orig_InitSinglePlayerHud orig, global::HUD.HUD self, global::RoomCamera cam);
        public static event hook_InitSinglePlayerHud InitSinglePlayerHud;
        internal static void Run(global::HUD.HUD self, global::RoomCamera cam, orig_InitSinglePlayerHud orig) => HookChain.Wrap(orig, InitSinglePlayerHud, (h, o) => (s, c) => h(o, s, c))(self, cam);
    }
}
