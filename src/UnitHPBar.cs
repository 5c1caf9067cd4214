using Godot;
/// <summary>
/// Bar that fades in on Appear, fades out after disappearTime, and eases its fill toward
/// targetPercent.
/// </summary>
public class UnitHPBar : Component2D<Unit>
{
    [Export]
    public float disappearTime;
    [Export]
    public float animationLength;
    private Tween _Tween;
    private TextureProgress _Bar;
    private float timer = 0;
    private float targetPercent = 0;
    private bool isShowing = false;

    public override void _Ready()
    {
        base._Ready();
        _Tween = GetNode<Tween>("Tween");
        _Bar = GetNode<TextureProgress>("Bar");
        Modulate = Colors.Transparent;
        _Bar.Value = _Bar.MaxValue;
    }

    public override void _Process(float delta)
    {
        if (isShowing)
        {
            if (timer < disappearTime)
            {
                timer += delta;
            }
            else
            {
                _Tween.StopAll();
                _Tween.InterpolateProperty(this, "modulate:a", 1, 0, animationLength, Tween.TransitionType.Linear, Tween.EaseType.InOut);
                _Tween.Start();
                isShowing = false;
            }

        }

        // Exact comparison is valid since the snap below sets this exact value; on a bar with a
        // step it is rounded, and the easing below then leaves it where it is.
        if (_Bar.Value == _Bar.MaxValue * targetPercent)
        {
            return;
        }

        // Moves 10% of the remaining gap each frame; the snap below ends the easing tail, also
        // where the bar's step rounds the move away.
        var last = _Bar.Value;
        _Bar.Value = _Bar.MaxValue * Mathf.Lerp((float)(_Bar.Value / _Bar.MaxValue), targetPercent, 0.1f);
        if (_Bar.Value == last || Mathf.IsEqualApprox((float)(_Bar.Value / _Bar.MaxValue), targetPercent))
        {
            _Bar.Value = _Bar.MaxValue * targetPercent;
        }
    }

    public void Appear(float percent)
    {
        _Tween.StopAll();
        targetPercent = percent;
        timer = 0;
        isShowing = true;
        _Tween.StopAll();
        // A null start value makes the fade begin from the current alpha.
        _Tween.InterpolateProperty(this, "modulate:a", null, 1, animationLength, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        _Tween.Start();
    }

    public void Appear()
    {
        Appear(targetPercent);
    }
    public void SetTargetValue(float percent)
    {
        targetPercent = percent;
    }
}
