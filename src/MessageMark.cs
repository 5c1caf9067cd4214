/*
 * Hidden message marker that appears when its progress key reaches requiredProgress. Selecting it
 * emits MessageSent with its title and content, then hides it and stops its animation.
 */
using Godot;

public class MessageMark : SelectableArea
{
    [Signal] public delegate void MessageSent(string title, string content);
    [Export] private string title;
    [Export(PropertyHint.MultilineText)] private string content;
    [Export] private string requiredProgressKey;
    [Export] private int requiredProgress;

    private AnimationEffect anim;

    public override void _Ready()
    {
        base._Ready();
        anim = GetNode<AnimationEffect>("Anim");

        Visible = false;
        // Invisible until the watched progress reaches the required value.
        ProgressData.Listen(requiredProgressKey, this, "OnProgressChanged");
    }


    public override void Select()
    {
        base.Select();

        EmitSignal("MessageSent", title, content);

        Visible = false;
        anim.Stop(true);
    }


    private void OnProgressChanged(string key, int value)
    {
        // Compares the key as well as the value, so an equal value on another key does not trigger
        // it.
        if (key == requiredProgressKey && value == requiredProgress)
        {
            Visible = true;
            anim.Start();

            // 不记录，无论是否访问，只会触发一次
            ProgressData.AddProgress(key, 1);
            ProgressData.Unlisten(this, "OnProgressChanged");
        }
    }


    // 旧的
    private void Emit()
    {
        EmitSignal("MessageSent", title, content);
    }
}
