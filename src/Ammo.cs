/*
 * A pooled shot fired by a Turret that flies as a homing round, a steering missile or a straight
 * shot, or is drawn as a laser beam from the turret head to the target. Init copies the turret's
 * damage settings, restarts the lifetime timer and picks a random aim offset near the target. Each
 * frame, _Process checks the target, moves the shot, and applies damage on arrival, or about once
 * per second for a laser. The timer, a hit, zero HP and a collision all end the shot through
 * Release, which applies splash and effects and hands the node back to Pool. PoolInit and
 * PoolRelease switch visibility, processing and area monitoring.
 */
using System;
using Godot;

public class Ammo : Node2D, IPoolable
{
    [Signal]
    public delegate void Hit();
    [Signal]
    public delegate void Inited();

    [Export] private string name;
    [Export(PropertyHint.File)] private string packedScenePath;
    [Export] private float speed;
    [Export] private float lifeTime;
    [Export] private float rotateSpeed;
    [Export] private Curve rotateSpeedCurve;
    [Export] private MovePattern pattern;
    [Export] private PackedScene effect;
    [Export] private PackedScene damageText;

    [Export] private bool explosive;
    [Export] private bool triggerByCollision;

    /// <summary>
    /// -1 means no fixed HP: Init then uses the absolute damage, so a -30 heal shot gets 30 HP.
    /// </summary>
    [Export] private float hp = -1;
    /// <summary>
    /// The exported hp, captured once by GetNodes before the HP setter starts overwriting hp.
    /// </summary>
    private float initialHP;

    private PackedScene packedScene;

    private float damage, factor, extraAccuracy;

    public DamageDecreaseMode decreaseMode;
    public Unit target;
    public Turret Turret { get; private set; }

    private Timer timer;
    private Area2D area;
    private Area2D body;
    private Vector2 headPos;
    /// <summary>
    /// Random offset from the target's position that this shot aims at and must reach to count as a
    /// hit.
    /// </summary>
    private Vector2 targetPos;
    /// <summary>
    /// Turret position at fire time; DistanceDecrease measures from here to the target when damage
    /// is dealt.
    /// </summary>
    private Vector2 initialPos;

    public float HP
    {
        get => hp;
        set
        {
            // Negative values are clamped to 0, and reaching 0 ends the shot through Release.
            hp = value;
            hp = Mathf.Max(0, hp);

            if (hp == 0)
            {
                Release();
            }
        }
    }

    private Line2D line;
    private ParticleEffect hitpointEff;
    private LaserEffect lineEff;
    /// <summary>
    /// Laser time since the last damage tick; Release flushes whatever is left over.
    /// </summary>
    private float laserDuration;

    private bool hasGotNodes;
    /// <summary>
    /// Aim point in the target's parent space, recomputed on each read so it follows the moving
    /// target.
    /// </summary>
    private Vector2 _GlobalTargetPos => targetPos + target.Position;
    public bool IsAlive { get; private set; }

    /// <summary>
    /// Runs once per instance, so later Inits reuse the cached nodes and signal connections instead
    /// of connecting the same signals again on every reuse.
    /// </summary>
    private void GetNodes()
    {
        if (hasGotNodes)
            return;

        // The node's own scene is kept so GetPoolScene can tell the pool which scene this instance
        // came from.
        packedScene = ResourceLoader.Load<PackedScene>(Filename);
        initialHP = hp;

        timer = GetNode<Timer>("Timer");
        timer.OneShot = true;
        timer.Connect("timeout", this, nameof(Release));

        if (explosive)
            area = GetNode<Area2D>("Area");

        // Lasers use a line, hit particles and a tween; every other pattern uses a body area for
        // collisions.
        if (pattern == MovePattern.Laser)
        {
            line = GetNode<Line2D>("Line");
            hitpointEff = GetNode<ParticleEffect>("Effect");
            lineEff = GetNode<LaserEffect>("Line/Tween");
        }
        if (pattern != MovePattern.Laser)
        {
            body = GetNode<Area2D>("BodyArea");

            if (triggerByCollision)
                body.Connect("area_entered", this, nameof(OnCollide));
        }

        hasGotNodes = true;
    }

    /// <summary>
    /// Fires with the turret's current head position, damage settings and target.
    /// </summary>
    public void Init(Turret t)
    {
        Init(t, t.GetHead().Position, t.damage, t.decreaseFactor, t.decreaseMode, t.GetTarget());
    }

