/*
 * A debug area that tests the listed transforms each frame and draws green when any of them is in,
 * red otherwise. Transforms without a CircleCollider2D are point-tested and tracked; those with
 * one are only circle-tested.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestArea : BaseTrackedArea<GameObject>
{
	public List<Transform> testObjects;
	public bool debugDraw = true;

	void Update()
	{
		bool isInside = false;

		foreach (Transform obj in testObjects)
		{
			CircleCollider2D col = obj.GetComponent<CircleCollider2D>();
			if (col == null)
			{
				if (IsPointInside(obj.position))
				{
					isInside = true;
				}
				this.TrackObject(obj.position, obj.gameObject);
			}
			else
			{
				if (IsCircleTouching(obj.position, col.radius))
				{
					isInside = true;
				}
			}
		}

		if (debugDraw)
		{
			DebugDraw(isInside ? Color.green : Color.red);
		}
	}
}
