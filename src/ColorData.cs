/*
 * Shared colours; Ammo tints its damage text with the last three, depending on whether a player
 * unit, an enemy unit or a heal was hit.
 */
using Godot;

public static class ColorData
{ 
    public static Color ENEMY_MODULATE = new Color("#FFE7E7");
    public static Color ENEMY_RANGE_MODULATE = new Color("#FF8888");

    public static Color DAMAGE_ON_PLAYER = new Color("#FF6600");
    public static Color DAMAGE_ON_ENEMY = new Color("#FFFF99");
    public static Color HEAL_ON_PLAYER = new Color("#66FF00");
}
