using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Snaps player cuts onto target lines and tracks alignment step by step through snapOrder.
/// </summary>
public class AutoSnapLineManager : MonoBehaviour {

	[Serializable]
	struct SnapLineOrder {
		public List<AutoSnapLine> lines;
	}

	[SerializeField]
	List<SnapLineOrder> snapOrder;
	int currentSnapStep;

	[SerializeField]
	List<TatSound> alignSounds;
	[SerializeField]
	int alignSoundProgress = 0;

	public TatSound snapProgressSound;
	public TatSound snapLoseProgressSound;
	public TatSound snapCompleteSound;

	public bool debugLog;

	public Action<AutoSnapLineManager> OnFullyAligned;

	public Action<AutoSnapLineManager, int> OnProgress;
	public Action<AutoSnapLineManager, int> OnLoseProgress;

	public Action<AutoSnapLineManager, int> OnGainStepProgress;
	public Action<AutoSnapLineManager, int> OnLoseStepProgress;

	int numAlignedSplits = 0;
	bool isFullyAligned;

	AutoSnapLine goodSnapLine;

    public List<AutoSnapLine> snapLines = new List<AutoSnapLine>();

	Dictionary<SplitData, AutoSnapLine> snappedSplits = new Dictionary<SplitData, AutoSnapLine>();
	Dictionary<SplitData, AutoSnapLine> alignedSplits = new Dictionary<SplitData, AutoSnapLine>();

	[Tooltip( "How close do the snap points need to be to the line before it will snap?" )]
	public float distanceThreshold = 0.3f;

	[Tooltip( "How many degrees of difference are allowed between lines before it will snap?" )]
	public float angleTolerance = 4f;

	void Awake() {
		currentSnapStep = 0;
	}

	void OnEnable() {
		GameController.instance.inputSystem.SplitSnapFunc += OnSnap;
		GameController.instance.splitManager.OnPerformSplit += OnSplit;
		GameController.instance.splitManager.OnUnSplit += OnUnSplit;
	}

	void OnDisable() {

		GameController.instance.inputSystem.SplitSnapFunc -= OnSnap;
		GameController.instance.splitManager.OnPerformSplit -= OnSplit;
		GameController.instance.splitManager.OnUnSplit -= OnUnSplit;
	}


	void OnSplitAligned( SplitData split ) {
		if( debugLog ) {
			Debug.Log( "SPLIT ALIGNED! " + numAlignedSplits );
		}
		numAlignedSplits++;

		if( OnProgress != null ) {
			OnProgress( this, numAlignedSplits );
		}

		// check if all lines in this cut step have been completed
		int length = 0;
		// Counts this step's lines that already have an aligned split; the step advances once all
		// of them do.
		foreach( var line in snapOrder[currentSnapStep].lines ) {
			if( alignedSplits.ContainsValue( line ) ) {
				length++;
			}
		}
		// if all lines in this step have been completed, move to next step
		if( length >= snapOrder[currentSnapStep].lines.Count) {
			// currentSnapStep can reach snapOrder.Count, which means everything is aligned;
			// OnSplitUnaligned handles that case.
			currentSnapStep++;
			OnNextStep();
		}
	}

	void OnSplitUnaligned( SplitData split, AutoSnapLine snapLine ) {
		numAlignedSplits--;
		if( debugLog ) {
			Debug.Log( "SPLIT unaligned. " + numAlignedSplits );
		}

		if( OnLoseProgress != null ) {
			OnLoseProgress( this, numAlignedSplits );
		}

		// check if all lines in this cut step have been completed
		if( currentSnapStep < snapOrder.Count ) {
			bool wasStepComplete = false;
			if( currentSnapStep > 0 ) {
				wasStepComplete = snapOrder[currentSnapStep - 1].lines.Contains( snapLine );
			}

			// if the current step doesn't have this line, but the previous step does,
			// then we know that's the step we've unaligned
			if( !snapOrder[currentSnapStep].lines.Contains( snapLine ) && wasStepComplete ) {
				currentSnapStep--;
				OnLoseStep();
			}
		} else {
			currentSnapStep--;
			OnLoseStep();
		}
	}

	void OnNextStep() {
		if( debugLog ) {
			Debug.Log( "gained a step " + currentSnapStep );
		}

		if( OnGainStepProgress != null ) {
			OnGainStepProgress( this, currentSnapStep );
		}

		// alignSounds is indexed by the step just reached minus one, and it plays only for steps
		// above alignSoundProgress.
		if( alignSoundProgress < currentSnapStep  && alignSounds.Count > currentSnapStep-1) {
			this.SFXTrigger( alignSounds[currentSnapStep - 1] );
		}

		if( currentSnapStep >= snapOrder.Count && !isFullyAligned ) {
			isFullyAligned = true;
			if( debugLog ) {
				Debug.Log( "FULLY ALIGNED." );
			}
			this.SFXTrigger( snapCompleteSound );
			if( OnFullyAligned != null ) {
				OnFullyAligned( this );
			}
		} else {
			this.SFXTrigger( snapProgressSound );
		}
	}

