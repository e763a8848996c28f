/*
 * Shows the blood widget when the player invoker's health drops, fades its alpha along curve until
 * the curve's last key, then hides it.
 */
using UnityEngine;
using Common;

public class BloodInHud : MonoBehaviour
{
  private float           lastInvokerHealth;
  public UnityEngine.GameObject blood;

  public AnimationCurve   curve;

  private float           delta;
  private bool            doingBloodEffect;

  void Update()
  {
    var simulation = GameManager.Instance.GetSimulation();
    if(simulation == null)
      return;
    
    Common.GameObject invoker = GameManager.Instance.GetPlayerInvoker();
    // lastInvokerHealth starts at 0, so the first reading of a positive health only records it and
    // shows no flash.
    if(invoker != null && lastInvokerHealth != invoker.health)
    {
      if(lastInvokerHealth > invoker.health)
      {
        DoBloodEffect();
      }

      lastInvokerHealth = invoker.health;
    }

    if(doingBloodEffect)
    {
      delta += Time.deltaTime;
      
      blood.GetComponent<UIWidget>().alpha = curve.Evaluate(delta);
      
      // The flash lasts until the curve's last key.
      if(delta >= curve[curve.length - 1].time)
      {
        blood.SetActive(false);
        doingBloodEffect = false;
      }
    }

  }

  private void DoBloodEffect()
  {
    // A hit during a running flash does not restart it.
    if(doingBloodEffect)
      return;

    delta = 0f;
    blood.SetActive(true);
    blood.GetComponent<UIWidget>().alpha = 0f;

    doingBloodEffect = true;
  }
}
