/*
 * Empty base container type for setting entries; subclasses add their controls and behavior.
 */
using Godot;

public class SettingEntry : MarginContainer
{
}
