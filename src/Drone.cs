/// <summary>
/// On exit, removes its host ship from the hive set by Init, if that hive is still valid.
/// </summary>
public class Drone:Component2D<Ship>
{
    private DroneHive hive;

    public void Init(DroneHive hive)
    {
        this.hive = hive;
    }

    public override void _ExitTree()
    {
        if(IsInstanceValid(hive))
        {
            hive.RemoveDrone(Host);
        }
    }
}
