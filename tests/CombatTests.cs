/*
 * Checks turret targeting, ammo flight and pooling, the damage rules and healing in level 1-1.
 * Place adds a unit prefab to the tile map with field overrides. Fire pushes one pooled ammo
 * through Init as Turret.Shoot does, steps the game until the target's HP changes, and returns the
 * difference, so a negative result means healing. Every Until result is asserted, so a shot that
 * never lands fails the test instead of hanging it.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

/// <summary>Turrets, ammo and damage in level 1-1.</summary>
public class CombatTests
{
    /// <summary>A prefab placed in the level as the level places its units.</summary>
    public static Unit Place(string prefab, Vector2 position, params object[] values)
    {
        // The caller's name-value pairs are applied first, then InitOnReady and the position.
        var unit = (Unit)Scenes.I(Scenes.UnitPath(prefab)).Values(values).Values("InitOnReady", true, "Position", position);
        HTileMap.Instance.AddChild(unit);
        return unit;
    }

    private static Unit Outpost(Play play) => play.Get<Unit>("Level/HTileMap/Outpost");

    /// <summary>Fires one ammo of the prefab from the turret (or from a world point) at the target, as
    /// Turret.Shoot does, and returns the damage once it lands.</summary>
    private static float Fire(Play play, Turret turret, string ammo, float damage, DamageDecreaseMode mode, float factor, Unit target, Vector2? from = null)
    {
        float before = target.HP;
        var a = Pool.Get<Ammo>(Scenes.S(Scenes.AmmoPath(ammo)));
        HTileMap.Instance.AddChild(a);
        // from is turned into the turret's local space, and without it the ammo starts at the
        // turret's own origin.
        a.Init(turret, from == null ? Vector2.Zero : turret.ToLocal(from.Value), damage, factor, mode, target);
        // The ammo name is the failure message, so a shot that has not landed within 5 s shows
        // which prefab failed.
        Assert.True(play.Until(() => target.HP != before, 5), ammo);
        // before minus HP gives 10 for a hit of 10, and -5 for a heal of 5.
        return before - target.HP;
    }

    [Fact]
    public void TurretsTakeTargetsByPriorityTurnAndFireThroughThePool()
    {
        using var play = new Play().EnterLevel();
        var mg = Place("MG", new Vector2(-320, 320)).Turrets[0];
        var laser = Place("Laser", new Vector2(-192, 320)).Turrets[0];
        var far = Place("Scout", new Vector2(-100, 352), "speed", 0f);
        var near = Place("Scout", new Vector2(-288, 252), "speed", 0f);
        // Zero speed keeps both scouts still. The MG must take the near scout and the laser the
        // far one, which has only 10 HP.
        far.SetHP(10);
        play.Wait(0.1f);
        Assert.Same(near, mg.GetTarget());
        Assert.Same(far, laser.GetTarget());

        var seen = new HashSet<Ammo>();
        play.Until(() =>
        {
            seen.UnionWith(HTileMap.Instance.GetChildren().OfType<Ammo>());
            // Ammo seen on the map is gathered every frame until the near scout has lost more than
            // 12 HP.
            return near.HP < near.maxHP - 12;
        }, 5);
        // The turret's forward is Vector2.Up rotated by its global rotation, and it must point at
        // the near scout to one decimal place.
        var aim = Vector2.Up.Rotated(mg.GlobalRotation);
        Assert.Equal(0, aim.AngleTo(near.Position - mg.GlobalPosition), 1);
        Assert.True(play.Until(() => !Godot.Object.IsInstanceValid(far) || far.HP < 10, 3));
        play.Wait(0.5f);
        // The next bullet from the pool is one of those already seen, so spent bullets are reused.
        Assert.Contains(Pool.Get<Ammo>(Scenes.S(Scenes.AmmoPath("Bullet"))), seen);
    }

    [Fact]
    public void EachMovePatternReachesAndHitsItsTarget()
    {
        using var play = new Play().EnterLevel();
        var turret = Place("MG", new Vector2(-320, 320)).Turrets[0];
        var target = Outpost(play);
        var close = target.Position + new Vector2(-150, 0);
        Assert.Equal(10, Fire(play, turret, "Bullet", 10, DamageDecreaseMode.None, 0, target), 3);
        Assert.Equal(10, Fire(play, turret, "Missile", 10, DamageDecreaseMode.None, 0, target, close), 3);
        // A shell flies straight on, so it leaves aimed and without spread.
        turret.minAngle = turret.maxAngle = 0;
        turret.GlobalRotation = Mathf.Pi / 2;
        Assert.Equal(10, Fire(play, turret, "Shell", 10, DamageDecreaseMode.None, 0, target, close), 3);
        // A shell taken again from the pool keeps the turret's scale and its full hit points.
        turret.ammoScale = 2;
        var shell = Pool.Get<Ammo>(Scenes.S(Scenes.AmmoPath("Shell")));
        HTileMap.Instance.AddChild(shell);
        shell.Init(turret, Vector2.Zero, 10, 0, DamageDecreaseMode.None, target);
        // The shell loses 4 HP before release. The same object then comes back from the pool with
        // HP 10 and with scale 2 from ammoScale.
        shell.HP -= 4;
        shell.Release();
        play.Wait(0.05f);
        Assert.Same(shell, Pool.Get<Ammo>(Scenes.S(Scenes.AmmoPath("Shell"))));
        HTileMap.Instance.AddChild(shell);
        shell.Init(turret, Vector2.Zero, 10, 0, DamageDecreaseMode.None, target);
        Assert.Equal(new Vector2(2, 2), shell.Scale);
        Assert.Equal(10, shell.HP);
        shell.Release();
        // A laser burns for its turret's cooldown, hurting by the second and by what is left at its
        // end, also once its ammo has come back from a laser turret that has gone idle.
        var idle = Place("Laser", new Vector2(-448, 320)).Turrets[0];
        var prey = Place("Scout", new Vector2(-448, 256), "speed", 0f, "maxHP", 100000f);
        Assert.True(play.Until(() => HTileMap.Instance.GetChildren().OfType<Ammo>().Any(a => a.Turret == idle), 3));
        var shot = HTileMap.Instance.GetChildren().OfType<Ammo>().Single(a => a.Turret == idle);
        // Killing the prey leaves the idle laser without a target, and its shot must leave the map
        // within 2 s.
        prey.TakeDamage(1000000, 0, DamageType.Laser);
        Assert.True(play.Until(() => shot.GetParent() == null, 2));
        // With the MG's own cd, a 20-damage laser lands between 5.5 and 6.7. With cd 2 it lands
        // about the full 20.
        Assert.InRange(Fire(play, turret, "Laser", 20, DamageDecreaseMode.None, 0, target), 5.5f, 6.7f);
        turret.cd = 2;
        Assert.InRange(Fire(play, turret, "Laser", 20, DamageDecreaseMode.None, 0, target), 20, 20.7f);
    }

    [Fact]
    public void DamageHonoursDodgeTheDecreaseModesTheAreaAndTheTextSetting()
    {
        using var play = new Play().EnterLevel();
        var evasive = Place("Scout", new Vector2(-400, -300), "speed", 0f, "dodgeRate", 1f);
        var half = Place("Scout", new Vector2(-500, -300), "speed", 0f, "dodgeRate", 0.5f);
        for (int i = 0; i < 10; i++)
        {
            Assert.False(evasive.TakeDamage(1, 0, DamageType.Normal));
            Assert.True(evasive.TakeDamage(1, 0, DamageType.Laser));
            Assert.True(half.TakeDamage(1, 1, DamageType.Normal));
        }

        var turret = Place("MG", new Vector2(-320, 320)).Turrets[0];
        var target = Outpost(play);
        // ShipDecrease leaves damage to the outpost, a building, at 10. BuildingDecrease with
        // factor 0.5 halves it to 5.
        Assert.Equal(10, Fire(play, turret, "Bullet", 10, DamageDecreaseMode.ShipDecrease, 0.5f, target), 3);
        // The HP bar eases to the new value on its default step of 1.
        Assert.True(play.Until(() => target.HPBar.GetNode<TextureProgress>("Bar").Value == 95, 2));
        Assert.Equal(5, Fire(play, turret, "Bullet", 10, DamageDecreaseMode.BuildingDecrease, 0.5f, target), 3);
        // DistanceDecrease takes factor times distance off the damage: at 400 px with 0.005 that
        // is 2, so 10 becomes 8.
        Assert.Equal(10 - 0.005f * (turret.GlobalPosition - target.Position).Length(),
            Fire(play, turret, "Bullet", 10, DamageDecreaseMode.DistanceDecrease, 0.005f, target), 3);
        target.Velocity = new Vector2(100, 0);
        // SpeedDecrease at 100 px/s with 0.02 takes 2 off, so 10 becomes 8, and the damage text
        // shows that 8.
        Assert.Equal(8, Fire(play, turret, "Bullet", 10, DamageDecreaseMode.SpeedDecrease, 0.02f, target), 3);
        target.Velocity = Vector2.Zero;
        Assert.Contains(play.Get<Node>("Level/Instances/DamageTextParent").GetChildren().OfType<DamageText>(), t => t.Visible && t.Text == "8");

        // An explosion hurts the enemies around the target, not the shooter's side.
        var beside = Place("Scout", target.Position + new Vector2(10, 0), "speed", 0f);
        var ally = Place("Solar", target.Position + new Vector2(-64, 0));
        // Both turrets are disabled so that their fire cannot change HP during the explosion
        // check.
        target.Turrets[0].Disable();
        beside.Turrets[0].Disable();
        play.Wait(0.1f);
        Fire(play, turret, "Missile", 10, DamageDecreaseMode.None, 0, target, target.Position + new Vector2(-150, 0));
        play.Wait(0.05f);
        Assert.True(beside.HP <= beside.maxHP - 10);
        Assert.Equal(ally.maxHP, ally.HP);

        GlobalData.ShowDamageText = false;
        play.Wait(0.7f);
        Fire(play, turret, "Bullet", 10, DamageDecreaseMode.None, 0, target);
        Assert.DoesNotContain(play.Get<Node>("Level/Instances/DamageTextParent").GetChildren().OfType<DamageText>(), t => t.Visible);
    }

    [Fact]
    public void HealingTurretsRepairAndDestroyedUnitsExplodeAndPay()
    {
        using var play = new Play().EnterLevel();
        var mg = Place("MG", new Vector2(128, 0));
        var healthy = Place("MG", new Vector2(-128, 0));
        play.Wait(0.1f);
        mg.TakeDamage(50, 0, DamageType.Laser);
        Assert.True(play.Until(() => mg.HP > 100, 3));
        // A healing shot of ammo without its own hit points flies until it lands.
        var far = Place("MG", new Vector2(-448, 320));
        play.Wait(0.1f);
        far.TakeDamage(50, 0, DamageType.Laser);
        // A damage of -5 heals 5, so Fire reports -5.
        Assert.Equal(-5, Fire(play, healthy.Turrets[0], "Bullet", -5, DamageDecreaseMode.None, 0, far), 3);

        var outpost = Outpost(play);
        int credit = Game.Player.GetCredit();
        outpost.TakeDamage(100000, 0, DamageType.Laser);
        // A destroyed unit shows a visible effect at its position at once, is freed after one
        // short wait, and pays the player between 50 and 55.
        Assert.Contains(HTileMap.Instance.GetChildren().OfType<ParticleEffect>(), e => e.Position == outpost.GlobalPosition && e.Visible);
        play.Wait(0.05f);
        Assert.False(Godot.Object.IsInstanceValid(outpost));
        Assert.InRange(Game.Player.GetCredit() - credit, 50, 55);
    }
}
