/*
 * A gun mounted on a Unit. It registers with its host, picks one target from units entering a
 * circular range Area2D, turns toward it at a limited angular speed and fires pooled ammo from its
 * heads in turn whenever the cooldown has elapsed and the aim is close enough. For some priorities
 * the range area stops monitoring once a target is chosen. ResetTarget turns monitoring back on
 * and rescans the units already inside the range. A healing turret targets its own team and stores
 * its damage negated.
 */
using Godot;
using System;
using System.Collections.Generic;

public class Turret : RangedUnitComponent 
{
    /// <summary>
    /// Emitted once at the end of every volley fired by Shoot.
    /// </summary>
    [Signal]
    public delegate void Shooted();
    [Export]
	public bool drawGizmos = true;
	[Export]
	public bool requireAim = true;
    [Export]
    public int ammoCount = 1;
    [Export]
    public DamageDecreaseMode decreaseMode = DamageDecreaseMode.None;

    [Export]
    public bool isHealing = false;

    [Export]
    public float rotateSpeed = 0.1f;
    [Export]
    public bool allowSelf = false;

    [Export]
    public ShootSide side = ShootSide.Both;

    [Export]
    public bool isLaser = false;

    [Export]
    public float ammoScale = 1f;

    [Export]
	private Color gizmosColor = new Color(0, 0.3f, 1, 0.3f);
    private Unit target;

    /// <summary>
    /// Position in heads' enumeration order of the head that fires next. Shoot advances it after
    /// each volley and wraps it to zero.
    /// </summary>
    private int headIndex = 0;
    /// <summary>
    /// Maps each head node to the Fire_Eff particles under it. It is filled in _Ready from the
    /// children of "Heads".
    /// </summary>
    private Dictionary<Node2D, Particles2D> heads = new Dictionary<Node2D, Particles2D>();
    private Sprite sprite;
    private Particles2D fireEff;
    private Tween tween;
    private Area2D rangeArea;
    private CollisionShape2D col;
    private CircleShape2D rangeShape;
    /// <summary>
    /// Counts time spent without a target. When it reaches idleCd, a new random facing is chosen.
    /// </summary>
    private float idleTimer = 0;
    /// <summary>
    /// Counts down each frame and is clamped at zero. A shot is only tried when it is exactly zero,
    /// and Shoot resets it to cd.
    /// </summary>
    private float fireTimer = 0;
    /// <summary>
    /// World-space direction the turret turns toward: the target, a random idle direction, or its
    /// initial facing.
    /// </summary>
    private Vector2 targetDirection;
    [Export]
    public float damage = 0;
    [Export]
    public float range = 0;
    [Export]
    public float extraAccuracy = 0;
    [Export]
    public float decreaseFactor = 0;
    [Export]
    public TargetPriority priority;
    [Export]
    public float cd = 0.2f;
    [Export]
    public float idleCd = 0f;
    [Export]
    public float recoil = 0f;
    [Export]
    public float minAngle = 0f;
    [Export]
    public float maxAngle = 360f;
    [Export]
    public PackedScene ammo;
    private bool readyToFire = false;
    /// <summary>
    /// Sign flipped once per volley. It starts at -1 for AlternateInversed and at 1 otherwise.
    /// </summary>
    public int sideAlt = 1;
    /// <summary>
    /// Last ammo spawned while isLaser is set. _Process releases it when aim or target is lost.
    /// </summary>
    private Ammo laser;
    public override void _Ready()
    {
        // Runtime setup is skipped in the editor, where only _Draw's range gizmo matters.
        if (Engine.EditorHint)
        {
            return;
        }

        // Adds this turret to the host's Turrets list, which the host's aggregate queries and
        // SetTarget go through.
        Host.Register(this);
        // Local rotation is zeroed and the current facing becomes the goal, so the turret does not
        // turn until it has a target or an idle direction.
        Rotation = 0f;
        targetDirection = Vector2.Up.Rotated(GlobalRotation);
        // The first shot comes after a tenth of the cooldown, e.g. 0.02 s for cd 0.2.
        fireTimer = cd * 0.1f;
        // Only Node2D children count as heads, and each one must have a Fire_Eff child.
        foreach (var i in GetNode<Node2D>("Heads").GetChildren())
        {
            if (i is Node2D c)
            {
                heads.Add(c, c.GetNode<Particles2D>("Fire_Eff"));
            }
        }
        tween = GetNode<Tween>("Tween");
        rangeArea = GetNode<Area2D>("Range");
        SetColState(true);
        col = GetNode<CollisionShape2D>("Range/Col");
        // Each turret gets its own shape. Range is in units of 64 pixels, so range 2.5 gives a
        // radius of 160.
        rangeShape = new CircleShape2D();
        col.Shape = rangeShape;
        rangeLine = GetNode<CircleLine>("Range/Display");
        sprite = GetNode<Sprite>("Sprite");
        rangeShape.Radius = range * 64f;
        rangeLine.SetRange(range * 64);
        if (isHealing)
        {
            // Negated so a healing turret's damage is negative. GetDatas shows a negative damage
            // as a healing amount.
            damage = -damage;
        }
        if (side == ShootSide.AlternateInversed)
        {
            sideAlt = -1;
        }
    }

