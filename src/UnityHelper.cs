/*
 * Converts an RVO.Vector2 to a Vector3 on the ground plane: x stays x, the 2D y becomes z, and the
 * height is zero.
 */
using UnityEngine;

public class UnityHelper
{
	public static Vector3 Vector3(RVO.Vector2 v)
	{
		return new Vector3(v.x(), 0f, v.y());
	}

	public UnityHelper()
	{
	}
}
