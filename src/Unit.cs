/*
 * A ship or building as an Area2D. It holds HP, team, shields and buffs, and collects the turrets
 * and components that register with it from their own _Ready. TakeDamage applies dodge, then
 * shields, then the HP change, and at zero HP calls Release. Release spawns an explosion, removes
 * enemies from the enemy lists, emits Destroyed so turrets drop it, then disables and frees the
 * unit. The remaining methods aggregate turret state or forward calls to every turret and
 * component, and PoolInit and PoolRelease toggle visibility and enabled state.
 */
using Godot;
using System;
using System.Collections.Generic;

public class Unit : Area2D,IDataProvider, IPoolable
{
    [Signal]
    public delegate void Destroyed();
    [Signal]
    public delegate void Disabled();
    [Signal]
    public delegate void Enabled();
    /// <summary>
    /// Carries the new HP and its fraction of maxHP.
    /// </summary>
    [Signal]
    public delegate void HPChanged(float value,float percent);
    [Export]
    public float rotateSpeed = 0.1f;
    /// <summary>
    /// AddBuff rejects any buff whose type is not in this list.
    /// </summary>
    [Export]
    public Godot.Collections.Array<BuffType> BuffTypeMask = new Godot.Collections.Array<BuffType>();
    /// <summary>
    /// Loaded in _Ready and returned by GetPoolScene.
    /// </summary>
    [Export]
    private string packedScenePath;
    [Export]
    public string name;
    [Export(PropertyHint.MultilineText)]
    public string description;
    [Export]
    public float maxHP;
    [Export]
    public float speed;
    [Export]
    public float dodgeRate;
    [Export]
    public Team team;
    [Export]
    public PackedScene explodeEff;
    public bool IsEnabled { get; private set; } = true;
    [Export]
    public Godot.Collections.Array<PackedScene> upgradedUnitEntries;
    /// <summary>
    /// Filled by Register calls. Godot readies children before their parent, so the lists are
    /// complete by this unit's _Ready.
    /// </summary>
    public List<Turret> Turrets { get; private set; } = new List<Turret>();
    public List<UnitComponent> Comps { get; private set; } = new List<UnitComponent>();
    private List<Shield> shields = new List<Shield>();
    private List<Buff> buffs = new List<Buff>();
    private PackedScene packedScene;
    private Node2D _BuffParent;
    private FlashWhite _White;
    private CollisionShape2D col;
    [Export]
    public bool InitOnReady { get; private set; }

    private Building _Building;
    /// <summary>
    /// Logs an error and returns null when no Building has registered.
    /// </summary>
    public Building Building
    {
        get
        {
            if (IsBuilding)
            {
                return _Building;
            }
            Log.E(this, "");
            return null;
        }
    }
    public UnitHPBar HPBar { get; private set; }

    public float HP { get; private set; }
    public Vector2 Velocity { get; set; }
    /// <summary>
    /// Set only by Register(Building).
    /// </summary>
    public bool IsBuilding { get; private set; } = false;
    public int ReturnCredit { get; set; }

    public override void _Ready()
    {
        packedScene = ResourceLoader.Load<PackedScene>(packedScenePath);

        _BuffParent = GetNode<Node2D>("Buffs");
        HPBar = GetNode<UnitHPBar>("Level/HPBar");
        _White = GetNode<FlashWhite>("Sprite/FlashWhite");
        col = GetNode<CollisionShape2D>("Col");

        // HP starts full and is shown as a fraction on the bar.
        HP = maxHP;
        if (team == Team.Enemy)
        {
            // Range lines come from the already registered turrets and components.
            this.GetRangeLines().ForEach(l => l.SelfModulate = ColorData.ENEMY_RANGE_MODULATE);
            // Relies on the Building child having registered first. Enemy buildings show their
            // range for 3 seconds after spawning.
            if (IsBuilding)
            {
                GetNode<Sprite>("Sprite").Modulate = ColorData.ENEMY_MODULATE;
                GetNode<Node2D>("Effects").Modulate = ColorData.ENEMY_MODULATE;
                description = "敌对建筑";
                ShowRange();
                GetTree().CreateTimer(3).Connect("timeout", this, "HideRange");
            }
        }
        HPBar.SetTargetValue(HP / maxHP);
        // Lets units placed directly in a scene initialize with their own transform and team.
        if (InitOnReady)
        {
            Init();
        }
    }

    public void Init()
    {
        Init(Position, team, Rotation);
    }

