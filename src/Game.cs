/*
 * Holds the level's global state: a static Instance set on _EnterTree, plus static Player and
 * EnemySpawner lookups set on _Ready. IsBuildMode pauses the whole scene tree and shows the attack
 * ranges of enemies and the base; it is forced on while BuildModeToggled is set or BuildController
 * is placing a building. Win and Lose each end the level at most once through IsEnded. Only Win
 * records progress, unlocks levels, adds research points and saves.
 */
using System;
using Godot;

public class Game : Node
{
	public static Game Instance {get; private set;}

	public static Player Player {get; private set;}

	public static EnemySpawner EnemySpawner { get; private set; }

	public bool IsBuildMode
	{
		get => isBuildMode;
		set
		{
			if (BuildModeToggled)
			{
				value = true;
			}

			if (BuildController.Instance.State == PointerState.Building)
			{
				value = true;
			}

			// The early return keeps repeated writes of the same value from emitting the enter or
			// exit signal again.
			if (isBuildMode == value)
			{
				return;
			}

			isBuildMode = value;
			GetTree().Paused = value;
			EmitSignal(value ? "EnteredBuildMode" : "ExitedBuildMode");

			if (value)
			{
				EnemyManager.GetAll().ForEach(u => u.ShowRange());
				Base.Unit.ShowRange();
			}
			else
			{
				EnemyManager.GetAll().ForEach(u => u.HideRange());
				Base.Unit.HideRange();
			}
		}
	}

	[Signal]
	public delegate void GameFinished(bool isWin);

	[Signal]
	public delegate void ExitedBuildMode();

	[Signal]
	public delegate void EnteredBuildMode();

	[Signal]
	public delegate void Won();

	[Signal]
	public delegate void Lost();

	[Export]
	public int moneyEarn;

	[Export]
	private string id;

	[Export (PropertyHint.File, "*.tscn")]
	public string researchScene;

	[Export (PropertyHint.File, "*.tscn")]
	public string menu;

	[Export]
	public Godot.Collections.Array <String> unlockLevels;

	public bool BuildModeToggled {get; set;}

	public bool IsEnded {get; private set;}

	private bool isBuildMode;

	public override void _EnterTree()
	{
		Instance = this;
		Engine.TargetFps = 60;
		GD.Randomize();
	}

	public override void _Ready()
	{
		Player = GetNode <Player>("Player");
		EnemySpawner = GetNode <EnemySpawner>("EnemySpawner");
	}

	public void Win()
	{
		if (IsEnded)
		{
			return;
		}

		IsEnded = true;

		LevelData.SetState(id, LevelState.Passed);
		ProgressData.AddProgress(id, 1);
		ProgressData.AddProgress("Levels", 1);

		if (unlockLevels != null)
		{
			foreach (var item in unlockLevels)
			{
				LevelData.Unlock(item);
			}
		}
		GlobalData.ResearchPoint += moneyEarn;
		GlobalData.SaveAll();

		EmitSignal("GameFinished", true);
		EmitSignal("Won");
	}

	public void Lose()
	{
		// Lose may be called after this node has left the tree, and in that case it does nothing.
		if (!IsInsideTree())
		{
			return;
		}

		if (IsEnded)
		{
			return;
		}

		IsEnded = true;

		EmitSignal("GameFinished", false);
		EmitSignal("Lost");
	}

	public static bool IsValid()
	{
		return Instance != null;
	}

	public static bool IsRunning()
	{
		return !Instance.IsEnded;
	}
}
