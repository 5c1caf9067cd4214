/*
 * Lazily finds an ancestor Node2D of type T on first access to Host, then chains initialisation
 * through HostInited signals.
 */
using Godot;


public class Component2D<T> : Node2D where T : Node2D
{
    private T host;
    private string path = "..";
    private int maxLayers = 10;
    [Signal]
    public delegate void HostInited();
    public T Host
    {
        get
        {
            if (host == null)
            {
                GetHost();
            }
            return host;
        }
    }

    private void GetHost()
    {
        // Each attempt climbs one more level, up to maxLayers.
        for (var i = 0; i < maxLayers && host == null; i++)
        {
            host = GetNodeOrNull<T>(path);
            path += "/..";
        }

        if (host == null)
        {
            GD.PrintErr("找不到类型为T的Host");
            return;
        }
        // Init runs when the host emits its own HostInited, if it has that signal.
        if (host.HasSignal("HostInited"))
        {
            host.Connect("HostInited", this, "Init");
        }
        // Emitting here lets this node's own dependants chain off it in the same way.
        EmitSignal("HostInited");

    }


    protected virtual void Init()
    {

    }
}
