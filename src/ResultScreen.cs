/*
 * Runs the end-of-match screen once GAME_ON_FINISHED arrives: it shows victory, defeat or draw,
 * waits for a click, then animates rank progress and finally loads the GameFlow scene. For ranked
 * modes it compares a copy of the profile taken before the result with the profile in
 * GameManager.GameResult. It shows rank 0 as an ELO page and any other rank as a row of star
 * badges. The coroutines pause on the waitForClick and waitForSignal flags, which only
 * OnContinueClick and OnSignal clear. The trophy helpers share currentBadge, so they must run in
 * the order ShowTrophy, SetCurrentTrophyFlyTarget, FlyTrophy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using System;
using UnityEngine.SceneManagement;
using ServiceMessages;
using GameObject = UnityEngine.GameObject;
using UnityEngine.UI;

public class ResultScreen : MonoBehaviour {
   

    public GameObject HUD_Game;
    public GameObject panel_tooltips;
    public GameObject tap_to_continue;
    public GameObject messages_parent;
    public GameObject panel_reward;

    [Tooltip("The badges you already had")]
    public GameObject badgePrefab;
    [Serializable]
    public class BadgePageMessages
    {
        [Tooltip("The 'Rank Up' message")]
        public GameObject rankUp;
        [Tooltip("The 'Rank Down' message")]
        public GameObject rankDown;
        [Tooltip("The 'Trophy Won' message")]
        public GameObject winRegular;
        [Tooltip("The 'Streak bonus' message")]
        public GameObject winStreak;
        [Tooltip("The 'Trophy Lost' message")]
        public GameObject lost;
        [Tooltip("The 'You Cannot lose badges at this rank' message")]
        public GameObject lostNoTrophies;
        [Tooltip("The 'Draw' message")]
        public GameObject draw;
        /// <summary>
        /// Deactivates every message except the given one and then activates it, so passing null
        /// hides all seven; entries are compared by reference.
        /// </summary>
        public void Set(GameObject which)
        {
            foreach (GameObject message in new GameObject[] {
                rankUp, rankDown, winRegular, winStreak, lost, lostNoTrophies, draw
            })
            {
                if(message != which)
                    message.SetActive(false);
            }
            if (which != null)
                which.SetActive(true);
        }
    }

    [Tooltip("The earned badges that fly to the rank badge or the badges grid")]
    public GameObject badgePrefabFlying;
    public UIGrid gridBadges;
    public UIGrid gridWaitingBadges;
    public BadgePageMessages badgePageMessage;
    public RankFlagsCtrl rankFlagsCtrl;

    /// <summary>
    /// Delays in seconds, passed to WaitForSeconds by the star-badge sequence in ShowTrophys and
    /// its helpers.
    /// </summary>
    [Serializable]
    public class BadgePageTimes 
    {
        public float glow = 1.5f;
        public float delayBetweenFlights = 0.05f;
        public float sparkle = .1f;
        public float waitBeforeWin = .1f;
        public float waitAfterWin = .15f;
        public float waitBeforeLose = .5f;
        public float waitAfterLose = .15f;
        public float waitDraw = .25f;

        public float waitLoseRank = .15f;
        public float waitRankDownAnim = .5f;
        public float waitRankDownReloadGrid = .01f;

        public float waitRankUpAnim = .1f;
    }
    public BadgePageTimes badgePageTimes;


    /// <summary>
    /// Delays in seconds for the elite (rank 0) ELO page shown by ShowElite.
    /// </summary>
    [Serializable]
    public class ElitePageTimes {

        public float glow = 1.5f;
        public float flightTime = .1f;
        public float sparkle = .2f;
        public float burn = .05f;
        public float waitAfterWin = .15f;
        public float waitAfterLose = .15f;
        public float waitWelcome = .25f;
        public float waitDraw = .25f;
    }
    public ElitePageTimes elitePageTimes;
    
    public UIPlayTween playTweensOnGameEnd;
    public UIPlayTween playTweensOnRankUp;
    public UIPlayTween playTweensOnRankDown;

    public GameObject rankContainer;
    public GameObject badgesContainer;
    public GameObject eliteContainer;
    public GameObject eliteWelcome;
    public GameObject eliteWin;
    public GameObject eliteLose;
    public GameObject eliteDraw;

    /// <summary>
    /// Every label in eloDifference gets the signed ELO change; every label in eloCurrent first
    /// shows the old ELO and later the new one.
    /// </summary>
    public UILabel[] eloDifference;
    public UILabel[] eloCurrent;
    
    [Serializable]
    public class MatchResult 
    {
        public GameObject victory;
        public GameObject draw;
        public GameObject defeat;
    }
    public MatchResult matchResult;
    public GameObject resultContainer;
    public AddFriend addFriend;

    /// <summary>
    /// Set true by a coroutine and polled once per frame; only OnContinueClick clears waitForClick
    /// and only OnSignal clears waitForSignal.
    /// </summary>
    bool waitForClick;
    bool waitForSignal;

    /// <summary>
    /// Seconds between showing the reward panel and showing the result container.
    /// </summary>
    public float resultContainerDelay = 5f;

    /// <summary>
    /// Subscribes here and unsubscribes in OnDestroy, so a destroyed screen no longer starts
    /// sequences; all badge-page messages and the continue prompt start hidden.
    /// </summary>
    void Awake () {
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        badgePageMessage.Set(null);
        tap_to_continue.SetActive(false);
    }

    /// <summary>
    /// Each optional container is hidden only if assigned, but ClearBadgesGrid has no such check
    /// and needs both grids set.
    /// </summary>
    void Start () {
        if(panel_reward)
            panel_reward.SetActive(false);
        if (resultContainer)
            resultContainer.SetActive(false);
        if (rankContainer)
            rankContainer.SetActive(false);
        if (badgesContainer)
            badgesContainer.SetActive(false);
        if (eliteContainer)
            eliteContainer.SetActive(false);

        if(eliteWelcome)
            eliteWelcome.SetActive(false);
        if (eliteLose)
            eliteLose.SetActive(false);
        if (eliteWin)
            eliteWin.SetActive(false);
        if (eliteDraw)
            eliteDraw.SetActive(false);

        ClearBadgesGrid();

    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
    }

    /// <summary>
    /// Each GAME_ON_FINISHED event starts a new FinishSequence coroutine; nothing here stops a
    /// second one from running.
    /// </summary>
    private void OnGameFinished()
    {
        StartCoroutine(FinishSequence());
    }

    public void HideHUD() {
        if (HUD_Game) {
            HUD_Game.SetActive(false);
        }
    }

    private IEnumerator FinishSequence()
    {
        // The profile the player had going into the battle, copied before the new one GameManager asked for comes in.
        ServiceMessages.PlayerProfileData before = PlayerProfile.Instance.data.Copy();
        // The enemy is offered as a friend only when both the AddFriend widget and the data
        // provider exist.
        DataProvider dataProvider = DataProvider.Instance;

        if (addFriend != null && dataProvider != null) {
            addFriend.SetFriend (dataProvider.EnemyPublicId, "battle");
        }

        if (panel_tooltips)
            panel_tooltips.SetActive(false);

        if (playTweensOnGameEnd)
            playTweensOnGameEnd.Play(true);

        GameManager gm = GameManager.Instance;
        // The winner is compared against the player team, the enemy team and PlayerTeam.None, and
        // each of the three result objects is toggled to match.
        PlayerTeam winner = gm.GameResult.winner;
        matchResult.victory.SetActive(winner == gm.GetPlayerTeam());
        matchResult.defeat.SetActive(winner == gm.GetEnemyTeam());
        matchResult.draw.SetActive(winner == PlayerTeam.None);

        panel_reward.SetActive(true);
        
        // The result container appears only after resultContainerDelay seconds (5 by default).
        yield return new WaitForSeconds(resultContainerDelay);
        
        resultContainer.SetActive(true);

        // Yields one frame at a time until OnContinueClick clears the flag.
        waitForClick = true;
        while (waitForClick)
            yield return null;

        HideHUD();
        resultContainer.SetActive(false);

        // Only ranked modes get the rank page; other modes skip straight to the scene change.
        if(GameManager.NextGameMode.HasAnyFlag(Common.EGameModeUtils.Flags.Ranked)) {
            rankContainer.SetActive(true);

            // Compared against the copied 'before' profile; neither is changed here.
            ServiceMessages.PlayerProfileData after = gm.GameResult.profile;

            // A new rank of 0 selects the ELO page; any other rank uses the star grid. The draw
            // flag tells a real draw apart from an unchanged result.
            if(after.pub.rank == 0) {
                badgesContainer.SetActive(false);
                eliteContainer.SetActive(true);
                yield return StartCoroutine(ShowElite(before, after, winner == Common.PlayerTeam.None));
            } else {
                badgesContainer.SetActive(true);
                eliteContainer.SetActive(false);
                yield return StartCoroutine(ShowTrophys(before, after, winner == Common.PlayerTeam.None));
            }

            // A second click is needed to leave the rank page.
            tap_to_continue.SetActive(true);
            waitForClick = true;
            while(waitForClick)
            {
                yield return null;
            }
        }

        // Set before loading so the lobby panel opens next.
        PanelHeaderManager.forcePanelToLoad = PanelHeaderManager.PanelTypes.WARLOBBY;

        // Modes whose name contains "Tutorial" do not load GameFlow from here.
        if (!GameManager.NextGameMode.ToString().Contains("Tutorial")) {
            SceneManager.LoadSceneAsync("GameFlow");
        }
    }

    /// <summary>
    /// If the player was not at rank 0 before, they have just entered elite: only the welcome shows
    /// and no ELO change is displayed. Because the check also needs eliteWelcome to be assigned, a
    /// missing welcome object falls through to the ELO display.
    /// </summary>
    private IEnumerator ShowElite(ServiceMessages.PlayerProfileData before, ServiceMessages.PlayerProfileData after, bool draw)
    {
        // Just reached elite => Welcome to elite!
        if(before.pub.rank != 0 && eliteWelcome) {
            eliteWelcome.SetActive(true);
            eliteWin.SetActive(false);
            eliteDraw.SetActive(false);
            eliteLose.SetActive(false);

            yield return new WaitForSeconds(elitePageTimes.waitWelcome);
        } else {
            if (eliteWelcome)
                eliteWelcome.SetActive(false);

            // Exactly one of lose, win or draw is active, chosen by comparing the old and new ELO.
            eliteLose.SetActive(before.pub.elo > after.pub.elo);
            eliteWin.SetActive(before.pub.elo < after.pub.elo);
            eliteDraw.SetActive(before.pub.elo == after.pub.elo);
            
            // The (int) cast truncates, e.g. 1012.7 shows as 1012.
            foreach(UILabel label in eloCurrent)
                label.text = "" + ((int)before.pub.elo);
            // The "+#;-#" format adds the sign, e.g. after 1012.7 and before 1000 gives (int)12.7
            // = 12, shown as "+12"; a drop of 8 shows "-8".
            foreach(UILabel label in eloDifference)
                label.text = ((int)(after.pub.elo - before.pub.elo)).ToString("+#;-#");

            // Negative when the ELO rose, so a value of 0 or less picks waitAfterWin below.
            int victory = before.pub.elo.CompareTo(after.pub.elo);
            if(victory == 0) {
                yield return new WaitForSeconds(elitePageTimes.waitDraw);
            } else {
                // Holds until OnSignal is called; only then does the current label switch to the
                // new ELO.
                waitForSignal = true;
                while(waitForSignal) {
                    yield return null;
                }

                foreach(UILabel label in eloCurrent)
                    label.text = "" + ((int)after.pub.elo);
                yield return new WaitForSeconds(victory <= 0 ? elitePageTimes.waitAfterWin : elitePageTimes.waitAfterLose);
            }
        }
    }

    /// <summary>
    /// Removes every badge from both the main grid and the waiting grid.
    /// </summary>
    private void ClearBadgesGrid()
    {
        gridBadges.transform.DestroyChildren();
        gridWaitingBadges.transform.DestroyChildren();
    }
    /// <summary>
    /// A smaller rank number means a higher rank, with 0 being elite. So a CompareTo result of -1
    /// (new number larger) is handled as a rank down, and a positive result as a rank up.
    /// </summary>
    private IEnumerator ShowTrophys(ServiceMessages.PlayerProfileData before, ServiceMessages.PlayerProfileData after, bool draw)
    {
        rankFlagsCtrl.Initialize(before.pub.rank);

        ClearBadgesGrid();
        
        // RankStars is keyed by the rank as a string and gives how many stars each rank holds.
        int maxStarsBefore = Lanes.Content.RankStars[before.pub.rank.ToString()].stars;
        int maxStarsAfter = Lanes.Content.RankStars[after.pub.rank.ToString()].stars;

        int rankUp = before.pub.rank.CompareTo(after.pub.rank);

        // If not rank up
        if (rankUp == 0) {
            // Same rank: e.g. max 5, before 2, after 4 marks slots 0-1 Current and 2-3 Won, which
            // become the flight targets.
            var otherBadges = CreateStars(maxStarsBefore, before.stars, after.stars);
            var wonBadges = otherBadges.Where(b => b.Type == BadgeRanking.TypeEnum.Won).ToArray();

            int victory = before.stars.CompareTo(after.stars);

            // If draw
            if (victory == 0) {
                // With unchanged stars, a real draw shows the draw message and any other result
                // shows lostNoTrophies.
                GameObject messageGO = draw ? badgePageMessage.draw : badgePageMessage.lostNoTrophies;
                yield return StartCoroutine(SetText(messageGO));
                yield return new WaitForSeconds(badgePageTimes.waitDraw);
            } else {
                

                // If is victory
                if (victory == -1) {
                    // At most two trophies fly: the first to wonBadges[0], and a second to
                    // wonBadges[1] only when more than one star was earned.
                    int earnedStars = after.stars - before.stars;

                    yield return StartCoroutine(SetText(badgePageMessage.winRegular));
                    yield return StartCoroutine(ShowTrophy());
                    SetCurrentTrophyFlyTarget(wonBadges[0]);
                    yield return StartCoroutine(FlyTrophy());
                    
                    // If won trophies in the same round
                    if(earnedStars > 1) {
                        yield return StartCoroutine(SetText(badgePageMessage.winStreak));
                        yield return StartCoroutine(ShowTrophy());
                        SetCurrentTrophyFlyTarget(wonBadges[1]);
                        yield return StartCoroutine(FlyTrophy());
                    }
                } else {
                    yield return StartCoroutine(SetText(badgePageMessage.lost));
                    yield return new WaitForSeconds(badgePageTimes.waitBeforeLose);

                    // Burns the Lost slots, e.g. before 3 and after 2 burns slot 2.
                    foreach(var b in otherBadges.Where(b => b.Type == BadgeRanking.TypeEnum.Lost))
                        b.Burn();
                    
                    yield return new WaitForSeconds(badgePageTimes.waitAfterLose);
                }  // End if is victory
            } // End  if draw
        } else if (rankUp == -1) { // Rank down

            // Rank down, first phase: in the old rank's grid every star the player held is marked
            // Lost (after = 0) and burns. Then the rank flag is downgraded.
            var lostBadges = CreateStars(maxStarsBefore, before.stars, 0);
            yield return StartCoroutine(SetText(badgePageMessage.rankDown));
            
            // Remove only my stars
            var burned = lostBadges.Where(b => b.Type == BadgeRanking.TypeEnum.Lost);
            if(burned.Any()) {

                yield return new WaitForSeconds (badgePageTimes.waitBeforeLose);
                foreach(var b in burned)
                    b.Burn();
            }
            
            yield return new WaitForSeconds(badgePageTimes.waitLoseRank);
            rankFlagsCtrl.Downgrade();
            yield return new WaitForSeconds(badgePageTimes.waitRankDownAnim);

            // Set the badges for a previous arrangement
            var badges = CreateStars(maxStarsAfter, maxStarsAfter, after.stars);

            if (playTweensOnRankDown) {
                playTweensOnRankDown.Play(true);
            }
            yield return new WaitForSeconds(badgePageTimes.waitRankDownReloadGrid);

            // Remove only unused stars
            burned = badges.Where(b => b.Type == BadgeRanking.TypeEnum.Lost);
            if (burned.Any()) {

                yield return new WaitForSeconds(badgePageTimes.waitBeforeLose);
                foreach (var b in burned)
                    b.Burn();
            }

        } else { // Rank up
            // Rank up: currentRemainingStars is what was missing to fill the old rank, and
            // earnedStars adds the stars held in the new rank. E.g. max 5, before 4, after 1 gives
            // remaining 1 and earned 2.
            int currentRemainingStars = maxStarsBefore - before.stars;
            int earnedStars = currentRemainingStars + after.stars;
             
            var badges = CreateStars(maxStarsBefore, before.stars, maxStarsBefore);
            // If the old rank still had room, the first trophy fills its last slot. A second
            // trophy then appears and, after the rank flag upgrades, flies to slot 0 of the new
            // rank's grid.
            if (currentRemainingStars > 0) {

                yield return StartCoroutine(SetText(badgePageMessage.winRegular));
                yield return StartCoroutine(ShowTrophy());
                SetCurrentTrophyFlyTarget(badges[maxStarsBefore - 1]);
                yield return StartCoroutine(FlyTrophy());

                yield return StartCoroutine(SetText(badgePageMessage.winStreak));
                yield return StartCoroutine(ShowTrophy());

                yield return StartCoroutine(SetText(badgePageMessage.rankUp));

                yield return StartCoroutine(rankFlagsCtrl.Upgrade());

                // Rebuilt for the new rank so that slot 0 is a valid target; CreateStars always
                // creates maxStarsAfter badges.
                badges = CreateStars(maxStarsAfter, 0, after.stars);
                SetCurrentTrophyFlyTarget(badges[0]);
                yield return StartCoroutine(FlyTrophy());
            } else {
                // First, increase the trophies
                yield return StartCoroutine(SetText(badgePageMessage.winRegular));
                yield return StartCoroutine(ShowTrophy());
                // Then increase the rank
                yield return StartCoroutine(SetText(badgePageMessage.rankUp));

                yield return StartCoroutine(rankFlagsCtrl.Upgrade());
                

                // Flight to the new rank
                badges = CreateStars(maxStarsAfter, 0, after.stars);
                SetCurrentTrophyFlyTarget(badges[0]);
                yield return StartCoroutine(FlyTrophy());
                // Flight the second star
                if (earnedStars > 1) {
                    yield return StartCoroutine(SetText(badgePageMessage.winStreak));
                    yield return StartCoroutine(ShowTrophy());
                    SetCurrentTrophyFlyTarget(badges[1]);
                    yield return StartCoroutine(FlyTrophy());
                }
            }
        }
    }
    /// <summary>
    /// Waits 0.5 s, spawns the flying badge at the waiting grid's position, stores it in
    /// currentBadge, then starts its glow after waitBeforeWin.
    /// </summary>
    private IEnumerator ShowTrophy()
    {
        yield return new WaitForSeconds(0.5f);

        GameObject flyingBadge = NGUITools.AddChild(badgesContainer, badgePrefabFlying);
        flyingBadge.transform.position = gridWaitingBadges.transform.position;
        currentBadge = flyingBadge.GetComponent<BadgeRankingFlying>();

        yield return new WaitForSeconds(badgePageTimes.waitBeforeWin);
        currentBadge.Glow();
    }
    /// <summary>
    /// Needs currentBadge from a prior ShowTrophy; it is given both the target's transform and the
    /// BadgeRanking it will land on.
    /// </summary>
    private void SetCurrentTrophyFlyTarget(BadgeRanking badgeRanking)
    {
        currentBadge.SetFlightPosition(badgeRanking.transform);
        // After the trophy arrive, the badge will be replaced with the old one
        currentBadge.SetBadge(badgeRanking);
    }
    /// <summary>
    /// Lets the badge glow for badgePageTimes.glow seconds before launching its flight.
    /// </summary>
    private IEnumerator FlyTrophy()
    {
        yield return new WaitForSeconds(badgePageTimes.glow);
        currentBadge.Fly(null);
    }

    /// <summary>
    /// After a fixed 1.5 s it swaps the message and restarts the scale tween from its start, so
    /// each new message animates in again.
    /// </summary>
    private IEnumerator SetText(GameObject target)
    {
        yield return new WaitForSeconds(1.5f);

        badgePageMessage.Set(target);
        messages_parent.GetComponent<TweenScale>().ResetToBeginning();
        messages_parent.GetComponent<TweenScale>().PlayForward();
    }

    #region Badge manipulation

    /// <summary>
    /// Null until the first ShowTrophy call; each call replaces it with the newly spawned badge.
    /// </summary>
    private BadgeRankingFlying currentBadge;

    /// <summary>
    /// Rebuilds the grid as maxStars Shadow badges, then marks them: Current for slots below
    /// before, Won for before..after-1, and Lost for after..before-1. Lost runs after Current and
    /// overrides it. E.g. max 5, before 3, after 1 gives slot 0 Current, 1-2 Lost and 3-4 Shadow.
    /// Every index is capped at maxStars.
    /// </summary>
    private List<BadgeRanking> CreateStars(int maxStars, int before, int after)
    {
        //Destroi os distintivos atuais
        gridBadges.transform.DestroyChildren();

        //Cria os distintivos necessários
        List<BadgeRanking> badges = new List<BadgeRanking>();
        for (int i = 0; i < maxStars; i++)
        {
            GameObject filledBadge = NGUITools.AddChild(gridBadges.gameObject, badgePrefab); // badgePrefab
            BadgeRanking badge = filledBadge.GetComponent<BadgeRanking>();
            badge.Type = BadgeRanking.TypeEnum.Shadow;
            badges.Add(badge);
            // The object name records the slot index and its type, and it is renamed whenever the
            // type changes.
            filledBadge.name = badgePrefab.name + i + "_" + BadgeRanking.TypeEnum.Shadow;
        }

        //O conjunto de distintivos já conquistados passam a ser os iniciais que permanecem
        for (int i = 0; i < before && i < maxStars; i++)
        {
            badges[i].Type = BadgeRanking.TypeEnum.Current;
            badges[i].name = badgePrefab.name + i + "_" + BadgeRanking.TypeEnum.Current;
        }

        for (int i = before; i < after && i < maxStars; i++)
        {
            badges[i].Type = BadgeRanking.TypeEnum.Won;
            badges[i].name = badgePrefab.name + i + "_" + BadgeRanking.TypeEnum.Won;
        }

        for (int i = after; i < before && i < maxStars; i++)
        {
            badges[i].Type = BadgeRanking.TypeEnum.Lost;
            badges[i].name = badgePrefab.name + i + "_" + BadgeRanking.TypeEnum.Lost;
        }

        // Lays out the newly added children in the grid.
        gridBadges.Reposition();

        return badges;
    }

    /// <summary>
    /// Activates the target and plays forward every UITweener beneath it, including those on
    /// inactive children.
    /// </summary>
    void ActivateTweenUI(GameObject target)
    {
        target.SetActive(true);
        UITweener[] tweens = target.GetComponentsInChildren<UITweener>(true);
        foreach(UITweener tween in tweens) {
            tween.PlayForward();
        }
    }
    #endregion

    /// <summary>
    /// Releases whichever click wait is pending and hides the Label_EnemySurrendered child found
    /// under the UI root.
    /// </summary>
    public void OnContinueClick() {
        waitForClick = false;
        NGUITools.GetRoot(this.gameObject).transform.FindChild("Label_EnemySurrendered").gameObject.SetActive(false);
    }

    /// <summary>
    /// Releases the wait in ShowElite so the ELO label can switch to the new value.
    /// </summary>
    public void OnSignal() {
        waitForSignal = false;
    }

    /// <summary>
    /// Stores the current scene name as GameFlow's next scene and then loads GameFlow, so the same
    /// scene is played again.
    /// </summary>
    public void OnRematchClick() {
        GameFlow.NextScene = SceneManager.GetActiveScene().name;
        SceneManager.LoadSceneAsync("GameFlow");
    }
}
