/*
 * On ready, gathers every node in group "r" by id, applies each node's stored done flag and routes
 * its clicks to the info panel. Init runs on every node only after all stored states are applied,
 * so each node sees its parent's final state.
 */
using Godot;
using System.Collections.Generic;

public class ResearchTree : Node2D
{
    [Export] public NodePath panelPath;
    private Dictionary<string, ResearchNode> researchNodes = new Dictionary<string, ResearchNode>();
    private ResearchInfoPanel panel;


    public override void _Ready()
    {
        panel = GetNode<ResearchInfoPanel>(panelPath);

        foreach (var n in GetTree().GetNodesInGroup("r"))
        {
            if (n is ResearchNode node)
            {
                // Ids must be unique, because Dictionary.Add throws on a duplicate key.
                researchNodes.Add(node.id, node);
                node.SetState(ResearchData.GetState(node.id));
                node.Connect("OnClicked", panel, "OnNodeClicked");
            }
        }

        foreach (var kv in researchNodes)
        {
            kv.Value.Init();
        }
    }
}