    public void Init(Turret t, Vector2 headPos, float damage, float factor, DamageDecreaseMode decreaseMode, Unit target)
    {
        GetNodes();

        this.Turret = t;
        this.headPos = headPos;

        // Stopping before setting WaitTime makes a reused instance start a fresh lifetime rather
        // than continue the last one.
        timer.Stop();
        timer.WaitTime = lifeTime;
        timer.Start();

        // HP is reset on every Init, so hits taken during a previous use do not carry over.
        HP = initialHP == -1 ? Mathf.Abs(damage) : initialHP;
        this.damage = damage;
        this.factor = factor;
        this.decreaseMode = decreaseMode;
        this.target = target;
        extraAccuracy = t.extraAccuracy;

        initialPos = Turret.GlobalPosition;
        // Each component is 40*(rand-0.5), in -20..20; Randf values 1 and 0 give (20, -20).
        targetPos = 40 * (Vector2.Right * GD.Randf() + Vector2.Down * GD.Randf() - Vector2.One / 2);

        if (pattern == MovePattern.Laser)
        {
            // A beam lives for one turret cooldown rather than the exported lifeTime.
            lifeTime = t.cd;
            timer.Start(lifeTime);
            Position = Vector2.Zero;
            // Runs the effect's setup again on every reuse, since Godot calls _Ready only on the
            // first entry into the tree.
            lineEff._Ready();
            laserDuration = 0;
        }
        else
        {
            // Collisions are monitored only when this shot should end on contact.
            body.Monitoring = triggerByCollision;

            Position = t.ToGlobal(headPos);
            Rotation = t.GlobalRotation;

            // Spread angle in degrees, uniform between minAngle and maxAngle; min 0, max 10 and
            // Randf 0.5 give 5, and Left turns that into -5.
            var r = GD.Randf() * (Turret.maxAngle - Turret.minAngle) + Turret.minAngle;
            switch (Turret.side)
            {
                case ShootSide.Left:
                    r = -r;
                    break;
                case ShootSide.Both:
                    // The sign of Randf-0.5 picks either side with equal odds.
                    r *= Mathf.Sign(GD.Randf() - 0.5f);
                    break;
                case ShootSide.Alternate:
                case ShootSide.AlternateInversed:
                    // For the alternating modes, the side multiplier is taken from the turret's
                    // sideAlt instead of being chosen here.
                    r *= Turret.sideAlt;
                    break;
                default:
                    break;
            }
            Rotate(Mathf.Deg2Rad(r));

            Scale = Vector2.One * t.ammoScale;

            if (decreaseMode == DamageDecreaseMode.DistanceDecrease)
            {
                var dis = Position - target.Position;
                damage -= factor * dis.Length();
            }
        }

        EmitSignal(nameof(Inited));
    }

