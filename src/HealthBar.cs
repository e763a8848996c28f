/// <summary>
/// Health left of the bound object.
/// </summary>
public class HealthBar : GenericBar
{
    protected override float Current(Common.GameObject model)
    {
        return model.health;
    }

    protected override float Maximum(Common.GameObject model)
    {
        return model.Stats.hp;
    }
}
