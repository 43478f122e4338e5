using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one arc per source-target pair, made when a source can reach a target and destroyed when
/// it can't.
/// </summary>
public class ElectricityManager : MonoBehaviour
{
	Dictionary<IArcSource, Dictionary<IArcTarget, ElectricityArcVisuals>> arcTable = new Dictionary<IArcSource, Dictionary<IArcTarget, ElectricityArcVisuals>>();
	HashSet<IArcTarget> trackedTargets = new HashSet<IArcTarget>();
	
	void Start ()
	{
		
	}
	
	void Update ()
	{
		UpdateElectricityArcs();
	}
	
	void CreateOrUpdateArc(IArcSource src, IArcTarget dst, Vector3 srcPos, Vector3 dstPos)
	{
		// header
		Dictionary<IArcTarget, ElectricityArcVisuals> dict = null;
		// Each source gets its own inner table of target to arc, made the first time that source
		// arcs.
		if(arcTable.ContainsKey(src))
		{
			dict = arcTable[src];
		}
		else
		{
			Dictionary<IArcTarget, ElectricityArcVisuals> newDict = new Dictionary<IArcTarget, ElectricityArcVisuals>();
			arcTable[src] = newDict;
			dict = newDict;
		}
		
		// subheader
		ElectricityArcVisuals arc = null;
		if(dict.ContainsKey(dst))
		{
			arc = dict[dst];
		}
		else
		{
			arc = ElectricityArcVisuals.CreateArc(null, true);
			dict[dst] = arc;
			trackedTargets.Add(dst);
		}
		
		// set parameters
		arc.SetAnchorMode(srcPos, dstPos);
	}
	
	void DestroyArc(IArcSource src, IArcTarget dst)
	{
		if(!arcTable.ContainsKey(src))
			return;
		if(!arcTable[src].ContainsKey(dst))
			return;

		arcTable[src][dst].DestroyArc();
		// The outer entry for the source stays, even when it ends up empty.
		arcTable[src].Remove(dst);
	}
	
	void UpdateElectricityArcs()
	{
		// loop over our generators
		foreach(PowerArcSource source in ObjectRegistry.arcSources)
		{
			Vector3 closestDstPos;
			
			// then, loop over all of the targets
			for(int i = 0; i < ObjectRegistry.arcTargets.Count; i++)
			{
				IArcTarget dst = ObjectRegistry.arcTargets[i];
				
				// don't connect the generator to itself.
				if(source == dst)
					continue;
				
				Vector3 dstPos = dst.ArcPosition;
				
				// The arc runs from the closest point CanArcTo reports, not from the source's own
				// position.
				if(source.CanArcTo(dst, dstPos, out closestDstPos))
				{
					// create a new arc for this combo of generator and receiver, or update the one we already have.
					CreateOrUpdateArc(source, dst, closestDstPos, dstPos);
				}
				else
				{
					// if it can't arc, then wipe out the reference.
					DestroyArc(source, dst);
				}
			}
		}

		// Arcs of sources and targets that left the registry go with their table entries.
		foreach(IArcSource src in new List<IArcSource>(arcTable.Keys))
		{
			bool sourceGone = !ObjectRegistry.arcSources.Contains(src as PowerArcSource);
			foreach(IArcTarget dst in new List<IArcTarget>(arcTable[src].Keys))
			{
				if(sourceGone || !ObjectRegistry.arcTargets.Contains(dst))
					DestroyArc(src, dst);
			}
			if(sourceGone)
				arcTable.Remove(src);
		}
	}
}
