/*
 * Loads eight UI icon textures from fixed paths in _Ready and exposes them through static
 * read-only properties. Other code can then reach them without a node reference. Until this node
 * is ready, every property is null.
 */
using Godot;

public class Icons : Node {
    public static Texture Resource { get; private set; }
    public static Texture Manufacture { get; private set; }
    public static Texture Buff { get; private set; }
    public static Texture Shield { get; private set; }
    public static Texture Drone { get; private set; }
    public static Texture DroneHive { get; private set; }
    public static Texture AntiAmmo { get; private set; }
    public static Texture SelfRepair { get; private set; }

    public override void _Ready() {
        // ResourceLoader.Load returns null for a path it cannot load. That icon is then null, and
        // the remaining loads still run.
        Resource = ResourceLoader.Load<Texture>("res://Asset/Texture/UI/Icon_Res.png");
        Manufacture = ResourceLoader.Load<Texture>("res://Asset/Texture/UI/Icon_Manufacture.png");
        Buff = ResourceLoader.Load<Texture>("res://Asset/Texture/UI/Icon_Buff.png");
        Shield = ResourceLoader.Load<Texture>("res://Asset/Texture/UI/Icon_Shield.png");
        Drone = ResourceLoader.Load<Texture>("res://Asset/Texture/UI/Icon_Drone.png");
        DroneHive = ResourceLoader.Load<Texture>("res://Asset/Texture/UI/Icon_DroneHive.png");
        AntiAmmo = ResourceLoader.Load<Texture>("res://Asset/Texture/UI/Icon_AntiAmmo.png");
        SelfRepair = ResourceLoader.Load<Texture>("res://Asset/Texture/UI/Icon_SelfRepair.png");
    }
}
