/*
 * Keeps a lazily created registry of areas and water areas, filled by BaseArea.OnEnable and
 * emptied by OnDisable, and splits or restores area polygons along split lines. Split classifies
 * each enabled sub-area of the given areas against a SplitData and cuts the intersected ones
 * through ApplyAreaCuts. It records the results in that SplitData's areaOutput, shifts the newly
 * listed pieces by the side offsets, and disables the cut originals. Unsplit uses the same
 * recorded output to undo one split. DynamicSplitArea resets a single area and replays every split
 * on the splitter's stack. The classifier and cutter outputs are shared buffers that are cleared
 * on each call.
 */
using System.Collections.Generic;
using UnityEngine;

// a helper class of MonoBehaviour for convenience.
public class AreaHelper : MonoBehaviour {
	public BaseArea area;
}

public class AreaManager {
	/// <summary>
	/// Created on first access. The BaseArea enable and disable hooks both reach the registry
	/// through this property.
	/// </summary>
	public static AreaManager Instance {
		get {
			if( _instance == null ) {
				_instance = new AreaManager();
			}
			return _instance;
		}
	}

	private static AreaManager _instance;

	public List<BaseArea> areas = new List<BaseArea>();
	public List<WaterArea> waterAreas = new List<WaterArea>();
	private AreaCutter.AreaOutput _cutterOutput = new AreaCutter.AreaOutput();

	/// <summary>
	/// There is no duplicate check, so registering an area twice lists it twice. Unregister removes
	/// one entry per call.
	/// </summary>
	public void Register( BaseArea area ) {
		areas.Add( area );
		if( area is WaterArea ) {
			waterAreas.Add( area as WaterArea );
		}
	}

	public void Unregister( BaseArea area ) {
		areas.Remove( area );
		if( area is WaterArea ) {
			waterAreas.Remove( area as WaterArea );
		}
	}

	/// <summary>
	/// The steps run in this order: classify every enabled sub-area, cut the intersected ones,
	/// displace only the pieces this call appended, then disable the cut originals.
	/// </summary>
	public void Split( SplitData foldData, List<BaseArea> areaList ) {
		classifierOutput.Clear();

		// first things first create intermediary intersection objects.
		foreach( var area in areaList ) {
			foreach( var subArea in area.subAreas ) {
				if( subArea.enabled == false ) continue;
				MeshClassifier.ClassifyArea( subArea, foldData, classifierOutput );
			}
		}
		// The counts are taken before ApplyAreaCuts appends to the lists. The displacement loops
		// below therefore skip entries left over from earlier calls on the same SplitData.
		int leftStart = foldData.areaOutput.leftList.Count;
		int rightStart = foldData.areaOutput.rightList.Count;

		var cutterOutput = ApplyAreaCuts( foldData, foldData.areaOutput, classifierOutput );

		// displace new halves before anything else happens, or it could cause accidental collisions
		for( int i = leftStart; i < foldData.areaOutput.leftList.Count; i++ ) {
			DisplaceArea( foldData.areaOutput.leftList[ i ], foldData.leftOffset );
		}

		for( int i = rightStart; i < foldData.areaOutput.rightList.Count; i++ ) {
			DisplaceArea( foldData.areaOutput.rightList[ i ], foldData.rightOffset );
		}

		// Cut originals are only disabled, not removed, so Unsplit can re-enable them through
		// deactivatedAreas.
		foreach( var area in cutterOutput.split ) {
			area.enabled = false;
		}

		MeshClassifier.DebugDrawAreaOutput( classifierOutput, true, true, true, true );
	}

	/// <summary>
	/// The current offset is pushed before the delta is added, so a later UndisplaceArea restores
	/// it exactly.
	/// </summary>
	void DisplaceArea( BaseArea.SubArea area, Vector3 delta ) {
		area.offsetHistory.Add( area.offset );
		area.ApplyOffset( delta );
	}
	/// <summary>
	/// Pops one entry pushed by DisplaceArea. Calls must pair with DisplaceArea, because an empty
	/// history makes the index -1 and the List indexer throws.
	/// </summary>
	void UndisplaceArea( BaseArea.SubArea area ) {
		area.offset = area.offsetHistory[area.offsetHistory.Count - 1];
		area.offsetHistory.RemoveAt( area.offsetHistory.Count-1 );
	}

	/// <summary>
	/// Undoes a single split recorded in splitData.areaOutput. It removes the created pieces, pops
	/// one offset from every listed piece, and re-enables the pieces that were cut.
	/// </summary>
	public void Unsplit( SplitData splitData ) {
		foreach( var area in splitData.areaOutput.createdAreas ) {
			area.parent.subAreas.Remove( area );
			ReturnSubArea( area );
			// ApplyAreaCuts calls OnSplit once per created piece, so this call balances that count
			// piece by piece.
			area.parent.OnUnsplit( splitData );
		}

		// Both lists hold the cut halves and the untouched classified pieces. Split displaced all
		// of them, so each one pops exactly one offset.
		foreach( var area in splitData.areaOutput.leftList ) {
			UndisplaceArea( area );
		}
		foreach( var area in splitData.areaOutput.rightList ) {
			UndisplaceArea( area );
		}
		foreach( var area in splitData.areaOutput.deactivatedAreas ) {
			area.enabled = true;
		}
	}

