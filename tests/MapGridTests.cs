/*
 * Checks the level's tile map grid: which cells the base and the ore hold, where buildings may go,
 * and how occupied rectangles are claimed, released and centered.
 */
using Godot;
using Xunit;

public class MapGridTests
{
    [Fact]
    public void TheGridKeepsBuildingsOreAndTheBuildRange()
    {
        using var play = new Play().EnterLevel();
        var map = HTileMap.Instance;

        // The base takes the four cells around the origin; the ore comes from the tiles and the Ore sprite.
        Assert.True(map.IsBuildingOccupied(new Vector2(-1, -1)) && map.IsBuildingOccupied(new Vector2(0, 0)));
        Assert.True(map.IsOre(new Vector2(3, 0)) && map.IsOre(new Vector2(-3, -2)));
        Assert.False(map.CanBuild(new Vector2(3, 0)));
        // Passing true allows building on ore only. Ore cell (3,0) fails by default and passes
        // with the flag, plain cell (2,0) does the reverse, and (7,0) lies outside the build
        // range.
        Assert.True(map.CanBuild(new Vector2(3, 0), true));
        Assert.False(map.CanBuild(new Vector2(2, 0), true));
        Assert.True(map.CanBuild(new Vector2(2, 0)));
        Assert.False(map.CanBuild(new Vector2(7, 0)));
        Assert.False(map.CanBuildRect(new Vector2(1, 1), 2, 2));

        // A 2x2 rect at (2,2) covers cells (1,1) to (2,2). That is why the 2x2 rect at (1,1)
        // overlaps the base cell (0,0).
        map.OccupyRect(new Vector2(2, 2), 2, 2);
        Assert.True(map.IsOccupied(new Vector2(1, 1)) && map.IsOccupied(new Vector2(2, 2)));
        map.ReleaseRect(new Vector2(2, 2), 2, 2);
        Assert.False(map.IsOccupied(new Vector2(1, 1)));
        // The numbers fit 64-pixel cells: (70, -10) falls in cell (1, -1), and that cell's center
        // is (96, -32).
        Assert.Equal(new Vector2(96, -32), map.GetBuildingCenterByGlobal(new Vector2(70, -10), 1, 1));
    }
}
