using System.Collections;
using System.Linq;
using UnityEngine;
using Lanes;
using Model;


public class XPcontroller : MonoBehaviour
{
	public UILabel xp_level;
	public UILabel xp_points;
	public UILabel xp_points_max;
	public UISprite bar_fill;
    
	void OnEnable()
	{
		StartCoroutine(WaitForProfile());

    }

	/// <summary>
	/// Waits until the profile has loaded, then fills the XP bar once.
	/// </summary>
	IEnumerator WaitForProfile() {

		while (PlayerProfile.Instance.data == null) 
		{
			yield return null;
		}

		xp_level.text = Profile.GetLevel(PlayerProfile.Instance.data, Content.Parser).ToString();
        int current_points = PlayerProfile.Instance.data.pub.xp;

        if (xp_points != null)
			xp_points.text = current_points.ToString();

		// The next level is the first entry whose XP exceeds the current points. This assumes the
		// entries are in ascending order. At or beyond the top entry it is the top entry, so the bar is full.
		string s_next_level = Content.Parser.xp.ToList().SkipWhile(p => p.Value.xp <= current_points).DefaultIfEmpty(Content.Parser.xp.Last()).First().Key;
        int next_level = int.Parse(s_next_level);
		int prev_level = next_level - 1;

		int next_points = Content.Parser.xp[next_level.ToString()].xp;
		int prev_points = prev_level <= 0 ? 0 : Content.Parser.xp[prev_level.ToString()].xp;
      
		if (xp_points_max != null)
			xp_points_max.text = next_points.ToString();

		// Progress within the current level. For example, prev 100, next 300 and current 150 gives
		// 0.25.
		bar_fill.fillAmount = (float)(current_points - prev_points) / (float)(next_points - prev_points); 
	}
}
