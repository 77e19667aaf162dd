/*
 * Gathers shared declarations for the control library. These are enums naming the hit-test parts
 * of aspect, blade, position and quad controls, adorner placement, an interface exposing floor,
 * ceiling and midpoint/width transition parameters with a change event, and a wrapping group
 * header flag.
 */
using System;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.Utilities.Colour;

namespace Weltezo.General.WpfControlLibrary
{
	public enum AdornerPlacement
	{
		Inside,
		Outside
	}

	public enum AspectControlElement
	{
		Background,
		PolygonMiddle,
		PolygonTop,
		PolygonBottom,
		PolygonRight,
		PolygonLeft,
		Top,
		Bottom,
		Right,
		Left
	}

	public enum BladeControlElement
	{
		Background,
		PolygonMiddle,
		PolygonTop,
		PolygonBottom,
		PolygonRight,
		PolygonLeft,
		TopLeftRotate,
		TopRightRotate,
		Top,
		BottomLeftRotate,
		BottomRightRotate,
		Bottom,
		Right,
		RightTopRotate,
		RightBottomRotate,
		Left,
		LeftTopRotate,
		LeftBottomRotate,
	}

	/// <summary>
	/// Implementers raise ParameterChanged when Floor, Ceiling, TransitionMidPoint or
	/// TransitionWidth changes.
	/// </summary>
	public interface IParametricLinearTransitionVisualParameters
	{
		double Floor { get; }
		double Ceiling { get; }
		double TransitionMidPoint { get; }
		double TransitionWidth { get; }

		event EventHandler ParameterChanged;
	}

	public delegate void ItemPropertyChangedEventHandler(object sender, ItemPropertyChangedEventArgs args);

	public enum PositionControlElement
	{
		Background,
		XYArea,
		/// <summary>
		/// GhostFirst (2) through GhostLast (102) reserve a block of 101 consecutive values, one
		/// per ghost element. XY then takes 103, just past that block.
		/// </summary>
		GhostFirst = 2,
		GhostLast = 102,
		XY = 103
	}

	public enum QuadControlElement
	{
		Background,
		PolygonMiddle,
		PolygonTop,
		PolygonBottom,
		PolygonRight,
		PolygonLeft,
		TopLeft,
		TopRight,
		BottomRight,
		BottomLeft,
		Top,
		Right,
		Bottom,
		Left
	}
	
	public interface IWrappingGroupHeader
	{
		bool IsBreak { get; }
	}
}