	private static MeshClassifier.BaseOutput<BaseArea.SubArea> classifierOutput = new MeshClassifier.BaseOutput<BaseArea.SubArea>();

	/// <summary>
	/// Runs the cutter into the shared _cutterOutput and appends its results to output. The
	/// returned object is that shared buffer, so it is only valid until the next call.
	/// </summary>
	public AreaCutter.AreaOutput ApplyAreaCuts( SplitData foldData, SplitAreaOutput output, MeshClassifier.BaseOutput<BaseArea.SubArea> classifier ) {
		_cutterOutput.Clear();

		// apply cuts to intersected meshes
		AreaCutter.Cut( classifier.intersectionList, foldData, false, false, _cutterOutput );
		output.deactivatedAreas.AddRange( _cutterOutput.split ); // registers deactivated
		output.createdAreas.AddRange( _cutterOutput.created ); // registers created
		output.leftList.AddRange( _cutterOutput.left ); // registers created
		output.rightList.AddRange( _cutterOutput.right ); // registers created


		// Runs once per created piece. A parent cut into two halves therefore gets its split count
		// raised by two.
		foreach( var createdArea in _cutterOutput.created ) {
			createdArea.parent.OnSplit( foldData );
		}

		// register meshes not touched by an edge
		output.leftList.AddRange( classifier.leftList );
		output.rightList.AddRange( classifier.rightList );

		return _cutterOutput;
	}

	/// <summary>
	/// Copies the points, gives the piece its parent's transform, computes its bounding circle, and
	/// appends it to parent.subAreas.
	/// </summary>
	public static BaseArea.SubArea CreateSubArea( FastValueList<Vector2> points, BaseArea parent ) {
		var subArea = new BaseArea.SubArea();
		subArea.points.Clear();
		subArea.points.AddRange( points );
		subArea.xform = parent.xform;
		subArea.parent = parent;
		BaseArea.CalculateBounds( subArea );
		parent.subAreas.Add( subArea );
		return subArea;
	}

	public static void ReturnSubArea( BaseArea.SubArea subArea ) {
	}

	/* Dynamic Operations */

	static List<BaseArea> _dynamicAreaList = new List<BaseArea>() { null };

	/// <summary>
	/// Rebuilds one area as if every split on the stack had just been applied to it. If the stack
	/// is empty, the method returns at once and leaves the area untouched.
	/// </summary>
	public void DynamicSplitArea( BaseArea area ) {
		var splitter = GameController.instance.splitManager.splitter;
		if( splitter.splitStack.Count == 0 ) return;

		// Stale references must be cleared before the pieces are discarded. Otherwise a later
		// Unsplit would pop offsets or toggle pieces that no longer belong to the area.
		RemoveFromSplitHistory( area );
		ReturnAllSubareas( area );
		area.ResetSplitCount();

		// Index 0 is the piece ReturnAllSubareas keeps. It is reset to zero offset, empty history
		// and enabled before the replay.
		area.xform.position = area.unsplitPosition;
		area.subAreas[ 0 ].offset = Vector2.zero;
		area.subAreas[ 0 ].offsetHistory.Clear();
		area.subAreas[ 0 ].enabled = true;

		_dynamicAreaList[ 0 ] = area;

		// Splits are replayed from index 0 upward, in stack order.
		for( int i = 0; i < splitter.splitStack.Count; i++ ) {
			var splitData = splitter.splitStack[ i ];
			Split( splitData, _dynamicAreaList );
		}

		// ResetSplitCount does not change the enabled state. So an area that no replayed split
		// touched is re-enabled here.
		if( area.numSplits == 0 ) {
			area.SetEnabled( true );
		}
	}

	void RemoveFromSplitHistory( BaseArea area ) {
		// remove area's subareas from previously recorded splitoutputs.
		// this is essential to treat it as a new split
		foreach( var splitData in GameController.instance.splitManager.splitter.splitStack ) {
			var output = splitData.areaOutput;
			for( int j = 0; j < area.subAreas.Count; j++ ) {
				var subArea = area.subAreas[ j ];
				output.deactivatedAreas.Remove( subArea );
				output.leftList.Remove( subArea );
				output.rightList.Remove( subArea );
				output.createdAreas.Remove( subArea );
			}
		}
	}

	void ReturnAllSubareas( BaseArea area ) {
		// The loop walks down to index 1 so each RemoveAt keeps the lower indices valid and leaves
		// the first sub-area in place.
		for( int i = area.subAreas.Count-1; i >= 1; i-- ) {
			var subArea = area.subAreas[ i ];
			ReturnSubArea( subArea );
			area.subAreas.RemoveAt( i );
		}
	}

	/// <summary>
	/// Returns on the first water area containing the point. A green or red debug circle, lasting 2
	/// seconds, marks the result.
	/// </summary>
	public bool IsPointInsideWater( Vector3 pt ) {
		for( int i = 0; i < waterAreas.Count; i++ ) {
			var water = waterAreas[ i ];
			if( water.IsPointInside( pt ) ) {
				DebugUtil.DebugDrawCircle( pt, 0.1f, Color.green, 2.0f );
				return true;
			}
		}
		DebugUtil.DebugDrawCircle( pt, 0.1f, Color.red, 2.0f );

		return false;
	}
}