    public override void _Process(float delta)
    {
        if (Engine.EditorHint)
        {
            return;
        }

        if (!IsEnabled)
        {
            return;
        }
        fireTimer -= delta;
        // Clamping at zero lets the exact comparison below detect that the cooldown has elapsed.
        fireTimer = Mathf.Max(fireTimer, 0f);
        if (target != null)
        {
            // A healing turret drops a target that is fully healed and looks for another.
            if (isHealing && target.HP == target.maxHP)
            {
                ResetTarget();
                return;
            }
            targetDirection = target.Position - GlobalPosition;
            if (fireTimer == 0f)
            {
                // Shoot still checks target validity and aim, and leaves fireTimer at zero on
                // failure, so it is retried every frame.
                Shoot();
            }
        }
        else
        {
            if (idleCd > 0f)
            {
                idleTimer += delta;
                if (idleTimer >= idleCd)
                {
                    // A new random facing is picked every idleCd seconds while idle.
                    targetDirection = Vector2.Up.Rotated(GD.Randf() * 360);
                    idleTimer = 0f;
                }
            }
        }
        // Size in radians of the turn still needed between the current facing and targetDirection.
        float f = Mathf.Abs(GetDirection().AngleTo(targetDirection));
        // When the remaining angle fits within rotateSpeed degrees times 0.01 (about 0.0157 rad
        // for 90), the turret snaps straight to the goal instead of stepping past it. Differences
        // below 1e-5 are ignored.
        if (f <= Mathf.Deg2Rad(rotateSpeed) * 0.01)
        {
            if (f >= 0.00001f)
            {
                // GetDirection is Up rotated by GlobalRotation, so this angle makes the facing
                // equal targetDirection.
                GlobalRotation = Vector2.Up.AngleTo(targetDirection);
            }
        }
        else
        {
            // Turns rotateSpeed degrees per second toward the shorter side, as chosen by the sign
            // of the signed angle.
            Rotate(Mathf.Deg2Rad(rotateSpeed) * delta * Mathf.Sign(GetDirection().AngleTo(targetDirection)));
        }
        // The ownership check matters because pooled ammo can be reused by another turret. The
        // beam is released as soon as the target is gone or, with requireAim, the aim drifts
        // beyond 2 degrees.
        if (isLaser && Godot.Object.IsInstanceValid(laser) && laser.Turret == this)
        {
            readyToFire = Godot.Object.IsInstanceValid(target) && (!requireAim || Mathf.Abs(GetDirection().AngleTo(targetDirection)) <= Mathf.Deg2Rad(2));

            if (!readyToFire)
            {
                laser.Release();
            }
        }
    }

    public override void _Draw()
    {
        base._Draw();
        if (Engine.EditorHint && drawGizmos)
        {
            // Editor gizmo showing the same radius that _Ready gives the range shape.
            DrawCircle(Vector2.Zero, range * 64f, gizmosColor);
        }
    }

    public void Shoot()
    {
        // Firing needs a valid, enabled target and, when requireAim is set, a facing within 2
        // degrees of it.
        readyToFire = IsTargetValid() && (!requireAim || Mathf.Abs(GetDirection().AngleTo(targetDirection)) <= Mathf.Deg2Rad(2));
        if (!readyToFire)
        {
            return;
        }
        fireTimer = cd;
        for (int i = 0; i < ammoCount; i++)
        {
            // Each of the ammoCount projectiles comes from the pool and is added under the host's
            // parent, so it does not move with the unit. Init runs after it is in the tree.
            Ammo a = Pool.Get<Ammo>(ammo);
            a.Scale = Vector2.One;
            Host.GetParent().AddChild(a);
            a.Init(this);
            if (isLaser)
            {
                laser = a;
            }
        }
        sideAlt *= -1;
       
        // The current head's effect plays before headIndex advances, so the next volley uses the
        // next head.
        GetFireEff().Restart();
        headIndex++;
        if (headIndex == heads.Count)
        {
            headIndex = 0;
        }

        // Any running recoil is stopped, then the sprite's y is animated from recoil back to 0
        // over 0.15 s.
        tween.StopAll();
        tween.InterpolateProperty(sprite, "position:y", recoil, 0f, 0.15f, Tween.TransitionType.Linear, Tween.EaseType.InOut);

        tween.Start();
        EmitSignal("Shooted");
    }


