/*
 * Holds outline settings: type, start and end colours, width with a per-index lookup, antialiasing
 * width and corner type.
 */
using UnityEngine;

public interface ISplineOutline
{
	Spline.OutlineType	Type				{ get; set; }
	
	Color				StartColor			{ get; set; }
	Color				EndColor			{ get; set; }
	
	float				Width				{ get; set; }
	float				GetWidth(int index);
	
	float				AntialiasingWidth	{ get; set; }
	Spline.CornerType	CornerType			{ get; set; }
}
