/*
 * Spawns, steers and recalls drone ships. Each frame _Process builds a stored drone every cd
 * seconds while live plus stored drones stay under maxCount, looks for a target, launches stored
 * drones once one exists, and spreads live drones evenly on a rotating circle around the target or
 * the hive. After three seconds with drones out and no target, the drones fly home and
 * ReturnAllDrones turns them back into the stored count. Disable recalls them at once and Enable
 * launches the stored ones again.
 */
using Godot;
using System;
using System.Collections.Generic;

public class DroneHive : RangedUnitComponent
{
    [Signal]
    public delegate void OnDroneReturned();

    [Signal]
    public delegate void OnDroneSpawned();
    [Export]
    public float range;
    /// <summary>
    /// 无人机生产冷却时间
    /// </summary>
    [Export]
    public float cd;
    [Export]
    public float delayForAni;
    /// <summary>
    /// 返航延迟
    /// </summary>
    [Export]
    public float delayForReturn = 0.5f;
    /// <summary>
    /// 搜寻敌人冷却时间
    /// </summary>
    [Export]
    public float findTargetCD = 0.1f;
    [Export]
    public float orbitRadius;
    [Export]
    public int initialCount;
    [Export]
    public int maxCount;
    [Export]
    public bool isHealing = false;
    [Export]
    public PackedScene drone;
    public float droneSpeed = -1;

    private List<Ship> drones = new List<Ship>();
    private Unit target = null;
    private Detector detector;
    private Tween tween;
    public float rotateSpeed = 0;
    private float targetTimer = 0;
    private float droneTimer = 0;
    private float returnTimer = 0;
    private float phase = 0;
    private int storedDrones = 0;
    private bool isReturning = false;

    public override void _Ready()
    {
        base._Ready();
        detector = GetNode<Detector>("Detector");
        // A healing hive watches its own team, any other hive the opposing one.
        detector.targetTeam = isHealing ? Host.team : Unit.GetOpponentTeam(Host.team);
        detector.Connect("OnUnitLeave", this, "UnitLeave");
        rangeLine = GetNode<CircleLine>("Circle");
        rangeLine.SetRange(range * 64);

        tween = GetNode<Tween>("Tween");
        detector.Range = range * 64;
        storedDrones = initialCount;
        // Deferred to idle time, since nodes added to an ancestor while the tree is still readying
        // its children can be refused.
        CallDeferred("LaunchStoredDrones");
    }

    public override void _Process(float delta)
    {
        if (!IsEnabled)
        {
            return;
        }
        if (droneTimer >= cd)
        {
            // At the cap the timer stays past cd, so a drone is made as soon as a slot frees. The
            // increment is spent at once by CreateDroneWithAnimation, or stays stored while the
            // tween is busy.
            if (drones.Count + storedDrones < maxCount)
            {
                storedDrones++;
                CreateDroneWithAnimation();
                droneTimer = 0;
            }
        }
        else
        {
            droneTimer += delta;
        }

        // returnTimer only counts while drones are out with no target, and any target resets it.
        if (returnTimer >= 3)
        {
            returnTimer = 0;
            isReturning = true;
            foreach (var item in drones)
            {
                item.SetDestination(GlobalPosition);
            }

            EmitSignal(nameof(OnDroneReturned));
            // StopAll also drops pending CreateDrone callbacks, so their drones stay in
            // storedDrones.
            tween.StopAll();
            tween.InterpolateCallback(this, delayForReturn, "ReturnAllDrones"); //延时防止无人机在没归位前就又被加回来导致卡人；可使用飞机坐标观察到这一现象
            tween.Start();
        }
        else if (target == null && drones.Count > 0)
        {
            returnTimer += delta;
        }
        else
        {
            returnTimer = 0;
        }
        // While a return is pending, targeting, launching and orbit steering all stop, so the
        // homing destinations set above hold.
        if(isReturning)
        {
            return;
        }

        if (targetTimer >= findTargetCD)
        {
            // A healing hive drops a target once it is healthy again and looks for another wounded
            // one.
            if (target == null || (target != null && isHealing && target.IsHealthy()))
            {
                FindTarget();
                targetTimer = 0;
            }
        }
        else
        {
            targetTimer += delta;
        }

        if (IsInstanceValid(target) && storedDrones > 0)
        {
            LaunchStoredDrones();
        }

        phase += delta * rotateSpeed;

        // phase counts turns and rotateSpeed is in turns per second. index is a float, so index /
        // drones.Count is a fraction: 4 drones sit at 0, 0.25, 0.5 and 0.75 turns, 90 degrees
        // apart.
        float index = 0;
        if (target == null)
        {
            foreach (var item in drones)
            {
                item.SetDestination(GlobalPosition + orbitRadius * (Vector2.Right * Mathf.Cos((phase + index / drones.Count) * Mathf.Pi * 2) + Vector2.Up * Mathf.Sin((phase + index / drones.Count) * Mathf.Pi * 2)));
                index++;
            }
        }
        else
        {
            foreach (var item in drones)
            {
                item.SetDestination(target.GlobalPosition + orbitRadius * (Vector2.Right * Mathf.Cos((phase + index / drones.Count) * Mathf.Pi * 2) + Vector2.Up * Mathf.Sin((phase + index / drones.Count) * Mathf.Pi * 2)));
                index++;
            }
        }
    }

