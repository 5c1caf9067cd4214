/*
 * Keeps a static registry of enemy units through one live node, which sets itself as the instance
 * on _Ready and clears it on _ExitTree. Add and Remove sort units by IsBuilding into a buildings
 * list or a ships list. Each getter returns a new list, so callers may change it freely. When no
 * valid instance exists, every static call reports through Log.E and then does nothing or returns
 * an empty list.
 */
using System;
using System.Collections.Generic;
using Godot;

public class EnemyManager : Node
{
	private static EnemyManager instance;

	private List<Unit> enemyShips = new List<Unit>();

	private List<Unit> enemyBuildings = new List<Unit>();

	public override void _Ready()
	{
		instance = this;
	}

	public override void _ExitTree()
	{
		instance = null;
	}

	public static void Add(Unit u)
	{
		if (!CheckInstance())
		{
			return;
		}

		if (u.IsBuilding)
		{
			instance.enemyBuildings.Add(u);
		}
		else
		{
			instance.enemyShips.Add(u);
		}
	}

	public static void Remove(Unit u)
	{
		if (!CheckInstance())
		{
			return;
		}

		if (u.IsBuilding)
		{
			instance.enemyBuildings.Remove(u);
		}
		else
		{
			instance.enemyShips.Remove(u);
		}
	}

	public static List<Unit> GetAll()
	{
		var list = new List<Unit>();

		if (!CheckInstance())
		{
			return list;
		}

		// Buildings come before ships in the combined list.
		list.AddRange(instance.enemyBuildings);
		list.AddRange(instance.enemyShips);
		return list;
	}

	public static List<Unit> GetShips()
	{
		var list = new List<Unit>();

		if (!CheckInstance())
		{
			return list;
		}

		list.AddRange(instance.enemyShips);
		return list;
	}

	public static List<Unit> GetBuildings()
	{
		var list = new List<Unit>();

		if (!CheckInstance())
		{
			return list;
		}

		list.AddRange(instance.enemyBuildings);
		return list;
	}

	private static bool CheckInstance()
	{
		if (!Godot.Object.IsInstanceValid(instance))
		{
			Log.E(null, "");
			return false;
		}

		return true;
	}
}
