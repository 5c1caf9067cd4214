/// <summary>
/// Shared enumerations for animation, buffs, buttons, damage falloff, AI, spawner, level, movement,
/// pointer, research, rotation, firing side, targeting priority and team. They hold no logic.
/// Values follow declaration order from zero, so Team.Player is 0 and Team.Enemy is 1.
/// </summary>
public enum AnimateType
{
    None,
    BlinkAlpha,
    Width,
    Fade
}

public enum BuffType
{
    SpeedP,
    FireCoolDownP,
    DamageP
}

public enum ButtonType
{
    Build,
    Unit
}

public enum DamageDecreaseMode
{
    SpeedDecrease,
    DistanceDecrease,
    BuildingDecrease,
    ShipDecrease,
    None
}

public enum DamageType
{
    Normal,
    Laser,
    Area
}

public enum EnemyAIType
{
    Default,
    Assult,
    Support,
    Surround
}

public enum EnemySpawnerState
{
    Waiting,
    Spawned,
    Finished
}

public enum LevelState
{
    Locked,
    Avaliable,
    Passed
}

public enum MovePattern
{
    Ammo,
    Missile,
    Direct,
    Laser
}

public enum PointerState
{
    Normal,
    Building,
    Moving
}

public enum ResearchState
{
    Locked,
    Available,
    Done
}

public enum RotateType
{
    Idle,
    Rotate,
    AssemblePoint
}

public enum ShootSide
{
    Left,
    Right,
    Both,
    Alternate,
    AlternateInversed
}

public enum TargetPriority
{
    None, //优先级默认
    Nearest, //最近目标
    LeastHP, //血量最少目标
    Ship, //飞船优先
    Building,
}

public enum Team
{
    Player,
    Enemy
}
