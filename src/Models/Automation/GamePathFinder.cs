/*
 * Path finder for the game scene that treats a cell as blocked when any object listed on it in the
 * map's object grid is blocking.
 */
using System.Drawing;
using System.Linq;
using Game.Envir;
using Game.Scenes;

namespace Game.Models.Automation;

public class GamePathFinder : PathFinder
{
    public GameScene  Scene   { get; }

    public GamePathFinder(GameScene scene) : base(scene.Envir)
    {
        Scene = scene;
    }

    public override bool IsObjectBlocking(RouteMapData mapData, Point p)
    {
        if (Scene.MapControl.ObjectsRows[p.X, p.Y] == null) return false;

        return Scene.MapControl.ObjectsRows[p.X, p.Y].Any(ob => ob.Blocking);
    }
}
