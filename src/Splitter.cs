using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Performs and undoes splits: classifies the static meshes against the line, has the Cutter cut
/// the crossing ones, hides those, and splits the areas and ropes. splitStack holds the active
/// splits, oldest first.
/// </summary>
public class Splitter : MonoBehaviour {
	public Cutter cutter;
	public ObjectPool splitLineObjectPool;

	[System.NonSerialized] public List<SplitData> splitStack = new List<SplitData>();

	private MeshClassifier.Output classifierOutput = new MeshClassifier.Output();

	public SplitData PreviousSplit {
		get { return splitStack.Count > 0 ? splitStack[splitStack.Count - 1] : null; }
	}

	public SplitData Split (Vector2 v0, Vector2 v1, bool stayInBottom) {
		SplitManager splitManager = GameController.instance.splitManager;
		// At the limit the newest split is replaced, which SplitManager.CanSplit allows only
		// while it is unused.
		if(splitStack.Count >= splitManager.maxSplits && !PreviousSplit.IsUsed) {
			ReplaceUnusedSplit(splitManager);
		}

		SplitData split = GlobalPools.splitDataPool.GetObject();
		split.Init(v0, v1, GameController.instance.GameCamera.transform.position);
		split.wasFlipped = stayInBottom;
		splitStack.Add(split);

		classifierOutput.Clear();
		GetMeshList(SplittableMesh.meshList, split, classifierOutput);
		ApplyCuts(split, split.cutOutput, classifierOutput, false);
		MeshDeactivationManager.DeactivateList(split.deactivatedMeshes);

		AreaManager.Instance.Split(split, AreaManager.Instance.areas);
		RopeCutter.CutRopes(split, ObjectRegistry.ropes);
		return split;
	}

	// Shifts the unused split back to zero and undoes it at once, without an animation.
	void ReplaceUnusedSplit (SplitManager splitManager) {
		SplitData old = PreviousSplit;
		splitManager.input.PerformShift(old, true, -old.rightShift, -old.rightTangentShift);
		splitManager.input.PerformShift(old, false, -old.leftShift, -old.leftTangentShift);
		Unsplit();
		if(splitManager.OnUnSplit != null) splitManager.OnUnSplit(old);
		old.lineVisuals.PoolReset();
		splitLineObjectPool.PutObject(old.lineVisuals.gameObject);
		old.PoolReset();
		GlobalPools.splitDataPool.PutObject(old);
	}

	public void PlaceFoldLine (SplitData split, bool stayInBottom) {
		split.lineVisualsCenter = split.center;
		split.lineVisuals = splitLineObjectPool.GetObject<SplitLineVisuals>();
		split.lineVisuals.Place(split);
	}

	// Pops the newest split; its offsets must already be back at zero.
	public void Unsplit () {
		SplitData split = PreviousSplit;
		if(split == null) return;
		splitStack.RemoveAt(splitStack.Count - 1);

		FastList<SplitMesh> created = split.createdMeshes;
		for(int i = 0; i < created.Count; i++) {
			created[i].parentObject.children.Remove(created[i]);
			cutter.ReturnSplitMesh(created[i]);
		}
		MeshDeactivationManager.ReactivateList(split.deactivatedMeshes);
		AreaManager.Instance.Unsplit(split);
	}

	// Forgets every split without undoing it; only their lines go back to the pool.
	public void ResetSplitStack () {
		foreach(SplitData split in splitStack) {
			if(split.lineVisuals == null) continue;
			split.lineVisuals.PoolReset();
			splitLineObjectPool.PutObject(split.lineVisuals.gameObject);
		}
		splitStack.Clear();
	}

	public static void GetMeshList (IEnumerable<SplittableMesh> meshes, SplitData split, MeshClassifier.Output output) {
		foreach(SplittableMesh mesh in meshes) {
			if(!mesh.isActiveAndEnabled) continue;
			MeshClassifier.ClassifyMesh(mesh, split.GetLineAtZ(mesh.xform.position.z), output);
		}
	}

	// Cuts and hides every intersected mesh; the untouched ones join the output's side lists.
	public void ApplyCuts (SplitData split, SplitCutOutput output, MeshClassifier.Output classified, bool physicsOnly) {
		List<SplittableMesh> crossing = classified.intersectionList;
		for(int i = 0; i < crossing.Count; i++) {
			SplittableMesh mesh = crossing[i];
			cutter.Cut(mesh, split.GetLineAtZ(mesh.xform.position.z), output, physicsOnly);
			mesh.enabled = false;
		}
		output.leftList.AddRange(classified.leftList);
		output.rightList.AddRange(classified.rightList);
	}
}
