/*
 * Views holder for a scroll-list row that shows three profile names, found under Profile_1/Name
 * through Profile_3/Name of the row root.
 */
using frame8.ScrollRectItemsAdapter.Util;
using frame8.Logic.Misc.Visual.UI;
using TMPro;
using UnityEngine.UI;

public class MyItemViewsHolder : frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter.BaseItemViewsHolder {
	public TMP_Text Profile_1_Text;
	public TMP_Text Profile_2_Text;
	public TMP_Text Profile_3_Text;

	public override void CollectViews () {
		base.CollectViews ();
		// Each lookup needs a Profile_n child with a Name child holding a TMP_Text.
		Profile_1_Text = root.Find ("Profile_1").Find ("Name").GetComponent<TMP_Text> ();
		Profile_2_Text = root.Find ("Profile_2").Find ("Name").GetComponent<TMP_Text> ();
		Profile_3_Text = root.Find ("Profile_3").Find ("Name").GetComponent<TMP_Text> ();
	}
}
