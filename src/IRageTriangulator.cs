/*
 * Turns an array of 2D vertices into an integer index array.
 */
using UnityEngine;

public interface IRageTriangulator
{
	int[] Triangulate(Vector2[] verts);
}
