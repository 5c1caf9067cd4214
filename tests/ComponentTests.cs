/*
 * Exercises unit components placed on the endless level 1-2, and the unit info screen on the
 * planet map. Each level test reaches 1-2 through EndlessLevel. It then damages units with
 * TakeDamage or adds units through CombatTests.Place, and checks HP, drone counts, buffs and
 * labels. Play.Wait and Play.Until advance the game, so every assertion after them depends on how
 * much game time has passed.
 */
using System.Linq;
using Godot;
using Xunit;

/// <summary>The unit components in the prefabs that the levels use, and the unit info screen.</summary>
public class ComponentTests
{
    /// <summary>
    /// Level 1-2 stays locked until 1-1 is passed, so the state is set first and the scene is
    /// reloaded to pick it up; the short wait lets the reload finish before entering.
    /// </summary>
    private static Play EndlessLevel()
    {
        var play = new Play();
        LevelData.SetState("1-1", LevelState.Passed);
        play.Start.Tree.ReloadCurrentScene();
        return play.Wait(0.1f).EnterLevel("1-2");
    }

    /// <summary>
    /// Finds units in the tile map that have a Ship/Drone node, and drops freed instances because a
    /// recalled drone can still be listed as a child.
    /// </summary>
    private static Unit[] Drones() =>
        HTileMap.Instance.GetChildren().OfType<Unit>().Where(u => u.GetNodeOrNull<Drone>("Ship/Drone") != null && Godot.Object.IsInstanceValid(u)).ToArray();

    [Fact]
    public void AShieldAbsorbsItsAlliesDamageUntilDrainedAndSelfRepairHeals()
    {
        using var play = EndlessLevel();
        var shield = play.Get<Shield>("Level/HTileMap/ShieldGen/Shield");
        var sprite = play.Get<Sprite>("Level/HTileMap/ShieldGen/Sprite");
        // Trace: the first 60 laser damage leaves base HP whole and the shield at 40. The second
        // 60 drains the last 40 and still leaves HP whole, so the overflow of 20 is not passed on.
        // Only the next 30 reaches HP.
        var hp = Base.Unit.maxHP;
        Base.Unit.TakeDamage(60, 0, DamageType.Laser);
        Assert.Equal(hp, Base.Unit.HP);
        Assert.Equal(40, shield.ShieldValue, 0);
        Base.Unit.TakeDamage(60, 0, DamageType.Laser);
        Assert.Equal(hp, Base.Unit.HP);
        Assert.Equal(0, shield.ShieldValue);
        // A drained shield switches its generator's sprite to the Res texture.
        Assert.Same(Scenes.Tex("Res"), sprite.Texture);

        Base.Unit.TakeDamage(30, 0, DamageType.Laser);
        Assert.Equal(hp - 30, Base.Unit.HP);
        // One second later the shield has regrown to about 5, and the base has healed about 2 HP,
        // from hp - 30 to about hp - 28.
        play.Wait(1);
        Assert.InRange(shield.ShieldValue, 4.5f, 5.5f);
        Assert.InRange(Base.Unit.HP, hp - 28.5f, hp - 27.5f);
    }

    [Fact]
    public void AHiveLaunchesDronesAtTargetsBuildsUpToItsMaximumAndRecallsThem()
    {
        using var play = EndlessLevel();
        Assert.Equal(2, Drones().Length);
        var hive = play.Get<Unit>("Level/HTileMap/Hive");
        // The scout is given speed 0 and a huge maxHP, so it stays in range and alive while the
        // drones keep attacking it.
        var enemy = CombatTests.Place("Scout", hive.Position + new Vector2(150, 0), "speed", 0f, "maxHP", 100000f);
        // Every drone must steer to within 60.5 px of the enemy within 2 s. The hive then grows
        // from 2 drones to 4 within 6 s, and the extra 2.5 s wait shows that it builds no more.
        Assert.True(play.Until(() => Drones().All(d => (d.GetNode<Ship>("Ship").TargetPosition - enemy.Position).Length() < 60.5f), 2));
        Assert.True(play.Until(() => Drones().Length == 4, 6));
        play.Wait(2.5f);
        Assert.Equal(4, Drones().Length);

        // Once the target dies, all drones are recalled and removed within 5 s.
        enemy.TakeDamage(1000000, 0, DamageType.Laser);
        Assert.True(play.Until(() => Drones().Length == 0, 5));
    }

