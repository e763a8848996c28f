namespace CodeStage.AdvancedFPSCounter.Labels
{
	/// <summary>
	/// Describes all possible screen location anchors.
	/// </summary>
	public enum LabelAnchor : byte
	{
		/// <summary>
		/// Upper left corner
		/// </summary>
		UpperLeft,

		/// <summary>
		/// Upper right corner
		/// </summary>
		UpperRight,

		/// <summary>
		/// Lower left corner
		/// </summary>
		LowerLeft,

		/// <summary>
		/// Lower right corner
		/// </summary>
		LowerRight,

		/// <summary>
		/// Upper center
		/// </summary>
		UpperCenter,

		/// <summary>
		/// Lower center
		/// </summary>
		LowerCenter
	}
}
