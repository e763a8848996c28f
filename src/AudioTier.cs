/*
 * While music is on and a simulation is running, plays the clip from audioTiers that matches the
 * player's tier, through the parent's AudioSource.
 */
using UnityEngine;
using Common;

public class AudioTier : MonoBehaviour
{
  private AudioSource     audioSource;

  public AudioClip[]      audioTiers;

  public void Start()
  {
    audioSource = GetComponentInParent<AudioSource>();
  }

  public void Update()
  {
    if (SoundSettings.GetMusicLevel() > 0.0f)
    {
      var simulation = GameManager.Instance.GetSimulation();
      if (simulation != null && !simulation.Finished())
      {
        AudioClip oldClip = audioSource.clip;
        // Play is called only when the tier's clip changes, so the same clip is not restarted
        // every frame.
        audioSource.clip = audioTiers[GameManager.Instance.GetPlayerTier()];

        if (oldClip != audioSource.clip)
          audioSource.Play();
      }
    }
  }
}
