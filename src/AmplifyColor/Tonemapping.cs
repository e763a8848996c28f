/*
 * Lists four tonemapping choices; Disabled is zero, so an unset value means disabled.
 */
namespace AmplifyColor
{
	public enum Tonemapping
	{
		Disabled,
		Photographic,
		FilmicHable,
		FilmicACES
	}
}
