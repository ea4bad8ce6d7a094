using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One task row of the quest tasks dialog; QuestTasksDialog fills it from a QuestTask.
/// </summary>
public class QuestItemView : MonoBehaviour
{
	public Button PlayButton;
	public TMP_Text Description;
	/// <summary>
	/// Used instead of Description when the task has a minimum bet.
	/// </summary>
	public TMP_Text DescriptionForMinWager;
	public TMP_Text AmountForMinWager;
	public TMP_Text Progress;
	public Image ProgressRadial;
	public Image Icon;
	/// <summary>
	/// The machine's lobby art, shown in place of Icon once downloaded.
	/// </summary>
	public RawImage IconPoster;
	public Image Loader;
	public Image TaskComplete;
	public Image Divider;
}
