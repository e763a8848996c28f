/*
 * Defines two Unity property attributes, one of which carries a text string.
 */
using UnityEngine;

namespace Lanes
{
	public class ReadOnlyAttribute : PropertyAttribute { }

	public class CommentAttribute : PropertyAttribute
	{
		public CommentAttribute(string text)
		{
			Text = text;
		}

		public string Text { get; set; }
	}
}
