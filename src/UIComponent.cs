/*
 * A Control that lazily finds an ancestor of type T on first access to Host. It logs an error if
 * none is found and chains Init through HostInited signals.
 */
using Godot;
using System.Runtime.CompilerServices;
using static Godot.GD;

public class UIComponent<T> : Control where T : Node
{
    private T host;
    private string path = "..";
    private int maxLayers = 10;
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
    [Signal]
    public delegate void HostInited();

    private void GetHost()
    {
        // The path is reset on each lookup, so repeated attempts always start from the parent.
        path = "..";
        for (var i = 0; i < maxLayers && host == null; i++)
        {
            host = GetNodeOrNull<T>(path);
            path += "/..";
        }
        if (host == null)
        {
            Log.E(this, "");
            return;
        }
        // Init runs when the host signals HostInited, and this control then emits its own for
        // dependants.
        if (host.HasSignal("HostInited"))
        {
            host.Connect("HostInited", this, "Init");
        }
        EmitSignal("HostInited");
    }

    protected virtual void Init()
    {
    }
}
