/*
 * Both Start overloads only call Play, and the bool argument is ignored.
 */
using Godot;

public class AudioPlayer : AudioStreamPlayer
{
    public void Start()
    {
        Play();
    }

    public void Start(bool i)
    {
        Play();
    }
}
