using System.Linq;
using Godot;
using Xunit;

/// <summary>Each enemy AI type moves as Enemy.cs says, through the behaviour-tree classes.</summary>
public class EnemyAITests
{
    private static Unit Of(Play play, EnemyAIType type) =>
        LevelTests.Enemies(play).First(u => u.GetNode<Enemy>("Ship/Enemy").type == type);

    [Fact]
    public void DefaultStopsWhenAllItsTurretsHaveTargets()
    {
        using var play = new Play().EnterLevel();
        play.Do("press Level/GameUI/Btn_Skip").Wait(0.3f);
        var scout = Of(play, EnemyAIType.Default);
        Assert.Equal(Vector2.Zero, scout.GetNode<Ship>("Ship").TargetPosition);
        float start = scout.Position.Length();
        Assert.True(play.Until(() => scout.AllHasTarget(), 12));
        Assert.True(scout.Position.Length() < start);
        play.Wait(1.5f);
        var stopped = scout.Position;
        play.Wait(0.3f);
        Assert.Equal(stopped, scout.Position);
        Assert.Equal(Vector2.Zero, scout.Velocity);
    }

    [Fact]
    public void AssaultSupportAndSurroundFollowTheirArguments()
    {
        using var play = new Play().EnterLevel();
        LevelTests.ClearWave(play);
        play.Do("press Level/GameUI/Btn_Skip").Wait(1);
        var raider = Of(play, EnemyAIType.Assult);
        var support = Of(play, EnemyAIType.Support);
        var surround = Of(play, EnemyAIType.Surround);

        // Support circles at arguments[1] from the first enemy, the outpost, by arguments[0] turns a tick.
        var outpost = EnemyManager.GetAll()[0];
        Assert.True(outpost.IsBuilding);
        var station = support.GetNode<Ship>("Ship").TargetPosition - outpost.GlobalPosition;
        Assert.Equal(120, station.Length(), 2);
        play.Wait(0.2f);
        var later = support.GetNode<Ship>("Ship").TargetPosition - outpost.GlobalPosition;
        Assert.Equal(120, later.Length(), 2);
        Assert.InRange(Mathf.Abs(station.AngleTo(later)), 0.05f, 0.3f);

        // Surround heads to the origin from outside arguments[0], then aims a step ahead on that circle.
        Assert.Equal(Vector2.Zero, surround.GetNode<Ship>("Ship").TargetPosition);
        Assert.True(play.Until(() => surround.GlobalPosition.Length() < 300, 10));
        var aim = surround.GetNode<Ship>("Ship").TargetPosition;
        Assert.Equal(300, aim.Length(), 1);
        Assert.Equal(90f / 300, surround.GlobalPosition.AngleTo(aim), 2);

        // Assault goes for a point arguments[0] to 1.5 times that from its target.
        Assert.True(play.Until(() => raider.HasTarget(), 10));
        play.Wait(0.05f);
        var target = raider.GetFirstTarget();
        float distance = (raider.GetNode<Ship>("Ship").TargetPosition - target.Position).Length();
        Assert.InRange(distance, 150, 225.01f);

        // First in the list itself, Support circles the next enemy.
        foreach (var u in EnemyManager.GetAll().TakeWhile(u => u != support))
            u.TakeDamage(100000, 0, DamageType.Laser);
        play.Wait(0.05f);
        Assert.Same(support, EnemyManager.GetAll()[0]);
        Assert.InRange((support.GetNode<Ship>("Ship").TargetPosition - EnemyManager.GetAll()[1].GlobalPosition).Length(), 117, 123);

        // With every other enemy gone, Support releases itself.
        foreach (var u in EnemyManager.GetAll().Where(u => u != support))
            u.TakeDamage(100000, 0, DamageType.Laser);
        Assert.True(play.Until(() => !Godot.Object.IsInstanceValid(support), 1));
        Assert.Empty(EnemyManager.GetAll());
    }
}
