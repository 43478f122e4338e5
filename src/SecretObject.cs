/*
 * Assembles a hidden object from separated pieces. Each WorldObject under a piece is an anchor,
 * and Awake records every pair of anchors on different pieces with their starting distance and
 * angle. Each frame, Update scores how closely every pair matches again and gives each piece the
 * worst score among its links as its HintValue. Once every link scores well, the component
 * disables itself and runs a one-time reveal that hides the pieces, shows originalObject, attaches
 * it to the game camera, flies it away and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class SecretObject : MonoBehaviour
{

	/// <summary>
	/// A pair of anchors on two different pieces; distance, angle and origOffset come from the
	/// anchors' local positions at the time the link is made.
	/// </summary>
	[System.Serializable]
	public class AnchorLink
	{
		public SecretObjectPiece pieceOne;
		public SecretObjectPiece pieceTwo;

		public Transform anchorOne;
		public Transform anchorTwo;

		public float distance;
		public float angle;
		public Vector2 origOffset;
	}

	public GameObject originalObject;
	bool connecting = false;

	List<AnchorLink> links = new List<AnchorLink>();
	List<SecretObjectPiece> pieces = new List<SecretObjectPiece>();

	public bool debugLog;
	public float distanceThreshold = 3;
	public float angleThreshold = 45f;
	public float minLinkValue = .8f;

	Dictionary<SecretObjectPiece, float> pieceHintValues = new Dictionary<SecretObjectPiece, float>();

	public void AddLink(Transform anchorOne, Transform anchorTwo, SecretObjectPiece pieceOne, SecretObjectPiece pieceTwo)
	{
		AnchorLink link = new AnchorLink();

		link.anchorOne = anchorOne;
		link.anchorTwo = anchorTwo;
		link.pieceOne = pieceOne;
		link.pieceTwo = pieceTwo;
		// Uses localPosition, so when called from Awake it is measured before the anchors are
		// re-parented.
		link.distance = Vector2.Distance(anchorOne.localPosition, anchorTwo.localPosition);
		link.angle = ((Vector2)(anchorOne.localPosition - anchorTwo.localPosition)).VectorToDeg();
		link.origOffset = anchorOne.localPosition;

		links.Add(link);
	}

	void Awake()
	{
		if (originalObject != null)
		{
			originalObject.gameObject.SetActive(false);
		}
		else
		{
			Debug.LogWarning("No 'originalObject' assigned for SecretObject", this);
			return;
		}

		pieces.AddRange(GetComponentsInChildren<SecretObjectPiece>());
		Transform thisXform = transform;

		List<Transform> anchors = new List<Transform>();
		List<SecretObjectPiece> anchoredPieces = new List<SecretObjectPiece>();
		foreach (SecretObjectPiece piece in pieces)
		{
			foreach (WorldObject wobj in piece.GetComponentsInChildren<WorldObject>())
			{
				anchors.Add(wobj.transform);
				anchoredPieces.Add(piece);
			}
		}

		// Links each pair of anchors once (j starts after i) and skips pairs on the same piece;
		// for example, anchors on pieces A, A and B give two links, A1-B and A2-B.
		for (int i = 0; i < anchors.Count; i++)
		{
			for (int j = i + 1; j < anchors.Count; j++)
			{
				if (anchoredPieces[i] != anchoredPieces[j])
				{
					AddLink(anchors[i], anchors[j], anchoredPieces[i], anchoredPieces[j]);
				}
			}
		}

		foreach (Transform anchor in anchors)
		{
			//re-parent
			anchor.parent = thisXform;
		}


	}

	void Update()
	{
		for (int i = 0; i < pieces.Count; i++)
		{
			// 2 marks a piece with no links: any real link value is at most 1, so a piece still at
			// 2 after the loop gets a hint of 0.
			pieceHintValues[pieces[i]] = 2;
		}

		int goodLinks = 0;

		for (int i = 0; i < links.Count; i++)
		{
			AnchorLink link = links[i];

			Vector2 posOne = link.anchorOne.position;
			Vector2 posTwo = link.anchorTwo.position;

			float curDist = Vector2.Distance(posOne, posTwo);
			float curAngle = (posOne - posTwo).VectorToDeg();

			//calculate angle and distance error.
			float distDelta = Mathf.Abs(curDist - link.distance);
			float angleDelta = Mathf.Abs(Mathf.DeltaAngle(curAngle, link.angle));
			// Each error is scaled against its threshold, and the worse one decides. With the
			// defaults, a distance off by 0.6 gives 1 - 0.6/3 = 0.8 and an angle off by 9 degrees
			// gives 1 - 9/45 = 0.8, so the link counts as good at minLinkValue 0.8.
			float linkValue = Mathf.Min(1 - Mathf.Clamp01(distDelta / distanceThreshold), 1 - Mathf.Clamp01(angleDelta / angleThreshold));
			if (linkValue >= minLinkValue)
			{
				goodLinks++;
			}

			// Rescales so that reaching minLinkValue already shows the full hint: 0.8 becomes 1,
			// while 0.4 becomes 0.5.
			linkValue = Mathf.Clamp01(linkValue / minLinkValue);
			pieceHintValues[link.pieceOne] = Mathf.Min(pieceHintValues[link.pieceOne], linkValue);
			pieceHintValues[link.pieceTwo] = Mathf.Min(pieceHintValues[link.pieceTwo], linkValue);

			if (debugLog)
				Debug.DrawLine(posOne, posTwo, Color.yellow);

			if (debugLog) Debug.Log("linkValue " + linkValue + "     deltaDist: " + distDelta + "  deltaAngle: " + angleDelta, link.anchorOne);
		}

		for (int i = 0; i < pieces.Count; i++)
		{
			float hintVal = pieceHintValues[pieces[i]];
			if (hintVal > 1)
			{
				hintVal = 0;
			}
			pieces[i].HintValue = hintVal;
		}

		// With no links there is nothing to connect.
		if (links.Count > 0 && goodLinks >= links.Count)
		{
			ConnectLinks();
		}
	}

	
	/// <summary>
	/// Disabling the component stops Update from scoring again, while the coroutine keeps running;
	/// together with the flag, this lets the reveal start only once.
	/// </summary>
	void ConnectLinks()
	{
		if (connecting)
			return;

		connecting = true;
		enabled = false;

		StartCoroutine(ConnectSequence());
	}

	IEnumerator ConnectSequence()
	{
		if (debugLog) Debug.Log("GOOD LINK");

		foreach (var piece in pieces)
		{
			piece.smesh.IsVisible = false;
		}

		AnchorLink mainLink = links[0];
		// Subtracting the first link's stored origOffset from its first anchor's current position
		// gives the spot where originalObject appears.
		Vector3 centerPt = mainLink.anchorOne.position - (Vector3)mainLink.origOffset;

		originalObject.gameObject.SetActive(true);
		originalObject.transform.position = centerPt;
		MeshRenderer mr = originalObject.GetComponent<MeshRenderer>();
		mr.sharedMaterial.color = SecretObjectPiece.HIGHLIGHT_COLOR;
		mr.sortingOrder = 200;

		originalObject.transform.TweenLocalScale(2f, 1f, GoEaseType.BounceOut);
		yield return new WaitForSeconds(1f);

		Transform mainCam = GameController.instance.gameCamera.transform;
		originalObject.transform.parent = mainCam;
		// Set as a child of the camera at a local z equal to minus the camera's z; with the camera
		// at z -10, the object sits 10 units along the camera's forward axis.
		originalObject.transform.TweenLocalPosition(new Vector3(0, 0, -mainCam.position.z), 1f, GoEaseType.CircInOut);

		Go.to(mr.sharedMaterial, 1f, Go.GetConfig.colorProp("color", SecretObjectPiece.BASE_COLOR).setEaseType(GoEaseType.CubicIn));
		yield return new WaitForSeconds(1f);

		yield return new WaitForSeconds(.5f);

		// Rises 50 units in camera space over 2 seconds, matched by the wait that follows, before
		// it is destroyed.
		originalObject.transform.TweenLocalPosition(new Vector3(0, 50, -mainCam.position.z), 2f, GoEaseType.Linear);

		yield return new WaitForSeconds(2f);

		Destroy(originalObject);
	}
}
