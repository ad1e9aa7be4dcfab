using UnityEngine;

/// <summary>
/// The six player colors, indexed by colorId: 0 red, 1 white, 2 green, 3 yellow, 4 black, 5
/// purple (the order the destroy objectives use, 10 + colorId).
/// </summary>
public static class ColorManager
{
	private static readonly Color[] colors = {
		new Color(0.85f, 0.15f, 0.15f, 1f),
		new Color(0.92f, 0.92f, 0.88f, 1f),
		new Color(0.2f, 0.65f, 0.25f, 1f),
		new Color(0.95f, 0.8f, 0.15f, 1f),
		new Color(0.2f, 0.2f, 0.2f, 1f),
		new Color(0.55f, 0.25f, 0.7f, 1f)
	};

	private static readonly string[] hexColors = {
		"#D92626", "#EBEBE0", "#33A640", "#F2CC26", "#333333", "#8C40B3"
	};

	private static readonly string[] nameKeys = {
		"Red", "White", "Green", "Yellow", "Black", "Purple"
	};

	/// <summary>
	/// Any id outside 0 to 5 gives white, the color of a nation with no owner.
	/// </summary>
	public static Color getColor(int colorId) {
		if (colorId < 0 || colorId >= colors.Length) {
			return Color.white;
		}
		return colors[colorId];
	}

	/// <summary>
	/// The color as "#RRGGBB", for rich text such as "&lt;color=#D92626&gt;name&lt;/color&gt;".
	/// </summary>
	public static string getHexColor(int colorId) {
		if (colorId < 0 || colorId >= hexColors.Length) {
			return "#FFFFFF";
		}
		return hexColors[colorId];
	}

	/// <summary>
	/// Half as bright, used to dim the nations outside the continent being reinforced.
	/// </summary>
	public static Color GetDarkenColor(int colorId) {
		Color color = getColor(colorId);
		return new Color(color.r * 0.5f, color.g * 0.5f, color.b * 0.5f, color.a);
	}

	/// <summary>
	/// Localized color name, e.g. for the destroy objective descriptions.
	/// </summary>
	public static string getName(int colorId) {
		if (colorId < 0 || colorId >= nameKeys.Length) {
			return string.Empty;
		}
		return Localization.Instance.Localize(nameKeys[colorId]);
	}
}
