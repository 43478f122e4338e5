/*
 * Holds static object pools shared across the program: one for split data and one for cutter
 * output polygons, rebuilt by ClearPools, plus ten MeshBuilder pools bucketed by triangle count
 * from 2 to 1024, built by InitMeshBuilders. GetMeshBuilder takes from the smallest bucket that
 * fits the requested triangle count, and ReturnMeshBuilder finds the bucket again from the
 * builder's own index capacity. InitMeshBuilders has to run before either call, since the bucket
 * fields start out null.
 */
using UnityEngine;

public class GlobalPools : MonoBehaviour
{
	// these things never die !
	public static ManagedObjectPool<SplitData> splitDataPool = null;
	
	// pooled to prevent GC when doing tons of Cuts.
	public static ManagedObjectPool<PhysicsCutter.OutputPoly> outputPolys;
	
	public static ManagedObjectPool<MeshBuilder> meshBuilder2;
	public static ManagedObjectPool<MeshBuilder> meshBuilder4;
	public static ManagedObjectPool<MeshBuilder> meshBuilder8;
	public static ManagedObjectPool<MeshBuilder> meshBuilder16;
	public static ManagedObjectPool<MeshBuilder> meshBuilder32;
	public static ManagedObjectPool<MeshBuilder> meshBuilder64;
	public static ManagedObjectPool<MeshBuilder> meshBuilder128;
	public static ManagedObjectPool<MeshBuilder> meshBuilder256;
	public static ManagedObjectPool<MeshBuilder> meshBuilder512;
	public static ManagedObjectPool<MeshBuilder> meshBuilder1024;
	
	public static void ClearPools()
	{
		// Each call creates new pool objects, so anything held by the previous pools is no longer
		// reachable through these fields.
		splitDataPool = new ManagedObjectPool<SplitData>(3, null, true);
		outputPolys = new ManagedObjectPool<PhysicsCutter.OutputPoly>(32, null, true);
	}

	private static bool initialized = false;

	public static void InitMeshBuilders()
	{
		meshBuilder2 = CreatePool(2, 20);
		meshBuilder4 = CreatePool(4, 20);
		meshBuilder8 = CreatePool(8, 100);
		meshBuilder16 = CreatePool(16, 100);
		meshBuilder32 = CreatePool(32, 25);
		meshBuilder64 = CreatePool(64, 10);
		meshBuilder128 = CreatePool(128, 10);
		meshBuilder256 = CreatePool(256, 5);
		meshBuilder512 = CreatePool(512, 2);
		meshBuilder1024 = CreatePool(1024, 1);

		initialized = true;
	}

	/// <summary>
	/// The lambda captures numTriangles, so each builder the pool creates is constructed with three
	/// times the bucket size and the bucket size itself.
	/// </summary>
	static ManagedObjectPool<MeshBuilder> CreatePool(int numTriangles, int capacity)
	{
		return new ManagedObjectPool<MeshBuilder>(capacity, () => {
			MeshBuilder mesh = new MeshBuilder(numTriangles * 3, numTriangles);
			return mesh;
		}, false);
	}

	static ManagedObjectPool<MeshBuilder> InitMeshBuilder(int numTriangles, int capacity)
	{
		// Fills the pool up front by putting capacity new builders into an empty pool.
		ManagedObjectPool<MeshBuilder> pool = new ManagedObjectPool<MeshBuilder>(0, null, false);
		for(int i = 0; i < capacity; i++)
			pool.PutObject(new MeshBuilder(numTriangles * 3, numTriangles));
		return pool;
	}

	public static MeshBuilder GetMeshBuilder(int numTriangles)
	{
		return GetPoolBySize(numTriangles).GetObject();
	}

	public static void ReturnMeshBuilder(MeshBuilder meshBuilder)
	{
		// The bucket comes from indices.Capacity / 3, not from the size first requested: a
		// capacity of 48 gives 16 and goes to meshBuilder16, but if the list has grown to 60 it
		// gives 20 and goes to meshBuilder32.
		GetPoolBySize(meshBuilder.indices.Capacity / 3).PutObject(meshBuilder);
	}

	static ManagedObjectPool<MeshBuilder> GetPoolBySize(int numTriangles)
	{
		ManagedObjectPool<MeshBuilder> pool;

		// Smallest bucket at least as large wins: 5 triangles gives meshBuilder8, zero or negative
		// gives meshBuilder2, and anything over 512, even past 1024, gives meshBuilder1024.
		if(numTriangles <= 2)
			pool = meshBuilder2;
		else if(numTriangles <= 4)
			pool = meshBuilder4;
		else if(numTriangles <= 8)
			pool = meshBuilder8;
		else if(numTriangles <= 16)
			pool = meshBuilder16;
		else if(numTriangles <= 32)
			pool = meshBuilder32;
		else if(numTriangles <= 64)
			pool = meshBuilder64;
		else if(numTriangles <= 128)
			pool = meshBuilder128;
		else if(numTriangles <= 256)
			pool = meshBuilder256;
		else if(numTriangles <= 512)
			pool = meshBuilder512;
		else
			pool = meshBuilder1024;
		
		return pool;
	}



	public static void PrintDebugInfo()
	{
		// Logs numCreated, then Capacity, for each bucket in size order.
		Debug.Log(
			"GlobalPools NumCreated:" +
			"\n2:  " + meshBuilder2.numCreated +
			"\n4:  " + meshBuilder4.numCreated +
			"\n8:  " + meshBuilder8.numCreated +
			"\n16:  " + meshBuilder16.numCreated +
			"\n32:  " + meshBuilder32.numCreated +
			"\n64:  " + meshBuilder64.numCreated +
			"\n128:  " + meshBuilder128.numCreated +
			"\n256:  " + meshBuilder256.numCreated +
			"\n512:  " + meshBuilder512.numCreated +
			"\n1024:  " + meshBuilder1024.numCreated +
			"\nGlobalPools Usage:" +
			"\n2:  " + meshBuilder2.Capacity +
			"\n4:  " + meshBuilder4.Capacity +
			"\n8:  " + meshBuilder8.Capacity +
			"\n16:  " + meshBuilder16.Capacity +
			"\n32:  " + meshBuilder32.Capacity +
			"\n64:  " + meshBuilder64.Capacity +
			"\n128:  " + meshBuilder128.Capacity +
			"\n256:  " + meshBuilder256.Capacity +
			"\n512:  " + meshBuilder512.Capacity +
			"\n1024:  " + meshBuilder1024.Capacity +
			"\n"
		);
	}
}
