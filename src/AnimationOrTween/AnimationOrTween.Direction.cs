/*
 * Gives the playback direction as a signed integer: Reverse is -1, Toggle is 0 and Forward is 1.
 */
namespace AnimationOrTween
{
public enum Direction
{
	Reverse  = -1,
	Toggle	 =  0,
	Forward  =  1,
}
}
