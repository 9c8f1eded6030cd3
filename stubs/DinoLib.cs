// Stand-in for DinoLib, a library mod the plug-in depends on: a small working replacement of what it calls.
// LoadCustomAsset reads a PNG beside the program into the Futile atlas; Fire is a flame that moves, changes colour over its life, then goes.
using System;
using System.IO;
using UnityEngine;

namespace DinoLib
{
    public static class DCustom
    {
        // Reads <folder>/<name>.png beside the program into the atlas as the element name; a missing file throws.
        public static void LoadCustomAsset(string name, string folder, bool _)
            => Futile.atlasManager.LoadImage(name, File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, name + ".png")));
    }
}

namespace DinoLib.Fire
{
    // A flame added to a room: moves by its velocity and turns from its first colour to its second over lifeTime ticks, then deletes itself.
    // The starting age is counted in; the two flags change nothing here.
    public class Fire(PhysicalObject owner, Vector2 pos, Vector2 vel, Color startColor, Color endColor, int lifeTime, int age, bool flag1, bool flag2) : UpdatableAndDeletable
    {
        public Vector2 pos = pos, vel = vel;
        public Color color = startColor;
        public int age = age;

        public override void Update(bool eu)
        {
            pos += vel;
            color = Color.Lerp(startColor, endColor, (float)++age / lifeTime);
            if (age >= lifeTime)
                Destroy();
        }
    }
}

namespace DinoLib.Misc
{
    // Imported by files of the plug-in, which use nothing of it.
    internal static class Misc;
}

namespace DinoLib.Actions
{
    // Imported by a file of the plug-in, which uses nothing of it.
    internal static class Actions;
}

namespace DinoLib.Extenions
{
    // Imported by a file of the plug-in, which uses nothing of it.
    internal static class Extenions;
}
