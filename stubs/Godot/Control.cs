// Stand-in for the Godot 3 engine's C# API: controls keep their values; there is no layout.
using System;
using System.Collections.Generic;

namespace Godot
{
    public class Control : CanvasItem
    {
        public enum MouseFilterEnum
        {
            Stop,
            Pass,
            Ignore,
        }

        private readonly Dictionary<string, StyleBox> styleboxes = new Dictionary<string, StyleBox>();

        public Vector2 RectPosition { get; set; }
        public Vector2 RectSize { get; set; }
        public Vector2 RectMinSize { get; set; }
        public MouseFilterEnum MouseFilter { get; set; } = MouseFilterEnum.Stop;

        public Vector2 RectGlobalPosition =>
            GetParent() is Control c ? c.RectGlobalPosition + RectPosition
            : GetParent() is Node2D n ? n.ToGlobal(RectPosition)
            : RectPosition;

        public Rect2 GetGlobalRect() => new Rect2(RectGlobalPosition, RectSize);

        public virtual void _GuiInput(InputEvent @event) { }

        /// <summary>The engine's own handling of a tap that reached this control.</summary>
        internal virtual void InternalGuiInput(InputEvent @event) { }

        public void AddStyleboxOverride(string name, StyleBox stylebox) => styleboxes[name] = stylebox;

        /// <summary>
        /// The type argument is ignored, and a name without an override gives a fresh empty
        /// StyleBoxFlat rather than the stylebox from the theme, as Godot would give.
        /// </summary>
        public StyleBox GetStylebox(string name, string type = "") =>
            styleboxes.TryGetValue(name, out var s) ? s : new StyleBoxFlat();
    }

    public class StyleBox : Resource
    {
        public float ContentMarginTop { get; set; }
        public float ContentMarginBottom { get; set; }
    }

    public class StyleBoxFlat : StyleBox
    {
    }

    public class Container : Control { }
    public class BoxContainer : Container { }
    public class HBoxContainer : BoxContainer { }
    public class VBoxContainer : BoxContainer { }
    public class MarginContainer : Container { }
    public class PanelContainer : Container { }
    public class GridContainer : Container { }

    public class ScrollContainer : Container
    {
        public int ScrollVertical { get; set; }
    }

    public class ColorRect : Control { }

    public class TextureRect : Control
    {
        public Texture Texture { get; set; }
    }

    public class Label : Control
    {
        public string Text { get; set; } = "";
        public float PercentVisible { get; set; } = 1;
    }

    public class Range : Control
    {
        private double value;

        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 100;
        public double Step { get; set; } = 1;

        /// <summary>Kept within the bounds and rounded to the step.</summary>
        public double Value
        {
            get => value;
            set
            {
                if (Step > 0)
                    value = Math.Round((value - MinValue) / Step) * Step + MinValue;
                // Changing the value emits no value_changed signal here, unlike Godot's Range.
                this.value = value < MinValue ? MinValue : value > MaxValue ? MaxValue : value;
            }
        }
    }

    public class Slider : Range { }
    public class HSlider : Slider { }
    public class TextureProgress : Range { }

    public class BaseButton : Control
    {
        private bool pressed;

        public bool Disabled { get; set; }
        public bool ToggleMode { get; set; }

        /// <summary>Setting it on a toggle button emits toggled, as the engine does.</summary>
        public bool Pressed
        {
            get => pressed;
            set
            {
                if (pressed == value)
                    return;
                pressed = value;
                if (ToggleMode)
                    EmitSignal("toggled", value);
            }
        }

        internal override void InternalGuiInput(InputEvent @event)
        {
            // Only a released screen touch triggers the button here; Godot's BaseButton reacts to
            // mouse buttons and the ui_accept action.
            if (Disabled || !(@event is InputEventScreenTouch t) || t.Pressed)
                return;
            if (ToggleMode)
                Pressed = !Pressed;
            EmitSignal("pressed");
        }
    }

    public class TextureButton : BaseButton { }
}
