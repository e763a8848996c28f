namespace CodeStage.AdvancedFPSCounter
{
	/// <summary>
	/// Describes current FPS level.
	/// </summary>
	public enum FPSLevel : byte { Normal, Warning, Critical };
}
