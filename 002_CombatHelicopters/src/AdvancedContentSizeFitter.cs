/*
 * Exposes ContentSizeFitter's protected SetDirty, so other code can request a fresh size pass.
 */
using UnityEngine.UI;

public class AdvancedContentSizeFitter : ContentSizeFitter
{
	public void MarkForRefresh()
	{
		SetDirty();
	}
}
