/*
 * A poolable object that can also be started.
 */
using Godot;

public interface IEffect : IPoolable
{
    void Start();
}
