/*
 * A menu button for buying a building, unit or upgrade at a price with a cooldown. It follows the
 * player's CreditChanged signal to tint the price and block unit purchases when credit is short.
 * The progress bar shows the remaining cooldown. OnClick turns touch input into actions: a tap or
 * an outward drag on a Build entry starts BuildController placement. A tap on a Unit entry spawns
 * a unit. A tap on an upgrade entry replaces the selected unit.
 */
using System;
using Godot;

public class Entry : MarginContainer
{
    [Signal]
    public delegate void TriggeredToConstruct();
    [Signal]
    public delegate void TriggeredToDrag();

    [Export]
    public string id;
    [Export]
    public ButtonType type;
    [Export]
    public int price;
    [Export]
    public float cd;
    [Export]
    public PackedScene unit;
    [Export]
    public bool isUpgrade;
    [Export]
    public bool oreOnly;

    private TextureRect icon;
    private Label priceTag;
    private TextureProgress progress;
    private Tween tween;
    private float timer;
    /// <summary>
    /// Starts true, so the OnCreditChanged call in _Ready turns the tag red if credit is already
    /// short.
    /// </summary>
    private bool isAffordable = true;

    private Vector2 firstMousePos;

    public override void _Ready()
	{
        icon = GetNode<TextureRect>("EntryPanel/HBoxContainer/Icon");
        priceTag = GetNode<Label>("EntryPanel/HBoxContainer/Text/Credit/Credit");
        progress = GetNode<TextureProgress>("Progress");
        tween = GetNode<Tween>("Tween");

        Game.Player.Connect("CreditChanged", this, nameof(OnCreditChanged));
        priceTag.Text = price.ToString();
        progress.Value = 0;
        OnCreditChanged(Game.Player.GetCredit());
    }

    public override void _Process(float delta)
	{
		if(timer > 0)
		{
            if (!GetTree().Paused)
            {
                timer -= delta;
                // The bar shrinks in proportion to the remaining cooldown: with cd 10 and timer 4,
                // it shows 40% of MaxValue.
                progress.Value = progress.MaxValue * (timer / cd);
            }
        }
		else
		{
			progress.Value = 0;
		}

        // While unaffordable, the bar is forced full every frame, overriding the cooldown display.
        if (!isAffordable)
        {
            progress.Value = progress.MaxValue;
            return;
        }
    }
    
    public override void _ExitTree()
    {
        Game.Player.Disconnect("CreditChanged", this, nameof(OnCreditChanged));
    }

	public void OnClick(InputEvent e)
	{
		// All touch and drag input is ignored during cooldown.
		if (timer > 0)
			return;

		if (e is InputEventScreenTouch touch)
		{
			if (touch.Pressed)
			{
				// The press only records where the touch began. The action happens on release.
				firstMousePos = touch.Position;
				return;
			}

			// 升级型按钮
			if (isUpgrade)
			{
				// 不支持建造升级
				if (type == ButtonType.Unit)
					return;

				if (Game.Player.GetCredit() < price)
					return;

				// A squared distance over 100 means the finger moved more than 10 pixels, which
				// counts as a drag, not a tap.
				if ((touch.Position - firstMousePos).LengthSquared() > 100)
					return;

				// The replaced unit is the one shown in the left panel. Its position and parent
				// are read before Release.
				var oldUnit = LeftPanel.Current.CurrentUnit;

				// 记录数据
				var pos = oldUnit.GlobalPosition;
				var node = oldUnit.GetParent();

				// 卖掉旧建筑
				oldUnit.Release();

				// 加载新建筑
				var unit = this.unit.Instance<Unit>();
				node.AddChild(unit);
				// 建造        
				unit.Init(pos, Team.Player, 0);
				// Upgrades charge the full price here but do not start this entry's cooldown.
				Game.Player.AddCredit(-price);

				EmitSignal(nameof(TriggeredToConstruct));

				return;
			}

			switch(type)
			{
				case ButtonType.Build:
					if ((touch.Position - firstMousePos).LengthSquared() > InputManager.MinimumSquaredDragDistance)
						return;
					if (Game.Player.GetCredit() >= price && BuildController.Instance.State == PointerState.Normal)
					{
						BuildController.Instance.Build(this);
						EmitSignal(nameof(TriggeredToDrag));
					}

					break;
				case ButtonType.Unit:
					if (!isAffordable)
						return;
					var u = unit.Instance<Unit>();
					u.Position = Vector2.Zero;
					// Sends the new unit from the origin to a point 100 units away in a random
					// direction.
					u.GetNode<Ship>("Ship").SetDestination(Vector2.Right.Rotated(360f * GD.Randf()) * 100);
					HTileMap.Instance.AddChild(u);
					ResetCD();
					Game.Player.AddCredit(-price);
					EmitSignal(nameof(TriggeredToConstruct));
					break;
			}
		}
		// Dragging a Build entry starts placement once the pointer leaves the right panel's
		// horizontal band, so dragging onto the map begins building.
		if (e is InputEventScreenDrag)
		{
			if (isUpgrade)
				return;
            // 鼠标移动到建造界面时
            if (GetGlobalMousePosition().x > (GetViewportRect().Size.x - GameUI.RightPanel.RectSize.x))
                return;
            switch (type)
			{
				case ButtonType.Build:
					if (Game.Player.GetCredit() >= price && BuildController.Instance.State == PointerState.Normal)
					{
						BuildController.Instance.Build(this);
						EmitSignal(nameof(TriggeredToDrag));
					}

					break;
			}
		}

	}

	public void OnCreditChanged(int credit)
	{
		// Tweens only on a change of affordability, so repeated credit changes on the same side do
		// not restart the colour fade.
		if (credit >= price)
		{
			if(!isAffordable)
			{
				isAffordable = true;
                tween.StopAll();
                tween.InterpolateProperty(
                    priceTag, "modulate",
                    null, Colors.White,
                    .2f, Tween.TransitionType.Linear, Tween.EaseType.In
                );
                tween.Start();
                return;
			}
		}
		else
		{
			if (isAffordable)
			{
				isAffordable = false;
                tween.StopAll();
                tween.InterpolateProperty(
                    priceTag, "modulate",
                    null, Colors.Red,
                    .2f, Tween.TransitionType.Linear, Tween.EaseType.In
                );
                tween.Start();
            }

		}
	}

	public void ResetCD()
	{
		timer = cd;
		// progress is null when this runs before _Ready, as EntryList.AddEntry does before adding
		// the entry to the tree.
		if (progress != null)
			progress.Value = progress.MaxValue;
	}
}
