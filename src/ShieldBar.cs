/// <summary>
/// Shield left of the bound object, against the larger of its shield stat and what it holds.
/// </summary>
public class ShieldBar : GenericBar
{
    protected override float Current(Common.GameObject model)
    {
        return model.ShieldComponent != null ? model.ShieldComponent.shield : 0f;
    }

    protected override float Maximum(Common.GameObject model)
    {
        return UnityEngine.Mathf.Max(model.Stats.shield, Current(model));
    }
}
