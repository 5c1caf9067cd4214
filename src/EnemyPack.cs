/*
 * Describes one enemy wave as parallel arrays of scenes and counts, registers itself with the
 * parent EnemySpawner on _Ready, and rolls one random spawn position per enemy on a circle of
 * radius distance. SpawnEnemy fills a queue with each scene repeated by its count. _Process then
 * pops one scene and one position every summonInterval seconds, adds the unit to the tile map and
 * hands it to the spawner, and clears IsSpawning when the queue is empty.
 */
using System.Collections.Generic;
using Godot;

public class EnemyPack : Node
{
	[Export]
	public bool IsBoss {get; set;}

	[Export]
	public float waitTime;

	[Export]
	public float summonInterval = .2f;

	[Export]
	public float distance;

	[Export]
	public Godot.Collections.Array<PackedScene> enemies;

	[Export]
	public Godot.Collections.Array<int> counts = new Godot.Collections.Array<int>();

	private List<Vector2> spawnPositions = new List<Vector2>();

	private Queue<Vector2> spawnPositionsQueue = new Queue<Vector2>();

	private Queue<PackedScene> spawningQueue = new Queue<PackedScene>();

	private EnemySpawner Host;

	private float summonTimer;

	private bool hasGeneratedPos;

	public bool IsSpawning {get; private set;}

	public override void _Ready()
	{
		// enemies and counts are read by the same index in every loop, so their lengths must
		// match.
		if (enemies.Count != counts.Count)
		{
			Log.E(this, "");
		}

		Host = GetParent <EnemySpawner>();
		Host.Register(this);
		GenerateSpawnPositions();
	}

	public override void _Process(float delta)
	{
		if (!IsSpawning)
		{
			return;
		}

		summonTimer += delta;

		if (summonTimer >= summonInterval)
		{
			summonTimer = 0;
			Spawn();
		}
	}

	public void SpawnEnemy()
	{
		for (int i = 0; i < enemies.Count; i++)
		{
			var prefab = enemies[i];
			for (int j = 0; j < counts[i]; j++)
			{
				spawningQueue.Enqueue(prefab);
			}
		}

		// The stored list is copied into a new queue so it stays intact for GetSpawnPositions;
		// both loops walk the same counts, so there is one position for each queued enemy.
		spawnPositionsQueue = new Queue<Vector2>(spawnPositions);
		IsSpawning = true;
	}

	public void GenerateSpawnPositions()
	{
		if (hasGeneratedPos)
		{
			return;
		}

		hasGeneratedPos = true;

		spawnPositions.Clear();
		for (int i = 0; i < enemies.Count; i++)
		{
			for (int j = 0; j < counts[i]; j++)
			{
				var angle = GD.Randf() * Mathf.Pi * 2;
				spawnPositions.Add(Vector2.Right * distance * Mathf.Sin(angle) + Vector2.Down * distance * Mathf.Cos(angle));
			}
		}
	}

	public List<Vector2> GetSpawnPositions()
	{
		GenerateSpawnPositions();
		return spawnPositions;
	}

	private void Spawn()
	{
		var u = spawningQueue.Dequeue().Instance <Unit>();
		u.team = Team.Enemy;
		HTileMap.Instance.AddChild(u);
		u.Position = spawnPositionsQueue.Dequeue();
		Host.AddEnemy(u, IsBoss);

		if (spawningQueue.Count == 0)
		{
			IsSpawning = false;
		}
	}
}
