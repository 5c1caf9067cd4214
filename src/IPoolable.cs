/*
 * A pooled object's source scene plus its init and release hooks.
 */
using Godot;

public interface IPoolable
{
    PackedScene GetPoolScene();
    void PoolInit();
    void PoolRelease();    
}
