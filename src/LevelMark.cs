/*
 * Selectable map marker for one level. Assigning State stores it in LevelData and restyles the
 * mark: locked and passed levels take their tint and stop the effect, while available levels show
 * and start it. _Ready loads the stored state, and Select ignores locked marks.
 */
using Godot;

public class LevelMark : SelectableArea
{
    [Export(PropertyHint.File)] public string ScenePath { get; private set; }
    [Export] public bool RequireUnlock { get; private set; } = true;
    [Export] public string ID { get; private set; }
    [Export] public string Title { get; private set; }
    [Export(PropertyHint.MultilineText)] public string Description { get; private set; }
    [Export] private Color lockedColor;
    [Export] private Color passedColor;
    private AnimationEffect eff;
    private Sprite effSprite;
    private LevelState state;


    public LevelState State
    {
        get => state;
        set
        {
            state = value;
            // Every assignment is stored, including the one in _Ready that only reloads the stored
            // value.
            LevelData.SetState(ID, state);
            switch (state)
            {
                case LevelState.Locked:
                    Modulate = lockedColor;
                    eff.Stop(true);
                    effSprite.Visible = false;
                    break;
                case LevelState.Avaliable:
                    Modulate = Colors.White;
                    effSprite.Visible = true;
                    eff.Start();
                    break;
                case LevelState.Passed:
                    Modulate = passedColor;
                    eff.Stop(true);
                    effSprite.Visible = false;
                    break;
            }
        }
    }


    public override void _Ready()
    {
        base._Ready();
        // eff and effSprite must be fetched before the first State assignment, because the setter
        // uses them.
        eff = GetNode<AnimationEffect>("Anim");
        effSprite = GetNode<Sprite>("Eff");

        // Levels that need no unlock start available unless already stored as passed.
        if (!RequireUnlock)
        {
            if (LevelData.GetState(ID) != LevelState.Passed)
            {
                State = LevelState.Avaliable;
                return;
            }
        }
        State = LevelData.GetState(ID);
    }


    public override void Select()
    {
        // Locked levels cannot be selected, so no LevelSelected follows.
        if (state == LevelState.Locked)
        {
            return;
        }
        base.Select();
    }
}