    /// <summary>
    /// Called with each area that enters range, and by CheckAllTargets for areas already inside.
    /// Non-units, the host (unless allowSelf) and units of the wrong team for this mode are
    /// ignored. The priority then decides whether the newcomer replaces the current target.
    /// </summary>
    public void OnTargetIn(Area2D a)
    {
        if(a is Unit u)
        {
            if (!allowSelf && u == Host)
            {
                return;
            }
            if ((u.team==Host.team) != isHealing)
            {
                return;
            }

            switch (priority)
            {
                // Always takes the newest entrant and stops monitoring, so that target is kept
                // until it is reset.
                case TargetPriority.None:
                    target = u;
                    SetColState(false);
                    break;
                case TargetPriority.Building:
                    if (!IsTargetValid())
                    {
                        target = u;
                    }
                    else
                    {
                        // A building replaces a non-building target and locks it by stopping
                        // monitoring. A first target taken above leaves monitoring on, so a
                        // building can still take its place.
                        if (u.IsBuilding && !target.IsBuilding)
                        {
                            target = u;
                            SetColState(false);
                        }
                    }
                    break;
                case TargetPriority.LeastHP:
                    if (!IsTargetValid())
                    {
                        target = u;
                    }
                    else
                    {
                        // LeastHP and Nearest keep monitoring on and switch whenever a better unit
                        // enters.
                        if (u.HP < target.HP)
                        {
                            target = u;
                        }
                    }
                    break;
                case TargetPriority.Nearest:
                    if (!IsTargetValid())
                    {
                        target = u;
                    }
                    else
                    {
                        // Squared distances are compared, which gives the same order without
                        // square roots.
                        if ((GlobalPosition - u.GlobalPosition).LengthSquared() < (GlobalPosition - target.Position).LengthSquared())
                        {
                            target = u;
                        }
                    }
                    break;
                case TargetPriority.Ship:
                    if (!IsTargetValid())
                    {
                        target = u;
                    }
                    else
                    {
                        if (!u.IsBuilding && target.IsBuilding)
                        {
                            target = u;
                            SetColState(false);
                        }
                    }
                    break;
            }
            // Every accepted unit is connected once, with itself as the bound argument, so
            // OnTargetDestroyed receives the unit that died.
            if (!u.IsConnected("Destroyed", this, "OnTargetDestroyed"))
            {
                u.Connect("Destroyed", this, "OnTargetDestroyed", new Godot.Collections.Array { u });
            }
        }
    }

    public void OnTargetOut(Area2D a)
    {
        // A target is only dropped on exit while the area monitors. With monitoring off, a locked
        // target stays selected even out of range until it is destroyed or, for healing, fully
        // healed.
        if (!rangeArea.Monitoring)
        {
            return;
        }
        if (a == target)
        {
            ResetTarget();
        }
    }

    private void OnTargetDestroyed(Unit u)
    {
        // The link is removed after one use. A target that was never chosen is only disconnected
        // here.
        u.Disconnect("Destroyed", this, "OnTargetDestroyed");
        if (u == target)
        {
            ResetTarget();
        }
    }
    
    private void ResetTarget()
    {
        // Monitoring is turned back on (deferred), and the rescan is also deferred so it runs
        // after that change. Units already inside range raise no new enter event, so the rescan
        // feeds them to OnTargetIn.
        target = null;
        SetColState(true);
        CallDeferred("CheckAllTargets");
    }

    private void SetColState(bool state)
    {
        // Deferred because Godot rejects changing an area's monitoring state while physics queries
        // are being flushed, as during its own signals.
        rangeArea.SetDeferred("monitoring", state);
    }

    private void CheckAllTargets()
    {
        Godot.Collections.Array arr = rangeArea.GetOverlappingAreas();
        if (arr.Count > 0)
        {
            foreach (var i in arr)
            {
                // Every overlapping area goes through the same filtering and priority rules as a
                // newly entered one.
                OnTargetIn((Area2D)i);
            }
        }
    }

    /// <summary>
    /// Walks heads in enumeration order up to headIndex. With no heads it logs an error and returns
    /// null.
    /// </summary>
    public Node2D GetHead()
    {
        int currentIndex = 0;
        foreach(var i in heads)
        {
            if (currentIndex == headIndex)
            {
                return i.Key;
            }
            currentIndex++;
        }
        Log.E(this, "");
        return null;
    }

    public Particles2D GetFireEff()
    {
        int currentIndex = 0;
        foreach (var i in heads)
        {
            if (currentIndex == headIndex)
            {
                return i.Value;
            }
            currentIndex++;
        }
        Log.E(this, "");
        return null;
    }

