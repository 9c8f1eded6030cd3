// The host's part around the plug-in, on the stand-ins in stubs/: BepInEx creates FlamethrowerMain and calls OnEnable,
// Rain World calls PostModsInit, then builds a room with a player, a room camera and the single-player HUD,
// realizes items, and runs ticks with the player's input, drawing each frame.
using System.Linq;
using Flamethrower;

public class Host
{
    public static readonly RainWorld rainWorld = Start();
    public readonly World world = new(new RainWorldGame());
    public readonly Room room;
    public readonly Player player;
    public readonly RoomCamera camera;
    public readonly HUD.HUD hud;
    bool eu;

    static RainWorld Start()
    {
        new FlamethrowerMain().OnEnable();
        RainWorld rainWorld = new();
        rainWorld.PostModsInit();
        return rainWorld;
    }

    public Host()
    {
        room = new Room(world, new AbstractRoom(world));
        AbstractCreature slugcat = new(world, new WorldCoordinate(0, 10, 5, -1), world.game.GetNewID());
        room.abstractRoom.AddEntity(slugcat);
        slugcat.RealizeInRoom();
        player = (Player)slugcat.realizedObject;
        camera = new RoomCamera(room);
        hud = new HUD.HUD([new FContainer(), new FContainer()], rainWorld, player);
        hud.InitSinglePlayerHud(camera);
    }

    public FlamethrowerGauge Gauge => hud.parts.OfType<FlamethrowerGauge>().Single();

    // A plain object of the type realized at tile (x, 5) as the game does; returns the object that came of it in the room.
    public T Spawn<T>(string type, int x = 10) where T : PhysicalObject
    {
        AbstractPhysicalObject plain = new(world, new(type), null, new WorldCoordinate(0, x, 5, -1), world.game.GetNewID());
        room.abstractRoom.AddEntity(plain);
        plain.RealizeInRoom();
        return room.updateList.OfType<T>().Last();
    }

    public bool Grab(PhysicalObject obj, int hand = 0)
        => player.Grabability(obj) != Player.ObjectGrabability.CantGrab && player.Grab(obj, hand, 0, Creature.Grasp.Shareability.CanNotShare, 0.5f, false, true);

    // Ticks with this input held: the room updated, then the HUD, then the frame drawn.
    public void Tick(int ticks = 1, int x = 0, int y = 0, bool thrw = false, bool pckp = false)
    {
        for (int i = 0; i < ticks; i++)
        {
            player.input[0] = new Player.InputPackage { x = x, y = y, thrw = thrw, pckp = pckp };
            room.Update(eu = !eu);
            hud.Update();
            camera.DrawUpdate(1f);
            hud.Draw(1f);
        }
    }

    // The sprites drawn for an object that show now.
    public string Shown(IDrawable drawable)
        => string.Join(" ", camera.spriteLeasers.Where(s => s.drawableObject == drawable).SelectMany(s => s.sprites).Where(s => s.isVisible).Select(s => s.elementName));
}
