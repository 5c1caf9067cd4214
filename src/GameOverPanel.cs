/*
 * A game-over overlay that starts hidden and transparent. On Game's GameFinished signal it sets a
 * win or loss title and a random hint, then fades in over 0.5s. Each button records where to go
 * and signals OnSceneSet at once. It then uses a tween callback to change scene after `delay`
 * seconds.
 */
using System;
using System.Linq;
using Godot;

public class GameOverPanel : ColorRect
{
    [Signal]
    public delegate void OnSceneSet();

    private const string MSG_NEW_RESEARCH_AVALIABLE = "有新的科技可以研究！";

    [Export]
    public float delay = 0.8f;
    [Export]
    private Godot.Collections.Array<string> _VictoryHints;
    [Export]
    private Godot.Collections.Array<string> _DefeatedHints;

    private Label _Title, _Hint;
    private Tween _Tween;
    private TextureButton _BtnResearch, _BtnRestart, _BtnMenu;

    private string nextScene;
    private bool isRestart;

    public override void _Ready()
    {
        Visible = false;
        Modulate = new Color(1, 1, 1, 0);

        _Title = GetNode<Label>("Text");
        _Hint = GetNode<Label>("Hint");
        _BtnResearch = GetNode<TextureButton>("Btn_Research");
        _BtnRestart = GetNode<TextureButton>("Btn_Restart");
        _BtnMenu = GetNode<TextureButton>("Btn_Menu");
        _Tween = GetNode<Tween>("Tween");

        // Without a menu scene, the menu button is hidden.
        if(Game.Instance.menu == "")
        {
            _BtnMenu.Visible = false;
        }

        Game.Instance.Connect("GameFinished", this, nameof(OnGameOver));
    }

    public void OnGameOver(bool win)
    {
        if (!IsInsideTree())
            return;
        if (win)
        {
            _Title.Text = "胜利";
            // After a win, restart is offered only when no research scene is set.
            _BtnRestart.Visible = Game.Instance.researchScene == "";
            // Randi modulo Count picks an index from 0 to Count-1.
            _Hint.Text = _VictoryHints[(int)(GD.Randi() % _VictoryHints.Count)];
        }
        else
        {
            _Title.Text = "失败";
            _BtnRestart.Visible = true;
            _Hint.Text = _DefeatedHints[(int)(GD.Randi() % _DefeatedHints.Count)];
        }
        Visible = true;
        _Tween.StopAll();
        _Tween.InterpolateProperty(
            this, "modulate:a",
            0, 1,
            .5f, Tween.TransitionType.Linear, Tween.EaseType.In
    );
        _Tween.Start();

        // A minimum cost of -1 disables this check. Otherwise, enough research points replace the
        // random hint with the research notice.
        if(GlobalData.MiniumResearchCost != -1 && GlobalData.ResearchPoint >= GlobalData.MiniumResearchCost)
        {
            _BtnResearch.Modulate = Colors.Yellow;
            _Hint.Text = MSG_NEW_RESEARCH_AVALIABLE;
        }
    }

    public void OnResearchBtnClicked()
    {
        nextScene = Game.Instance.researchScene;
        _Tween.StopAll();
        // StopAll also cancels any fade-in still running, so the scene change is the tween's only
        // job.
        _Tween.InterpolateCallback(this, delay, "ChangeScene");
        _Tween.Start();
        EmitSignal("OnSceneSet");
    }

    public void OnRestartBtnClicked()
    {
        isRestart = true;
        _Tween.StopAll();
        _Tween.InterpolateCallback(this, delay, "ChangeScene");
        _Tween.Start();
        EmitSignal("OnSceneSet");
    }

    public void OnMenuBtnClicked()
    {
        nextScene = Game.Instance.menu;
        _Tween.StopAll();
        _Tween.InterpolateCallback(this, delay, "ChangeScene");
        _Tween.Start();
        EmitSignal("OnSceneSet");
    }

    private void ChangeScene()
    {
        // SceneTree pause persists across scene changes, so it is cleared before leaving.
        GetTree().Paused = false;
        // A restart reloads the current scene and ignores nextScene.
        if(!isRestart)
        {
            GetTree().ChangeScene(nextScene);
        }
        else
        {
            GetTree().ReloadCurrentScene();
        }
    }
}
