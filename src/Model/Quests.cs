/*
 * Runs a player's quest board, held in profile.quests as two rows of NUM_QUESTS slots: the first
 * row is active and the second is a locked queue behind it. Fill and ValidateProfileQuests match
 * saved progress to the current content and draw random quests for empty or invalid slots.
 * OnTrigger and UpdateCondition turn game events into condition progress, and Claim pays out
 * completed stages and locks the slot. GetNext and Pass then swap in a chained quest or move the
 * queued quest up, and refill the board. Timers compare StringDate timestamp strings against each
 * quest's timePass and timeNext hours.
 */
using Common;
using InGame.Utils;
using Lanes;
using ServiceMessages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Model
{
    public class Quests
    {
		/// <summary>
		/// String keys for the quest operations. No method in this class reads them.
		/// </summary>
		public const string CLAIM = "QuestsClaim";
		public const string MARK_SEEN_NEXT_READY = "QuestsMarkSeenNextReady";
        public const string PASS = "QuestsPass";
        public const string GET_NEXT = "QuestsGetNext";
        public const string PAY_TO_GET_NEXT = "QuestsPayToGetNext";
        public const string NOW = "QuestsNow";

		/// <summary>
		/// Pads the list to two rows, then repairs it. The repair replaces every null slot, so the
		/// locking and stamping loops below never see a null. With NUM_QUESTS 3, slots 0 to 2 are
		/// the active row and slots 3 to 5 are the queue. giveFirst lets quests with Obtain.First
		/// into the draw.
		/// </summary>
		public static void Fill(PlayerProfileData profile, MetaContentParser content, bool giveFirst = false)
		{
			int numQuestsPerRow = content.Globals.GetInt("NUM_QUESTS");
			Random random = new Random();
			int numQuestsTotal = numQuestsPerRow * 2;
			while (profile.quests.Count < numQuestsTotal)
				profile.quests.Add(null);

			// Must run after the padding, because ValidateProfileQuest and CreateQuestForSlot
			// index the partner slot in the other row (i ± numQuestsPerRow).
			ValidateProfileQuests(profile, content, random, giveFirst);


			// lock second line bottom to top
			for (int i = numQuestsPerRow; i < numQuestsTotal; i++)
				profile.quests[i].locked = true;

			// timestamp first row
			for (int i = 0; i < numQuestsPerRow; i++)
				if (string.IsNullOrEmpty(profile.quests[i].timestamp))
					profile.quests[i].timestamp = Now();
		}


		/// <summary>
		/// Repairs every slot before EvaluateCurrentState runs, so upgrade progress is checked
		/// against the final set of quests.
		/// </summary>
		public static void ValidateProfileQuests(PlayerProfileData profile, MetaContentParser content, Random random, bool giveFirst = false)
		{
			for (int i = 0; i < profile.quests.Count; i++)
				ValidateProfileQuest(profile, content, random, i, giveFirst);

			EvaluateCurrentState(profile, content);
        }

        /// <summary>
        /// Replays the current unit levels as upgrade triggers for the quests now on the board, so
        /// quests of the 'reach level N' kind catch up with levels earned before they were drawn.
        /// Only the four upgrade trigger kinds are fired, and only when some condition in the held
        /// quests uses them.
        /// </summary>
        private static void EvaluateCurrentState(PlayerProfileData profile, MetaContentParser metacontent)
        {
            // Collects every condition of every content quest whose id appears in profile.quests.
            // These are used only to decide which trigger kinds to fire.
            var conditions = metacontent.quests
                .Where(q => profile.quests.Where(p => p.id == q.Value.id).Any())
                .SelectMany(q => q.Value.stages)
                .SelectMany(s => s.conditions);

            bool shouldTriggerLevel = conditions.Where(c => c.trigger == "upgrade").Any();
            bool shouldTriggerLevelSpecific = conditions.Where(c => c.trigger == "upgrade_level").Any();
            bool shouldTriggerAutoLevel = conditions.Where(c => c.trigger == "upgrade_auto").Any();
            bool shouldTriggerPowerLevel = conditions.Where(c => c.trigger == "upgrade_power").Any();

            if (shouldTriggerLevel || shouldTriggerLevelSpecific || shouldTriggerAutoLevel || shouldTriggerPowerLevel)
            {
                // The shared keys are added once, before the loop, because Dictionary.Add throws
                // on a duplicate key. Each unit's own name key is added at the top of its
                // iteration and removed at the end, so the next unit can add its key again.
                TriggerContext context = new TriggerContext();
                context.contextValues.Add("level", 0f);
				context.contextValues.Add("auto_level", 0f);
				context.contextValues.Add("power_level", 0f);

                context.with = TriggerContext.UnitsFromProfile(profile, metacontent, TriggerContext.Team.Player);

                // Only units with level above zero are replayed. For each one, every enabled
                // trigger kind goes to both quests and achievements.
                foreach (var unit in profile.units.Where(u => u.level > 0))
                {
                    context.contextValues.Add(unit.name, 0f);

                    if(shouldTriggerLevel)
                    {
                        // For 'upgrade' the value is fixed at 1, and the unit's three levels
                        // travel in contextValues for the condition's filter to test.
                        context.trigger = "upgrade";
                        context.value = 1;
                        context.contextValues["level"] = unit.level;
                        context.contextValues["auto_level"] = unit.auto_level;
                        context.contextValues["power_level"] = unit.power_level;
                        OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                        Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                    }

                    if(shouldTriggerLevelSpecific)
                    {
                        context.trigger = "upgrade_level";
                        context.value = unit.level;
                        context.contextValues[unit.name] = unit.level;
                        OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                        Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                    }

                    if(shouldTriggerAutoLevel)
                    {
                        context.trigger = "upgrade_auto";
                        context.value = unit.auto_level;
                        context.contextValues[unit.name] = unit.auto_level;
                        OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                        Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                    }

                    if(shouldTriggerPowerLevel)
                    {
                        context.trigger = "upgrade_power";
                        context.value = unit.power_level;
                        context.contextValues[unit.name] = unit.power_level;
                        OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                        Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                    }

                    context.contextValues.Remove(unit.name);
                }
            }
        }

        /// <summary>
        /// When a slot is missing, null, unknown to the content, or its content quest has slot -1,
        /// it gets a new quest. Otherwise its saved stages and conditions are lined up by index
        /// with the content definition.
        /// </summary>
        private static void ValidateProfileQuest(PlayerProfileData profile, MetaContentParser content, Random random, int i, bool giveFirst)
        {
			int numQuestsPerRow = content.Globals.GetInt("NUM_QUESTS");
			if (profile.quests.Count <= i || profile.quests[i] == null || !content.quests.Keys.Contains(profile.quests[i].id) || content.quests[profile.quests[i].id].slot == -1)
			{
				// swap out null quests for the second row quest if that exists
				if (i < numQuestsPerRow && i + numQuestsPerRow < profile.quests.Count && (profile.quests[i + numQuestsPerRow] != null))
				{
					profile.quests[i] = profile.quests[i + numQuestsPerRow];
					profile.quests[i].locked = false;
					profile.quests[i].timestamp = null;
					profile.quests[i + numQuestsPerRow] = null;
					i += numQuestsPerRow;
				}

				FillQuestSlot(profile, content, random, i, giveFirst);
			}
			else
			{
				QuestProgress questProgress = profile.quests[i];
				Quest quest = content.quests[questProgress.id];

				int stageNum = 0;
				// Stage alignment. Missing stages are appended and null stages are replaced, and
				// both get fresh progress for each content condition.
				for (; stageNum < quest.stages.Count; stageNum++)
				{
					QuestStage stageProgress = null;
					if (stageNum >= questProgress.stages.Count)
					{
						stageProgress = new QuestStage();
						questProgress.stages.Add(stageProgress);
					}
					else if (questProgress.stages[stageNum] == null)
					{
						questProgress.stages[stageNum] = stageProgress = new QuestStage();
					}

					if (stageProgress != null)
					{
						foreach (Condition condition in quest.stages[stageNum].conditions)
						{
							ConditionProgress conditionProgress = new ConditionProgress()
							{
								id = condition.id,
							};

							stageProgress.conditions.Add(conditionProgress);
						}
					}
					else
					{
						QuestStage stage = questProgress.stages[stageNum];
						Quest.Stage qstage = quest.stages[stageNum];
						// Condition alignment within a stage that already exists. A progress entry
						// whose id differs from the content condition at the same index is
						// replaced by a fresh one, so its value and results are lost. Saved
						// conditions [a, c, d] against content [a, b] keep a, reset c into b and
						// drop d.
						var conditionNum = 0;
						for (; conditionNum < qstage.conditions.Count; conditionNum++)
						{
							ConditionProgress conditionProgress = null;
							if (conditionNum >= stage.conditions.Count)
							{
								conditionProgress = new ConditionProgress();
								stage.conditions.Add(conditionProgress);
							}
							else if (stage.conditions[conditionNum] == null || stage.conditions[conditionNum].id != qstage.conditions[conditionNum].id)
							{
								stage.conditions[conditionNum] = conditionProgress = new ConditionProgress();
							}

							if (conditionProgress != null)
							{
								conditionProgress.id = qstage.conditions[conditionNum].id;
							}
						}

						if (conditionNum < stage.conditions.Count)
						{
							stage.conditions.RemoveRange(conditionNum, stage.conditions.Count - conditionNum);
						}
					}
				}

				// Drops saved stages past the content's stage count.
				if (stageNum < questProgress.stages.Count)
				{
					questProgress.stages.RemoveRange(stageNum, questProgress.stages.Count - stageNum);
				}
			}
        }

        /// <summary>
        /// Draws a quest into slot i. A quest with Obtain.Once or Obtain.First goes into
        /// questRegister, which CreateQuestForSlot uses to keep it from being drawn again. Returns
        /// the drawn Quest, or null when there was no candidate.
        /// </summary>
        private static Quest FillQuestSlot(PlayerProfileData profile, MetaContentParser content, Random random, int i, bool giveFirst)
        {
            Quest quest;

			// CreateQuestForSlot returns null with quest null when no candidate exists; the slot then
			// holds an empty progress (an id not in content), which the next Fill tries to replace.
			profile.quests[i] = CreateQuestForSlot(content, i, random, profile, out quest, giveFirst) ?? new QuestProgress();
            if (quest != null && (quest.obtain == Quest.Obtain.Once || quest.obtain == Quest.Obtain.First))
            {
                if (!profile.questRegister.Contains(quest.id))
                {
                    profile.questRegister.Add(quest.id);
                }
            }
            return quest;
        }

		/// <summary>
		/// Fill with giveFirst set, so quests with Obtain.First can be drawn.
		/// </summary>
		public static void FillFirstTime(PlayerProfileData profile, MetaContentParser content)
		{
            Fill(profile, content, true);

            return;
        }

		/// <summary>
		/// Only active-row slots can be passed. A negative timePass turns passing off. The quest
		/// must be unlocked and stamped, with at least timePass hours gone since its timestamp.
		/// With timePass 24 and a stamp 30 hours old, this returns true.
		/// </summary>
		public static bool CanPass(PlayerProfileData profile, MetaContentParser content, int index, DateTime now)
		{
			int numQuestsPerRow = content.Globals.GetInt("NUM_QUESTS");
			if (index >= numQuestsPerRow)
				return false;

			QuestProgress quest = profile.quests[index];
			Quest resources = content.quests[quest.id];
			return !quest.locked &&
					resources.timePass >= 0 &&
					!string.IsNullOrEmpty(quest.timestamp) &&
					(now - StringDate.DateTime(quest.timestamp)).TotalHours >= resources.timePass;
		}

		/// <summary>
		/// A claimed slot, which Claim locks and stamps, becomes ready once timeNext hours have
		/// passed since that stamp.
		/// </summary>
		public static bool CanGetNext(PlayerProfileData profile, MetaContentParser content, int index, DateTime now)
		{
			int numQuestsPerRow = content.Globals.GetInt("NUM_QUESTS");
			if (index >= numQuestsPerRow)
				return false;

			QuestProgress quest = profile.quests[index];
			return quest.locked && !string.IsNullOrEmpty(quest.timestamp) && (now - StringDate.DateTime(quest.timestamp)).TotalHours >= content.quests[quest.id].timeNext;
		}

		/// <summary>
		/// True while the slot is claimed and still waiting out timeNext. For a queue index
		/// CanGetNext is false, so the result is just the locked flag.
		/// </summary>
		public static bool Completed(PlayerProfileData profile, MetaContentParser content, int index, DateTime now)
		{
			return profile.quests[index].locked && !CanGetNext(profile, content, index, now);
		}

		public static void GetNext(PlayerProfileData profile, MetaContentParser content, int index)
		{
			GetNext(profile, content, index, Now());
		}

		/// <summary>
		/// Same body as Pass. The gating lives in CanGetNext and CanPass.
		/// </summary>
		public static void GetNext(PlayerProfileData profile, MetaContentParser content, int index, string now)
		{
			RemoveMission(profile, content, index, now);
		}

		public static void Pass(PlayerProfileData profile, MetaContentParser content, int index)
		{
			Pass(profile, content, index, Now());
		}

		public static void Pass(PlayerProfileData profile, MetaContentParser content, int index, string now)
		{
			RemoveMission(profile, content, index, now);
		}

		/// <summary>
		/// Replaces the quest at an active index. If the content quest names a chain quest that the
		/// current unit levels don't already complete, the chain quest takes the slot in place and
		/// the queue stays untouched. Otherwise the queued partner moves up, unlocked and stamped
		/// with now. Fill then refills the emptied queue slot and locks the queue row again.
		/// </summary>
		private static void RemoveMission(PlayerProfileData profile, MetaContentParser content, int index, string now)
		{
			int numQuestsPerRow = content.Globals.GetInt("NUM_QUESTS");
			string currentQuestId = profile.quests[index].id;

			bool questChained = false;
			if(content.quests.ContainsKey(currentQuestId))
			{
                string chainQuestId = content.quests[currentQuestId].chain;
                if (!string.IsNullOrEmpty(chainQuestId) && content.quests.ContainsKey(chainQuestId))
				{
					Quest chainQuest = content.quests[chainQuestId];
					QuestProgress newMission = CreateQuest(chainQuest);
					// A chain quest that EvaluateCurrentState would finish at once is skipped, and
					// the queued quest moves up instead.
					bool questNotCompleted = CanComplete(content, profile, chainQuest, newMission) == false;
					if(questNotCompleted)
					{
						questChained = true;
						profile.quests[index] = newMission;

						if (chainQuest.obtain == Quest.Obtain.Once || chainQuest.obtain == Quest.Obtain.First)
						{
							if (!profile.questRegister.Contains(chainQuest.id))
							{
								profile.questRegister.Add(chainQuest.id);
							}
						}
					}	
				}
			}

			if(!questChained)
			{
				profile.quests[index] = profile.quests[index + numQuestsPerRow];
				profile.quests[index].locked = false;
				profile.quests[index].timestamp = now;
				profile.quests[index + numQuestsPerRow] = null;
			}

			// A chained quest has no timestamp yet, so Fill stamps it with Now() and not with the
			// now argument.
			Fill(profile, content);
		}

		/// <summary>
		/// True for an unlocked, stamped active slot with at least one completed stage. It does not
		/// need every stage to be done.
		/// </summary>
		public static bool CanClaim(PlayerProfileData profile, MetaContentParser content, int index)
		{
			int numQuestsPerRow = content.Globals.GetInt("NUM_QUESTS");
			if (index >= numQuestsPerRow)
				return false;

			QuestProgress quest = profile.quests[index];
			if (string.IsNullOrEmpty(quest.timestamp))
				return false;

			if (quest.locked)
				return false;

			foreach (QuestStage stage in quest.stages)
			{
				if (stage.completed)
					return true;
			}

			return false;
		}

		public static void Claim(PlayerProfileData profile, MetaContentParser content, int index)
		{
			Claim(profile, content, index, Now());
		}

		/// <summary>
		/// Pays the reward of each completed stage whose index still exists in the content. It then
		/// locks and stamps the slot, which starts the timeNext wait checked by CanGetNext and
		/// makes CanClaim false from then on.
		/// </summary>
		public static void Claim(PlayerProfileData profile, MetaContentParser content, int index, string now)
		{
			if (!CanClaim(profile, content, index))
				return;

			QuestProgress quest = profile.quests[index];
			for (int i = 0; i < quest.stages.Count; i++)
			{
				if (quest.stages[i].completed){
					Quest resources = content.quests[quest.id];
				    if(resources.stages.Count > i) Profile.Reward(resources.stages[i].reward, profile, content);
				}
			}

			quest.locked = true;
			quest.timestamp = now;
		}

        /// <summary>
        /// Feeds one event to every unlocked quest. Locked slots, meaning claimed quests and the
        /// queue row, gain nothing. All stages that are not complete advance together, not one
        /// after another. A stage is marked complete at most once, and that is when it is tracked.
        /// </summary>
        public static void OnTrigger(Common.EGameMode gameMode, PlayerProfileData profile, MetaContentParser content, TriggerContext context)
        {
            foreach (QuestProgress quest in profile.quests)
            {
                if (quest.locked) continue;
                // i is the stage index, so it has to advance for completed stages too.
                int i = 0;
				foreach (QuestStage stage in quest.stages)
                {
					if (stage.completed) { ++i; continue; }

					foreach (ConditionProgress condition in stage.conditions)
                    {
                        UpdateCondition(gameMode, content, context, condition.id, ref condition.value, condition.results);
                    }
                    if (StageCompleted(stage, content))
                    {
                        stage.completed = true;
                        TrackCompleteStage(profile, quest, i);
                    }
					++i;
                }
            }
        }

        /// <summary>
        /// Applies one event to one condition's progress. It does nothing for unknown condition
        /// ids, for a trigger that doesn't match, or for a game mode outside the condition's modes.
        /// EGameMode.None skips the mode check, and the replays from EvaluateCurrentState use it.
        /// </summary>
        internal static void UpdateCondition(Common.EGameMode gameMode, MetaContentParser content, TriggerContext context, string conditionId, ref int progressValue, List<int> progressRecord = null)
        {
			if (content.conditions.Keys.Contains(conditionId))
            {
                Condition condition = content.conditions[conditionId];

                if (gameMode != Common.EGameMode.None && !gameMode.HasAnyFlag(condition.modes)) return;

                if (condition.trigger == context.trigger)
                {
                    int dif = 0;

                    // Team triggers record a 1 or a 0 on each call, so the results list keeps a
                    // history of successes and failures.
                    if (condition.trigger.Contains("team"))
                    {
                        dif = context.Satisfies(condition, content) ? 1 : 0;
                        if (progressRecord != null) progressRecord.Add(dif);
                        progressValue += dif;
                    }
                    else
                    {
                        // 'friend' and satisfied upgrade triggers overwrite the value instead of
                        // adding to it. Replaying the same levels again therefore leaves the
                        // progress where it is.
                        if (condition.trigger == "friend")
                        {
                            progressValue = context.value;
                        }
                        else if (context.Satisfies(condition, content) && (condition.trigger == "upgrade" || condition.trigger == "upgrade_level" || condition.trigger == "upgrade_auto" || condition.trigger == "upgrade_power"))
                        {
                            // quest wants a specific level
                            progressValue = context.value;
                        }
                        else if (condition.trigger == "gift" || condition.trigger == "battle_end")
                        {
                            // Gift and battle_end events are counted without a Satisfies check.
                            // Each adds 1, or the result of the condition's context expression
                            // cast to int.
                            dif = string.IsNullOrEmpty(condition.contextExpression) ? 1 : (int)context.EvalExpression(condition.contextExpression);
                            if (progressRecord != null) progressRecord.Add(dif);
                            progressValue += dif;
                        }
                        else if (context.Satisfies(condition, content))
                        {
                            if (progressRecord != null) progressRecord.Add(context.value);
                            progressValue += context.value;
                        }
                    }

                    // The caller's results list keeps only its last 10 entries.
                    if (progressRecord != null)
                        progressRecord.RemoveRange(0, Math.Max(0, progressRecord.Count - 10));
                }
            }
        }

		private static void TrackCompleteStage(PlayerProfileData profile, QuestProgress q, int i)
		{
			// Tracked only where the analytics client runs (the game client); the server shares
			// these rules without one.
			Lanes.Quest configQuest = TrackingClient.instance != null && Lanes.Content.Quests.Keys.Contains(q.id) ? Lanes.Content.Quests[q.id] : null;
			if (configQuest != null)
			{
				TrackingClient.trackTimedCustomEvent("achieve_mission_goal", (DateTime serverTime) =>
				{
					var remaining = QuestUtils.GetRemainingTime(configQuest.timeNext, q.timestamp, serverTime);
					return new Dictionary<string, string>() {
						{ "mission_id", q.id },
						{ "user_level", Profile.GetLevel(profile, Lanes.Content.Parser).ToString() },
						{ "goal_id", i.ToString() },
						{ "mission_timer", ((int)remaining.TotalSeconds).ToString() },
					};
				}
				);
			}
		}

		/// <summary>
		/// With eval_last 0 this is the running total. Otherwise it walks the results from newest
		/// to oldest, takes at most eval_last of them, stops at the first one that fails takeWhile,
		/// and sums what it took.
		/// </summary>
		public static int GetQuestScore(int eval_last, ConditionProgress p, Func<int, bool> takeWhile)
        {
            return eval_last == 0 ? p.value : p.results.Reverse<int>().Take(Math.Min(eval_last, p.results.Count)).TakeWhile(takeWhile).Sum();
        }

        public static int GetQuestScore(int eval_last, ConditionProgress p)
        {
            return GetQuestScore(eval_last, p, n => n != 0);
        }

		/// <summary>
		/// A stage with no conditions counts as completed.
		/// </summary>
		private static bool StageCompleted(QuestStage stage, MetaContentParser content)
		{
			foreach (ConditionProgress condition in stage.conditions)
			{
				if (!ConditionComplete(condition, content))
					return false;
			}
			return true;
		}

		/// <summary>
		/// A condition id missing from the content counts as met.
		/// </summary>
		private static bool ConditionComplete(ConditionProgress condition, MetaContentParser content)
        {
			Condition definition = content.conditions.Keys.Contains(condition.id) ? content.conditions[condition.id] : null;

            if (definition != null)
            {
                if (definition.eval_last == 0)
                    return condition.value >= definition.repeat;
                else
                {
                    // Scored as GetQuestScore shows it: the newest eval_last results up to the
                    // first zero. Results [3,0,2,5] with eval_last 3 give 5+2 = 7 against repeat.
                    int sum = GetQuestScore(definition.eval_last, condition);
                    return sum >= definition.repeat;
                }
            }
            else
            {
                return true;
            }
		}

		/// <summary>
		/// Unit names Tower and Minion become 999 before the common operator rewrite.
		/// </summary>
		private static string FilterModRuleName(string s)
		{
			s = s.Replace("Tower", "999")
				 .Replace("Minion", "999");

			return FilterModRule(s);
		}

		/// <summary>
		/// Spaces are removed first so the regexes can match. A comparison such as 'Tower &gt;= 2'
		/// becomes 'Tower&gt;=2' and then '1'. A bare Tower, Minion or None becomes 999, and each
		/// role name is wrapped in a '$min 3' group.
		/// </summary>
		private static string FilterModRuleCategory(string s)
		{
			s = s.RemoveChars(' ');
			s = Regex.Replace(s, "Tower[<=>]+[0-9]+", "1").Replace("Tower", "999");
			s = Regex.Replace(s, "Minion[<=>]+[0-9]+", "1").Replace("Minion", "999");
			s = Regex.Replace(s, "None[<=>]+[0-9]+", "1").Replace("None", "999");
			s = s.Replace("Dps", "(Dps $min 3)");
			s = s.Replace("Tank", "(Tank $min 3)");
			s = s.Replace("Support", "(Support $min 3)");

			return FilterModRule(s);
		}
	
		/// <summary>
		/// Each operator is first swapped for a brace placeholder and only then mapped to its final
		/// form. Without the placeholders, '&gt;=' would be rewritten a second time by the later
		/// '&gt;' and '=' replacements. Minus signs become plus.
		/// </summary>
		private static string FilterModRule(string s)
		{
			s = s.RemoveChars(' ');
			s = s.Replace(">=", "{GE}")
				 .Replace(">", "{GT}")
				 .Replace("<=", "{LE}")
				 .Replace("<", "{LT}")
				 .Replace("!=", "{NE}")
				 .Replace("=", "{EQ}")
				 .Replace("{GE}", ">=")
				 .Replace("{GT}", ">")
				 .Replace("{LE}", ">")
				 .Replace("{LT}", ">=")
				 .Replace("{EQ}", ">=")
				 .Replace("{NE}", ">=")
                 .Replace("-", "+");
			return s;
		}


		/// <summary>
		/// Candidates must share this slot's column (slot % NUM_QUESTS) and differ from the quest
		/// in the partner slot of the other row. Never quests are excluded, First quests need
		/// giveFirst, and Once or First quests already in questRegister are out. Quests that the
		/// current upgrade state would finish at once are also dropped.
		/// </summary>
		private static QuestProgress CreateQuestForSlot(MetaContentParser content, int slot, Random random, PlayerProfileData profile, out Quest quest, bool giveFirst = false)
		{
			var numQuestsPerRow = content.Globals.GetInt("NUM_QUESTS");
			var tempQuests = from q in content.quests.Values
							 where q.slot == slot % numQuestsPerRow
							 where 
								(slot < numQuestsPerRow) ? profile.quests[slot + numQuestsPerRow] == null || q.id != profile.quests[slot + numQuestsPerRow].id
								                          : profile.quests[slot - numQuestsPerRow] == null || q.id != profile.quests[slot - numQuestsPerRow].id
							 where q.obtain != Quest.Obtain.Never
						     where q.obtain != Quest.Obtain.First || giveFirst
							 where !((q.obtain == Quest.Obtain.Once || q.obtain == Quest.Obtain.First) && profile.questRegister.Contains(q.id))
							 select new KeyValuePair<Quest, QuestProgress>(q, CreateQuest(q));

			// This is a deferred query, so the two ToList calls each run it again, repeating
			// CanComplete and CreateQuest. The two lists therefore hold separate progress objects.
			var tempQuestsNoCompleted = tempQuests.Where(kv => !CanComplete(content, profile, kv.Key, kv.Value));
			List<KeyValuePair<Quest, QuestProgress>> questCandidates = tempQuestsNoCompleted.ToList();

			List<KeyValuePair<Quest, QuestProgress>> firstQuests = tempQuestsNoCompleted.Where(q=> q.Key.obtain == Quest.Obtain.First).ToList();

			List<TriggerContext.Unit> units = TriggerContext.UnitsFromProfile(profile, content, TriggerContext.Team.Player);
			QuestProgress progress = null;
            // Picks at random, with First quests taking priority while any remain. Each pick is
            // removed from its pool before FilterQuest runs, so a rejected quest is not tried
            // again from that pool. Once questCandidates is empty, the method logs an error and
            // returns null with quest set to null.
            do
            {
                List<KeyValuePair<Quest, QuestProgress>> selectionPool = (firstQuests.Count > 0) ? firstQuests : questCandidates;

                if (questCandidates.Count == 0)
                {
                    Logger.LogError("No missions available");
                    quest = null;
                    return null;
                }


                var choice = random.Next() % selectionPool.Count;
                var kv = selectionPool.ElementAt(choice);
                quest = kv.Key;
                selectionPool.RemoveAt(choice);

                progress = FilterQuest(quest, content, units) ? kv.Value : null;

            }while(progress == null);

            return progress;
		}

		/// <summary>
		/// Checks, without lasting changes, whether the current unit levels already finish a fresh
		/// quest. It swaps in a one-quest list holding a copy of the progress and an empty
		/// achievements list, runs EvaluateCurrentState, then restores both lists. Only upgrade
		/// triggers fire here. A quest with no stages counts as complete.
		/// </summary>
		public static bool CanComplete(MetaContentParser metacontent, PlayerProfileData profile, Quest quest, QuestProgress questProgress)
		{
			var storedQuests = profile.quests;
			var storedAchievements = profile.achievements;
			profile.quests = new List<QuestProgress> { questProgress.Copy() };
			profile.achievements = new List<ServiceMessages.Achievement>();
			EvaluateCurrentState(profile, metacontent);
			var completed = false == profile.quests.SelectMany(q => q.stages).Where(s => s.completed == false).Any();
			profile.quests = storedQuests;
			profile.achievements = storedAchievements;
			return completed;
		}



		/// <summary>
		/// Collects quest.filter and every condition's with and without filter names, with Union
		/// removing duplicates. Only known filters whose by_team is Player are tested, against the
		/// player's units, using the rewrite delegates above. Every filter tested must match, and a
		/// quest with no such filters passes.
		/// </summary>
		private static bool FilterQuest(Quest quest, MetaContentParser content, List<TriggerContext.Unit> units)
		{
			TriggerContext.FilterMods mods = new TriggerContext.FilterMods();
			mods.team = FilterModRule;
			mods.category = FilterModRuleCategory;
			mods.token = FilterModRule;
			mods.element = FilterModRule;
			mods.name = FilterModRuleName;
			mods.level = FilterModRule;
			mods.auto_level = FilterModRule;
			mods.power_level = FilterModRule;

			bool match = true;


			var filters = new List<string>() { quest.filter };
			foreach (string unitFilter in filters.Union(quest.stages.SelectMany(s => s.conditions.Select(c => c.with).Union(s.conditions.Select(c => c.without)))))
			{
				if (!string.IsNullOrEmpty(unitFilter) && content.unitFilters.Keys.Contains(unitFilter))
				{
					UnitFilter filter = content.unitFilters[unitFilter];
					if (filter.by_team == "Player")
					{
						match &= TriggerContext.FilterMatch(filter, content, units, mods);
						if (!match)
						{
							break;
						}
					}
				}
			}

			return match;
		}

		/// <summary>
		/// An unknown id still gives progress carrying that id but no stages. ValidateProfileQuest
		/// later treats it as invalid and replaces it.
		/// </summary>
		public static QuestProgress CreateQuest(MetaContentParser content, string id)
		{
			Quest quest = content.quests.Keys.Contains(id) ? content.quests[id] : null;
			if (quest != null)
			{
				return CreateQuest(quest);
			}
			else
			{
				return new QuestProgress()
				{
					id = id,
				};
			}
		}

		/// <summary>
		/// Builds one stage and one condition progress for each content entry, in content order.
		/// ValidateProfileQuest relies on this index alignment.
		/// </summary>
		private static QuestProgress CreateQuest(Quest quest)
		{
			QuestProgress state = new QuestProgress()
			{
				id = quest.id,
			};

			foreach (Quest.Stage s in quest.stages)
			{
				QuestStage stageState = new QuestStage();
				foreach (Condition c in s.conditions)
				{
					ConditionProgress conditionState = new ConditionProgress()
					{
						id = c.id,
					};
					stageState.conditions.Add(conditionState);
				}
				state.stages.Add(stageState);
			}

			return state;
		}

		/// <summary>
		/// Local time formatted by StringDate. The overloads that take a string let callers pass in
		/// a time of their own.
		/// </summary>
		public static string Now()
		{
			return StringDate.String(DateTime.Now);
		}

        #region Pay to get next
        /// <summary>
        /// Seconds left on the timeNext wait, priced through Economy.Cost using the two
        /// TIME_COST_QUEST globals. With timeNext 4 and one hour gone since the stamp, 10800
        /// seconds are priced.
        /// </summary>
        public static int CostToGetNext(MetaContentParser content, int slot, PlayerProfileData profile, DateTime now)
        {
            var quest = profile.quests[slot];
            var questTime = StringDate.DateTime(quest.timestamp);
            var elapsedTime = now - questTime;
            var remainingtime = System.TimeSpan.FromHours(content.quests[quest.id].timeNext) - elapsedTime;
            var remainingSeconds = remainingtime.TotalSeconds;
            return Economy.Cost((int)remainingSeconds, content.Globals.GetFloat("TIME_COST_QUEST_MULTIPLIER"), content.Globals.GetFloat("TIME_COST_QUEST_EXPONENT"));
        }

        /// <summary>
        /// Backdates the stamp by exactly timeNext hours, so CanGetNext is true at once, and takes
        /// the gems. Nothing changes unless the player has enough gems and the quest id is known to
        /// the content.
        /// </summary>
        public static void PayToGetNext(MetaContentParser content, int slot, PlayerProfileData profile, DateTime now)
        {
            var quest = profile.quests[slot];
            var cost = CostToGetNext(content, slot, profile, now);
            if (profile.gems >= cost)
			{ 
				if( content.quests.Keys.Contains(quest.id))
				{   
					var timeNext = content.quests[quest.id].timeNext;
					var fake = now.AddHours(-timeNext);

					quest.locked = true;
					quest.timestamp = StringDate.String(fake);

					profile.gems -= cost;
				}
            }
        }
        #endregion

        /// <summary>
        /// Sets only the flag. No timer or lock changes here.
        /// </summary>
        internal static void MarkAsSeenNextReady(PlayerProfileData profile, int slot, bool seen)
        {
            profile.quests[slot].seenNextReady = seen;
        }
    }
}
