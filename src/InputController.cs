/*
 * Turns touches into either a new player assemble point or a building placement. `Build` enters
 * the Building state and pauses the tree. It slides the right panel off screen and puts a disabled
 * preview unit under `shadowParent`. Later touches and drags move that shadow along the map grid
 * and tint it by whether the spot is valid. Confirming moves the preview onto the map and charges
 * its price. Cancelling frees the preview. Both paths end in `Normal`, which restores the panel
 * and the scroll position and unpauses the tree.
 */
using Godot;
using System;

public class InputController : Node2D
{
	[Export()]
	public PackedScene effect;
	[Export()]
	public NodePath normalBtnsPath, rightBottomBtnsPath;

	/// <summary>
	/// Set in `_EnterTree` so other nodes can reach this controller, and `IsValid` can check that
	/// it still exists.
	/// </summary>
	public static InputController Instance { get; private set; }

	public PointerState state;
	Control rightPanel;
	Tween tween;
	HTileMap map;
	Node2D shadowParent;
	Node2D normalBtns;
	Control rightBottomBtns;
	TextureButton btn_yes, btn_no;
	Unit preBuilding;
	PackedScene target;
	Entry targetEntry;
	AssemblePointer pointer;

	Color _EnabledColor, _DisabledColor;
	int targetPrice;
	int scrollVal;
	float alpha;

	public override void _EnterTree()
	{
		Instance = this;
	}

	public override void _Ready()
	{
		// Deferred to idle time, after the tree's `_Ready` calls, because `Init` reads static
		// references held by other nodes.
		this.CallDeferred(nameof(Init));
	}
	
	void Init()
	{
		rightPanel = GameUI.RightPanel;
		map = HTileMap.Instance;
		shadowParent = Instances.ShadowParent;
		pointer = Instances.AssemblePointer;
		tween = GetNode<Tween>("Tween");

		normalBtns = GetNode<Node2D>(normalBtnsPath);
		rightBottomBtns = GetNode<Control>(rightBottomBtnsPath);
		SwitchButtonPos(GlobalData.IsBuildButtonAtRightBottom);

		// Both tint colours keep the shadow's original alpha, so it must be read before `Modulate`
		// is first overwritten.
		alpha = shadowParent.Modulate.a;
		SetShadowVisible(false);

		_EnabledColor = new Color(1, 1, 1, alpha);
		_DisabledColor = new Color(1, 0.2f, 0.2f, alpha);
	}

	public override void _Input(InputEvent @event)
	{
		if (@event is InputEventScreenDrag eventDrag)
		{
			if(state == PointerState.Building)
			{
				// Only the first finger moves the shadow. Drags over the confirm button are
				// skipped so that pressing it does not move the building.
				if (eventDrag.Index != 0 || btn_yes.GetGlobalRect().HasPoint(MainCamera.ScreenToGlobal(eventDrag.Position)))
					return;

				PlaceShadow(eventDrag.Position);
			}
		}		
	}

	public override void _UnhandledInput(InputEvent @event)
	{
		switch(@event)
		{
			case InputEventScreenTouch eventTouch:
				switch(state)
				{
					case PointerState.Normal:
						Vector2 pos;
						// Acts only on release, so a press-and-drag does not set the assemble
						// point.
						if (eventTouch.Pressed)
							return;

						pos = MainCamera.ScreenToGlobal(eventTouch.Position);
						// Returns up to 32 colliders on layer mask 1. If any of them is not a
						// `Detector`, the touch is ignored.
						var result = GetWorld2d().DirectSpaceState.IntersectPoint(pos, 32, null, 1);

						foreach (Godot.Collections.Dictionary dic in result)
						{
							if (!(dic["collider"] is Detector))
								return;
						}
							
						Game.Player.SetAssemblePoint(pos);
						pointer.Position = Game.Player.GetAssemblePoint();
						pointer.Animate();
						LeftPanel.Current.Disappear();
						break;
					case PointerState.Building:
						if (eventTouch.Index != 0 || btn_yes.GetGlobalRect().HasPoint(MainCamera.ScreenToGlobal(eventTouch.Position)))
							return;

						PlaceShadow(eventTouch.Position);
						break;
				}
				break;	
		}

	}

	public void PlaceShadow(Vector2 pos)
	{
		if (state != PointerState.Building)
			return;

		Base.Unit.ShowRange();
		var b = preBuilding.Building;
		// Snaps the screen position to the centre of a `height` × `width` footprint on the grid.
		shadowParent.Position = map.GetBuildingCenterByScreen(pos, b.height, b.width);
		UpdateShadowState(MainCamera.ScreenToGlobal(pos), b);
	}

