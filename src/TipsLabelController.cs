/*
 * Shows one localized loading tip and rotates through numbered keys across loads. It waits for
 * localization, picks the tutorial or normal key pattern, counts the numbered keys, and shows the
 * stored PlayerPrefs index wrapped by that count. The index advances only if the previous tip
 * appeared at least five real seconds earlier, tracked in a static shared by every instance.
 */
using UnityEngine;
using System;
using System.Collections;
using InGame.Utils;

/// <summary>
/// Gets a new tip and sets it on the label.
/// </summary>
public class TipsLabelController : MonoBehaviour
{	
	private const string TIP_KEY = "LanesTipCurrentKey";
	private const float MIN_TIME_TO_CHANGE_TIP = 5.0f;

	public UILabel label;

	static private float lastTipTime = 0.0f;
	
	private IEnumerator Start()
	{
		label.text = string.Empty;

		while (!LocUtils.Downloaded)
		{
			yield return new WaitForEndOfFrame();
		}

		String tid;
		if (Tutorial.Running)
		{
			tid = "TID_LOADING_TIP_TUTO_{0}";
		}
		else
		{
			tid = "TID_LOADING_TIP_{0}";
		}
		int count = Count(tid);
		if (count > 0)
		{
			ReplaceTidIfRequired();
			ShowTID(tid, count);
		}
		else 
		{
			Debug.LogWarning ("No loading tips found in content.");
		}

	}
	private void ShowTID(string tid, int count)
	{
		// Wraps into 1..count: with 3 tips, a stored 7 shows tip 1 and a stored 6 shows tip 3.
		var tipNumber = GetCurrentTip() % count;
		if (tipNumber == 0)
			tipNumber = count;
		label.text = LocUtils.Localize(string.Format(tid, tipNumber));
	}
	
	private int Count (string tid)
	{
		int count = 0;
		// Counts consecutive keys from 1 and stops at the first missing number.
		while (LocUtils.HasKey(string.Format(tid, count + 1)))
			++count;
		return count;
	}

	private void ReplaceTidIfRequired()
	{
		if(lastTipTime > 0.0f && Time.realtimeSinceStartup >= MIN_TIME_TO_CHANGE_TIP + lastTipTime)
		{ 
			PlayerPrefs.SetInt(TIP_KEY, GetCurrentTip()+1);
		}
		lastTipTime = Time.realtimeSinceStartup;
	}

	private int GetCurrentTip()
	{
		return PlayerPrefs.GetInt(TIP_KEY, 1);
	}
}