    public void Init(Vector2 pos, Team t, float rotation = 0)
    {
        Position = pos;
        team = t;
        Rotation = rotation;
        // A Building child adjusts the position, and enemies are added to EnemyManager.
        Building building = GetNodeOrNull<Building>("Building");
        if (IsInstanceValid(building))
        {
            building.RegulatePosition();
        }
        if (team == Team.Enemy)
        {
            EnemyManager.Add(this);
        }
    }

    //返回闪避状况
    public bool TakeDamage(float damage, float extraAccuracy = 0, DamageType type = DamageType.Normal)
    {
        if (HP <= 0)
        {
            return false;
        }

        // Only Normal damage can miss. The hit chance is (1 - dodgeRate) * (1 + extraAccuracy);
        // e.g. 0.3 dodge and 0.2 accuracy gives 0.84, and a chance of 1 or more never misses.
        if (type == DamageType.Normal && GD.Randf() > (1 - dodgeRate) * (1 + extraAccuracy))
        {
            return false;
        }

        if (damage > 0)
        {
            foreach (var i in shields)
            {
                // Positive damage passes through each shield in the order it was added, and each
                // returns what is left. Negative damage (healing) skips shields and the flash.
                damage = i.TakeDamage(damage);
            }
        }

        if (damage > 0 && IsInstanceValid(_White))
        {
            _White.Start();
        }

        HP -= damage;

        HPBar.Appear(HP / maxHP);
        // Release runs before the clamp, so HPChanged is still emitted afterwards with HP 0.
        // Overhealing is capped at maxHP.
        if (HP <= 0)
        {
            //开始销毁
            Release();
        }
        HP = Mathf.Clamp(HP, 0, maxHP);
        EmitSignal("HPChanged", HP, HP / maxHP);
        return true;
    }

    /// <summary>
    /// Sets HP without clamping and without a death check.
    /// </summary>
    public void SetHP(float value)
    {
        HP = value;

        HPBar.Appear(HP / maxHP);

        EmitSignal("HPChanged", HP, HP / maxHP);
    }
    public bool IsHealthy()
    {
        return HP == maxHP;
    }

    public void Release()
    {
        ParticleEffect explodeEffect = Pool.Get<ParticleEffect>(explodeEff);

        explodeEffect.Position = GlobalPosition;

        GetParent().AddChild(explodeEffect);

        GetNodeOrNull<Building>("Building")?.Release();

        if (team == Team.Enemy)
        {
            Game.EnemySpawner.RemoveEnemy(this);
            EnemyManager.Remove(this);
        }
        // Destroyed is emitted before Disable, so turrets targeting this unit reset while it is
        // still valid. QueueFree frees it at the end of the frame.
        EmitSignal("Destroyed");

        Disable();
        QueueFree();
    }

