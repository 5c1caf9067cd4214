/*
 * Runs building placement with a preview "shadow". Build instantiates a disabled preview unit
 * under the shadow node and slides the right panel off screen. Finger drags then move the shadow,
 * and the confirm button and tint follow whether the spot is buildable. OnBuildingConfirmed
 * charges the price, moves the preview onto the map and enables it. OnBuildingCancelled frees the
 * preview. Both end in Normal, which restores the panel and scroll position. State gates every
 * step: Build needs Normal, while placing, confirming and cancelling need Building.
 */
using Godot;

public class BuildController : Node2D
{
	/// <summary>
	/// Set in _EnterTree, so other nodes can reach it statically.
	/// </summary>
	public static BuildController Instance { get; private set; }
	public PointerState State { get; set; }

	[Export]
	public PackedScene effect;

	[Export]
	public NodePath normalBtnsPath;
    [Export]
    public NodePath rightBottomBtnsPath;

	private Control rightPanel;
	private Tween tween;
	private HTileMap map;
	private Node2D shadowParent;
	private Node2D normalBtns;
    private Control rightBottomBtns;
	private TextureButton btn_yes, btn_no;

	private Unit preBuilding;
	private PackedScene target;
	private Entry targetEntry;

	/// <summary>
	/// Both tint colours reuse the shadow's original alpha, captured in Init before any tint is
	/// applied.
	/// </summary>
	private Color _EnabledColor;
	private Color _DisabledColor;

	private int targetPrice;
    /// <summary>
    /// Entry scroll position saved by Build and restored by Normal.
    /// </summary>
    private int scrollVal;

    private float alpha;

	public override void _EnterTree()
	{
		Instance = this;
	}

	public override void _Ready()
	{
		// Deferred so that statics assigned in other nodes' _Ready, such as GameUI's panels, exist
		// before Init reads them.
		CallDeferred(nameof(Init));
	}

	public override void _ExitTree()
	{
		InputManager.Instance.OnFingerDragged -= FingerInput;
		InputManager.Instance.OnFingerEnteredOnScreen -= FingerInput;
	}

	private void Init()
	{
		rightPanel = GameUI.RightPanel;
		map = HTileMap.Instance;
		shadowParent = Instances.ShadowParent;
		tween = GetNode<Tween>("Tween");
		normalBtns = GetNode<Node2D>(normalBtnsPath);
        rightBottomBtns = GetNode<Control>(rightBottomBtnsPath);

        // Must come after normalBtns and rightBottomBtns are assigned, since it reads them to pick
        // and connect the confirm/cancel buttons.
        SwitchButtonPos(GlobalData.IsBuildButtonAtRightBottom);

        alpha = shadowParent.Modulate.a;
        SetShadowVisible(false);
		_EnabledColor = new Color(1, 1, 1, alpha);
		_DisabledColor = new Color(1, 0.2f, 0.2f, alpha);

		InputManager.Instance.OnFingerDragged += FingerInput;
		InputManager.Instance.OnFingerEnteredOnScreen += FingerInput;
	}
	
	private void FingerInput(Finger f)
	{
		// Ignores multi-finger input, such as pinch gestures.
		if (InputManager.TouchCount != 1)
			return;

		if(State == PointerState.Building)
		{
			// 当指针位于确认按钮上时不移动
			if (btn_yes.GetGlobalRect().HasPoint(MainCamera.ScreenToGlobal(f.Position)))
				return;

			// With the offset setting on, the shadow sits 64 pixels up-left of the finger so the
			// finger does not cover it.
			PlaceShadow(f.Position + (GlobalData.BuildShadowOffset ? Vector2.One * -64f : Vector2.Zero));
		}
	}

	public void PlaceShadow(Vector2 screenPos)
	{
		if (State != PointerState.Building)
			return;
		
		var building = preBuilding.Building;
		// Snaps the shadow to the map's building centre for this footprint, then re-checks
		// validity at the finger's world position.
		shadowParent.Position = map.GetBuildingCenterByScreen(screenPos, building.height, building.width);
		UpdateShadowState(MainCamera.ScreenToGlobal(screenPos), building);
	}