    public override void _ExitTree()
    {
        foreach (var item in drones)
        {
            if (IsInstanceValid(item))
            {
                item.Host.Release();
            }
        }
    }

    /// <summary>
    /// Takes the first detected unit that has no Drone component, so drones are never chosen, and
    /// that is also wounded when healing. With no such unit, target becomes null. Returns without
    /// change while Game is not valid.
    /// </summary>
    private void FindTarget()
    {
        if (!Game.IsValid())
        {
            return;
        }

        if (detector.GetUnits().Count > 0)
        {
            foreach (Unit e in detector.GetUnits())
            {
                if (e.GetNodeOrNull<Drone>("Ship/Drone") == null && (!isHealing || !e.IsHealthy()))
                {
                    target = e;
                    return;
                }
            }
        }
        target = null;
    }

    private void UnitLeave(Unit u)
    {
        if (u == target)
        {
            target = null;
        }
    }

    /// <summary>
    /// 从头部移除一个无人机（仅在无人机自己因自己的事情而被释放的情况下调用）
    /// </summary>
    public void RemoveDrone(Ship drone)
    {
        if (drones.Contains(drone))
        {
            drones.Remove(drone);
        }
    }
    /// <summary>
    /// Turns one stored drone into a live one. It instances the scene, lists its ship, and parents
    /// it to HTileMap.Instance when that is valid or else two levels up. It then places it at the
    /// hive and links its Drone component back here. Does nothing when none are stored.
    /// </summary>
    public void CreateDrone()
    {
        if (storedDrones <= 0)
        {
            return;
        }
        storedDrones--;
        Unit droneUnit = drone.Instance<Unit>();
        drones.Add(droneUnit.GetNode<Ship>("Ship"));
        if (IsInstanceValid(HTileMap.Instance))
        {
            HTileMap.Instance.AddChild(droneUnit);
        }
        else
        {
            GetNode("../..").AddChild(droneUnit);
        }
        droneUnit.Position = GlobalPosition;
        droneUnit.GetNode<Drone>("Ship/Drone").Init(this);
        if (droneSpeed == -1) //读取无人机速度
        {
            droneSpeed = droneUnit.speed;
            // Set from the first drone only: speed 200 and orbitRadius 50 give 200 / 50 = 4, then
            // 4 / 6.9115043 ≈ 0.58 turns per second.
            rotateSpeed = droneSpeed / orbitRadius;
            rotateSpeed /= 6.9115043f;
        }
    }

    /// <summary>
    /// All callbacks share one delay, so the count drones appear together. While the tween runs,
    /// including during a pending return, the call does nothing and emits no signal, which leaves
    /// the drones stored.
    /// </summary>
    public void CreateDroneWithAnimation(int count = 1)
    {
        if (delayForAni == 0)
        {
            for (int i = 0; i < count; i++)
            {
                CreateDrone();
            }
        }
        else
        {
            if (tween.IsActive())
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                tween.InterpolateCallback(this, delayForAni, "CreateDrone");
            }

            tween.Start();
        }

        EmitSignal(nameof(OnDroneSpawned));
    }

    /// <summary>
    /// Frees every drone unit and counts it back as stored, clamped to maxCount. The list is
    /// cleared here, so the RemoveDrone calls that follow find nothing to remove.
    /// </summary>
    public void ReturnAllDrones()
    {
        foreach (Ship item in drones)
        {
            item.Host.QueueFree();
            storedDrones++;
        }

        drones.Clear();
        storedDrones = Mathf.Clamp(storedDrones, 0, maxCount);
        isReturning = false;
    }

    public void LaunchStoredDrones()
    {
        if (!IsEnabled)
        {
            return;
        }
        CreateDroneWithAnimation(storedDrones);
    }
    /// <summary>
    /// Range is shown in 64-pixel cells to two decimals, so a detector range of 320 gives 5. The
    /// drone scene is instanced only to read its name and sprite texture, then queued for freeing.
    /// </summary>
    public override List<InfoEntryContent> GetDatas()
    {
        List<InfoEntryContent> datas = new List<InfoEntryContent>
        {
            new InfoEntryContent("无人机舱", Icons.DroneHive),
            new InfoEntryContent("范围",Mathf.Round(detector.Range*100/64)/100),
            new InfoEntryContent("初始数量",initialCount),
            new InfoEntryContent("生产时间",cd),
            new InfoEntryContent("最大数量",maxCount),
            new InfoEntryContent("",null),
        };
        Unit d = drone.Instance<Unit>();
        datas.Add(new InfoEntryContent("无人机", Icons.Drone));
        datas.Add(new InfoEntryContent(d.name, null, d.GetNode<Sprite>("Sprite").Texture));
        d.QueueFree();
        return datas;
    }

    public override void Enable()
    {
        base.Enable();
        LaunchStoredDrones();
    }

    public override void Disable()
    {
        base.Disable();
        ReturnAllDrones();
    }
}