    public bool IsFiring()
    {
        foreach (var i in Turrets)
        {
            if (i.IsFiring())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true with no turrets, unlike AllHasTarget, which returns false in that case.
    /// </summary>
    public bool IsAllFiring()
    {
        foreach (var i in Turrets)
        {
            if (!i.IsFiring())
            {
                return false;
            }
        }
        return true;
    }

    public bool HasTarget()
    {
        foreach (var i in Turrets)
        {
            if (i.HasTarget())
            {
                return true;
            }
        }
        return false;
    }

    public bool AllHasTarget()
    {
        if (Turrets.Count == 0)
        {
            return false;
        }
        foreach (var i in Turrets)
        {
            if (!i.HasTarget())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// First non-null target in registration order, or null.
    /// </summary>
    public Unit GetFirstTarget()
    {
        foreach (var i in Turrets)
        {
            if (i.GetTarget() != null)
            {
                return i.GetTarget();
            }
        }
        return null;
    }

    /// <summary>
    /// Distinct non-null targets across all turrets.
    /// </summary>
    public List<Unit> GetTargets()
    {
        List<Unit> res = new List<Unit>();
        foreach (var i in Turrets)
        {
            Unit u = i.GetTarget();
            if (!res.Contains(u) && u!=null)
            {
                res.Add(i.GetTarget());
            }
        }
        return res;
    }

    public void ShowRange()
    {
        // Returns early when this unit is no longer a valid instance, e.g. if it was freed before
        // the timer that calls HideRange fires.
        if (!IsInstanceValid(this))
        {
            return;
        }
        Turrets.ForEach(t => t.ShowRange());
        // A turret is registered through the Register(Turret) overload, so it sits only in Turrets
        // and is not handled twice here.
        Comps.ForEach(t => (t as RangedUnitComponent)?.ShowRange());
    }

    public void HideRange()
    {
        if (!IsInstanceValid(this))
        {
            return;
        }
        Turrets.ForEach(t => t.HideRange());
        Comps.ForEach(t => (t as RangedUnitComponent)?.HideRange());
    }

    public List<CircleLine> GetRangeLines()
    {
        List<CircleLine> tl = new List<CircleLine>();

        Turrets.ForEach(t => tl.Add(t.GetRangeLine()));
        Comps.ForEach(t => { if (t is RangedUnitComponent tr) tl.Add(tr.GetRangeLine()); });

        return tl;
    }

    public void ShowBar()
    {
        HPBar.Appear();

        Turrets.ForEach(t => t.ShowBar());
        Comps.ForEach(t => t.ShowBar());
    }

    /// <summary>
    /// The order of addition is the order in which TakeDamage drains the shields.
    /// </summary>
    public void AddShield(Shield s)
    {
        shields.Add(s);
    }

    public void RemoveShield(Shield s)
    {
        if (shields.Contains(s))
        {
            shields.Remove(s);
        }
    }

    /// <summary>
    /// Any buff with the same id is removed first, so adding again refreshes it. A new buff whose
    /// type is not in BuffTypeMask is freed and not added.
    /// </summary>
    public void AddBuff(PackedScene buff , string id)
    {
        for (int i = 0; i < buffs.Count; i++)
        {
            if(buffs[i].buffID == id)
            {
                RemoveBuff(buffs[i]);
            }
        }

        Buff bu = buff.Instance<Buff>();
        if (!BuffTypeMask.Contains(bu.type))
        {
            bu.QueueFree();
            return;
        }
        bu.buffID = id;
        _BuffParent.AddChild(bu);
        bu.Init(this);
        buffs.Add(bu);
    }

    public void RemoveBuff(Buff b)
    {
        if (buffs.Contains(b))
        {
            b.QueueFree();
            buffs.Remove(b);
        }
    }

    /// <summary>
    /// Returns the internal list itself, so changes made by the caller affect this unit.
    /// </summary>
    public List<Buff> GetBuffs()
    {
        return buffs;
    }

    /// <summary>
    /// Each turret applies its own team and self check.
    /// </summary>
    public void SetTarget(Unit target)
    {
        foreach (var i in Turrets)
        {
            i.SetTarget(target);
        }
    }

	public bool isEnemy()
	{
		return team == Team.Enemy;
	}

    /// <summary>
    /// HP is always listed. Speed and dodge are listed only for non-buildings, with dodge rounded
    /// to a whole percent, e.g. 0.25 shows 25%.
    /// </summary>
    public List<InfoEntryContent> GetDatas()
    {
        List<InfoEntryContent> res = new List<InfoEntryContent>();

        res.Add(new InfoEntryContent("耐久",HP,iconSize:48));
        if(GetNodeOrNull<Building>("Building")==null)
        {
            res.Add(new InfoEntryContent("速度",speed,iconSize:48));
            if (dodgeRate != 0)
            {
                res.Add(new InfoEntryContent("闪避",(Mathf.Round(dodgeRate * 100)).ToString()+"%",iconSize:48));
            }
        }
        
        return res;
    }

	public void Register(Turret t)
	{
		Turrets.Add(t);
	}
    
	public void Register(UnitComponent u)
	{
        Comps.Add(u);
	}

    public void Register(Building b)
    {
        _Building = b;
        IsBuilding = true;
    }

    public void Enable()
    {
        IsEnabled = true;
        // Collision comes back at once. Disable defers its change because Godot rejects changing a
        // collision shape during physics query flushing, as when Release runs from a hit.
        col.Disabled = false;
        EmitSignal("Enabled");
        
        Turrets.ForEach(i=>i.Enable());
        Comps.ForEach(i => i.Enable());
    }

    public void Disable()
    {
        IsEnabled = false;
        col.SetDeferred("disabled", true);
        EmitSignal("Disabled");
        
        Turrets.ForEach(i => i.Disable());
        Comps.ForEach(i => i.Disable());
    }

    public static Team GetOpponentTeam(Team t)
    {
        // Any team other than Player maps to Player.
        return t == Team.Player ? Team.Enemy : Team.Player;
    }

    public PackedScene GetPoolScene()
    {
        return packedScene;
    }

    /// <summary>
    /// Pool hooks: taking a unit from the pool shows and enables it, and returning it hides and
    /// disables it.
    /// </summary>
    public void PoolInit()
    {
        Visible = true;
        Enable();
    }

    public void PoolRelease()
    {
        Visible = false;
        Disable();
    }
}
