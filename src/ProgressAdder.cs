/*
 * Adds amount under progressKey, optionally on ready. The key "Null" only logs an error, and
 * Add(string) adds one to any key.
 */
using Godot;

public class ProgressAdder : Node {
	[Export] private bool activeOnInit;
	[Export] private string progressKey;
	[Export] private int amount = 1;

	public override void _Ready()
	{
		if (activeOnInit) Add();
	}

	public void Add() {
		if (progressKey != "Null")
			ProgressData.AddProgress(progressKey, amount);
		else Log.E(this, "没什么可加的");
    }

	public void Add(string key) {
        ProgressData.AddProgress(key);

	}
}
