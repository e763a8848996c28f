/*
 * Ranking screen tutorial. Awake hides the advisor and shows the banner only when the player's
 * rank number is above zero. On the first visit, tracked by a PlayerPrefs key, Start runs a
 * two-step advisor sequence: a greeting, then a second message. Each step waits for a click on the
 * advisor before moving on, and the advisor is hidden at the end.
 */
using System.Collections;
using UnityEngine;

public class RankingEliteTutorial : MonoBehaviour
{
	public GameObject prefab_advisor;
	public GameObject advisor;
	public GameObject advisor_hello;
	public GameObject advisor_talk;
	public GameObject advisor_celebrate;
	public UIPlayTween advisor_playtween;

	public UILabel advisor_label;

	public TypewriterEffect write_effect;

	public UILabel label_non_elite;
	
	#region UI
	void Awake()
	{
		advisor.SetActive(false);
		SetLabelNonElite();
	}

    void SetLabelNonElite()
    {

        if(PlayerProfile.Instance.data.pub.rank > 0)
        {
            label_non_elite.transform.parent.gameObject.SetActive(true);
            label_non_elite.text = InGame.Utils.LocUtils.Localize ("TID_TUTO_LEADERBOARD_BANNER");
        }
        else
        {
            label_non_elite.transform.parent.gameObject.SetActive(false);
        }
       
       
    }

	IEnumerator Start()
	{
		if (!PlayerPrefs.HasKey ("LeaderBoardTutorial")) {
			// The key is written before the sequence plays, so leaving the screen midway still
			// marks the tutorial as seen.
			PlayerPrefs.SetInt("LeaderBoardTutorial",1);

			//Say hello
			yield return new WaitForSeconds(0.5f);
			
			ChangeAdvisor (advisor_hello);
			
			advisor_label.text = InGame.Utils.LocUtils.Localize ("TID_TUTO_LEADERBOARD_1");
			// The tween is off and no click handler is registered during the 2 s wait, so clicks
			// made then are not received.
			advisor_playtween.enabled = false;
			
			yield return new WaitForSeconds(2f);
			
			advisor_playtween.enabled = true;
			UIEventListener.Get(advisor).onClick += OnClickAdvisor;
			
			waitForClick = true;
			
			// Polls once per frame until OnClickAdvisor clears the flag.
			while(waitForClick)
			{
				yield return null;
			}
			
			ChangeAdvisor (advisor_talk);
			
			advisor_label.text = InGame.Utils.LocUtils.Localize ("TID_TUTO_LEADERBOARD_2");
			
			write_effect.ResetToBeginning();
			
			advisor_playtween.enabled = false;
			// The handler is removed for the second 2 s wait and added again afterwards, so it is
			// never registered twice at once.
			UIEventListener.Get(advisor).onClick -= OnClickAdvisor;
			
			yield return new WaitForSeconds(2f);
		
			UIEventListener.Get(advisor).onClick += OnClickAdvisor;
			
			advisor_playtween.enabled = true;
			waitForClick = true;
			
			while(waitForClick)
			{
				yield return null;
			}
			
			ChangeAdvisor (null);

		}
	}
	bool waitForClick;

	private void OnClickAdvisor(GameObject sender)
	{
		waitForClick = false;
	}

	void ChangeAdvisor(GameObject target)
	{
		// A null target hides the whole advisor; otherwise exactly one of the three poses is
		// shown.
		if (target != null) {
			advisor_hello.SetActive(false);
			advisor_talk.SetActive(false);
			advisor_celebrate.SetActive(false);

			target.SetActive(true);

			advisor.SetActive(true);
		} else {
			advisor.SetActive(false);
		}
	}
	#endregion
}