    public bool IsFiring()
    {
        // Same aim test as Shoot, but it checks only that the target instance is valid, not that
        // it is enabled.
        readyToFire = Godot.Object.IsInstanceValid(target) && (!requireAim || Mathf.Abs(GetDirection().AngleTo(targetDirection)) <= Mathf.Deg2Rad(2));
        return readyToFire;
    }

    public bool HasTarget()
    {
        return Godot.Object.IsInstanceValid(target);
    }

    public Unit GetTarget()
    {
        return target;
    }

    /// <summary>
    /// Forces a target without any range check and without changing monitoring. It is rejected only
    /// on the team and self rule.
    /// </summary>
    public void SetTarget(Unit u)
    {
        if (!IsAValidTarget(u))
        {
            return;
        }
        target = u;
        // As in OnTargetIn, so that the turret looks again once this target is destroyed.
        if (!u.IsConnected("Destroyed", this, "OnTargetDestroyed"))
        {
            u.Connect("Destroyed", this, "OnTargetDestroyed", new Godot.Collections.Array { u });
        }
    }

    private Vector2 GetDirection()
    {
        return Vector2.Up.Rotated(GlobalRotation);
    }

    public bool IsTargetValid()
    {
        return target != null && target.IsEnabled && Godot.Object.IsInstanceValid(target);
    }

    public bool IsAValidTarget(Unit u)
    {
        // With allowSelf the host is always accepted. Otherwise a healing turret accepts its own
        // team and any other turret accepts other teams.
        if(allowSelf && u == Host)
        {
            return true;
        }
        return isHealing == (u.team == Host.team);
    }

    /// <summary>
    /// Builds the info panel rows: texture, damage (shown positive for healing and as "10x3" for 3
    /// ammo of 10), cooldown, range, and tracking speed. Optional rows follow for accuracy, damage
    /// decrease mode and target priority.
    /// </summary>
    public override List<InfoEntryContent> GetDatas()
    {
        // Range is read back from the shape radius and rounded to one decimal place, e.g. radius
        // 160 shows 2.5.
        List<InfoEntryContent> res = new List<InfoEntryContent>()
        {
            new InfoEntryContent(sprite.Texture),
            new InfoEntryContent((damage < 0 ? "治疗" : (isLaser ? "每秒伤害" : "伤害")), damage < 0 ? (-damage).ToString() : (ammoCount == 1 ? damage.ToString() : damage.ToString() + "x" + ammoCount.ToString()),iconSize:48),
            new InfoEntryContent("冷却时间",cd.ToString() + " s",iconSize:48),
            new InfoEntryContent("范围",(Mathf.Round(10f*rangeShape.Radius/64f)/10f).ToString() + "格",iconSize:48),
            new InfoEntryContent("追踪速度",rotateSpeed.ToString() + "°/s",iconSize:48)
        };
        if(extraAccuracy != 0)
        {
            // extraAccuracy 0.2 shows as 120%, matching the hit multiplier (1 + extraAccuracy) in
            // Unit.TakeDamage.
            res.Add(new InfoEntryContent("精准",((extraAccuracy+1)*100).ToString() + "%",iconSize:48));
        }
        switch (decreaseMode)
        {
            case DamageDecreaseMode.SpeedDecrease:
                res.Add(new InfoEntryContent("速度减伤",decreaseFactor.ToString() + "*速度",iconSize:48));
                break;
            case DamageDecreaseMode.DistanceDecrease:
                res.Add(new InfoEntryContent("距离减伤",decreaseFactor.ToString() + "*距离",iconSize:48));
                break;
            case DamageDecreaseMode.BuildingDecrease:
                res.Add(new InfoEntryContent("建筑减伤",(decreaseFactor*100).ToString() + "%",iconSize:48));
                break;
            case DamageDecreaseMode.ShipDecrease:
                res.Add(new InfoEntryContent("单位减伤",(decreaseFactor*100).ToString() + "%",iconSize:48));
                break;
        }
        // TargetPriority.None adds no row.
        switch (priority)
        {
            case TargetPriority.Nearest:
                res.Add(new InfoEntryContent("目标顺序","距离最近",iconSize:48));
                break;
            case TargetPriority.LeastHP:
                res.Add(new InfoEntryContent("目标顺序","耐久最低",iconSize:48));
                break;
            case TargetPriority.Ship:
                res.Add(new InfoEntryContent("目标顺序","舰船优先",iconSize:48));
                break;
            case TargetPriority.Building:
                res.Add(new InfoEntryContent("目标顺序","建筑优先",iconSize:48));
                break;
        }
        return res;
    }
}
