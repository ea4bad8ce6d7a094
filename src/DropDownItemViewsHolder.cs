using frame8.Logic.Misc.Other.Extensions;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ViewsHolder used by <see cref="DropDownListSRIA"/>
/// </summary>
public class DropDownItemViewsHolder : BaseItemViewsHolder
{
	public TMP_Text Title;
	public Button Button;

	/// <summary>
	/// Called after the constructor right after the item view is created; caches the title and button views.
	/// </summary>
	public override void CollectViews()
	{
		base.CollectViews();

		// Title and button both live on the child at path "Country".
		root.GetComponentAtPath("Country", out Title);
		root.GetComponentAtPath("Country", out Button);
	}
}
