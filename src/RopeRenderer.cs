/*
 * Base rope renderer holding the start and end widths; it finds the Rope on the same object when
 * none is assigned.
 */
using UnityEngine;

public class RopeRenderer : MonoBehaviour
{

	public Rope rope;
	public float startWidth = 1;
	public float endWidth = 1;

	protected virtual void Awake()
	{
		Init();
	}

	public virtual void Init()
	{
		if (rope == null)
			rope = GetComponent<Rope>();
	}

	/// <summary>
	/// Example: start 1, end 0.2 and cutRatio 0.5 give 0.6, which becomes both this piece's end
	/// width and the new piece's start width.
	/// </summary>
	public virtual void OnCut(RopeRenderer newRenderer, float cutRatio)
	{
		endWidth = Mathf.Lerp(startWidth, endWidth, cutRatio);
		newRenderer.startWidth = endWidth;
	}
}
