/*
 * Waits until the player profile and both content sets are loaded, then chooses the first scene to
 * open. If the "tutorial" pref holds "True" and a Tutorial instance exists, it walks an ordered
 * list of tutorial steps and starts the first one not yet completed. Starting a step sets up a bot
 * battle config and loads that step's scene. In every other case (tutorials disabled, no Tutorial
 * instance, or every step done) it loads NextScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SceneManagement;
using UnityEngine.Profiling;
using Common;
using Lanes;


public class GameFlow : MonoBehaviour
{
    /// <summary>
    /// Static, so its value survives scene loads; every path below that loads a scene resets it to
    /// "Main_Menu", so any other target is used for one load only.
    /// </summary>
    public static string NextScene = "Main_Menu";

    IEnumerator Start()
    {
        PlayerProfile profile = PlayerProfile.Instance;

        // Polls once per frame and never ends while any of the three stays unready.
        while (profile.data == null || Content.Downloaded == false || CoreContent.Downloaded == false)
        {
            yield return null;
        }
            

        // Wait for other asynchrounous stuff to be processed
        for (int i = 0; i < 3; ++i)
            yield return new WaitForEndOfFrame();
            

        // Check if player has completed the tutorials and if not start the first unfinished one.
        Debug.Log("language started ->" + InGame.Utils.LocUtils.GetLanguage());

        bool loadingLevel = false;
        // Only the exact string "True" (bool.TrueString) enables tutorials; any other stored value
        // goes to the else branch, which disables the Tutorial component.
        string tutorialPrefs = PlayerPrefs.GetString("tutorial", Tutorial.DefaultEnabledState);
        Debug.Log("Tutorial enabled: " + tutorialPrefs);
        if (tutorialPrefs == bool.TrueString)
        {
            if (Tutorial.Instance == null)
            {
                Debug.LogError("Tutorial object not found! Check if it's enabled in your scene.");
            }
            // When the instance is missing, the error above is logged and loadingLevel stays
            // false, so NextScene is still loaded at the end.
            if (Tutorial.Instance != null)
            {
                // List order is the play order; each value is the scene in which that step runs.
                List<KeyValuePair<string, string>> tutorials =
                    new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("FirstBattle", "Battle_castles"),
                    new KeyValuePair<string, string>("AfterFirstBattle", "Main_Menu"),
                    new KeyValuePair<string, string>("SecondBattle", "Battle_castles"),
                    new KeyValuePair<string, string>("ClaimMission", "Main_Menu"),
                    new KeyValuePair<string, string>("ShowAltar", "Main_Menu"),
                    new KeyValuePair<string, string>("ThirdBattle", "Battle_castles"),
                    new KeyValuePair<string, string>("CongratsEndTutorial", "Main_Menu"),
                };

                // When these four battle tutorials are complete, every step key is marked
                // complete, saved and reloaded into Tutorial, so the search below finds nothing
                // and NextScene loads instead.
                if (Tutorial.Instance.IsTutorialCompleted("1_Battle") && Tutorial.Instance.IsTutorialCompleted("3_Battle") && Tutorial.Instance.IsTutorialCompleted("5_Battle") && Tutorial.Instance.IsTutorialCompleted("7_Battle"))
                {
                    foreach (var pair in tutorials)
                    {
                        PlayerProfile.Instance.data.completed_tutorials.Add(pair.Key);
                    }
                    PlayerProfile.Instance.Save();
                    Tutorial.Instance.RefreshFromProfile();
                }

                // Go over all tutorials and find the first one
                Debug.Log("Searching next tutorial");
                foreach (var pair in tutorials)
                {
                    if (!Tutorial.Instance.IsTutorialCompleted(pair.Key))
                    {
                        // Reset runs before tutorialId is set, so the new id is not cleared.
                        Tutorial.Instance.Reset();
                        Tutorial.Instance.tutorialId = pair.Key;
                        // Only the three battle steps set a game mode; menu steps leave
                        // NextGameMode as it was.
                        if(pair.Key == "FirstBattle"){
                            GameManager.NextGameMode = Common.EGameMode.Tutorial0;
                        }
                        else if(pair.Key == "SecondBattle"){
                            GameManager.NextGameMode = Common.EGameMode.Tutorial1;
                        }
                        else if(pair.Key == "ThirdBattle"){
                            GameManager.NextGameMode = Common.EGameMode.Tutorial2;
                        }

                        GameManager.PlayAgainstBot = true;
                        // The config holds only the local player's profile data.
                        ServiceMessages.BattleConfig battleConfig = BattleConfigurator.CreateConfig(new ServiceMessages.PlayerProfileData[1] {profile.data}, Content.Parser);
                        battleConfig.sceneId = "Tutorial";
                        PhotonGameClient.BattleConfig = battleConfig;
                        PhotonGameClient.RoomId = string.Empty;
                        string scene = pair.Value;
                        // Every value in the list is non-empty, so for these steps the scene
                        // always loads here.
                        if (scene != string.Empty)
                        {
                            SceneManager.LoadSceneAsync(scene);
                            NextScene = "Main_Menu";
                            loadingLevel = true;
                        }
                        Debug.Log(string.Format("Starting tutorial '{0}' in scene '{1}'", pair.Key, scene));
                        // Stops after the first unfinished step, so only one tutorial starts per
                        // run.
                        break;

                    }
                }
            }

        }
        else
        {
            if (Tutorial.Instance != null)
                Tutorial.Instance.enabled = false;
        }

        // Skipped when a tutorial scene is already loading, so only one LoadSceneAsync call is
        // made.
        if (!loadingLevel)
        {
            Debug.Log(string.Format("Loading scene '{0}'", NextScene));
            SceneManager.LoadSceneAsync(NextScene);
            NextScene = "Main_Menu";
        }

    }
}