    public override void _Process(float delta)
    {
        // A shot that is released or not yet set up by the pool does nothing.
        if (!IsAlive)
            return;


        // First pass: a homing round or laser ends when its target is gone or disabled. A missile
        // switches to the turret's current target and ends only if the turret has none. Direct
        // shots skip this check.
        switch (pattern)
        {
            case MovePattern.Ammo:
                if (!IsInstanceValid(target) || !target.IsEnabled)
                {
                    Release();
                    return;
                }
                break;
            case MovePattern.Missile:
                if (!IsInstanceValid(target) || !target.IsEnabled)
                {
                    if (IsInstanceValid(Turret.GetTarget()))
                        target = Turret.GetTarget();
                    else
                    {
                        Release();
                        return;
                    }
                }
                break;
            case MovePattern.Laser:
                if (!IsInstanceValid(target) || !target.IsEnabled)
                {
                    Release();
                    return;
                }
                break;
        }

        switch (pattern)
        {
            case MovePattern.Laser:

                // The beam is drawn from the turret head, so it cannot outlive the turret; in that
                // case it is freed at once rather than pooled.
                if (!IsInstanceValid(Turret))
                {
                    QueueFree();
                    return;
                }

                // Both endpoints are rewritten every frame so the beam tracks the turret head and
                // the moving target.
                line.SetPointPosition(0, Turret.ToGlobal(headPos));
                line.SetPointPosition(1, target.GlobalPosition);

                hitpointEff.GlobalPosition = target.GlobalPosition;

                if (IsInstanceValid(area))
                {
                    area.GlobalPosition = target.GlobalPosition;
                }

                // A negative-damage laser heals, and it stops as soon as the target is back to
                // full HP.
                if (damage < 0)
                {
                    if (target.HP == target.maxHP)
                    {
                        Release();
                    }
                }
                break;
            case MovePattern.Ammo:
                // Homing round: moves speed pixels per second straight at the aim point and turns
                // to face it along its local up axis.
                Position += (_GlobalTargetPos - Position).Normalized() * speed * delta;
                Rotation = -(_GlobalTargetPos - Position).AngleTo(Vector2.Up);
                break;
            case MovePattern.Missile:
                // The missile turns at rotateSpeed times a curve sampled at the elapsed share of
                // its lifetime (0 at launch, 1 at expiry; factor 1 without a curve). It turns
                // toward whichever side the aim point lies on in local space, then flies along its
                // local up axis.
                Rotate((rotateSpeedCurve?.Interpolate(1 - timer.TimeLeft / lifeTime) ?? 1) * rotateSpeed * delta * (ToLocal(_GlobalTargetPos).x > 0 ? 1 : -1));
                Translate(Vector2.Up.Rotated(Rotation) * speed * delta);
                break;
            case MovePattern.Direct:
                // Direct shots keep their launch heading and never steer.
                Translate(Vector2.Up.Rotated(Rotation) * speed * delta);
                break;
        }
        switch (pattern)
        {
            case MovePattern.Ammo:
            case MovePattern.Missile:
            case MovePattern.Direct:
                // Without a target, a projectile keeps flying until its timer ends it.
                if (!IsInstanceValid(target))
                    return;

                // The hit radius is at least 15 px and grows with the step length, so a fast shot
                // cannot jump past the aim point; at speed 1200 and delta 1/60 the radius is 20
                // px.
                if ((Position - target.Position - targetPos).Length() <= Mathf.Max(15, speed * delta))
                {
                    DoDamage();
                    EmitSignal("Hit");
                    Release();
                }
                break;
            case MovePattern.Laser:
                // Laser damage is applied in ticks of just over a second, scaled by the real
                // elapsed time, so a 1.02 s tick deals 1.02 times damage.
                laserDuration += delta;
                if (laserDuration > 1)
                {
                    DoDamage(laserDuration);
                    laserDuration = 0;
                }
                break;
        }
    }

    /// <summary>
    /// Works out this hit's reduction from decreaseMode, then applies the result to the target
    /// alone or, for explosive shots, to the units in the blast area.
    /// </summary>
    private void DoDamage(float deltaTime = 1)
    {
        var decrease = 0f;
        var isLaser = pattern == MovePattern.Laser;
        // Only lasers scale by elapsed time; a projectile hit counts once.
        if (!isLaser)
            deltaTime = 1;

        switch (decreaseMode)
        {
            case DamageDecreaseMode.SpeedDecrease:
                decrease = target.Velocity.Length() * factor;
                break;
            case DamageDecreaseMode.DistanceDecrease:
                decrease = factor * (initialPos - target.Position).Length();
                break;
            case DamageDecreaseMode.BuildingDecrease:
                if (target.IsBuilding)
                    decrease = factor * damage;
                break;
            case DamageDecreaseMode.ShipDecrease:
                if (!target.IsBuilding)
                    decrease = factor * damage;
                break;
            case DamageDecreaseMode.None:
                decrease = 0;
                break;
        }

        // Damage shrinks by decrease, and healing (negative damage) shrinks toward zero the same
        // way: damage 50 with decrease 10 gives 40, and -30 with decrease 5 gives -25, each then
        // multiplied by deltaTime.
        var d = damage >= 0 ? Mathf.Max(0, Mathf.Abs(damage - decrease)) * deltaTime : Mathf.Min(0, -Mathf.Abs(damage + decrease)) * deltaTime;
        // Text sits 25 px right of and above the hit point, since Up is negative y in Godot; a
        // laser's Position is zero, so it adds this offset to the target's global position.
        var pos = Position + (Vector2.Right + Vector2.Up) * 25;

        if (!explosive)
        {
            // TakeDamage reports whether the hit landed; when it returns false, MISS is shown
            // instead of a number.
            if (target.TakeDamage(d, extraAccuracy, isLaser ? DamageType.Laser : DamageType.Normal))
            {
                CreateDamageText(d, pattern == MovePattern.Laser ? target.GlobalPosition + pos : pos, target);
            }
            else
            {
                CreateDamageText("MISS", pos, target);
            }
        }
        else
        {
            // Passing includeSelf as false keeps the direct target out of this splash.
            DoRangeDamage(decrease, deltaTime, false);
        }
    }

