using System;
using System.Linq;
using ServiceMessages;
using Lanes;
using Model;
using UnityEngine;

public class QuestStageController : MonoBehaviour
{
	public Lanes.Avatar avatarFormat = Lanes.Avatar.Hud;
	public GameObject check;
	public UILabel text;
	[Tooltip("Shows the first unit found on the 'with' column filter of any condition")]
	public UI2DSprite avatarWith;
	public UILabel progressText;
	[Tooltip("{0}=current\n{1}=total\n{2}=percentage\n{3}=decimal")]
	public string progressTextFormat = "{0}/{1}";
	public QuestRewardController reward;
	
	internal void Setup(ServiceMessages.QuestProgress progress, int stageIndex)
	{
		var quest = Content.Quests[progress.id];
		// Stages past the quest's count return early and keep their current active state.
		var active = quest.stages.Count > stageIndex;

		if (!active)
			return;
		gameObject.SetActive(true);

		var stage = quest.stages[stageIndex];
		var stageProgress = progress.stages[stageIndex];

		if (check)
			check.SetActive(stageProgress != null && stageProgress.completed);
		
		if (text)
			text.text = QuestUtils.BakeConditionText(stage.text, stage.textArgs);
		
		if (reward)
			reward.Setup(stage.reward, stageProgress != null && stageProgress.completed && progress.locked);

		avatarWith.sprite2D = GetMissionsHeader(quest.icon);

		DisplayProgress(stageProgress, stage);
	}

	UnityEngine.Sprite GetMissionsHeader(string image){
		// Looks for a mission header image first, then falls back to the avatar sheet's hud slice;
		// null if neither exists.
		var iconNGUI = Resources.LoadAll<Sprite>("Missions/"+image);
		if (iconNGUI.Count () != 0) {
			return iconNGUI.First();
		}

		// Hardcoded because in assets/resources/Avatars/avatar there are only rows and not cols and rows
		var iconAvatar = Resources.LoadAll<UnityEngine.Sprite>("Avatars/avatar/"+image+"_avatar");
		if (iconAvatar.Count () != 0) {
				return iconAvatar.FirstOrDefault(o => o.name == image + "_avatar_hud");
		}
		return null;
	}
	
	UnityEngine.Sprite GetWithSprite(Lanes.Quest.Stage stage)
	{
		var unit = stage.conditions.SelectMany(c => Model.TriggerContext.FindUnits(c.with, Content.Parser)).FirstOrDefault();
		return unit == null ? null : unit.GetAvatarS(avatarFormat);
	}
	
	UnityEngine.Sprite GetWithoutSprite(Lanes.Quest.Stage stage)
	{
		var unit = stage.conditions.SelectMany(c => Model.TriggerContext.FindUnits(c.without, Content.Parser)).FirstOrDefault();
		return unit == null ? null : unit.GetAvatarS(avatarFormat);
	}

	UnityEngine.Sprite GetTargetSprite(Lanes.Quest.Stage stage)
	{
		var unit = stage.conditions.SelectMany(c => Model.TriggerContext.FindUnits(c.target, Content.Parser)).FirstOrDefault();
		return unit == null ? null : unit.GetAvatarS(avatarFormat);
	}
	
	void DisplayProgress(ServiceMessages.QuestStage progress, Lanes.Quest.Stage stage)
	{
		if (progress != null && !progress.completed)
		{
			var total = 0;
			var accum = 0;
			for(int i = 0; i < stage.conditions.Count; i++)
			{				
				// i is always below the count here, so condition is never null.
				var condition = (i < stage.conditions.Count) ? stage.conditions[i] : null;				
				var conditionProgress = i < progress.conditions.Count ? progress.conditions[i] : null;				
				total += condition.repeat;
				accum += Model.Quests.GetQuestScore(condition.eval_last, conditionProgress);
			}
			
			// Clamped so overshooting progress shows 100%; a zero total makes the division NaN.
			float perc = Mathf.Clamp01((float)accum /(float) total);
			if (progressText)
			{
				progressText.gameObject.SetActive(true);
				progressText.text = string.Format(progressTextFormat, accum, total, perc * 100, perc);
			}
		}
		else if (progressText)
		{
			progressText.gameObject.SetActive(false);
		}
	}
}
