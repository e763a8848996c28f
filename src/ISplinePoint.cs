/*
 * Describes a spline point with a read-only index and with position and both tangents in plain and
 * local forms, plus a smooth flag.
 */
using UnityEngine;

public interface ISplinePoint
{
	int		Index			{ get; }
	
	Vector3	Position		{ get; set; }
	Vector3	InTangent		{ get; set; }
	Vector3	OutTangent		{ get; set; }

	Vector3	PositionLocal	{ get; set; }
	Vector3	InTangentLocal	{ get; set; }
	Vector3	OutTangentLocal	{ get; set; }
	
	bool	Smooth			{ get; set; }
}
