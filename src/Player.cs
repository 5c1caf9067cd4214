/*
 * Holds the player's credit, reporting every change through CreditChanged, and lists of
 * commandable ships and buildings. SetAssemblePoint sends the ships to a point in rings, and the
 * credit timer stops when the parent Game finishes.
 */
using Godot;
using System;
using System.Collections.Generic;

public class Player : Node
{
	[Signal]
	public delegate void CreditChanged(int credit);

	[Export]
	public int initialCredit;

	[Export]
	public float creditGainTime;

	private int credit;
	private Timer timer;

	public override void _Ready()
	{
		credit = initialCredit;

		timer = GetNode<Timer>("Timer");
		timer.WaitTime = creditGainTime;
		timer.Start();

		EmitSignal(nameof(CreditChanged), credit);

		GetParent<Game>().Connect(nameof(Game.GameFinished), this, nameof(OnGameOver));
	}

	public void AddCredit(int amount)
	{
		// No clamping is done; negative amounts lower the credit.
		credit += amount;
		EmitSignal(nameof(CreditChanged), credit);
	}

	public int GetCredit() => credit;

	private Vector2 assemblePoint = Vector2.Zero;
	public void SetAssemblePoint(Vector2 pos)
	{
		assemblePoint = pos;
		if (ships.Count == 0)
			return;
		ships[0].SetDestination(assemblePoint);

		for (int i = 1; i < ships.Count; i++)
		{
			int j = 0;
			// Finds ring j for ship i: ring j holds 6j ships at radius 60j, so ships 1 to 6 land
			// on ring 1 and ships 7 to 18 on ring 2. The angle index i - 3j(j-1) runs from 1 to
			// 6j, so ship 7 sits one twelfth of a turn round ring 2.
			for (; 3 * j * (j + 1) < i; j++) { }
			var s = ships[i];
			s.SetDestination(assemblePoint + (j * 60) * Vector2.Right.Rotated((i - j * (j - 1) * 3) * 2 * Mathf.Pi / (j * 6)));
		}
	}
	public Vector2 GetAssemblePoint() => assemblePoint;

	List<Ship> ships = new List<Ship>();
	List<Unit> buildings = new List<Unit>();
	public void AddShip(Ship s)
	{

		// Ships without followPlayerInstruction are not tracked and never get the assemble point.
		if (s.followPlayerInstruction)
			ships.Add(s);
	}
	public void RemoveShip(Ship s)
	{
		if (ships.Contains(s))
		{
			ships.Remove(s);
		}
	}

	public void AddBuilding(Unit b)
	{
		buildings.Add(b);
	}

	public void RemoveBuilding(Unit b)
	{
		buildings.Remove(b);
	}

	public void SetBuildingTarget(Unit target)
	{
		foreach (var b in buildings)
		{
			b.SetTarget(target);
		}
	}

	private void OnGameOver(bool isWin)
	{
		timer.Stop();
	}
}
