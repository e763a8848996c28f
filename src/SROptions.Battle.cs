/// <summary>
/// The battle's debug options, which the debug console's options panel edits; a normal run keeps
/// the defaults.
/// </summary>
public partial class SROptions
{
    public static readonly SROptions Current = new SROptions();

    public bool UnitsAreCubes { get; set; }
    public bool UnitParticles { get; set; } = true;
    public bool TowerParticles { get; set; } = true;
    public bool Minions { get; set; } = true;
    public bool Powerup { get; set; } = true;
    public bool SuperPower { get; set; } = true;
}
