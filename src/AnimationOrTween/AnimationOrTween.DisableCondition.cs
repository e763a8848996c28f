/*
 * Uses the same signs as Direction: -1 disables after reverse, 0 never disables and 1 disables
 * after forward.
 */
namespace AnimationOrTween
{
public enum DisableCondition
{
	DisableAfterReverse = -1,
	DoNotDisable		=  0,
	DisableAfterForward =  1,
}
}
