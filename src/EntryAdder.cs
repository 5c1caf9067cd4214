/*
 * Adds menu entries while its unit is enabled. Enable registers each entries scene with
 * GameUI.EntryMenu under _Category and keeps the returned ids. _ExitTree removes those ids again
 * unless the game is no longer valid. GetDatas instances each entry only to read its name label
 * and icon, then queues it for freeing.
 */
using Godot;
using System.Collections.Generic;

public class EntryAdder : UnitComponent
{
    [Export]
    private string _Category = "Unit";
    [Export]
    public string id;
    [Export]
    public Godot.Collections.Array<PackedScene> entries;

    private List<string> _AddedIDs = new List<string>();

    public override void _Ready()
    {
        base._Ready();
    }

    public override void _ExitTree()
    {
        if (!Game.IsValid())
        {
            return;
        }
        foreach (string item in _AddedIDs)
        {
            GameUI.EntryMenu.RemoveEntry(item);
        }
    }

    public override List<InfoEntryContent> GetDatas()
    {
        List<InfoEntryContent> datas = new List<InfoEntryContent>();
        datas.Add(new InfoEntryContent("制造", null, Icons.Manufacture));
        foreach (PackedScene entryInstance in entries)
        {
            Entry entry = entryInstance.Instance<Entry>();
            datas.Add(new InfoEntryContent(entry.GetNode<Label>("EntryPanel/HBoxContainer/Text/Name").Text, "", entry.GetNode<TextureRect>("EntryPanel/HBoxContainer/Icon").Texture));
            entry.QueueFree();
        }
        return datas;
    }

    public override void Enable()
    {
        base.Enable();
        foreach (PackedScene item in entries)
        {
            // The ids are collected so that removal matches exactly what was added.
            _AddedIDs.Add(GameUI.EntryMenu.AddEntry(_Category, item));
        }
    }
}
