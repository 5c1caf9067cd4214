using Godot;

public enum PointerState
{
    Normal,
    Building,
    Moving
}
public enum TargetPriority
{
    None, //优先级默认
    Nearest, //最近目标
    LeastHP, //血量最少目标
    Ship, //飞船优先
    Building,
}
