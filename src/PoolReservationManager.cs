using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps spare split meshes set aside for each root mesh, with separate pools for physics and
/// non-physics pieces, so a split can take a ready object before it needs it.
/// </summary>
public class PoolReservationManager
{
	private ReservationPool physicsReservations;
	private ReservationPool normalReservations;

	public static int reservationsMade;
	public static int reservationsReturned;
	public static int reservationsClaimed;
	public static int bucketsCreated;
	public static int activeReservationKeys;

	public PoolReservationManager()
	{

	}

	public void Init(Cutter cutter)
	{
		physicsReservations = new ReservationPool(cutter, "physics");
		normalReservations = new ReservationPool(cutter, "normal");
	}

	//This will remove and return a reserved pool object if there is one
	public SplitMesh GetReservedPoolObject(SplittableMesh mesh, bool needsPhysics)
	{
		SplitMesh splitMesh = null;
		if (needsPhysics)
		{
			// Reservations are keyed by the root mesh, so every piece of one object shares a
			// single bucket.
			splitMesh = physicsReservations.GetReservedPoolObject(mesh.rootSplittableMesh);
		}
		else
		{
			splitMesh = normalReservations.GetReservedPoolObject(mesh.rootSplittableMesh);
		}
		return splitMesh;
	}
	
	public void SetPoolObjectReserved(SplitMesh mesh)
	{
		if (mesh.splittableMesh.hasPhysics)
		{
			physicsReservations.SetPoolObjectReserved(mesh);
		}
		else 
		{
			normalReservations.SetPoolObjectReserved(mesh);
		}
	}

	//This should be l called after the rocks are split.
	//Returns all remaining reserved pool objects to their pool
	public void ClearReservedPoolObjects(bool physicsOnly=false)
	{
		// The physics pool is always returned. The normal pool stays reserved when physicsOnly is
		// true.
		physicsReservations.ClearReservedPoolObjects();
		if (!physicsOnly)
		{
			normalReservations.ClearReservedPoolObjects();
		}
	}

	/// <summary>
	/// Drops this mesh's bucket without returning its objects to the cutter.
	/// </summary>
	public void ClearReservedPoolObjects(SplittableMesh mesh)
	{
		physicsReservations.ClearReservedPoolObjects(mesh);
		normalReservations.ClearReservedPoolObjects(mesh);
	}

	public class ReservationPool
	{
		private Dictionary<SplittableMesh, FastList<SplitMesh>> _reservedPoolObjects = new Dictionary<SplittableMesh, FastList<SplitMesh>>();
		private FastList<SplittableMesh> _reservedPoolKeys = new FastList<SplittableMesh>(8);
		private FastList<FastList<SplitMesh>> _reservationListPool = new FastList<FastList<SplitMesh>>(10);
		private Cutter cutter;
		private string poolName;

		public ReservationPool(Cutter cutter, string poolName)
		{
			this.cutter = cutter;
			this.poolName = poolName;

			// Fills the pool up front with Capacity buckets. After those are used, more are
			// created as needed and a warning is logged.
			for (int i=0; i<_reservationListPool.Capacity; i++)
			{
				_reservationListPool.Add(new FastList<SplitMesh>(8));
			}
		}

		//This will remove and return a reserved pool object if there is one
		public SplitMesh GetReservedPoolObject(SplittableMesh mesh)
		{
			if (_reservedPoolObjects.ContainsKey(mesh))
			{
				var meshes = _reservedPoolObjects[mesh];
				if (meshes.Count > 0)
				{
					int idx = 0;
					SplitMesh splitMesh = meshes[idx];
					// Takes items from the front, so reserved objects are handed out in the order
					// they were added.
					meshes.RemoveAt(idx);
										
					//We enable the mesh here because we may unpool it several frames before it is needed
					//We do not want it to update
					if (!splitMesh.splittableMesh.enabled)
					{
						splitMesh.splittableMesh.enabled = true;
					}
					
					return splitMesh;
				}
			}
			return null;
		}

		public void SetPoolObjectReserved(SplitMesh mesh)
		{
			var reservationBucket = GetReservationBucket(mesh.splittableMesh.rootSplittableMesh);
			reservationBucket.Add(mesh);
		}

		private FastList<SplitMesh> GetReservationBucket(SplittableMesh mesh)
		{
			if (_reservedPoolObjects.ContainsKey(mesh))
				return _reservedPoolObjects[mesh];

			if (_reservationListPool.Count > 0)
			{
				int idx = _reservationListPool.Count - 1;
				FastList<SplitMesh> bucket = _reservationListPool[idx];
				_reservationListPool.RemoveAt(idx);

				_reservedPoolKeys.Add(mesh);
				_reservedPoolObjects[mesh] = bucket;

				return bucket;
			}

			Debug.LogWarning("Created new reservation bucket for " + mesh.name, mesh);

			FastList<SplitMesh> newBucket = new FastList<SplitMesh>(8);
			_reservedPoolKeys.Add(mesh);
			_reservedPoolObjects[mesh] = newBucket;

			return newBucket;
		}

		public void ClearReservedPoolObjects(SplittableMesh mesh)
		{
			if (_reservedPoolObjects.ContainsKey(mesh))
			{
				_reservedPoolObjects.Remove(mesh);
				// The bucket list does not go back to _reservationListPool here, so it is not
				// reused.
				_reservedPoolKeys.Remove(mesh);
			}
		}

		//This should be l called after the rocks are split.
		//Returns all remaining reserved pool objects to their pool
		public void ClearReservedPoolObjects()
		{
			// Objects go back to the cutter and the buckets are emptied, but keys and buckets stay
			// mapped so they can be refilled next time.
			if (_reservedPoolKeys.Count > 0)
			{
				for (int i=0; i<_reservedPoolKeys.Count; i++)
				{
					var key = _reservedPoolKeys[i];
					var bucket = _reservedPoolObjects[key];

					for (int j=0; j<bucket.Count; j++)
					{
						cutter.ReturnSplitMesh(bucket[j]);
					}
					bucket.Clear();
				}
			}
		}
	}

}