    /// <summary>
    /// Applies the same damage formula to each overlapping unit in the blast area, skipping units
    /// on the shooter's team.
    /// </summary>
    private void DoRangeDamage(float decrease = 0, float deltaTime = 1, bool includeSelf = true)
    {
        if (!explosive)
            return;

        foreach (var item in area.GetOverlappingAreas())
        {
            Unit u = item as Unit;

            if (u == null)
                continue;

            if (!includeSelf && IsInstanceValid(target) && u == target)
                continue;

            if (u.team == Turret.Host.team)
                continue;

            var d = damage >= 0 ? Mathf.Max(0, Mathf.Abs(damage - decrease)) * deltaTime : Mathf.Min(0, -Mathf.Abs(damage + decrease)) * deltaTime;
            var pos = u.Position + (Vector2.Right + Vector2.Up) * 25;

            if (u.TakeDamage(d, extraAccuracy, DamageType.Area))
            {
                CreateDamageText(d, pos, u);
            }
            else
            {
                CreateDamageText("MISS", pos, u);
            }
        }
    }

    /// <summary>
    /// Every ending path leads here, and the IsAlive guard turns later calls into no-ops, so a shot
    /// that hits and then times out is released only once.
    /// </summary>
    public async void Release()
    {
        if (!IsAlive)
            return;
        IsAlive = false;

        if (pattern != MovePattern.Laser)
        {
            // Projectiles splash with no decrease, their target included, and leave a pooled
            // effect at their last position.
            DoRangeDamage();

            var eff = Pool.Get<Node2D>(effect);
            eff.Position = Position;
            GetParent().AddChild(eff);
        }
        else
        {
            lineEff.OnRelease();
            hitpointEff.Emitting = false;
            if (IsInstanceValid(target))
                DoDamage(laserDuration);
            await ToSignal(lineEff, "tween_all_completed");
        }

        // Deferred so the node leaves its current signal or process callback before the pool takes
        // it.
        CallDeferred(nameof(_Release));
    }

    private void _Release()
    {
        Pool.Release<Ammo>(this);
    }

    /// <summary>
    /// Ends the shot on touching any unit the turret would accept as a target, which also triggers
    /// the splash in Release.
    /// </summary>
    private void OnCollide(Area2D area)
    {
        if (area is Unit u)
        {
            if (Turret.IsAValidTarget(u))
            {
                Release();
            }
        }
    }

    private void CreateDamageText(float damage, Vector2 relatedPos, Unit u)
    {
        // Shows the rounded magnitude: -12.6 rounds to -13 and prints as 13.
        CreateDamageText(Mathf.Abs(Mathf.RoundToInt(damage)).ToString(), relatedPos, u);
    }

    private void CreateDamageText(string content, Vector2 relatedPos, Unit u)
    {
        if (!GlobalData.ShowDamageText)
            return;

        // The colour uses the shot's own damage field: positive damage is tinted by the struck
        // unit's team, and zero or negative damage gets the heal colour.
        Pool.Get<DamageText>(damageText)
            .Content(content)
            .Color(damage > 0 ? u.team == Team.Player ? ColorData.DAMAGE_ON_PLAYER : ColorData.DAMAGE_ON_ENEMY : ColorData.HEAL_ON_PLAYER)
            .Position(relatedPos)
            .Create(Instances.DamageTextParent)
            .Start();
    }

    public PackedScene GetPoolScene()
    {
        return packedScene;
    }

    /// <summary>
    /// Readies a reused instance by enabling its areas, showing it and turning processing on;
    /// IsAlive becomes true only here.
    /// </summary>
    public void PoolInit()
    {
        CheckAndSetArea(area, true);
        CheckAndSetArea(body, true);
        Visible = true;
        SetProcess(true);
        IsAlive = true;
    }

    /// <summary>
    /// Hides and stops the instance and disables its areas, so a pooled shot neither draws, moves
    /// nor detects anything.
    /// </summary>
    public void PoolRelease()
    {
        Visible = false;
        SetProcess(false);
        IsAlive = false;
        CheckAndSetArea(area, false);
        CheckAndSetArea(body, false);
    }

    /// <summary>
    /// The monitoring flags are set deferred because Godot rejects changes to them during physics
    /// callbacks. The validity check covers areas this pattern never loaded, such as body for
    /// lasers.
    /// </summary>
    private void CheckAndSetArea(Area2D area, bool enable)
    {
        if (IsInstanceValid(area))
        {
            area.SetDeferred("monitoring", enable);
            area.SetDeferred("monitorable", enable);
        }
    }
}
