/*
 * Ties a Unit to the tile grid: it sets the unit's speed to zero, registers itself with the host,
 * and adds player-team units to the player's building list, removing them on exit.
 * RegulatePosition snaps the unit onto cells and marks them occupied; Release frees the footprint
 * through the tile map captured on entering the tree.
 */
using Godot;

public class Building : Component2D<Unit> {
    [Export]
    public int height = 1;
    [Export]
    public int width = 1;

    private HTileMap _TileMap;

    public override void _EnterTree() {
        _TileMap = HTileMap.Instance;
    }

    public override void _Ready() {
        Host.speed = 0;

        Host.Register(this);
        if(Host.team == Team.Player && Game.IsValid()) {
            Game.Player.AddBuilding(Host);
        }
    }

    public override void _ExitTree() {
        if(Host.team == Team.Player && Game.IsValid()) {
            Game.Player.RemoveBuilding(Host);
        }
    }

    public void RegulatePosition() {
        if(!Game.IsValid())
            return;

        Vector2 c = _TileMap.GetCellCornerByGlobal(GlobalPosition);
        Vector2 gp = _TileMap.GetCell(GlobalPosition);

        Host.Position = c;
        // Odd sizes get a 32 offset so the unit centres on a cell: width 1 with height 2 moves
        // right 32 only, while 2 by 2 stays on the corner.
        if(height % 2 == 1) {
            Host.Position += Vector2.Down * 32;
        }
        if(width % 2 == 1) {
            Host.Position += Vector2.Right * 32;
        }

        _TileMap.OccupyRect(gp, height, width);
    }

    public void Release() {
        if(_TileMap != null) {
            _TileMap.ReleaseRectByGlobal(GlobalPosition, height, width);
        }
    }
}
