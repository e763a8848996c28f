/*
 * Chooses which panel a loading screen shows each time it is enabled, using static flags shared by
 * all instances.
 */
using UnityEngine;

public class LoadingTips : MonoBehaviour {
    public GameObject logo;
    public GameObject email;
    public GameObject tips;
    static bool showTips;
    static bool firstTime = true;

    public static void Reset() {
        firstTime = true;
    }

    public static void Show() {
        showTips = true;
    }

    void OnEnable() {
        if (Tutorial.Running) {
            // In the tutorial the logo shows on the first enable and tips on every later one,
            // until Reset is called.
            logo.SetActive(firstTime);
            tips.SetActive(!firstTime);
            firstTime = false;
        } else {
            if (Time.realtimeSinceStartup > 20 && Downloader.AllDownloaded) {
                showTips = true;
            }
            logo.SetActive(!showTips);
            email.SetActive(!showTips);
            tips.SetActive(showTips);
            // Each request is used once, so the next enable shows the logo and email again unless
            // Show is called or the time and download check passes.
            showTips = false;
        }
    }
}
