/*
 * Lists three enable behaviours numbered 0 to 2; DoNothing is the zero default.
 */
namespace AnimationOrTween
{
public enum EnableCondition
{
	DoNothing = 0,
	EnableThenPlay = 1,
	IgnoreDisabledState = 2,
}
}