	void OnLoseStep() {
		if( debugLog ) {
			Debug.Log( "lost a step " + currentSnapStep );
		}
		isFullyAligned = false;
		this.SFXTrigger( snapLoseProgressSound );
		if( OnLoseStepProgress != null ) {
			OnLoseStepProgress( this, currentSnapStep );
		}
	}

	void Update() {
		var splitManager = GameController.instance.splitManager;
		var currentSplit = splitManager.CurrentSplit;

		// if this is a locked done user created split
		if( currentSplit != null && snappedSplits.ContainsKey( currentSplit ) && !alignedSplits.ContainsKey( currentSplit ) ) {

			var snapLine = snappedSplits[currentSplit];

			// check if this split is the right distance
			// left or right shift values will be negative if they go the opposite way
			var currShift = snapLine.useRightShift ? currentSplit.RightShiftFloat : currentSplit.LeftShiftFloat;
			// shift that needs to be locked in to complete snap
			var lockValue = currShift - ( snapLine.idealShiftDist * 0.5f );

			// if so then save it as a snappedsplit, fire an event, and wait for the cut to process
			if( Mathf.Abs( lockValue ) < 0.05f && currentSplit.locked && !splitManager.animator.IsBusy ) {
				if( debugLog ) {
					Debug.Log( "close enough!" );
				}
				alignedSplits[currentSplit] = snappedSplits[currentSplit];
				OnSplitAligned( currentSplit );
			}
		}
	}

	void OnUnSplit( SplitData data ) {
		// if this was a snapped split then yank it from the data
		if( snappedSplits.ContainsKey( data ) ) {
			snappedSplits.Remove( data );
		}

		if( alignedSplits.ContainsKey( data ) ) {
			var lineUsed = alignedSplits[data];
			// if this was an aligned split, it got unaligned
			alignedSplits.Remove( data );
			OnSplitUnaligned( data, lineUsed );
		}
	}

	// if the angle of the cut being made is close to the angle of one of the destination split lines
	// then we snap to it
	LineSegment OnSnap( LineSegment splitLine ) {

		var lines = snapLines;

		foreach( var pair in lines ) {
			// A line already used by a snapped split is skipped, so each target is claimed by at
			// most one cut.
			if( snappedSplits.ContainsValue( pair ) ) {
				continue;
			}

			// Convert desired split line from world space into split space
			// this is what we're comparing it to
			Vector2 startPoint = GameController.instance.splitManager.GetSplitPosition( pair.line.start );
			Vector2 endPoint = GameController.instance.splitManager.GetSplitPosition( pair.line.end );

			// get the closest points along the split "lines"
			var closestStart = splitLine.GetClosestPointOnLine( startPoint );
			var closestEnd = splitLine.GetClosestPointOnLine( endPoint );
			var distStart = Vector2.Distance( closestStart, startPoint );
			var distTwo = Vector2.Distance( closestEnd, endPoint );

			// if the angle of the user made line and the desired split line are close enough, and both
			// closest points are close enough then we want to do a snap
			var deltaAngle = Mathf.DeltaAngle( splitLine.AngleDegrees, pair.line.AngleDegrees );
			deltaAngle = Mathf.Abs( deltaAngle );

			var inverted = false;
			// Angles above 90 are folded so opposite drawing directions still match; the endpoints
			// are then swapped to keep the cut's orientation.
			if( deltaAngle > 90 ) {
				deltaAngle = 180 - deltaAngle;
				inverted = true;
			}

			if( debugLog ) {
				Debug.Log( "deltaAngle " + deltaAngle + "    distStart " + distStart + "   distTwo " + distTwo );
			}

			// angle must be within the angle tolerance
			if( deltaAngle < angleTolerance && distStart<distanceThreshold && distTwo<distanceThreshold ) {
				if( !inverted ) {
					splitLine.start = startPoint;
					splitLine.end = endPoint;
				} else {
					splitLine.start = endPoint;
					splitLine.end = startPoint;
				}
				if( debugLog ) {
					Debug.Log( "DID A GOOD SNAP" );
				}

				// The match is held until OnSplit, which must come after this snap for the cut to
				// be tagged.
				goodSnapLine = pair;
				break;
			}
		}

		return splitLine;
	}

	void OnSplit( SplitData splitData ) {

		// mark this cut as a good snap!
		if( goodSnapLine != null ) {
			// for some reason we're totally off in position, so rather
			// than doing any math to calculate the shift,
			// the snap lines are just set up with a flag for L or R shift
			// and we just shift em in the direction they can be...
			Vector2 shiftAmount = goodSnapLine.idealShiftVec*0.5f;

			// shift split so critters will match up along line on fall
			splitData.cutOutput.snapPoints.Add( splitData.start + shiftAmount );
			DebugUtil.DebugDrawCircle( splitData.cutOutput.snapPoints[splitData.cutOutput.snapPoints.Count - 1], 1f, Color.magenta, 5f, false );
			splitData.cutOutput.snapPoints.Add( splitData.start - shiftAmount );
			DebugUtil.DebugDrawCircle( splitData.cutOutput.snapPoints[splitData.cutOutput.snapPoints.Count - 1], 1f, Color.magenta, 5f, false );

			// here it is a snap line split, so we save off the info and
			// check to see when the position is correct so we can complete the snap
			snappedSplits[splitData] = goodSnapLine;
			goodSnapLine = null;
		}
	}
}
