/*
 * Lists three audio categories: master, music and effects.
 */
using Godot;

public enum AudioType
{
    Master,
    Music,
    Effect
}
