/*
 * Binds the health and shield bars to the player's invoker, or to the enemy's when isPlayer is
 * false, once GameManager.Instance exists.
 */
using UnityEngine;
using System.Collections;

public class Hud_InvokerHealth : MonoBehaviour
{
    public HealthBar healthBar;
    public ShieldBar shieldBar;
    public bool isPlayer = true;

    void Start()
    {
        StartCoroutine(SetModel());
    }
    
    IEnumerator SetModel()
    {
        // Waits one frame at a time until the game manager exists.
        while (GameManager.Instance == null)
        {
            yield return null;
        }

        Common.GameObject model = isPlayer ? GameManager.Instance.GetPlayerInvoker() : GameManager.Instance.GetEnemyInvoker();
        healthBar.Initialize(model);
        shieldBar.Initialize(model);
    }
}
