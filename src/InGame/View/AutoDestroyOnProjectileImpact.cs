/*
 * On impact, the object is either destroyed after timeToDestroy or, with waitForParticles, winds
 * down first. In that case its active particle systems and trails are stopped, its meshes hidden,
 * and an AutoDestroyParticle is added that destroys the object once every particle system has died
 * out.
 */
using System.Linq;
using UnityEngine;

namespace InGame.View
{
  /// <summary>
  /// On impact, stops the effects of the object and destroys it once they are over.
  /// </summary>
  internal class AutoDestroyOnProjectileImpact : MonoBehaviour
  {
    public float    timeToDestroy;
    public bool     waitForParticles = true;

    public void OnImpact()
    {
      if (waitForParticles)
      {
        var particleSystems = GetComponentsInChildren<ParticleSystem> ();
        foreach (var ps in particleSystems)
        {
          // With loop off and Stop called, emission ends and the particles already out finish
          // their lifetime, so IsAlive can turn false.
          ps.loop = false;
          ps.Stop();
        }
        
        var trails = GetComponentsInChildren<TrailRenderer> ();
        foreach (var tr in trails)
          tr.enabled = false;

        var meshRenderers = GetComponentsInChildren<MeshRenderer> ();
        foreach (var mr in meshRenderers)
          mr.enabled = false;

        {
          // AddMissingComponent reuses an AutoDestroyParticle already on the object.
          var particle = NGUITools.AddMissingComponent<AutoDestroyParticle>(gameObject);
          particle.timeToDestroy = timeToDestroy;
          particle.destroyAlsoInChilds = true;
        }
      }
      else
      {
        Destroy(gameObject, timeToDestroy);
      }
    }
  }

  /// <summary>
  /// Automatically destroy a particle when its alive property is false.
  /// </summary>
  internal class AutoDestroyParticle : MonoBehaviour
  {
    public bool                 destroyAlsoInChilds = true;
    public float                timeToDestroy = 0.0f;

    ParticleSystem[]            ps;

    void Start()
    {
      ps = destroyAlsoInChilds ? gameObject.GetComponentsInChildren<ParticleSystem>() : gameObject.GetComponents<ParticleSystem>();

      // With no particle systems, the object is hidden instead; an inactive object gets no Update,
      // so this component does not destroy it.
      if (ps.Count() == 0)
      {
        Debug.LogWarning("AutoDestroyParticle: particle system not found " + gameObject.name);

        gameObject.SetActive(false);
        return;
      }
    }

    void Update()
    {
      bool particlesExplosionFinished = true;
      foreach (ParticleSystem p in ps)
      {
        // Destroyed systems count as finished. Destroy is scheduled again each frame once none is
        // alive.
        if (p != null)
        {
          particlesExplosionFinished &= !p.IsAlive();
        }
      }

      if (particlesExplosionFinished)
        Destroy(gameObject, timeToDestroy);
    }
  }
}
