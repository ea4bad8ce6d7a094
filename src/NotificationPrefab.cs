/*
 * Inspector references for the notification bar widgets that NotificationBar fills in: the quest
 * button, overall bar, task rows, icons per task type, bubble prefab and positions.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class NotificationPrefab : MonoBehaviour 
{
	public Button ShowQuestButton;
	public int OverallProgressStart = 80;
	public int OverallProgressEnd = 530;
	public Image OverallProgressBar;
	public TaskNotification[] Tasks;
	public TaskIcons[] Icons;
	public GameObject TaskCompleteBubble;
	/// <summary>
	/// Per-slot Y positions, indexed by task position.
	/// </summary>
	public float[] NotifTaskY;
	public float TaskCompleteShowX;
	public float TaskCompleteHideX;

	public ParticleSystem OverallProgressParticleEffect;
	public ParticleSystem[] NotifTaskParticleEffect;
}

[Serializable]
public class TaskNotification
{
	public Image TaskIcon;
	public Image TaskProgressBar;
}

[Serializable]
public class TaskIcons
{
	public Sprite TaskSprite;
	public QuestTask.TASK_TYPE Type;
}
