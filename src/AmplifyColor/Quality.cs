/*
 * Names two quality levels: Mobile is zero and Standard is one.
 */
namespace AmplifyColor
{
	public enum Quality
	{
		Mobile,
		Standard
	}
}
