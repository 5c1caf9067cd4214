/*
 * One node of the research tree: a clickable area whose ResearchNode children are its follow-up
 * research. Releasing a touch within the drag threshold of where it was pressed emits OnClicked
 * and Pressed; a larger move counts as a drag. ResearchTree sets each node from stored data, then
 * calls Init, which makes a node available when it is a root or its parent is done. SetState
 * restyles the node, its outline and its connecting line.
 */
using Godot;
using System;
using System.Collections.Generic;

public class ResearchNode : Area2D
{
    [Signal] public delegate void OnClicked(ResearchNode node);
    [Signal] public delegate void Pressed();

    [Export] public string id;
    [Export] public string title;
    [Export(PropertyHint.MultilineText)] public string description;
    [Export] public int cost = 0;
    [Export] public Color disabledColor;
    [Export] public Color doneColor;

    private Sprite _Outline; 
    private Line2D line;
    private ResearchNode _Parent;
    private Particles2D _Eff;
    /// <summary>
    /// The initial value is replaced when ResearchTree applies the stored done flag before Init.
    /// </summary>
    public ResearchState state = ResearchState.Available;
    /// <summary>
    /// Filled in _Ready from direct ResearchNode children only.
    /// </summary>
    public List<ResearchNode> nextNodes = new List<ResearchNode>();

    private Vector2 lastFingerPos;


    public override void _Ready()
    {
        _Outline = GetNode<Sprite>("Outline");
        _Eff = GetNode<Particles2D>("Effect");
        // The line is optional, so SetState checks it before use.
        line = GetNodeOrNull<Line2D>("Line");

        foreach (var n in GetChildren())
        {
            if (n is ResearchNode node)
            {
                nextNodes.Add(node);
            }
        }
    }


    public override void _InputEvent(Godot.Object viewport, InputEvent @event, int shapeIdx)
    {
        if (@event is InputEventScreenTouch evt)
        {
            if (evt.Pressed)
            {
                lastFingerPos = evt.Position;
            }
            else
            {
                // Compares squared distances; for example, a 3-by-4 pixel move gives 25, which is
                // checked against the squared threshold.
                if ((lastFingerPos - evt.Position).LengthSquared() > InputManager.MinimumSquaredDragDistance)
                {
                    return;
                }
                EmitSignal(nameof(OnClicked), this);
                EmitSignal(nameof(Pressed));
            }
        }
    }


    public void Init()
    {
        // A parent that is not a ResearchNode yields null, so the node is treated as a root.
        _Parent = GetNodeOrNull<ResearchNode>("..");
        // Done nodes are left alone; a node whose parent is not done keeps its current state,
        // which is Locked when loaded from a stored false.
        if (state != ResearchState.Done)
        {
            if (_Parent != null)
            {
                if (_Parent.state == ResearchState.Done)
                {
                    SetState(ResearchState.Available);
                    return;
                }
            }
            else
            {
                SetState(ResearchState.Available);
            }
        }
    }

    public void SetState(ResearchState s, bool showEffect = false)
    {
        state = s;
        switch (state)
        {
            case ResearchState.Locked:
                Modulate = disabledColor;
                _Outline.SelfModulate = Colors.White;
                if (IsInstanceValid(line))
                {
                    line.SelfModulate = Colors.White;
                }
                break;
            case ResearchState.Available:
                Modulate = Colors.White;
                _Outline.SelfModulate = Colors.White;
                if (IsInstanceValid(line))
                {
                    line.SelfModulate = Colors.White;
                }
                break;
            case ResearchState.Done:
                Modulate = Colors.White;
                _Outline.SelfModulate = doneColor;
                if (IsInstanceValid(line))
                {
                    line.SelfModulate = doneColor;
                    // The done line moves to z index -4.
                    line.ZIndex = -4;
                }

                // The particle effect plays only when the caller asks, as OnResearch does and
                // loading does not.
                if (showEffect)
                {
                    _Eff.Restart();
                }
                break;
        }
    }
    /// <summary>
    /// Maps a stored flag: true means Done and false means Locked, with no effect.
    /// </summary>
    public void SetState(bool isDone) => SetState(isDone ? ResearchState.Done : ResearchState.Locked);
}
