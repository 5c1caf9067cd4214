/*
 * Routes new entries to the EntryList whose ID matches a category and counts how many times each
 * entry id has been added. The same id added twice keeps one Entry node and frees the extra one.
 * RemoveEntry frees that node only when the last count is removed. For example, adding "x" twice
 * leaves ["x","x"] with one node, and it takes two removals to free it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

public class EntryMenu : HBoxContainer
{
    [Export]
    private Godot.Collections.Array<NodePath> _EntryListPaths;

    private List<EntryList> _EntryLists = new List<EntryList>();
    private List<string> _AddedList = new List<string>();
    private Dictionary<string, Entry> dict = new Dictionary<string, Entry>();

    public override void _Ready()
    {
        foreach(NodePath p in _EntryListPaths)
        {
            _EntryLists.Add(GetNode<EntryList>(p));
        }
    }

    public void UpdateVisibility(string selectedID)
    {
        foreach(EntryList l in _EntryLists)
        {
            // Shows only the list whose ID matches. A null or unknown id hides all lists.
            l.Visible = (selectedID == l.ID);
        }
    }

    public string AddEntry(string category, PackedScene e, bool setToMaxCD = false)
    {
        Entry createdEntry = null;

        foreach(EntryList l in _EntryLists)
        {
            if(l.ID == category)
            {
                createdEntry = l.AddEntry(e, setToMaxCD);
                break;
            }
        }

        // No list matched the category, so the caller gets null instead of an id.
        if (createdEntry == null)
        {
            GD.Print("找不到类别为" + category + "的EntryList");
            return null;
        }

        if (_AddedList.Contains(createdEntry.id))
            createdEntry.QueueFree();
        else
            dict.Add(createdEntry.id, createdEntry);

        _AddedList.Add(createdEntry.id);
        
        return createdEntry.id;
    }

    public void RemoveEntry(string id)
    {
        if (_AddedList.Contains(id))
        {
            // 移除全部之后删除
            _AddedList.Remove(id);
            // List.Remove drops only one occurrence, so other adds of this id may still remain.
            if (!_AddedList.Contains(id))
            {
                dict[id].QueueFree();
                dict.Remove(id);
            }
        }
    }

    public void CheckValidity()
    {
        foreach(EntryList l in _EntryLists)
        {
            l.CheckEntryValidity();
        }
    }

    public void ClearCD()
    {
        foreach(EntryList l in _EntryLists)
        {
            l.ClearAllCD();
        }
    }
}
