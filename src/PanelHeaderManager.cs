/*
 * Drives the main menu's panel switching, header buttons, back button and camera placement. Start
 * chooses the panel to show after loading from the static forcePanelToLoad. A coroutine then waits
 * for the profile, the connection, both content sets and at least one army before hiding the
 * loading screens and showing that panel. SetCurrentPanel switches panels by GameObject name: it
 * blocks leaving the army screens while the team has empty slots, and it saves a changed team;
 * SetCameraPosition then moves the camera and sets whether units are clickable. HeroButtonClicked
 * opens the hero profile and remembers the previous panel for the back button.
 */
using System.Collections;
using System.Linq;
using Common;
using ServiceMessages;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class PanelHeaderManager : MonoBehaviour
{
    public enum PanelTypes
    {
        NONE,
        NEWS_FEED,
        ARMY,
        WARLOBBY,
        GATCHA
    }

    public static PanelHeaderManager instance;
    public UIGrid gridButtons;
    public SelectedSpriteController selectedSprite;
    public GameObject currentPanel;
    public GameObject panelProfileHero;
    public GameObject panelLoading;
    public GameObject panelLoadingTemp;
    public GameObject panelNewsFeed;
    public GameObject panelArmy;
    public GameObject panelWarLobby;
    public GameObject panelGatcha;
    public GameObject panelQuests;
    public GameObject panelClans;
    public GameObject panelBackground;
    public GameObject panelWarningTeamEmpty;
    private GameObject panelAfterLoading;
    public GameObject panelAvatar;
    private GameObject targetPanelBackButton;
    public GameObject backButton;
    public MoreOptionsController moreOptions;
    public UITweener avatarWidget;
    /// <summary>
    /// Set true once WaitContentLoaded has shown the first panel.
    /// </summary>
    public bool bInfoLoaded;
    /// <summary>
    /// True only while the army or hero profile panel is current, as set by SetCameraPosition and
    /// HeroButtonClicked.
    /// </summary>
    public bool bClickableUnit;
    /// <summary>
    /// Static, so it can be set before this scene loads. NONE and WARLOBBY both lead to the war
    /// lobby.
    /// </summary>
    public static PanelTypes forcePanelToLoad;

    public GameObject panelWaitingMatch;

    private GameObject[] menuButtons;

    public UIToggle gemsToggle;

    private void  Awake()
    {
        instance = this;
        Messenger<Parameters>.AddListener(MessengerEventsEnum.MENU_PANEL_VISIBLE,
            new System.Action<Parameters>(OnPanelVisible));

        // Room for seven buttons. SetButtons fills them in grid child order, so the grid must hold
        // at most seven children.
        menuButtons = new GameObject[7];
        backButton.SetActive(false);
    }

    private void Start()
    {
        SetButtons();
        ForcePanelAfterLoading();

        // currentPanel starts as the news feed so name comparisons have a panel before loading
        // completes. WaitContentLoaded replaces it with the chosen panel.
        currentPanel = panelNewsFeed;
        panelAvatar.SetActive(false);
        GetComponent<LabelsManager>().enabled = true;
        StartCoroutine(WaitContentLoaded());
    }

    private void SetButtons()
    {
        int i = 0;
        foreach (Transform t in gridButtons.GetChildList())
        {
            menuButtons[i] = t.gameObject;
            i++;
        }
        gridButtons.Reposition();

    }

    private void ForcePanelAfterLoading()
    {
        if (forcePanelToLoad == PanelTypes.NONE || forcePanelToLoad == PanelTypes.WARLOBBY)
        {
            SetPanelAfterLoading(panelWarLobby);
        }
        else if (forcePanelToLoad == PanelTypes.NEWS_FEED)
        {
            SetPanelAfterLoading(panelNewsFeed);
        }
        else if (forcePanelToLoad == PanelTypes.ARMY)
        {
            SetPanelAfterLoading(panelArmy);
        }
        else if (forcePanelToLoad == PanelTypes.GATCHA)
        {
            SetPanelAfterLoading(panelGatcha);
        }
    }

    

    private void OnDestroy()
    {
        // A new delegate for the same method and instance compares equal to the one added in
        // Awake, so it identifies that listener.
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.MENU_PANEL_VISIBLE,
            new System.Action<Parameters>(OnPanelVisible));
    }

    private IEnumerator WaitContentLoaded()
    {
        while (PlayerProfile.Instance.data == null || !Lanes.ClientSession.IsConnected || !Lanes.Content.Downloaded ||
               !Lanes.CoreContent.Downloaded)
        {
            yield return null;
        }
        // Also waits for at least one army, since the team screens index into armies by
        // currentArmy.
        while (PlayerProfile.Instance.data.armies.Count < 1)
        {
            yield return null;
        }

        panelLoading.SetActive(false);
        panelLoadingTemp.SetActive(false);
        panelBackground.SetActive(false);
        panelAfterLoading.SetActive(true);
        panelAvatar.SetActive(true);
        GetComponent<LabelsManager>().UpdateValues();

        // HideBackButton checks currentPanel, which at this point is still the panel set before
        // loading.
        if (panelAfterLoading.name != "Panel Profile Hero")
        {
            HideBackButton();
        }

        currentPanel = panelAfterLoading;
        SetCameraPosition();

        bInfoLoaded = true;
    }

    public void SetCurrentPanel(GameObject newCurrentPanel, GameObject buttonObj)
    {
        // Panels are compared by name, not by reference. Reselecting the current panel does
        // nothing, not even the broadcast.
        if (newCurrentPanel.name == currentPanel.name)
        {
            return;
        }

        var parameters = new Parameters();
        parameters.Add("name", newCurrentPanel.name);
        Messenger<Parameters>.Broadcast(MessengerEventsEnum.MENU_PANEL_CHANGED, parameters);

        if (newCurrentPanel.name == "Panel Army")
        {
            if (Tutorial.Instance != null && !Tutorial.Instance.IsTutorialCompleted("ShowCollectionVideo"))
            {
                // Example: with six or more units above level 0 and the collection video tutorial
                // not completed, entering the army panel restarts the tutorial on that step.
                var count =
                    PlayerProfile.Instance.data.units
                                 .Where(unit => unit.level > 0)
                                 .Count();
                if (count >= 6)
                {
                    Tutorial.Instance.ResetCurrent(true);
                    Tutorial.Instance.tutorialId = "ShowCollectionVideo";
                }
            }
        }

        // Leaving the army panel, or leaving the hero profile for anything but the army, checks
        // the team. An incomplete team shows the warning and aborts with currentPanel unchanged,
        // after the change broadcast above has already gone out. A complete but changed team is
        // saved.
        if (currentPanel.name == "Panel Army" ||
            (currentPanel.name == "Panel Profile Hero" && newCurrentPanel.name != "Panel Army"))
        {
            if (GridTeamManager.instance != null && !GridTeamManager.instance.AllSlotsFilled())
            {
                panelWarningTeamEmpty.SetActive(true);
                return;
            }
            if (GridTeamManager.instance != null && GridTeamManager.instance.TeamHasChanged())
            {
                SaveTeamConfig();
            }
        }

        if (moreOptions)
        {
            moreOptions.Hide();
        }

        HideBackButton();
        
        if (buttonObj != null)
        {
            selectedSprite.OnButtonClicked(buttonObj);
        }

        // The old panel is hidden before currentPanel is replaced. The background is hidden here,
        // and SetCameraPosition shows it again for panels without a dedicated camera position.
        NGUITools.SetActive(currentPanel, false);
        currentPanel = newCurrentPanel;
        NGUITools.SetActive(panelBackground, false);
        SetCameraPosition();
    }

    private void OnPanelVisible(Parameters parameters)
    {
        if (currentPanel != null)
        {
            currentPanel.SetActive(parameters.ParseBool("visible", true));
        }
    }

    private void SetCameraPosition()
    {
        // Camera position is chosen by panel name. Only the army and hero profile panels allow
        // clicking units. Any other name uses the NULL position and shows the background.
        if (currentPanel.name == "Panel Gatcha" || currentPanel.name == "Panel Altar")
        {
            MainMenuCamera.instance.SetCameraPosition(MainMenuCamera.CameraPositions.GATCHA, 2f, 7f);
            bClickableUnit = false;
        }
        else if (currentPanel.name == "Panel War Lobby")
        {
            MainMenuCamera.instance.SetCameraPosition(MainMenuCamera.CameraPositions.WAR_LOBBY, 2f, 7f);
            bClickableUnit = false;
        }
        else if (currentPanel.name == "Panel Army" || currentPanel.name == "Panel Profile Hero")
        {
            MainMenuCamera.instance.SetCameraPosition(MainMenuCamera.CameraPositions.HERO_PROFILE, 2f, 7f);
            bClickableUnit = true;
        }
        else
        {
            MainMenuCamera.instance.SetCameraPosition(MainMenuCamera.CameraPositions.NULL, 2f, 7f);
            panelBackground.SetActive(true);
            bClickableUnit = false;
        }

        MainMenuController.instance.SetNewState(currentPanel);
    }

    /// <summary>
    /// Builds an ArmyUpdate from the grid's current army. A team with duplicate heroes is rejected
    /// before sending. Otherwise the update is sent to the server, applied locally through
    /// Model.Army.OnArmyUpdate, and then the army is stored into the profile's current army slot.
    /// </summary>
    public void SaveTeamConfig()
    {
        if (GridTeamManager.instance == null)
        {
            return;
        }

        var message = new ArmyUpdate();
        message.index = PlayerProfile.Instance.data.currentArmy;
        var army = GridTeamManager.instance.GetUpdatedArmy();
        
        message.heroes = army.heroes;

        if (IsAnyDuplicatedHero(army))
        {
            Debug.Log("Error: Duplicated heroes found!");
            return;
        }

        var armyUpdateMessage = Message.Create("ArmyUpdate");
        message.Serialize(armyUpdateMessage);
        Lanes.ClientSession.instance.Send(armyUpdateMessage);
        Model.Army.OnArmyUpdate(armyUpdateMessage, PlayerProfile.Instance.data, Lanes.Content.Parser);
        SaveCurrentData();
    }

    private bool IsAnyDuplicatedHero(Army army)
    {
        // Groups heroes by value. For example, heroes [a, b, a] give group a a count of 2, so the
        // result is true.
        var groups = army.heroes.GroupBy(o => o);
        return groups.Any(g => g.Count() > 1);
    }

    public void SaveCurrentData()
    {
        if (GridTeamManager.instance == null)
        {
            return;
        }
        var army = GridTeamManager.instance.GetUpdatedArmy();
        PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy] = army;
    }

    public void SetButtonSelected(string buttonName)
    {
        // Uses SendMessage to run the button's own OnClick handler, as if the user had clicked it.
        // A name that matches no button does nothing.
        var btn = menuButtons.FirstOrDefault(b => b.name == buttonName);
        if (btn != null)
        {
            btn.SendMessage("OnClick");
        }
    }

    public void openShopGems()
    {
        SetButtonSelected("Button Gatcha");
        StartCoroutine(GoToGems());
    }

    /// <summary>
    /// Waiting for the end of the frame lets the gatcha button click take effect before the gems
    /// toggle is clicked.
    /// </summary>
    private IEnumerator GoToGems()
    {
        yield return new WaitForEndOfFrame();
        gemsToggle.GetComponent<UIButton>().SendMessage("OnClick");
        yield break;
    }

    public void SetPanelAfterLoading(GameObject newPanelAfterLoading)
    {
        panelAfterLoading = newPanelAfterLoading;

        // The temporary loading panel is shown only when the profile singleton exists. A null
        // argument falls back to the current panel.
        if (PlayerProfile.Instance != null)
        {
            panelLoadingTemp.SetActive(true);
        }

        if (panelAfterLoading == null)
        {
            panelAfterLoading = currentPanel;
        }
    }

    public void HeroButtonClicked(string heroName, bool bSave, bool bHeroUnlocked = false)
    {
        // Sets the shared hero id, loads that hero's model through the camera and switches to the
        // profile. bSave also saves the team configuration.
        CurrentHero.id = heroName;
        MainMenuCamera.instance.LoadProfileHeroObj(CurrentHero.id);
        ShowProfilePanel();
        bClickableUnit = true;
        if (bSave)
        {
            SaveTeamConfig();
        }
        
    }

    /// <summary>
    /// Records the current panel as the back target before replacing it. Unlike SetCurrentPanel,
    /// this skips the team checks and camera repositioning and notifies MainMenuController
    /// directly.
    /// </summary>
    private void ShowProfilePanel()
    {
        SetBackButtonTarget(currentPanel);
        currentPanel.SetActive(false);
        currentPanel = panelProfileHero;
        panelLoadingTemp.SetActive(false);
        panelBackground.SetActive(false);
        avatarWidget.gameObject.SetActive(false);
        MainMenuController.instance.SetNewState(panelProfileHero);
    }

    /// <summary>
    /// GoToFight and GoToTraining both hide the current panel, show loading and, after the end of
    /// the frame, show the waiting-match panel. Only GoToFight sets NextGameMode.
    /// </summary>
    public void GoToFight(EGameMode mode)
    {
        panelLoading.SetActive(true);
        panelBackground.SetActive(true);
        currentPanel.SetActive(false);
        GameManager.NextGameMode = mode;
        StartCoroutine(LoadMainScene());
    }

    public void GoToTraining()
    {
        panelLoading.SetActive(true);
        panelBackground.SetActive(true);
        currentPanel.SetActive(false);
        StartCoroutine(LoadMainScene());
    }

    private IEnumerator LoadMainScene()
    {
        yield return new WaitForEndOfFrame();
        panelWaitingMatch.SetActive(true);
    }

    public void SetBackButtonTarget(GameObject targetPanel)
    {
        targetPanelBackButton = targetPanel;
        backButton.SetActive(true);
        avatarWidget.PlayForward();
    }

    public void OnBackButtonPressed()
    {
        // Reactivates this object, then restores the panel recorded by SetBackButtonTarget as
        // current and repositions the camera.
        gameObject.SetActive(true);
        HideBackButton();
        currentPanel.SetActive(false);
        targetPanelBackButton.SetActive(true);
        currentPanel = targetPanelBackButton;
        avatarWidget.gameObject.SetActive(true);
        SetCameraPosition();
    }

    public void HideBackButton()
    {
        // Acts only while the hero profile is current. It hides the button and reverses the avatar
        // tween that SetBackButtonTarget played forward.
        if (currentPanel.name == "Panel Profile Hero")
        {
            backButton.SetActive(false);
            avatarWidget.PlayReverse();
        }
    }
}
