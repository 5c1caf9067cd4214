/*
 * A positional sound whose Start can move it under the scene root so it keeps playing after its
 * old parent is freed; it can also free itself when playback finishes.
 */
using Godot;

public class AudioPlayer2D : AudioStreamPlayer2D
{
    [Export] private bool leaveParent;
    [Export] private bool removeOnFinished;

    public void Start()
    {
        Play();

        if (leaveParent)
        {
            var root = GetNode("/root");
            GetParent().RemoveChild(this);
            root.AddChild(this);
        }
    }

    public void Start(bool i)
    {
        Start();
    }

    public override void _Ready()
    {
        if (removeOnFinished)
            Connect("finished", this, "queue_free");
    }
}
