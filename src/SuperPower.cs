using UnityEngine;

/// <summary>
/// HUD effect played where an enemy unit fell: the super power charge it gives.
/// </summary>
public class SuperPower : MonoBehaviour
{
    public void StartAt(Vector3 position)
    {
        transform.position = position;
        foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>(true))
        {
            particle.Play();
        }
    }
}