	public void Build(Entry e)
	{
		// Build is refused while already placing or moving.
		if (State == PointerState.Building || State == PointerState.Moving)
			return;
        
		GameUI.LeftPanel.CurrentUnit?.HideRange();
        Base.Unit.ShowRange();

		targetEntry = e;
		btn_yes.Visible = e.isUpgrade;
		target = e.unit;
		targetPrice = e.price;
		State = PointerState.Building;

        // The shadow starts on the cell under the camera's centre.
        shadowParent.Position = map.GetCellCenterByGlobal(Instances.MainCamera.Position);
		SetShadowVisible(true);
		
		tween.StopAll();
		// Slides the right panel to x = viewport width (off screen) in 0.2s. Normal slides it back
		// to width minus panel width.
		tween.InterpolateProperty(
				rightPanel, "rect_position:x",
				null, GetViewportRect().Size.x,
				.2f, Tween.TransitionType.Linear, Tween.EaseType.In
			);
		tween.Start();

		// The preview is a real unit under shadowParent, disabled so it only shows position and
		// range until it is confirmed.
		preBuilding = target.Instance<Unit>();
		shadowParent.AddChild(preBuilding);
		preBuilding.Disable();
		preBuilding.ShowRange();
		UpdateShadowState(shadowParent.Position, preBuilding.Building);

        GameUI.LeftPanel.SetInfomation(preBuilding, false, false);

        scrollVal = GameUI.EntryScroll.ScrollVertical;

        ProgressData.AddProgress(e.id, 1);
        Game.Instance.IsBuildMode = true;
    }

	public void Normal(bool successful = true)
	{
		// Repeated calls are no-ops.
		if (State == PointerState.Normal)
			return;
		target = null;
		targetPrice = 0;
		State = PointerState.Normal;

		SetShadowVisible(false);
        targetEntry = null;
		
		tween.StopAll();
		tween.InterpolateProperty(
				rightPanel, "rect_position:x",
				null, GetViewportRect().Size.x - rightPanel.RectSize.x,
				.2f, Tween.TransitionType.Linear, Tween.EaseType.In
			);
		tween.Start();

		GameUI.LeftPanel.Disappear();

		// Only a cancelled preview is freed. A confirmed one has already been reparented to the
		// map, so only the reference is dropped.
		if (!successful && IsInstanceValid(preBuilding))
			preBuilding.QueueFree();

		preBuilding = null;

        GameUI.EntryScroll.ScrollVertical = scrollVal;
        Game.Instance.IsBuildMode = false;
    }

	public void OnBuildingConfirmed()
	{
		if (State != PointerState.Building)
			return;
		// Credits are charged here, not at Build, so a cancel costs nothing.
		Game.Player.AddCredit(-targetPrice);
		targetEntry.ResetCD();

		// Removed before being added, since a node can have only one parent.
		shadowParent.RemoveChild(preBuilding);
		map.AddChild(preBuilding);
		// Leaving the shadow took it off the player's buildings, and _Ready does not run again.
		Game.Player.AddBuilding(preBuilding);
		preBuilding.Init(shadowParent.GlobalPosition, Team.Player, 0);
		preBuilding.Enable();
		preBuilding.HideRange();
		Base.Unit.HideRange();
		// Integer division gives back half the price, rounded down: a price of 151 returns 75.
		preBuilding.ReturnCredit = targetPrice / 2;

		var buildEffect = effect.Instance<ParticleEffect>();
		map.AddChild(buildEffect);
		buildEffect.Position = preBuilding.Position;

		GameUI.LeftPanel.Disappear();
		Normal(true);
	}

	public void OnBuildingCancelled()
	{
		if (State != PointerState.Building)
			return;
		Base.Unit.HideRange();
		Normal(false);
    }

	private bool IsPositionValid(Vector2 pos, int height, int width)
	{
		// Ore-only entries check the single target cell and ignore the footprint size.
		if (targetEntry.oreOnly)
			return map.CanBuildByGlobal(pos, true);
		return map.CanBuildRectByGlobal(pos, height, width);
	}

	private void UpdateShadowState(Vector2 pos, Building b)
	{
		UpdateShadowState(pos, b.height, b.width);
	}

	private void UpdateShadowState(Vector2 pos, int height, int width)
	{
		if (IsPositionValid(pos, height, width))
		{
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
    
    private void SetShadowVisible(bool visible)
    {
        shadowParent.Visible = visible;
        // Only the button set matching the global layout setting can show. The other set stays
        // hidden.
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
        // Detaches the old buttons before rebinding. The ?. covers the first call from Init, when
        // no buttons are bound yet.
        btn_yes?.Disconnect("OnClicked", this, nameof(OnBuildingConfirmed));
        btn_no?.Disconnect("OnClicked", this, nameof(OnBuildingCancelled));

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

        btn_yes.Connect("OnClicked", this, nameof(OnBuildingConfirmed));
        btn_no.Connect("OnClicked", this, nameof(OnBuildingCancelled));
        // Reapplies the current shadow visibility to the newly chosen button set.
        SetShadowVisible(shadowParent.Visible);
        
        // The new confirm button needs its visibility recomputed for the current preview position.
        if (State == PointerState.Building)
            UpdateShadowState(preBuilding.GlobalPosition, preBuilding.Building);
    }

    /// <summary>
    /// Lets callers check that the static instance has not been freed.
    /// </summary>
    public static bool IsValid() => IsInstanceValid(Instance);
}
