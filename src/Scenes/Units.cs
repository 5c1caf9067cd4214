/*
 * Registers every unit, ammo, buff and build-entry scene under a resource path by handing builder
 * functions to ResourceLoader.RegisterScene. Unit gives each unit a shared body of collision
 * circle, sprite, buff holder, HP bar and effects holder. The other builders add parts: Building
 * or Ship, Turret, Gainer and behaviour nodes. EnemyShip wraps Unit for the enemy side. Ammo, Buff
 * and Entry register their own scenes, and the path helpers give the naming scheme the other scene
 * files look paths up with.
 */
using Godot;

/// <summary>
/// Unit, turret, ammo, buff and build-entry prefabs.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// The layer of ammo bodies: AntiAmmo's range meets it; a tap's point query does not.
    /// </summary>
    public const uint AmmoLayer = 0x80000000;

    public static string UnitPath(string name) => "res://Prefab/Unit/" + name + ".tscn";
    public static string EntryPath(string id) => "res://Prefab/UI/Entry/" + id + ".tscn";
    public static string AmmoPath(string name) => "res://Prefab/Ammo/" + name + ".tscn";
    public static string BuffPath(string name) => "res://Prefab/Game/Buff/" + name + ".tscn";

    private static void RegisterUnits()
    {
        // Base is a 2 by 2 building with build range 6, self repair at rate 2, and a healing laser
        // turret that picks the least-HP target.
        R("Base", () => Unit("Base", "基地", "核心设施", 1000, 56, 0, Building(2, 2).With(N<Base>("Base", "MaxBuildRange", 6f).With(RangeLine())),
            N<SelfRepair>("SelfRepair", "_RepairRate", 2f), Turret("HealLaser", 10, 4, 1, "isHealing", true, "isLaser", true, "priority", TargetPriority.LeastHP)));
        // MG lists the MG2 entry as its upgrade; MG2 is registered as an entry with isUpgrade and
        // cd 0 at the end of this method.
        R("MG", () => Unit("MG", "机枪塔", "快速射击的炮塔", 150, 28, 0, Building(1, 1), Turret("Bullet", 6, 4, 0.3f, "priority", TargetPriority.Nearest))
            .Values("upgradedUnitEntries", A(S(EntryPath("MG2")))));
        // Compared with MG, damage rises from 6 to 10 and cd drops from 0.3 to 0.2, with ammoCount
        // 2, alternating sides and extraAccuracy 0.5.
        R("MG2", () => Unit("MG2", "双管机枪塔", "左右交替射击", 220, 28, 0, Building(1, 1),
            Turret("Bullet", 10, 4, 0.2f, "ammoCount", 2, "side", ShootSide.Alternate, "extraAccuracy", 0.5f)));
        R("Laser", () => Unit("Laser", "激光塔", "持续灼烧目标", 150, 28, 0, Building(1, 1),
            Turret("Laser", 20, 5, 2, "isLaser", true, "priority", TargetPriority.LeastHP)));
        // Solar and Miner differ only in Gainer settings and the Rotater: Solar has deltaTime 5
        // with 10 credit and an idle panel, Miner deltaTime 4 with 20 credit.
        R("Solar", () => Unit("Solar", "太阳能板", "定时产出资源", 100, 28, 0, Building(1, 1), Gainer(5, 10),
            N<Rotater>("Panel", "type", RotateType.Idle, "interval", 3f)));
        R("Miner", () => Unit("Miner", "采矿机", "只能建在矿上", 120, 28, 0, Building(1, 1), Gainer(4, 20)));
        // Factory adds the Fighter entry to category Unit under its id; Fighter is registered only
        // as an entry here, and the level's Unit list starts empty.
        R("Factory", () => Unit("Factory", "工厂", "可以制造舰船", 300, 56, 0, Building(2, 2),
            N<EntryAdder>("EntryAdder", "_Category", "Unit", "id", "Factory", "entries", A(S(EntryPath("Fighter")))),
            N<Rotater>("Dish", "type", RotateType.AssemblePoint)));
        // The sprite changers are children of Shield, so ../../Sprite goes up to the ShieldGen
        // unit and targets its body Sprite, not the Shield's own; Full uses min 0.5 and max 1,
        // Drained uses drain.
        R("ShieldGen", () => Unit("ShieldGen", "护盾发生器", "为范围内友军抵挡伤害", 200, 28, 0, Building(1, 1), N<Shield>("Shield",
            "maxShield", 100f, "shieldRechargeRate", 5f, "range", 3f, "animationLength", 0.3f).With(
            N<Sprite>("Sprite"), N<Detector>("Detector", "CollisionLayer", 0).With(N<CollisionShape2D>("Col")), N<Tween>("Tween"),
            RangeLine(), N<KeepLevel>("KeepLevel").With(HPBar("ShieldBar")),
            N<ShieldSpriteChanger>("Full", "spritePath", "../../Sprite", "targetImage", Tex("Shield"), "min", 0.5f, "max", 1f),
            N<ShieldSpriteChanger>("Drained", "spritePath", "../../Sprite", "targetImage", Tex("Res"), "drain", true))));
        // The hive starts with 2 drones, holds at most 4, uses cd 2 and orbit radius 60; Drone is
        // registered next with speed 200 and 20 HP.
        R("Hive", () => Unit("Hive", "无人机巢", "放出无人机攻击敌人", 200, 28, 0, Building(1, 1), N<DroneHive>("DroneHive",
            "range", 4f, "cd", 2f, "initialCount", 2, "maxCount", 4, "orbitRadius", 60f, "drone", S(UnitPath("Drone"))).With(
            N<Detector>("Detector", "CollisionLayer", 0).With(N<CollisionShape2D>("Col")), RangeLine(), N<Tween>("Tween"))));
        // Ship(false) leaves followPlayerInstruction off, unlike the Fighter's Ship(true).
        R("Drone", () => Unit("Drone", "无人机", "", 20, 12, 200, Ship(false).With(N<Drone>("Drone")), Turret("Bullet", 2, 2, 0.5f)));
        // The buff is the Damage one registered below; the ripple's 192 equals 3 × 64, the range 3
        // times the level map's CellSize.
        R("Booster", () => Unit("Booster", "增幅塔", "提升范围内友军的伤害", 200, 28, 0, Building(1, 1), N<AreaBuffGiver>("AreaBuffGiver",
            "buffId", "damage", "buff", S(BuffPath("Damage")), "range", 3f, "cd", 2f).With(
            N<Area2D>("Area", "CollisionLayer", 0).With(Circle(1)), RangeLine(), N<Timer>("Timer"),
            N<AreaEffect>("Pulse", "duration", 0.5f).With(N<Tween>("Tween")),
            N<RippleEffect>("Ripple", "range", 192f, "length", 0.5f, "startAlpha", 1f).With(N<Tween>("Tween")),
            N<PosEffect>("Float", "pos2", new Vector2(0, -10), "duration", 0.3f, "pingPong", true).With(N<Tween>("Tween")),
            N<EffectGroup>("Group").With(N<AnimationEffect>("Anim", "animationName", "Spark")))));
        // Range sits on no layer and masks only AmmoLayer, so it meets only the BodyArea that
        // non-laser ammo gets; laser ammo has no such area.
        R("Interceptor", () => Unit("Interceptor", "拦截塔", "击落敌方弹药", 200, 28, 0, Building(1, 1), N<AntiAmmo>("AntiAmmo",
            "damage", 50f, "range", 3f, "cd", 0.5f).With(
            N<Line2D>("Line"), N<Area2D>("Range", "CollisionLayer", 0, "CollisionMask", AmmoLayer).With(Circle(1)), RangeLine("RangeLine"))));
        R("Fighter", () => Unit("Fighter", "战斗机", "跟随集结点的舰船", 60, 20, 150, Ship(true), Turret("Bullet", 4, 3, 0.4f)).Values("dodgeRate", 0.2f));

        // Enemy ships share radius 20; each float array goes unchanged to Enemy with its AI type:
        // empty for Default, one value for Assult and Surround, two for Support.
        R("Scout", () => EnemyShip("Scout", "侦察舰", 40, 80, EnemyAIType.Default, A<float>(), Turret("Bullet", 3, 3, 0.5f)).Values("dodgeRate", 0.1f));
        R("Raider", () => EnemyShip("Raider", "突击舰", 60, 100, EnemyAIType.Assult, A(150f),
            Turret("Missile", 8, 4, 1.5f, "decreaseMode", DamageDecreaseMode.SpeedDecrease, "decreaseFactor", 0.02f)));
        R("Support", () => EnemyShip("Support", "支援舰", 50, 120, EnemyAIType.Support, A(0.002f, 120f), Turret("HealLaser", 5, 3, 1, "isHealing", true, "isLaser", true, "priority", TargetPriority.LeastHP)));
        R("Surround", () => EnemyShip("Surround", "包围舰", 50, 90, EnemyAIType.Surround, A(300f),
            Turret("Shell", 10, 3, 1, "decreaseMode", DamageDecreaseMode.DistanceDecrease, "decreaseFactor", 0.01f, "maxAngle", 5f)));
        // Boss has 600 HP, speed 40 and two turrets: a laser with BuildingDecrease 0.5 and a
        // missile turret.
        R("Boss", () => EnemyShip("Boss", "旗舰", 600, 40, EnemyAIType.Default, A<float>(),
            Turret("Laser", 15, 5, 2, "isLaser", true, "decreaseMode", DamageDecreaseMode.BuildingDecrease, "decreaseFactor", 0.5f),
            Turret("Missile", 12, 4, 2)));
        // Outpost uses Unit, not EnemyShip, and is moved to the enemy team afterward, so it has no
        // Ship or Enemy node; it carries CreditAtDeath with credit 50.
        R("Outpost", () => Unit("Outpost", "前哨站", "", 200, 28, 0, Building(1, 1), N<CreditAtDeath>("CreditAtDeath", "credit", 50),
            Turret("Bullet", 4, 4, 0.5f, "priority", TargetPriority.Building, "decreaseMode", DamageDecreaseMode.ShipDecrease, "decreaseFactor", 0.5f))
            .Values("team", Team.Enemy));

        // Only Missile and Shell set explosive, so only they get the extra Area of 48; Laser and
        // HealLaser take the laser branch and set no speed.
        Ammo("Bullet", MovePattern.Ammo, "speed", 600f, "lifeTime", 3f);
        Ammo("Missile", MovePattern.Missile, "speed", 300f, "rotateSpeed", 30f, "lifeTime", 5f, "explosive", true);
        Ammo("Shell", MovePattern.Direct, "speed", 500f, "lifeTime", 2f, "explosive", true, "triggerByCollision", true);
        Ammo("Laser", MovePattern.Laser, "lifeTime", 2f, "hp", 10f);
        Ammo("HealLaser", MovePattern.Laser, "lifeTime", 1f, "hp", 10f);

        // Every buff lasts length 3; Cooldown's value is negative, -0.3.
        Buff("Speed", BuffType.SpeedP, 0.5f);
        Buff("Cooldown", BuffType.FireCoolDownP, -0.3f);
        Buff("Damage", BuffType.DamageP, 0.5f);

        // Arguments are name, button type, price, cd and unit; Miner adds oreOnly and MG2 adds
        // isUpgrade.
        Entry("MG", "机枪塔", ButtonType.Build, 50, 3, "MG");
        Entry("Solar", "太阳能板", ButtonType.Build, 40, 3, "Solar");
        Entry("Laser", "激光塔", ButtonType.Build, 120, 6, "Laser");
        Entry("Miner", "采矿机", ButtonType.Build, 60, 5, "Miner", "oreOnly", true);
        Entry("Factory", "工厂", ButtonType.Build, 150, 10, "Factory");
        Entry("MG2", "双管机枪塔", ButtonType.Build, 80, 0, "MG2", "isUpgrade", true);
        Entry("Fighter", "战斗机", ButtonType.Unit, 50, 5, "Fighter");
    }


    /// <summary>
    /// The id becomes the UnitPath key, so it must equal the name other code later passes to
    /// UnitPath.
    /// </summary>
    private static void R(string id, System.Func<Node> builder) => ResourceLoader.RegisterScene(UnitPath(id), builder);

    private static Unit Unit(string id, string name, string desc, float hp, float radius, float speed, params Node[] parts)
    {
        // Each unit stores its own UnitPath as packedScenePath and lists the three buff types
        // registered in this file; parts go after the shared children.
        return N<Unit>(id, "packedScenePath", UnitPath(id), "name", name, "description", desc, "maxHP", hp, "speed", speed,
            "explodeEff", S(Explosion), "BuffTypeMask", A(BuffType.SpeedP, BuffType.FireCoolDownP, BuffType.DamageP))
            .With(Circle(radius), N<Sprite>("Sprite").With(N<FlashWhite>("FlashWhite").With(N<Tween>("Tween"))),
                N<Node2D>("Buffs"), N<KeepLevel>("Level").With(HPBar("HPBar")), N<Node2D>("Effects"))
            .With(parts);
    }

    private static Unit EnemyShip(string id, string name, float hp, float speed, EnemyAIType ai, Godot.Collections.Array<float> arguments, params Node[] turrets)
    {
        // Enemy ships reuse Unit with an empty description and radius 20. Then they add a Ship
        // holding the Enemy AI, and the team and InitOnReady are set after construction.
        return Unit(id, name, "", hp, 20, speed, turrets).With(Ship(false).With(N<Enemy>("Enemy", "type", ai, "arguments", arguments)))
            .Values("team", Team.Enemy, "InitOnReady", true);
    }

    private static Building Building(int height, int width) => N<Building>("Building", "height", height, "width", width);

    private static Ship Ship(bool followPlayer) => N<Ship>("Ship", "followPlayerInstruction", followPlayer);

    /// <summary>
    /// Each Gainer gets its own Timer child.
    /// </summary>
    private static Gainer Gainer(float time, int credit) => N<Gainer>("Gainer", "deltaTime", time, "creditGain", credit).With(N<Timer>("Timer"));

    /// <summary>
    /// disappearTime is 2 and animationLength 0.2; the Shield reuses this builder for its
    /// ShieldBar.
    /// </summary>
    private static UnitHPBar HPBar(string name) =>
        N<UnitHPBar>(name, "disappearTime", 2f, "animationLength", 0.2f).With(N<Tween>("Tween"), N<TextureProgress>("Bar"));

    /// <summary>
    /// A turret whose Range area reports targets entering and leaving, and which plays a sound on
    /// each shot.
    /// </summary>
    private static Turret Turret(string ammo, float damage, float range, float cd, params object[] values)
    {
        // Extra values are applied after the fixed settings, including rotateSpeed 360.
        var turret = N<Turret>("Turret", "ammo", S(AmmoPath(ammo)), "damage", damage, "range", range, "cd", cd, "rotateSpeed", 360f).Values(values);
        // Range is on collision layer 0, so other areas do not detect it while it still reports
        // areas entering and leaving.
        var area = N<Area2D>("Range", "CollisionLayer", 0).With(N<CollisionShape2D>("Col"), RangeLine("Display"));
        var sound = N<AudioPlayer2D>("Sound");
        turret.With(N<Node2D>("Heads").With(N<Node2D>("Head").With(N<Particles2D>("Fire_Eff"))), N<Tween>("Tween"), area, N<Sprite>("Sprite"), sound);
        area.Connect("area_entered", turret, "OnTargetIn");
        area.Connect("area_exited", turret, "OnTargetOut");
        turret.Connect("Shooted", sound, "Start");
        return turret;
    }

    private static void Ammo(string name, MovePattern pattern, params object[] values)
    {
        ResourceLoader.RegisterScene(AmmoPath(name), () =>
        {
            // Values are applied before the explosive check below, so a flag given in values
            // decides the extra Area.
            var ammo = N<Ammo>(name, "name", name, "packedScenePath", AmmoPath(name), "pattern", pattern, "effect", S(HitEffect),
                "damageText", S(DamageTextPrefab)).Values(values).With(N<Timer>("Timer"));
            if (pattern == MovePattern.Laser)
            {
                // Laser ammo returns early with a two-point Line2D whose points both start at
                // Vector2.Zero, plus a fading LaserEffect and a ParticleEffect.
                return ammo.With(N<Line2D>("Line", "Points", new Vector2[2]).With(N<LaserEffect>("Tween", "type", LaserEffect.AnimateType.Fade,
                    "deltaTime", 0.1f, "val1", 0f, "val2", 1f)), N<ParticleEffect>("Effect"));
            }
            // Non-laser ammo gets a BodyArea on AmmoLayer with a Circle of 6 and a Trail of at
            // most 10.
            ammo.With(N<Area2D>("BodyArea", "CollisionLayer", AmmoLayer).With(Circle(6)), N<Trail>("Trail", "maxCount", 10));
            return (bool)ammo.Get("explosive") ? ammo.With(N<Area2D>("Area", "CollisionLayer", 0).With(Circle(48))) : ammo;
        });
    }

    private static void Buff(string name, BuffType type, float value)
    {
        // Each buff builder fixes its type and value; length is 3 for all.
        ResourceLoader.RegisterScene(BuffPath(name), () => N<Buff>(name, "type", type, "value", value, "length", 3f));
    }

    /// <summary>
    /// A build-menu entry whose panel's gui_input reaches Entry.OnClick.
    /// </summary>
    private static void Entry(string id, string name, ButtonType type, int price, float cd, string unit, params object[] values)
    {
        ResourceLoader.RegisterScene(EntryPath(id), () =>
        {
            // The entry keeps price, cd and the unit scene path; extra values such as oreOnly or
            // isUpgrade follow.
            var entry = N<Entry>(id, "id", id, "type", type, "price", price, "cd", cd, "unit", S(UnitPath(unit))).Values(values);
            var panel = N<PanelContainer>("EntryPanel").With(N<HBoxContainer>("HBoxContainer").With(N<TextureRect>("Icon"),
                N<VBoxContainer>("Text").With(N<Label>("Name", "Text", name), N<HBoxContainer>("Credit").With(N<Label>("Credit")))));
            panel.Connect("gui_input", entry, "OnClick");
            // The panel is connected before it is attached, and the entry's children are the
            // panel, a TextureProgress and a Tween.
            return entry.With(panel, N<TextureProgress>("Progress"), N<Tween>("Tween"));
        });
    }
}