    [Fact]
    public void ABoosterPulsesItsBuffAndEffectsAndBuffsLastTheirLength()
    {
        using var play = EndlessLevel();
        // Within 3 s of the booster's pulse, the base carries exactly one DamageP buff.
        Assert.True(play.Until(() => Base.Unit.GetBuffs().Count == 1, 3));
        Assert.Equal(BuffType.DamageP, Base.Unit.GetBuffs()[0].type);
        Assert.Equal(-15, Base.Unit.Turrets[0].damage, 3);
        play.Wait(0.2f);
        const string giver = "Level/HTileMap/Booster/AreaBuffGiver/";
        Assert.True(play.Get<Sprite>(giver + "Ripple").Scale.x > 0);
        Assert.True(play.Get<Sprite>(giver + "Float").Position.y < 0);
        Assert.Equal("Spark", play.Get<AnimationPlayer>(giver + "Group/Anim").CurrentAnimation);

        // Trace: a speed of 150 × 1.5 gives 225, and a cooldown of 0.4 × 0.7 gives 0.28. After 3.2
        // s both buffs have expired and the values are back to exactly 150 and 0.4.
        var fighter = CombatTests.Place("Fighter", new Vector2(-600, 400));
        var turret = fighter.Turrets[0];
        fighter.AddBuff(Scenes.S(Scenes.BuffPath("Speed")), "speed");
        fighter.AddBuff(Scenes.S(Scenes.BuffPath("Cooldown")), "cd");
        Assert.Equal(225, fighter.speed, 3);
        Assert.Equal(0.28f, turret.cd, 3);
        play.Wait(3.2f);
        Assert.Empty(fighter.GetBuffs());
        Assert.Equal(150, fighter.speed, 3);
        Assert.Equal(0.4f, turret.cd, 3);

        // With an empty BuffTypeMask the fighter accepts no buff type, so AddBuff leaves its list
        // empty.
        fighter.BuffTypeMask.Clear();
        fighter.AddBuff(Scenes.S(Scenes.BuffPath("Speed")), "speed");
        Assert.Empty(fighter.GetBuffs());
    }

    [Fact]
    public void InterceptorsGainersAndCreditTriggersDoTheirWork()
    {
        using var play = EndlessLevel();
        var interceptor = play.Get<Unit>("Level/HTileMap/Interceptor");
        // The shooter is frozen with speed 0, so its turret stays put while the bullet is fired
        // from it.
        var shooter = CombatTests.Place("Scout", new Vector2(-600, -400), "speed", 0f);
        var target = CombatTests.Place("Solar", interceptor.Position + new Vector2(-384, 0));
        play.Wait(0.1f);
        var bullet = Pool.Get<Ammo>(Scenes.S(Scenes.AmmoPath("Bullet")));
        HTileMap.Instance.AddChild(bullet);
        // The bullet is aimed 40 px past the interceptor, on its way to the Solar target. It must
        // die within 0.3 s, and the target must still have full HP a second later.
        bullet.Init(shooter.Turrets[0], shooter.Turrets[0].ToLocal(interceptor.Position + new Vector2(40, 0)), 2, 0, DamageDecreaseMode.None, target);
        Assert.True(play.Until(() => !bullet.IsAlive, 0.3f));
        play.Wait(1);
        Assert.Equal(target.maxHP, target.HP);

        int credit = Game.Player.GetCredit();
        // Firing the 5 s gainer timer by hand adds 10 credits at once, without waiting out the
        // game time.
        var timer = target.GetNode<Timer>("Gainer/Timer");
        Assert.Equal(5, timer.WaitTime);
        timer.EmitSignal("timeout");
        Assert.Equal(credit + 10, Game.Player.GetCredit());

        // The goal label counts toward 500 credits, and adding 500 switches it to its reached
        // text.
        Assert.Equal("目标资源： 500", play.Get<Label>("Level/GameUI/Goal").Text);
        Game.Player.AddCredit(500);
        Assert.Equal("目标达成", play.Get<Label>("Level/GameUI/Goal").Text);
    }

    [Fact]
    public void TheUnitInfoScreenListsAUnitsDataTurretsAndComponents()
    {
        using var play = new Play();
        play.Do("press PlanetSystem/UI/Btn_UnitInfo").Wait(0.5f);
        // Each row joins an entry's name and value and then trims the result, so entries whose two
        // texts are both empty come out as "".
        string[] Rows() => play.Get<Node>("UnitInfo/Info/Body/Scroll/InfoList").GetChildren().OfType<InfoEntry>()
            .Select(e => (e.dataName.Text + " " + e.value.Text).Trim()).ToArray();

        play.Do("press UnitInfo/MG").Wait(0.05f);
        Assert.Equal("机枪塔", play.Get<Label>("UnitInfo/Info/Name").Text);
        Assert.Equal("快速射击的炮塔", play.Get<Label>("UnitInfo/Info/Desc").Text);
        Assert.Equal(new[] { "耐久 150", "", "", "伤害 6", "冷却时间 0.3 s", "范围 4格", "追踪速度 360°/s", "目标顺序 距离最近", "散射 小", "" }, Rows());

        play.Do("press UnitInfo/Booster").Wait(0.05f);
        Assert.Equal("增幅塔", play.Get<Label>("UnitInfo/Info/Name").Text);
        Assert.Equal(new[] { "耐久 200", "", "范围增益", "目标 友方单位", "伤害 50%", "持续时间 3 s", "冷却时间 2 s", "范围 3格", "" }, Rows());
        // After switching from MG to Booster the anchor holds one child, not two.
        Assert.Single(play.Get<Node>("UnitInfo/Anchor").GetChildren());

        // Components that work only in a level still list their data.
        play.Do("press UnitInfo/Solar").Wait(0.05f);
        Assert.Equal(new[] { "耐久 100", "", "产能", "资源产量 10", "冷却时间 5 s", "" }, Rows());
        play.Do("press UnitInfo/Factory").Wait(0.05f);
        Assert.Equal(new[] { "耐久 300", "", "制造", "战斗机", "" }, Rows());
    }
}
