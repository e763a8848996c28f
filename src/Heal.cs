/*
 * Spawns two heal particles at the target's lane position when a matching power deploys; they
 * travel in opposite directions along the lane. Heal filters events by its own PowerType flags and
 * gives each HealProjectile its speed, position, lane and globals. Each HealProjectile then moves
 * itself every frame and destroys itself at either end of the lane.
 */
using Common;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class Heal : MonoBehaviour
{
    public GameObject healParticle;
    public float speed;
    public PowerType powerType = PowerType.Active;

    /// <summary>
    /// Compared to Common.PowerType by integer value, so None, Active and Automatic must keep the
    /// same numbers; Both combines the Active and Automatic flags.
    /// </summary>
    public enum PowerType
    {
        None = 0,
        Active = 1 << 0,
        Automatic = 1 << 1,
        Both = Active | Automatic
    }

    public void OnViewDeploy(ViewEventArgs args)
    {
        // Matches equal values, or any power other than None when set to Both.
        if ((int)args.powerType == (int)powerType || (args.powerType != Common.PowerType.None && powerType == PowerType.Both))
        {
            Globals globals = GameManager.Instance.Globals;

            //instantiate 2 projectiles
            Vector3 position = CoreGame.GameUtils.GetPosition(globals, args.target.posx, args.target.lane);

            GameObject leftParticle = Instantiate(healParticle, position, Quaternion.identity) as GameObject;
            HealProjectile leftProjectile = NGUITools.AddMissingComponent<HealProjectile>(leftParticle);
            leftParticle.name = "HealProjectile (L) from " + gameObject.name;
            // The negated speed sends this one toward lower x, while the right one moves toward
            // higher x.
            leftProjectile.speed = -speed;
            leftProjectile.posx = args.target.posx;
            leftProjectile.lane = args.target.lane;
            leftProjectile.globals = globals;

            GameObject rightParticle = Instantiate(healParticle, position, Quaternion.identity) as GameObject;
            HealProjectile rightProjectile = NGUITools.AddMissingComponent<HealProjectile>(rightParticle);
            rightParticle.name = "HealProjectile (R) from " + gameObject.name;
            rightProjectile.speed = speed;
            rightProjectile.posx = args.target.posx;
            rightProjectile.lane = args.target.lane;
            rightProjectile.globals = globals;
        }
    }
}

public class HealProjectile : MonoBehaviour
{
    public float speed;
    public float posx;
    public int lane;

    internal Globals globals;


    private void Update()
    {
        posx += speed * Time.deltaTime;
        gameObject.transform.position = CoreGame.GameUtils.GetPosition(globals, posx, lane);
        // Destroyed once the normalized position reaches 0 or 1, which is either end of the lane.
        float pos = GameUtils.GetNormalizedPosition(globals, posx);
        if (pos <= 0 || pos >= 1)
        {
            Destroy(gameObject);
        }
    }
}
