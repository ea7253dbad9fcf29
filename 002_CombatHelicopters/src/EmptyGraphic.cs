/*
 * A UI Graphic that draws nothing: it ignores dirty requests and builds an empty mesh, logging a
 * warning if asked.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyGraphic : Graphic
{
	public override void SetMaterialDirty()
	{
		return;
	}

	public override void SetVerticesDirty()
	{
		return;
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		Debug.LogWarning("OnPopulateMesh(VertexHelper vh)");
		vh.Clear();
	}
}
