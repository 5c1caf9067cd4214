/*
 * Bottom panel for the research tree. A clicked node becomes currentNode, and Refresh centers the
 * camera on it, fills in the text and price, and enables the button only for an available node the
 * player can afford. Appear slides the panel up and replays the description. OnResearch spends
 * points, marks the node done in the scene and in ResearchData, and makes its children available.
 * It also recomputes the cheapest available cost and saves. A screen drag slides the panel away.
 */
using Godot;

public class ResearchInfoPanel : MarginContainer
{
    [Export] public NodePath camPath;
    [Export] public float animateLength;
    [Export] public float textAnimateLength;

    private Label title;
    private Label description;
    private Label price;
    private TextureButton btn_research;
    private Camera2D cam;
    private Tween tween;
    private ResearchNode currentNode;
    private bool isShowing; 
    /// <summary>
    /// The shown y position, computed on the first Appear.
    /// </summary>
    private float normalY; 


    public override void _Ready()
    {
        title = GetNode<Label>("Content/H/Text/Title");
        description = GetNode<Label>("Content/H/Text/Scroll/Desc");
        price = GetNode<Label>("Content/H/Btn/Price");
        btn_research = GetNode<TextureButton>("Content/H/Btn/Btn_Research");
        tween = GetNode<Tween>("Tween");

        btn_research.Connect("pressed", this, nameof(OnResearch));
        cam = GetNode<Camera2D>(camPath);
        // Starts one panel height below its scene position, so it is hidden.
        RectPosition += Vector2.Down * RectSize.y;
    }


    public override void _UnhandledInput(InputEvent @event)
    {
        if (@event is InputEventScreenDrag)
        {
            Disappear();
        }
    }


    public void OnNodeClicked(ResearchNode node)
    {
        currentNode = node;
        Refresh();
    }


    private void OnResearch()
    {
        // Does no affordability check itself; Refresh has already disabled the button when points
        // run short.
        GlobalData.ResearchPoint -= currentNode.cost;
        currentNode.SetState(ResearchState.Done, true);
        ResearchData.SetState(currentNode.id, true);
        // Refreshes after the state change, so the panel now shows the done label and disables the
        // button.
        Refresh();

        // 解锁下一个节点
        if (currentNode.nextNodes.Count > 0)
        {
            // Each direct child becomes available, without the particle effect.
            currentNode.nextNodes.ForEach(i => i.SetState(ResearchState.Available, false));
        }

        // 更新研究点显示
        GlobalData.MiniumResearchCost = 100000; 
        foreach (var n in GetTree().GetNodesInGroup("r"))
        {
            if (n is ResearchNode researchNode)
            {
                if (researchNode.state == ResearchState.Available && researchNode.cost < GlobalData.MiniumResearchCost)
                {
                    GlobalData.MiniumResearchCost = researchNode.cost;
                }
            }
        }
        GlobalData.Save();
    }


    private void Refresh()
    {
        cam.Position = currentNode.GlobalPosition;
        title.Text = currentNode.title;
        description.Text = currentNode.description;
        price.Text = "研究点\n" + currentNode.cost.ToString();
        price.Modulate = Colors.White;

        switch (currentNode.state)
        {
            case ResearchState.Done:
                btn_research.Disabled = true;
                price.Text = "已研究";
                price.Modulate = Colors.GreenYellow;
                break;
            case ResearchState.Available:
                btn_research.Disabled = false;
                // An available node stays disabled and shows an orange price while points are
                // below its cost.
                if (GlobalData.ResearchPoint < currentNode.cost)
                {
                    btn_research.Disabled = true;
                    price.Modulate = Colors.Orange;
                }
                break;
            case ResearchState.Locked:
                // A locked node is always disabled; the price still turns orange when points are
                // short.
                btn_research.Disabled = true;
                description.Text = "需要研究前置技术";
                if (GlobalData.ResearchPoint < currentNode.cost)
                {
                    btn_research.Disabled = true;
                    price.Modulate = Colors.Orange;
                }
                break;
        }

        Appear();
    }


    public void Appear()
    {
        // A value of 0 means unset; the shown y is the current (pushed-down) y minus the height,
        // which is the original scene y.
        if (normalY == 0)
        {
            normalY = RectPosition.y - RectSize.y;
        }
        tween.StopAll();
        if (!isShowing) 
        {
            // When the panel is already shown, only the text reveal replays.
            tween.InterpolateProperty(this, "rect_position:y", null, normalY, animateLength, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        }
        // Reveals the description from 0 to 1 of its text.
        tween.InterpolateProperty(description, "percent_visible", 0, 1, textAnimateLength, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        tween.Start();

        isShowing = true;
    }


    public void Disappear()
    {
        if (!isShowing)
        {
            return;
        }
        tween.StopAll();
        // Slides from the shown y down by one panel height.
        tween.InterpolateProperty(this, "rect_position:y", normalY, normalY + RectSize.y, animateLength, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        tween.Start();

        isShowing = false;
    }
}
