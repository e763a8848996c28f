/*
 * Quest text helpers. One localises a condition string and its text-id arguments, then formats
 * them together. The other turns a start timestamp plus a duration in hours into a countdown
 * string, or into the ready label once the time has run out.
 */
using System;
using Common;
using System.Collections.Generic;
using InGame.Utils;
using UnityEngine;

internal static class QuestUtils
{
    /// <summary>
    /// Below 300 s remaining, the countdown shows minutes and seconds; from 300 s up, it shows
    /// hours and minutes.
    /// </summary>
    public const int THRESHOLD_DISPLAY_SECONDS = 300;

    public const string TID_QUEST_READY = "TID_LOAD_NEXT_MISSION_TAB";

    public static string BakeConditionText(string text, List<string> textArgs)
    {
        if (text == null || textArgs == null)
        {
            Common.Logger.LogError(string.Format("BakeConditionText: Null condition text parameters"));
            return string.Empty;
        }

        // If there are any text id params, localize them first
        for (int i = 0; i < textArgs.Count; ++i)
        {
            // Arguments are replaced in place, so the caller's list holds the localised strings
            // afterwards.
            if (textArgs[i].StartsWith("TID"))
            {
                textArgs[i] = LocUtils.Localize(textArgs[i]);
            }
        }

        var bakedText = LocUtils.Localize(text);
        try
        {
            // A format string that needs more arguments than were given throws, and the catch
            // returns the localised text unformatted.
            return string.Format(bakedText, textArgs.ToArray());
        }
        catch
        {
            Debug.LogError("Incorrect parameter format in content");
            return bakedText;
        }
    }

    public static string GetRemainingTimeString(
        float duration, string timestamp, DateTime now, out bool skippable)
    {
        // sanity check if timestamp is empty
        if (string.IsNullOrEmpty(timestamp))
        {
            skippable = false;
            return LocUtils.Localize(TID_QUEST_READY);
        }

        var remainingTime = GetRemainingTime(duration, timestamp, now);
        // Zero or negative remaining time counts as finished and returns the ready label.
        skippable = remainingTime.TotalMilliseconds <= 0;
        // The extra second keeps the display from reaching zero early. For example, 59.4 s becomes
        // 60.4 s and shows "1m 00s", and 0.3 s shows "1s" rather than "0s".
        remainingTime = remainingTime.Add(TimeSpan.FromSeconds(1f)); // Offset by 1sec

        // Examples: 90 s becomes 91 s and shows "1m 31s". 299.5 s becomes 300.5 s, crosses the
        // threshold and shows "5m". 3700 s shows "1h 01m".
        return !skippable
            ? string.Format(
                remainingTime.TotalSeconds < THRESHOLD_DISPLAY_SECONDS
                    ? ((int)remainingTime.TotalMinutes == 0 ? "{4}s" : "{1}m {2:00}s")
                    : ((int)remainingTime.TotalHours == 0 ? "{3}m" : "{0}h {1:00}m"),
                (int)remainingTime.TotalHours,
                remainingTime.Minutes,
                remainingTime.Seconds,
                (int)remainingTime.TotalMinutes,
                (int)remainingTime.TotalSeconds)
            : LocUtils.Localize(TID_QUEST_READY);
    }

    public static TimeSpan GetRemainingTime(float duration, string timestamp, DateTime now)
    {
        var startTime = Common.StringDate.DateTime(timestamp);
        // The duration is in hours.
        var endTime = startTime.AddHours(duration);
        return endTime.Subtract(now);
    }
}
