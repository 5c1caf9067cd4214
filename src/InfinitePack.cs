/*
 * Generates endless waves by building spawnWaveCount EnemyPack instances at a time from one
 * template and adding them under the host spawner. It builds another batch when EnemyCleared fires
 * with the pack queue empty.
 */
using System;
using Godot;

public class InfinitePack : Component <EnemySpawner>
{
	[Export]
	private PackedScene enemyPack;

	[Export]
	private int bossID = 9;

	[Export]
	private int bossWaveInterval = 10;

	[Export]
	private Godot.Collections.Array<float> waitTimes = new Godot.Collections.Array<float>();

	[Export]
	private Godot.Collections.Array<Vector2> waveInfo = new Godot.Collections.Array<Vector2>();

	private int spawnWaveCount = 5;

	private int wave;

	public override void _Ready()
	{
		Host.Connect("EnemyCleared", this, "OnEnemyCleared");
		if (waitTimes.Count == 0)
		{
			waitTimes.Add(30);
		}
		CallDeferred("SpawnPacks");
	}

	private void OnEnemyCleared()
	{
		if (Host.PackQueue.Count == 0)
		{
			SpawnPacks();
		}
	}

	private void SpawnPacks()
	{
		for (int i = 0; i < spawnWaveCount; i++)
		{
			var ep = enemyPack.Instance <EnemyPack>();
			// The copy keeps count edits from reaching the template's array.
			ep.counts = ep.counts.Duplicate(false);
			if (waitTimes.Count <= wave)
			{
				ep.waitTime = waitTimes[waitTimes.Count-1];
			}
			else
			{
				ep.waitTime = waitTimes[wave];
			}

			// A wave is a boss wave when its one-based number is a multiple of bossWaveInterval;
			// with 10, wave index 9 qualifies. Boss waves set only the bossID entry, and other
			// waves set every entry except it.
			var isBoss = bossWaveInterval != 0 && (wave+1) % bossWaveInterval == 0;
			if (isBoss)
			{
				ep.IsBoss = true;
			}

			for (int j = 0; j < waveInfo.Count; j++)
			{
				if (isBoss == (j == bossID))
				{
					if (isBoss)
					{
						ep.counts[j] = Mathf.FloorToInt(waveInfo[j].x + wave / bossWaveInterval * waveInfo[j].y);
					}
					else
					{
						ep.counts[j] = Mathf.FloorToInt(waveInfo[j].x + wave * waveInfo[j].y);
					}
				}
			}

			Host.AddChild(ep);
			wave++;
		}
	}
}
