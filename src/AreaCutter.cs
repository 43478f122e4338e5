/*
 * Splits a list of sub-areas along a cutting line and sorts the resulting pieces into output
 * lists. Cut asks the split data for the line at each area's z, IntersectArea maps that line into
 * the area's local frame and cuts its polygon, and CreateNewSubArea builds one sub-area per
 * non-empty side. Every input area is disabled and recorded in split, even when both sides are
 * discarded. One static polygon buffer is reused by every cut.
 */
using UnityEngine;
using System.Collections.Generic;

public class AreaCutter 
{
	public class AreaOutput
	{
		public List<BaseArea.SubArea> left = new List<BaseArea.SubArea>();
		public List<BaseArea.SubArea> right = new List<BaseArea.SubArea>();
		public List<BaseArea.SubArea> split = new List<BaseArea.SubArea>();

		public List<BaseArea.SubArea> created = new List<BaseArea.SubArea>();

		public void Clear()
		{
			left.Clear();
			right.Clear();
			split.Clear();

			created.Clear();
		}
	}

	public static void Cut(List<BaseArea.SubArea> areaList, SplitData splitData, 
		bool discardLeft = false, bool discardRight = false, AreaOutput output = null)
	{
		for(int i = 0; i < areaList.Count; i++)
		{
			BaseArea.SubArea area = areaList[i];
			// Each area gets the line for its own depth, so areas at different z can be cut along
			// different lines.
			LineSegment segment= splitData.GetLineAtZ(area.xform.position.z);
			IntersectArea(area, segment.start, segment.end, 	discardLeft, discardRight, output);
		}
	}

	/// <summary>
	/// Cleared at the start of each IntersectArea call, so it only ever holds the most recent cut.
	/// </summary>
	static PhysicsCutter.PolygonOutput _polygonCutOutput = new PhysicsCutter.PolygonOutput();
	
	public static void IntersectArea(BaseArea.SubArea area, Vector2 pointOne, Vector2 pointTwo, bool discardLeft, bool discardRight, AreaOutput output)
	{
		//Give us this point in local space
		Vector2 pOne = (Vector2)(area.xform.InverseTransformPoint(pointOne) - area.offset);
		Vector2 pTwo = (Vector2)(area.xform.InverseTransformPoint(pointTwo) - area.offset);

		_polygonCutOutput.Clear();
		PhysicsCutter.CutPolygon(area.points, pOne, pTwo, false, _polygonCutOutput);
		
		if(_polygonCutOutput.left.Count > 0 && discardLeft == false)
		{
			// The output must be non-null whenever a side is kept, since results are added to it
			// directly.
			output.left.Add(CreateNewSubArea(_polygonCutOutput.left, area, output));
		}
		
		if(_polygonCutOutput.right.Count > 0 && discardRight == false)
		{
			output.right.Add(CreateNewSubArea(_polygonCutOutput.right, area, output));
		}
		
		area.enabled = false;
		output.split.Add(area);
	}

	static BaseArea.SubArea CreateNewSubArea(FastValueList<Vector2> points, BaseArea.SubArea parentArea, AreaOutput output)
	{
		// Create new objects based on the world cut
		BaseArea.SubArea newArea = AreaManager.CreateSubArea(points, parentArea.parent);
		// The parent's offset is copied so the piece's points stay in the same frame as its
		// parent's.
		newArea.offset = parentArea.offset;

		output.created.Add(newArea);
		return newArea;
	}
}
