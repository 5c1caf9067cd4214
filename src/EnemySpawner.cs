/*
 * Runs the wave sequence. EnemyPack children register into a queue, the first becomes currentPack,
 * and a one-second Timer counts timerSec up to that pack's waitTime before telling the pack to
 * spawn. Spawned units are tracked in shipEnemies. When RemoveEnemy empties that list after the
 * pack has finished spawning, NextWave either dequeues the next pack and restarts the countdown
 * or, with no packs left, ends the area. StateChanged carries the status text for each phase, and
 * the Boss signals report a boss pack's remaining HP as a fraction.
 */
using System;
using System.Collections.Generic;
using Godot;

public class EnemySpawner : Node
{
	public Queue<EnemyPack> PackQueue { get; private set;} = new Queue<EnemyPack>();

	public EnemySpawnerState State {get; private set;}

	[Signal]
	public delegate void EnemySpawned();

	[Signal]
	public delegate void EnemyCleared();

	[Signal]
	public delegate void NextWaveStarted();

	[Signal]
	public delegate void BossSpawned();

	[Signal]
	public delegate void BossDestroyed();

	[Signal]
	public delegate void BossStateChanged(float hpPercent);

	[Signal]
	public delegate void StateChanged(string msg);

	[Export]
	private bool winAtLast = true;

	private Timer timer;

	private List<Unit> shipEnemies = new List<Unit>();

	private int wave;

	private int index;

	private int timerSec;

	private EnemyPack currentPack;

	private float bossMaxHP;

	private bool isCombating;

	public override void _Ready()
	{
		timer = GetNode <Timer>("Timer");
		timer.Connect("timeout", this, "OnTimeTick");
		// Each timeout counts as one second of the current pack's waitTime.
		timer.Start(1f);
		wave = 1;

		Game.Instance.Connect("GameFinished", this, "OnGameOver");
	}

	public void Register(EnemyPack pack)
	{
		PackQueue.Enqueue(pack);

		if (currentPack == null)
		{
			currentPack = PackQueue.Dequeue();
			EmitWaitTimeSignal();
		}
	}

	private void OnTimeTick()
	{
		if (currentPack == null)
		{
			return;
		}

		timerSec++;

		if (timerSec >= currentPack.waitTime)
		{
			timerSec = 0;
			// The countdown stays paused during combat, and NextWave unpauses it.
			timer.Paused = true;
			SpawnEnemy();
			return;
		}

		EmitWaitTimeSignal();
	}

	private void NextWave()
	{
		isCombating = false;
		
		if (PackQueue.Count > 0)
		{
			if (Godot.Object.IsInstanceValid(currentPack))
			{
				if (!currentPack.IsSpawning)
				{
					timer.Paused = false;
					wave++;
					currentPack = PackQueue.Dequeue();
					EmitWaitTimeSignal();
					EmitSignal("EnemyCleared");
					EmitSignal("NextWaveStarted");
					State = EnemySpawnerState.Waiting;
				}
			}
		}
		else
		{
			EmitSignal("StateChanged", "区域已清空");
			
			if (winAtLast)
			{
				Game.Instance.Win();
			}
			else
			{
				timer.Paused = false;
			}

			State = EnemySpawnerState.Finished;
		}
	}

	private void SpawnEnemy()
	{
		isCombating = true;
		currentPack.SpawnEnemy();
		EmitSignal("EnemySpawned");

		if (currentPack.IsBoss)
		{
			// Reset here because AddEnemy then sums each boss unit's maxHP, and OnBossStateChanged
			// divides by that total.
			bossMaxHP = 0;
			EmitSignal("BossSpawned");
			EmitSignal("BossStateChanged", 1);
		}

		State = EnemySpawnerState.Spawned;
	}

	public void AddEnemy(Unit enemy, bool isBoss = false)
	{
		shipEnemies.Add(enemy);
		EmitEnemyCountSignal();

		if (isBoss)
		{
			enemy.Connect("HPChanged", this, "OnBossStateChanged");
			bossMaxHP += enemy.maxHP;
		}
	}

	public void RemoveEnemy(Unit enemy)
	{
		if (Game.Instance.IsEnded)
		{
			return;
		}

		if (shipEnemies.Contains(enemy))
		{
			shipEnemies.Remove(enemy);
			EmitEnemyCountSignal();

			// Example: in a pack of 3, each removal lowers the count, and the third leaves 0; with
			// spawning done, the wave advances.
			if (shipEnemies.Count == 0 && !currentPack.IsSpawning)
			{
				if (currentPack.IsBoss)
				{
					EmitSignal("BossDestroyed");
				}

				NextWave();
			}
		}
	}

	public void OnGameOver(bool isWin)
	{
		foreach (var item in shipEnemies)
		{
			if (isWin)
			{
				item.Release();
			}
		}

		timer.Stop();
	}

	public List<Vector2> GetNextSummonPositions()
	{
		if (currentPack == null)
		{
			return new List<Vector2>();
		}

		return currentPack.GetSpawnPositions();
	}

	public void Skip()
	{
		if (isCombating)
		{
			return;
		}

		if (currentPack == null)
		{
			return;
		}

		// Setting timerSec to the rounded-up waitTime makes the tick below pass the threshold at
		// once: waitTime 30 gives 30, the tick makes it 31, and the pack spawns.
		timerSec = Mathf.CeilToInt(currentPack.waitTime);
		OnTimeTick();
	}

	private void EmitEnemyCountSignal()
	{
		EmitSignal("StateChanged", "第 " + wave + " 波   剩余敌人： " + shipEnemies.Count);
	}

	private void EmitWaitTimeSignal()
	{
		EmitSignal("StateChanged", (currentPack.IsBoss ? "Boss波次： " : "下一波： ") + (currentPack.waitTime - timerSec));
	}

	private void UpdateMessage()
	{
		switch (State)
		{
			case EnemySpawnerState.Waiting:
				EmitWaitTimeSignal();
				break;
			case EnemySpawnerState.Spawned:
				EmitEnemyCountSignal();
				break;
			case EnemySpawnerState.Finished:
				EmitSignal("StateChanged", "区域已清空");
				break;
		}
	}

	private void OnBossStateChanged(float value, float percent)
	{
		var hp = 0f;

		// Sums the HP of every tracked enemy in the wave, not only the boss units.
		foreach (var item in shipEnemies)
		{
			hp += item.HP;
		}

		EmitSignal("BossStateChanged", hp / bossMaxHP);
	}
}
