/*
 * Swaps a sprite's texture to targetImage when its parent Shield emits ShieldChanged. A drain
 * changer reacts only to the drained state. Others react when the value lies above min and up to
 * max of maxShield, so min 0.5, max 1 and maxShield 200 cover 100 < value ≤ 200.
 */
using Godot;
public class ShieldSpriteChanger : Node2D
{
    [Export]
    public NodePath spritePath;
    [Export(PropertyHint.ResourceType, "Texture")]
    public Texture targetImage;
    [Export]
    public float min;
    [Export]
    public float max;
    [Export]
    public bool drain=false;
    private Shield shield;
    private Sprite sprite;

    public override void _Ready()
    {
        sprite = GetNode<Sprite>(spritePath);
        shield = GetParent<Shield>();
        shield.Connect("ShieldChanged", this, "OnShieldChanged");
    }

    private void OnShieldChanged(float value, bool isDrain)
    {
        if(drain)
        {
            if (isDrain)
            {
                sprite.Texture = targetImage;
            }
        }else if(value > min * shield.maxShield && value <= max * shield.maxShield)
        {
            sprite.Texture = targetImage;
        }
    }
}
