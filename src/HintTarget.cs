using UnityEngine;

/// <summary>
/// The mark a power's hint puts on a unit it would hit: one target, one of several, or none.
/// </summary>
public class HintTarget
{
    public enum TargetState
    {
        Disabled,
        NoTargets,
        KillTarget,
        MultipleTargets
    }

    private readonly GameObject owner;
    private GameObject mark;

    public HintTarget(GameObject owner)
    {
        this.owner = owner;
    }

    /// <summary>
    /// The mark (Resources "Hints/target_" plus the state) is made under the unit the first time
    /// it is needed; Disabled hides it.
    /// </summary>
    public void SetHintState(TargetState state, Color color)
    {
        if (state == TargetState.Disabled)
        {
            if (mark != null)
            {
                mark.SetActive(false);
            }
            return;
        }
        if (mark == null || mark.name != "Hint target " + state)
        {
            if (mark != null)
            {
                Object.Destroy(mark);
            }
            mark = NGUITools.AddChild(owner, Resources.Load("Hints/target_" + state) as GameObject);
            mark.name = "Hint target " + state;
        }
        mark.SetActive(true);
        foreach (Projector projector in mark.GetComponentsInChildren<Projector>(true))
        {
            projector.material.color = color;
        }
    }
}
