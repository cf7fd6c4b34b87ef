/*
 * Holds the named colours as public static read-only Color fields, each built once at type
 * initialization by FromBytes. FromBytes scales 0 to 255 byte channels to the 0 to 1 floats that
 * Unity's Color holds. Every colour is fully opaque except Transparent. Each field name is the
 * spelling that style sheets and bindings write, and two names may share one value. No field reads
 * another, so the order of the initializers carries no meaning.
 */
using UnityEngine;

namespace Turbine.Unity
{
	/// <summary>
	/// The named colours (the CSS / X11 set) that style sheets and bindings may write by name; the
	/// colour converter looks them up by field name, ignoring case.
	/// </summary>
	public static class KnownColors
	{
		/// <summary>
		/// White with zero alpha, giving (1, 1, 1, 0) after scaling. This differs from Unity's
		/// Color.clear, which is black with zero alpha, so interpolating a colour toward it moves
		/// the colour channels toward 1 rather than 0.
		/// </summary>
		public static readonly Color Transparent = FromBytes(255, 255, 255, 0);
		public static readonly Color AliceBlue = FromBytes(240, 248, 255, 255);
		public static readonly Color AntiqueWhite = FromBytes(250, 235, 215, 255);
		/// <summary>
		/// Same channels as Cyan further down, so both names give an equal Color, (0, 1, 1, 1).
		/// </summary>
		public static readonly Color Aqua = FromBytes(0, 255, 255, 255);
		public static readonly Color Aquamarine = FromBytes(127, 255, 212, 255);
		public static readonly Color Azure = FromBytes(240, 255, 255, 255);
		public static readonly Color Beige = FromBytes(245, 245, 220, 255);
		public static readonly Color Bisque = FromBytes(255, 228, 196, 255);
		/// <summary>
		/// Zero on every colour channel with full alpha: (0, 0, 0, 1).
		/// </summary>
		public static readonly Color Black = FromBytes(0, 0, 0, 255);
		public static readonly Color BlanchedAlmond = FromBytes(255, 235, 205, 255);
		public static readonly Color Blue = FromBytes(0, 0, 255, 255);
		public static readonly Color BlueViolet = FromBytes(138, 43, 226, 255);
		public static readonly Color Brown = FromBytes(165, 42, 42, 255);
		public static readonly Color BurlyWood = FromBytes(222, 184, 135, 255);
		public static readonly Color CadetBlue = FromBytes(95, 158, 160, 255);
		/// <summary>
		/// 127 scales to about 0.498, just under half, unlike the 128 used by Gray; Aquamarine and
		/// Coral also use 127.
		/// </summary>
		public static readonly Color Chartreuse = FromBytes(127, 255, 0, 255);
		public static readonly Color Chocolate = FromBytes(210, 105, 30, 255);
		public static readonly Color Coral = FromBytes(255, 127, 80, 255);
		public static readonly Color CornflowerBlue = FromBytes(100, 149, 237, 255);
		public static readonly Color Cornsilk = FromBytes(255, 248, 220, 255);
		public static readonly Color Crimson = FromBytes(220, 20, 60, 255);
		public static readonly Color Cyan = FromBytes(0, 255, 255, 255);
		public static readonly Color DarkBlue = FromBytes(0, 0, 139, 255);
		public static readonly Color DarkCyan = FromBytes(0, 139, 139, 255);
		public static readonly Color DarkGoldenrod = FromBytes(184, 134, 11, 255);
		/// <summary>
		/// 169 per channel is about 0.663 after scaling, so DarkGray is lighter than Gray at 128;
		/// the values follow the CSS named-colour table rather than the names.
		/// </summary>
		public static readonly Color DarkGray = FromBytes(169, 169, 169, 255);
		public static readonly Color DarkGreen = FromBytes(0, 100, 0, 255);
		public static readonly Color DarkKhaki = FromBytes(189, 183, 107, 255);
		public static readonly Color DarkMagenta = FromBytes(139, 0, 139, 255);
		public static readonly Color DarkOliveGreen = FromBytes(85, 107, 47, 255);
		public static readonly Color DarkOrange = FromBytes(255, 140, 0, 255);
		public static readonly Color DarkOrchid = FromBytes(153, 50, 204, 255);
		public static readonly Color DarkRed = FromBytes(139, 0, 0, 255);
		public static readonly Color DarkSalmon = FromBytes(233, 150, 122, 255);
		public static readonly Color DarkSeaGreen = FromBytes(143, 188, 143, 255);
		public static readonly Color DarkSlateBlue = FromBytes(72, 61, 139, 255);
		public static readonly Color DarkSlateGray = FromBytes(47, 79, 79, 255);
		public static readonly Color DarkTurquoise = FromBytes(0, 206, 209, 255);
		public static readonly Color DarkViolet = FromBytes(148, 0, 211, 255);
		public static readonly Color DeepPink = FromBytes(255, 20, 147, 255);
		public static readonly Color DeepSkyBlue = FromBytes(0, 191, 255, 255);
		public static readonly Color DimGray = FromBytes(105, 105, 105, 255);
		public static readonly Color DodgerBlue = FromBytes(30, 144, 255, 255);
		public static readonly Color Firebrick = FromBytes(178, 34, 34, 255);
		public static readonly Color FloralWhite = FromBytes(255, 250, 240, 255);
		public static readonly Color ForestGreen = FromBytes(34, 139, 34, 255);
		/// <summary>
		/// Same channels as Magenta: red and blue at full, green at zero, so (1, 0, 1, 1).
		/// </summary>
		public static readonly Color Fuchsia = FromBytes(255, 0, 255, 255);
		public static readonly Color Gainsboro = FromBytes(220, 220, 220, 255);
		public static readonly Color GhostWhite = FromBytes(248, 248, 255, 255);
		public static readonly Color Gold = FromBytes(255, 215, 0, 255);
		public static readonly Color Goldenrod = FromBytes(218, 165, 32, 255);
		/// <summary>
		/// 128 / 255 is about 0.502, just above half; Maroon, Green, Navy, Olive, Purple and Teal
		/// also use 128 as their lit channel value.
		/// </summary>
		public static readonly Color Gray = FromBytes(128, 128, 128, 255);
		/// <summary>
		/// Half-intensity green; full green is Lime, so a style sheet that writes Green gets (0,
		/// about 0.502, 0, 1), not (0, 1, 0, 1).
		/// </summary>
		public static readonly Color Green = FromBytes(0, 128, 0, 255);
		public static readonly Color GreenYellow = FromBytes(173, 255, 47, 255);
		public static readonly Color Honeydew = FromBytes(240, 255, 240, 255);
		public static readonly Color HotPink = FromBytes(255, 105, 180, 255);
		public static readonly Color IndianRed = FromBytes(205, 92, 92, 255);
		public static readonly Color Indigo = FromBytes(75, 0, 130, 255);
		public static readonly Color Ivory = FromBytes(255, 255, 240, 255);
		public static readonly Color Khaki = FromBytes(240, 230, 140, 255);
		public static readonly Color Lavender = FromBytes(230, 230, 250, 255);
		public static readonly Color LavenderBlush = FromBytes(255, 240, 245, 255);
		public static readonly Color LawnGreen = FromBytes(124, 252, 0, 255);
		public static readonly Color LemonChiffon = FromBytes(255, 250, 205, 255);
		public static readonly Color LightBlue = FromBytes(173, 216, 230, 255);
		public static readonly Color LightCoral = FromBytes(240, 128, 128, 255);
		public static readonly Color LightCyan = FromBytes(224, 255, 255, 255);
		public static readonly Color LightGoldenrodYellow = FromBytes(250, 250, 210, 255);
		public static readonly Color LightGray = FromBytes(211, 211, 211, 255);
		public static readonly Color LightGreen = FromBytes(144, 238, 144, 255);
		public static readonly Color LightPink = FromBytes(255, 182, 193, 255);
		public static readonly Color LightSalmon = FromBytes(255, 160, 122, 255);
		public static readonly Color LightSeaGreen = FromBytes(32, 178, 170, 255);
		public static readonly Color LightSkyBlue = FromBytes(135, 206, 250, 255);
		public static readonly Color LightSlateGray = FromBytes(119, 136, 153, 255);
		public static readonly Color LightSteelBlue = FromBytes(176, 196, 222, 255);
		public static readonly Color LightYellow = FromBytes(255, 255, 224, 255);
		/// <summary>
		/// The only name here with green at 255 and both red and blue at 0.
		/// </summary>
		public static readonly Color Lime = FromBytes(0, 255, 0, 255);
		public static readonly Color LimeGreen = FromBytes(50, 205, 50, 255);
		public static readonly Color Linen = FromBytes(250, 240, 230, 255);
		public static readonly Color Magenta = FromBytes(255, 0, 255, 255);
		public static readonly Color Maroon = FromBytes(128, 0, 0, 255);
		public static readonly Color MediumAquamarine = FromBytes(102, 205, 170, 255);
		public static readonly Color MediumBlue = FromBytes(0, 0, 205, 255);
		public static readonly Color MediumOrchid = FromBytes(186, 85, 211, 255);
		public static readonly Color MediumPurple = FromBytes(147, 112, 219, 255);
		public static readonly Color MediumSeaGreen = FromBytes(60, 179, 113, 255);
		public static readonly Color MediumSlateBlue = FromBytes(123, 104, 238, 255);
		public static readonly Color MediumSpringGreen = FromBytes(0, 250, 154, 255);
		public static readonly Color MediumTurquoise = FromBytes(72, 209, 204, 255);
		public static readonly Color MediumVioletRed = FromBytes(199, 21, 133, 255);
		public static readonly Color MidnightBlue = FromBytes(25, 25, 112, 255);
		public static readonly Color MintCream = FromBytes(245, 255, 250, 255);
		public static readonly Color MistyRose = FromBytes(255, 228, 225, 255);
		public static readonly Color Moccasin = FromBytes(255, 228, 181, 255);
		public static readonly Color NavajoWhite = FromBytes(255, 222, 173, 255);
		public static readonly Color Navy = FromBytes(0, 0, 128, 255);
		public static readonly Color OldLace = FromBytes(253, 245, 230, 255);
		public static readonly Color Olive = FromBytes(128, 128, 0, 255);
		public static readonly Color OliveDrab = FromBytes(107, 142, 35, 255);
		/// <summary>
		/// 165 / 255 is about 0.647 on green; DarkOrange uses 140 (about 0.549), so the darker name
		/// has the lower green channel.
		/// </summary>
		public static readonly Color Orange = FromBytes(255, 165, 0, 255);
		public static readonly Color OrangeRed = FromBytes(255, 69, 0, 255);
		public static readonly Color Orchid = FromBytes(218, 112, 214, 255);
		public static readonly Color PaleGoldenrod = FromBytes(238, 232, 170, 255);
		public static readonly Color PaleGreen = FromBytes(152, 251, 152, 255);
		public static readonly Color PaleTurquoise = FromBytes(175, 238, 238, 255);
		public static readonly Color PaleVioletRed = FromBytes(219, 112, 147, 255);
		public static readonly Color PapayaWhip = FromBytes(255, 239, 213, 255);
		public static readonly Color PeachPuff = FromBytes(255, 218, 185, 255);
		public static readonly Color Peru = FromBytes(205, 133, 63, 255);
		public static readonly Color Pink = FromBytes(255, 192, 203, 255);
		public static readonly Color Plum = FromBytes(221, 160, 221, 255);
		public static readonly Color PowderBlue = FromBytes(176, 224, 230, 255);
		public static readonly Color Purple = FromBytes(128, 0, 128, 255);
		/// <summary>
		/// Pure red: 255 scales to exactly 1f and 0 to 0f, so the channels come out as (1, 0, 0, 1)
		/// with no rounding.
		/// </summary>
		public static readonly Color Red = FromBytes(255, 0, 0, 255);
		public static readonly Color RosyBrown = FromBytes(188, 143, 143, 255);
		public static readonly Color RoyalBlue = FromBytes(65, 105, 225, 255);
		public static readonly Color SaddleBrown = FromBytes(139, 69, 19, 255);
		public static readonly Color Salmon = FromBytes(250, 128, 114, 255);
		public static readonly Color SandyBrown = FromBytes(244, 164, 96, 255);
		public static readonly Color SeaGreen = FromBytes(46, 139, 87, 255);
		public static readonly Color SeaShell = FromBytes(255, 245, 238, 255);
		public static readonly Color Sienna = FromBytes(160, 82, 45, 255);
		/// <summary>
		/// 192 per channel, about 0.753 after scaling, between DarkGray at 169 and LightGray at
		/// 211.
		/// </summary>
		public static readonly Color Silver = FromBytes(192, 192, 192, 255);
		public static readonly Color SkyBlue = FromBytes(135, 206, 235, 255);
		public static readonly Color SlateBlue = FromBytes(106, 90, 205, 255);
		public static readonly Color SlateGray = FromBytes(112, 128, 144, 255);
		public static readonly Color Snow = FromBytes(255, 250, 250, 255);
		public static readonly Color SpringGreen = FromBytes(0, 255, 127, 255);
		public static readonly Color SteelBlue = FromBytes(70, 130, 180, 255);
		public static readonly Color Tan = FromBytes(210, 180, 140, 255);
		public static readonly Color Teal = FromBytes(0, 128, 128, 255);
		public static readonly Color Thistle = FromBytes(216, 191, 216, 255);
		public static readonly Color Tomato = FromBytes(255, 99, 71, 255);
		public static readonly Color Turquoise = FromBytes(64, 224, 208, 255);
		public static readonly Color Violet = FromBytes(238, 130, 238, 255);
		public static readonly Color Wheat = FromBytes(245, 222, 179, 255);
		/// <summary>
		/// Every channel 255, so (1, 1, 1, 1); Transparent shares these colour channels and differs
		/// only in alpha.
		/// </summary>
		public static readonly Color White = FromBytes(255, 255, 255, 255);
		public static readonly Color WhiteSmoke = FromBytes(245, 245, 245, 255);
		public static readonly Color Yellow = FromBytes(255, 255, 0, 255);
		public static readonly Color YellowGreen = FromBytes(154, 205, 50, 255);
		/// <summary>
		/// Sits after YellowGreen rather than in alphabetical order, which changes nothing because
		/// no initializer depends on another. Its bytes scale to (0.4, 0.2, 0.6, 1) within float
		/// precision, since 102, 51 and 153 are 2, 1 and 3 fifths of 255.
		/// </summary>
		public static readonly Color RebeccaPurple = FromBytes(102, 51, 153, 255);

		/// <summary>
		/// Takes byte parameters, so each int literal in the initializers above must be a constant
		/// from 0 to 255 or the code does not compile. Arguments are passed in the order red,
		/// green, blue, alpha.
		/// </summary>
		private static Color FromBytes(byte r, byte g, byte b, byte a)
		{
			// Divides by 255f, not 256, so 255 maps to exactly 1f and 0 to 0f. The f suffix makes
			// this float division; r / 255 with int operands would give 0 for every value below
			// 255.
			return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
		}
	}
}
