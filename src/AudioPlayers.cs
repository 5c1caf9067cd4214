/*
 * Cross-fades background music. Each MusicPlayer asks the manager to play it when it is ready, and
 * a request whose Key matches the current track is ignored. Otherwise the old track fades to
 * silence over 0.1 s, the new one starts at that point and fades in over the next 0.1 s. After the
 * fade the old player is freed and the new one is moved under the manager.
 */
using System;
using Godot;

public class MusicManager : Node
{
    private const float animLength = 0.1f;
    // Linear 0 is minus infinity in dB, which a fade cannot pass through; -80 dB is silent.
    private const float silentDb = -80f;

    private static MusicManager instance;

    private static MusicPlayer currentPlayer;

    private Tween tween;

    public override void _Ready()
    {
        instance = this;
        // Keeps the tween and the music running while the tree is paused.
        PauseMode = PauseModeEnum.Process;
        tween = new Tween
        {
            Name = "Tween",
        };
        AddChild(tween);
    }

    public static void PlayMusic(MusicPlayer player)
    {
        if (currentPlayer != null && player.Key == currentPlayer.Key)
            return;

        // instance is set in _Ready, so the manager must be ready before any player calls in.
        instance.SwitchMusic(player);
    }

    public static void Stop()
    {
        currentPlayer?.Stop();
    }

    public static void Pause()
    {
        if (currentPlayer != null)
            currentPlayer.StreamPaused = true;
    }

    public static void Resume()
    {
        if (currentPlayer != null)
            currentPlayer.StreamPaused = false;
    }

    private async void SwitchMusic(MusicPlayer player)
    {
        tween.StopAll();

        if (currentPlayer != null)
        {
            tween.InterpolateProperty(currentPlayer, "volume_db", GD.Linear2Db(1), silentDb, animLength, Tween.TransitionType.Linear, Tween.EaseType.InOut, 0);
            tween.InterpolateProperty(player, "volume_db", silentDb, GD.Linear2Db(1), animLength, Tween.TransitionType.Linear, Tween.EaseType.InOut, animLength);
            tween.Start();

            await AsyncUtils.Delay(animLength);

            player.Play();

            await AsyncUtils.Delay(animLength);
        }
        else
        {
            player.Play();
            tween.InterpolateProperty(player, "volume_db", silentDb, GD.Linear2Db(1), animLength, Tween.TransitionType.Linear, Tween.EaseType.InOut, 0);
            tween.Start();

            await AsyncUtils.Delay(animLength);
        }


        // The outgoing player is freed only after the fade, and the new one is reparented here so
        // it no longer depends on the node that created it.
        currentPlayer?.QueueFree();
        currentPlayer = player;
        currentPlayer.GetParent().RemoveChild(currentPlayer);
        AddChild(currentPlayer);
    }
}

public class MusicPlayer : AudioPlayer
{
    [Export] public string Key { get; private set; }

    public override void _Ready()
    {
        MusicManager.PlayMusic(this);
    }
}
