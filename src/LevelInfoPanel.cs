/*
 * Bottom panel for the selected level. OnLevelSelected sets the start button and tip from the
 * level's state, fills in the title and description, then calls Appear. Appear slides the panel up
 * from below the screen, and Disappear slides it back down. isShowing keeps repeated calls from
 * restarting a slide.
 */
using Godot;

public class LevelInfoPanel : PanelContainer
{
    [Export] private float animLength = 0.3f;
    private Label title;
    private Label desc;
    private Label tip;
    private ChangeSceneButton btn;
    private Tween tween;
    private bool isShowing;

    private Vector2 ScreenSize => GetViewportRect().Size;


    public override void _Ready()
    {
        title = GetNode<Label>("H/Text/Title");
        desc = GetNode<Label>("H/Text/Scroll/Desc");
        tip = GetNode<Label>("H/Btns/Tip");
        btn = GetNode<ChangeSceneButton>("H/Btns/Btn");
        tween = GetNode<Tween>("Tween");

        btn.Disabled = true;
        // Starts just below the visible area, with the start button disabled until a level is
        // picked.
        RectPosition = new Vector2(RectPosition.x, GetViewportRect().Size.y);
    }


    private void OnLevelSelected(LevelMark level)
    {
        switch (level.State)
        {
            case LevelState.Locked:
                // Locked levels change nothing and leave the panel closed.
                return;
            case LevelState.Avaliable:
                btn.Disabled = false;
                // The button loads the level's scene path when pressed.
                btn.scene = level.ScenePath;
                tip.Text = "";
                tip.Modulate = Colors.White;
                break;
            case LevelState.Passed:
                // Passed levels disable the start button and show a green tip instead.
                btn.Disabled = true;
                tip.Text = "已占领";
                tip.Modulate = Colors.GreenYellow;
                break;
        }

        title.Text = level.Title;
        desc.Text = level.Description;

        Appear();
    }


    public void Appear()
    {
        if (isShowing)
        {
            return;
        }
        isShowing = true;

        tween.StopAll();
        // Slides from the screen bottom to the screen height minus the panel height; for example,
        // 720 - 200 = 520 leaves the panel flush with the bottom edge.
        tween.InterpolateProperty(this, "rect_position:y", ScreenSize.y, ScreenSize.y - RectSize.y, animLength, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        tween.Start();
    }


    public void Disappear()
    {
        if (!isShowing)
        {
            return;
        }
        isShowing = false;

        tween.StopAll();
        // Starts from the fully shown y, so a slide-in cut off midway jumps to that point before
        // sliding out.
        tween.InterpolateProperty(this, "rect_position:y", ScreenSize.y - RectSize.y, ScreenSize.y, animLength, Tween.TransitionType.Linear, Tween.EaseType.InOut); 
        tween.Start();
    }
}
