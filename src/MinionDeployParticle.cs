using UnityEngine;

/// <summary>
/// HUD effect played where one of the local player's heroes fell: the minions it gives.
/// </summary>
public class MinionDeployParticle : MonoBehaviour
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
