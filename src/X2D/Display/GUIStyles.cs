/*
 * Caches one GUIStyle per name and creates an empty style on the first request, so every name
 * returns a style and changes made to it persist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace X2D.Display
{
	/// <summary>
	/// 名前で引く文字のスタイル ("multi_label", "multi_label_b", "test", "test3")
	/// </summary>
	public static class GUIStyles
	{
		private static readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		public static GUIStyle Get(string name)
		{
			GUIStyle style;
			if (!styles.TryGetValue(name, out style))
			{
				style = new GUIStyle();
				style.name = name;
				styles[name] = style;
			}
			return style;
		}
	}
}
