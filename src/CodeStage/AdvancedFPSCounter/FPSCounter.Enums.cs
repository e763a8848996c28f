namespace CodeStage.AdvancedFPSCounter
{
	/// <summary>
	/// Describes all possible FPS Counter operating modes.
	/// </summary>
	public enum OperationMode : byte
	{
		/// <summary>
		/// Hides and stops FPSCounter.cs.
		/// </summary>
		Disabled,

		/// <summary>
		/// Stops FPSCounter.cs updates and hides counter's labels.
		/// </summary>
		Background,

		/// <summary>
		/// Full FPSCounter.cs functionality.
		/// </summary>
		Normal
	}
}