	public void Build(Entry e)
	{
		// A second `Build` call during placement or moving is ignored.
		if (state == PointerState.Building || state == PointerState.Moving)
			return;
		
		GameUI.LeftPanel.CurrentUnit?.HideRange();
		Base.Unit.ShowRange();
		targetEntry = e;
		// `UpdateShadowState` below overrides this visibility with the result of the position
		// check.
		btn_yes.Visible = e.isUpgrade;

		target = e.unit;
		targetPrice = e.price;
		state = PointerState.Building;

		shadowParent.Position = map.GetCellCenterByGlobal(Instances.MainCamera.Position);
		SetShadowVisible(true);

		tween.StopAll();
		// Tweens the panel's x to the viewport width, pushing it off the right edge. `Normal`
		// tweens it back to width minus panel width.
		tween.InterpolateProperty(rightPanel, "rect_position:x", null, GetViewportRect().Size.x, 0.2f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
		tween.Start();

		// Parenting the disabled preview to `shadowParent` makes it follow and share the shadow's
		// tint.
		preBuilding = target.Instance<Unit>();
		shadowParent.AddChild(preBuilding);
		preBuilding.Disable();
		preBuilding.ShowRange();

		UpdateShadowState(shadowParent.Position, preBuilding.Building);
		GameUI.LeftPanel.SetInfomation(preBuilding, false, false);
		
		// Saved here so that `Normal` can restore the list's scroll position.
		scrollVal = GameUI.EntryScroll.ScrollVertical;

		ProgressData.AddProgress(e.id, 1);

		GetTree().Paused = true;
	}

	public void Normal(bool successful = true)
	{
		// Repeated calls are harmless once the controller is already Normal.
		if (state == PointerState.Normal)
			return;

		target = null;
		targetPrice = 0;
		state = PointerState.Normal;
		SetShadowVisible(false);
		targetEntry = null;


		tween.StopAll();
		tween.InterpolateProperty(rightPanel, "rect_position:x", null, GetViewportRect().Size.x - rightPanel.RectSize.x, 0.2f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
		tween.Start();
		GameUI.LeftPanel.Disappear();
		// A successful build has already moved the preview onto the map, so it is freed only on
		// failure.
		if (!successful && IsInstanceValid(preBuilding))
			preBuilding.QueueFree();

		preBuilding = null;
		
		GameUI.EntryScroll.ScrollVertical = scrollVal;
		GetTree().Paused = false;
	}


	public void OnBuildingConfirmed()
	{
		if (state != PointerState.Building)
			return;

		Base.Unit.HideRange();
		// The building refunds half its price with integer division, for example 151 gives 75.
		Game.Player.AddCredit(-targetPrice);
		targetEntry.ResetCD();
		
		// Removed first because a node cannot be added under a second parent.
		shadowParent.RemoveChild(preBuilding);
		map.AddChild(preBuilding);
		preBuilding.Init(shadowParent.GlobalPosition, Team.Player, 0);
		preBuilding.Enable();
		preBuilding.HideRange();
		preBuilding.ReturnCredit = targetPrice / 2;

		var effect = this.effect.Instance<ParticleEffect>();
		map.AddChild(effect);
		effect.Position = preBuilding.Position;
		GameUI.LeftPanel.Disappear();
		// `successful` defaults to true, so the placed unit is kept.
		Normal();
	}

	public void OnBuildingCancelled()
	{
		if (state != PointerState.Building)
			return;

		Base.Unit.HideRange();
		Normal(false);
	}

	bool IsPositionValid(Vector2 pos, int height, int width)
	{
		// Ore-only entries check a single cell with the flag set. Other entries check the whole
		// `height` × `width` rectangle.
		if (targetEntry.oreOnly)
			return map.CanBuildByGlobal(pos, true);
		else 
			return map.CanBuildRectByGlobal(pos, height, width);
	}

	void UpdateShadowState(Vector2 pos, Building b)
	{
		UpdateShadowState(pos, b.height, b.width);
	}

	void UpdateShadowState(Vector2 pos, int height, int width)
	{
		
		if (IsPositionValid(pos, height, width))
		{
			// The confirm button appears only where building is allowed.
			if (!btn_yes.Visible)
				btn_yes.Visible = true;

			shadowParent.Modulate = _EnabledColor;
		}
		else
		{
			if (btn_yes.Visible)
				btn_yes.Visible = false;

			shadowParent.Modulate = _DisabledColor;
		}
	}

	void SetShadowVisible(bool visible)
	{
		shadowParent.Visible = visible;
		// Only the button pair that matches the setting can show. The other pair stays hidden.
		if (GlobalData.IsBuildButtonAtRightBottom)
		{
			normalBtns.Visible = false;
			rightBottomBtns.Visible = visible;
		}	
		else
		{
			normalBtns.Visible = visible;
			rightBottomBtns.Visible = false;
		}	
	}

	public void SwitchButtonPos(bool isRightBottom)
	{
		//disconnect
		btn_yes?.Disconnect("OnClicked", this, nameof(OnBuildingConfirmed));
		btn_no?.Disconnect("OnClicked", this, nameof(OnBuildingCancelled));
		//assign
		if (isRightBottom)
		{
			btn_yes = rightBottomBtns.GetNode<TextureButton>("Btn_Yes");
			btn_no = rightBottomBtns.GetNode<TextureButton>("Btn_No");
		}
		else
		{
			btn_yes = normalBtns.GetNode<TextureButton>("Btn_Yes");
			btn_no = normalBtns.GetNode<TextureButton>("Btn_No");
		}
		//connect
		btn_yes.Connect("OnClicked", this, nameof(OnBuildingConfirmed));
		btn_no.Connect("OnClicked", this, nameof(OnBuildingCancelled));
		// update visibility
		SetShadowVisible(shadowParent.Visible);
		if(state == PointerState.Building)
			UpdateShadowState(preBuilding.GlobalPosition, preBuilding.Building);
	}


	/// <summary>
	/// False before the first `_EnterTree` or once the instance has been freed.
	/// </summary>
	public static bool IsValid() => IsInstanceValid(Instance);
}
