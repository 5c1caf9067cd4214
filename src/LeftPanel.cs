/*
 * Side panel describing the selected unit. Selecting a unit fills in its name, description and
 * destroy button, shows its range, slides the panel in from the left and rebuilds its upgrade
 * list. While shown, _Process eases the panel size toward the content size each frame. The panel
 * connects to the current unit's Destroyed signal so it hides when that unit goes away. The static
 * Current property gives other code this instance.
 */
using Godot;

public class LeftPanel : MarginContainer
{
    private Label unitName;
    private Label unitDesc;
    private Label upgradeTag;
    private TextureButton btnDestroy;
    private MarginContainer content;
    private VBoxContainer entries;
    private ScrollContainer scrollContainer;
    private Tween tween;
    private bool isShowing;
    /// <summary>
    /// Assigned in _Ready, so it points at the most recently readied panel.
    /// </summary>
    public static LeftPanel Current { get; private set; }
    public Unit CurrentUnit { get; private set; }
    /// <summary>
    /// When true, the list drops upgrade entries whose research id is not marked done in
    /// ResearchData.
    /// </summary>
    public bool CheckValidity { get; set; } = true;


    public override void _Ready()
    {
        Current = this;
        // Starts one panel width off the left edge; Disappear slides back to the same spot.
        RectPosition = Vector2.Left * RectSize.x;

        content = GetNode<MarginContainer>("Content");
        unitName = GetNode<Label>("Content/V/Name");
        unitDesc = GetNode<Label>("Content/V/Description");
        btnDestroy = GetNode<TextureButton>("Content/V/Btn_Destory");
        upgradeTag = GetNode<Label>("Content/V/Upgrade");
        entries = GetNode<VBoxContainer>("Content/V/Scroll/Entries");
        scrollContainer = GetNode<ScrollContainer>("Content/V/Scroll");

        tween = GetNode<Tween>("Tween");

        upgradeTag.Visible = false;
    }


    public override void _Process(float delta)
    {
        if (!isShowing)
        {
            return;
        }
        // Closes 20% of the remaining gap each frame; for example, width 100 with target 200
        // becomes 120, then 136, so resizes ease in instead of snapping.
        RectSize = RectSize.LinearInterpolate(content.RectSize, 0.2f);
    }


    public void OnUnitClicked(Unit u)
    {
        // 只支持同时选择一个单位，不过挺没用就是
        if (IsInstanceValid(CurrentUnit))
        {
            // Hides the old unit's range only when switching units; SetInfomation shows the range
            // of the new selection.
            if (CurrentUnit != u)
            {
                CurrentUnit.HideRange();
            }
        }
        SetInfomation(u);
        u.ShowBar();
    }


    public void Disappear()
    {
        if (!isShowing)
        {
            return;
        }

        isShowing = false;
        if (IsInstanceValid(CurrentUnit))
        {
            CurrentUnit.HideRange();
        }
        tween.StopAll();
        // The target -RectSize.x matches the hidden position set in _Ready; StopAll cancels a
        // slide-in that is still running.
        tween.InterpolateProperty(this, "rect_position:x", null, -RectSize.x, 0.2f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        tween.Start();
    }


    public void OnDestoryButtonClicked()
    {
        if (IsInstanceValid(CurrentUnit))
        {
            // Refunds the unit's return credit before releasing it; a unit that is already freed
            // is ignored.
            Game.Player.AddCredit(CurrentUnit.ReturnCredit);
            CurrentUnit.Release();
        }
    }


    public void SetInfomation(Unit u, bool destroyBtnVisible = true, bool upgradeVisible = true)
    {
        // 选中后必须连接信号，外部调用的话可能只调用到这的部分
        if (IsInstanceValid(CurrentUnit) && CurrentUnit != u)
        {
            // Only the previous unit is disconnected, so reselecting the same unit keeps its one
            // connection, and the IsConnected check below avoids connecting twice.
            CurrentUnit.Disconnect("Destroyed", this, "Disappear");
        }
        if (!u.IsConnected("Destroyed", this, "Disappear"))
        {
            u.Connect("Destroyed", this, "Disappear");
        }

        CurrentUnit = u;
        unitName.Text = u.name;
        unitName.SelfModulate = u.team == Team.Player ? Colors.White : Colors.Red;
        unitDesc.Text = u.description;
        // The destroy button shows only for player units, and only when the caller allows it.
        btnDestroy.Visible = destroyBtnVisible && u.team == Team.Player;
        // 更新后新建筑无法销毁
        btnDestroy.Disabled = u.GetNodeOrNull<Base>("Building/Base") != null;

        u.ShowRange();

        // Slides in only when hidden, so selecting again while shown does not restart the
        // animation.
        if (!isShowing)
        {
            isShowing = true;
            tween.StopAll();
            tween.InterpolateProperty(this, "rect_position:x", null, 0, 0.2f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
            tween.Start();
        }


        // 更新升级信息 
        foreach (var e in entries.GetChildren())
        {
            (e as Control).QueueFree();
        }
        // Old entries are only queued for deletion and stay children until the frame ends. The
        // list is rebuilt only for non-enemy units that have at least one upgrade entry.
        if (upgradeVisible && !u.isEnemy() && u.upgradedUnitEntries != null && u.upgradedUnitEntries.Count > 0)
        {
            upgradeTag.Visible = true;
            scrollContainer.Visible = true;

            foreach (var e in u.upgradedUnitEntries)
            {
                var entry = e.Instance<Entry>();
                entries.AddChild(entry);
                entry.isUpgrade = true;
            }
        }
        else
        {
            upgradeTag.Visible = false;
            scrollContainer.Visible = false;
        }

        // Counts from the unit's own list, not from the children; for example, 3 upgrades with 1
        // unresearched leaves 2. Only the tag hides when the count reaches zero.
        int entryCount = u.upgradedUnitEntries != null ? u.upgradedUnitEntries.Count : 0;
        if (CheckValidity)
        {
            // The enumeration also sees entries queued from the previous selection; those are
            // skipped so they do not lower the count again.
            foreach (var e in entries.GetChildren())
            {
                if (e is Entry entry && !entry.IsQueuedForDeletion() && !ResearchData.GetState(entry.id))
                {
                    entryCount--;
                    entry.QueueFree();
                }
            }
        }
        if (entryCount == 0)
        {
            upgradeTag.Visible = false;
        }
    }
}
