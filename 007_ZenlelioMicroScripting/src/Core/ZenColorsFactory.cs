/*
 * Exposes a fixed set of named colours to scripts through a COM-visible object. Each read goes
 * straight to the static member of ZenColors with the same name, so ZenColors is the single source
 * of the colour values and this class only adds an instance surface that COM callers can reach.
 * Deriving from StandardOleMarshalObject means COM clients in other apartments call it through a
 * standard marshalled proxy, with calls running on the thread that created the object. Scripts
 * normally get the instance from the Colors property of ZenObjectFactory.
 */
namespace Zenlelio.Micro.Scripting.Core {
	using System.Runtime.InteropServices;

	/// <summary>
	/// Instance properties are needed because COM and script clients reach members through an
	/// object and cannot call static members, so this class re-exposes the static ZenColors set. It
	/// keeps no state of its own, so every instance behaves the same. ZenObjectFactory.Colors
	/// creates one instance on first use and hands out that same instance afterwards.
	/// </summary>
	public class ZenColorsFactory : StandardOleMarshalObject {
		/// <summary>
		/// Every property follows one pattern: a getter with no setter that forwards to the static
		/// ZenColors member of the same name. A script assignment such as Colors.Red = x therefore
		/// fails. Adding a colour means adding the static member to ZenColors first, then a
		/// matching line here, or this class will not compile.
		/// </summary>
		public ZenColor AliceBlue { get { return ZenColors.AliceBlue; } }
		public ZenColor AntiqueWhite { get { return ZenColors.AntiqueWhite; } }
		public ZenColor Aqua { get { return ZenColors.Aqua; } }
		public ZenColor Aquamarine { get { return ZenColors.Aquamarine; } }
		public ZenColor Azure { get { return ZenColors.Azure; } }
		public ZenColor Beige { get { return ZenColors.Beige; } }
		public ZenColor Bisque { get { return ZenColors.Bisque; } }
		public ZenColor Black { get { return ZenColors.Black; } }
		public ZenColor BlanchedAlmond { get { return ZenColors.BlanchedAlmond; } }
		public ZenColor Blue { get { return ZenColors.Blue; } }
		public ZenColor BlueViolet { get { return ZenColors.BlueViolet; } }
		public ZenColor Brown { get { return ZenColors.Brown; } }
		public ZenColor BurlyWood { get { return ZenColors.BurlyWood; } }
		public ZenColor CadetBlue { get { return ZenColors.CadetBlue; } }
		public ZenColor Chartreuse { get { return ZenColors.Chartreuse; } }
		public ZenColor Chocolate { get { return ZenColors.Chocolate; } }
		public ZenColor Coral { get { return ZenColors.Coral; } }
		public ZenColor CornflowerBlue { get { return ZenColors.CornflowerBlue; } }
		public ZenColor Cornsilk { get { return ZenColors.Cornsilk; } }
		public ZenColor Crimson { get { return ZenColors.Crimson; } }
		/// <summary>
		/// Cyan and Aqua are separate properties that read separate ZenColors members. Nothing in
		/// this class ties their values together.
		/// </summary>
		public ZenColor Cyan { get { return ZenColors.Cyan; } }
		public ZenColor DarkBlue { get { return ZenColors.DarkBlue; } }
		public ZenColor DarkCyan { get { return ZenColors.DarkCyan; } }
		public ZenColor DarkGoldenrod { get { return ZenColors.DarkGoldenrod; } }
		public ZenColor DarkGray { get { return ZenColors.DarkGray; } }
		public ZenColor DarkGreen { get { return ZenColors.DarkGreen; } }
		public ZenColor DarkKhaki { get { return ZenColors.DarkKhaki; } }
		public ZenColor DarkMagenta { get { return ZenColors.DarkMagenta; } }
		public ZenColor DarkOliveGreen { get { return ZenColors.DarkOliveGreen; } }
		public ZenColor DarkOrange { get { return ZenColors.DarkOrange; } }
		public ZenColor DarkOrchid { get { return ZenColors.DarkOrchid; } }
		public ZenColor DarkRed { get { return ZenColors.DarkRed; } }
		public ZenColor DarkSalmon { get { return ZenColors.DarkSalmon; } }
		public ZenColor DarkSeaGreen { get { return ZenColors.DarkSeaGreen; } }
		public ZenColor DarkSlateBlue { get { return ZenColors.DarkSlateBlue; } }
		public ZenColor DarkSlateGray { get { return ZenColors.DarkSlateGray; } }
		public ZenColor DarkTurquoise { get { return ZenColors.DarkTurquoise; } }
		public ZenColor DarkViolet { get { return ZenColors.DarkViolet; } }
		public ZenColor DeepPink { get { return ZenColors.DeepPink; } }
		public ZenColor DeepSkyBlue { get { return ZenColors.DeepSkyBlue; } }
		public ZenColor DimGray { get { return ZenColors.DimGray; } }
		public ZenColor DodgerBlue { get { return ZenColors.DodgerBlue; } }
		public ZenColor Firebrick { get { return ZenColors.Firebrick; } }
		public ZenColor FloralWhite { get { return ZenColors.FloralWhite; } }
		public ZenColor ForestGreen { get { return ZenColors.ForestGreen; } }
		public ZenColor Fuchsia { get { return ZenColors.Fuchsia; } }
		public ZenColor Gainsboro { get { return ZenColors.Gainsboro; } }
		public ZenColor GhostWhite { get { return ZenColors.GhostWhite; } }
		public ZenColor Gold { get { return ZenColors.Gold; } }
		public ZenColor Goldenrod { get { return ZenColors.Goldenrod; } }
		/// <summary>
		/// Gray, DarkGray, DimGray, LightGray and the slate greys each bind to their ZenColors
		/// member by exact name, so the spelling must match letter for letter, Gray with an a.
		/// </summary>
		public ZenColor Gray { get { return ZenColors.Gray; } }
		public ZenColor Green { get { return ZenColors.Green; } }
		public ZenColor GreenYellow { get { return ZenColors.GreenYellow; } }
		public ZenColor Honeydew { get { return ZenColors.Honeydew; } }
		public ZenColor HotPink { get { return ZenColors.HotPink; } }
		public ZenColor IndianRed { get { return ZenColors.IndianRed; } }
		public ZenColor Indigo { get { return ZenColors.Indigo; } }
		public ZenColor Ivory { get { return ZenColors.Ivory; } }
		public ZenColor Khaki { get { return ZenColors.Khaki; } }
		public ZenColor Lavender { get { return ZenColors.Lavender; } }
		public ZenColor LavenderBlush { get { return ZenColors.LavenderBlush; } }
		public ZenColor LawnGreen { get { return ZenColors.LawnGreen; } }
		public ZenColor LemonChiffon { get { return ZenColors.LemonChiffon; } }
		public ZenColor LightBlue { get { return ZenColors.LightBlue; } }
		public ZenColor LightCoral { get { return ZenColors.LightCoral; } }
		public ZenColor LightCyan { get { return ZenColors.LightCyan; } }
		public ZenColor LightGoldenrodYellow { get { return ZenColors.LightGoldenrodYellow; } }
		public ZenColor LightGray { get { return ZenColors.LightGray; } }
		public ZenColor LightGreen { get { return ZenColors.LightGreen; } }
		public ZenColor LightPink { get { return ZenColors.LightPink; } }
		public ZenColor LightSalmon { get { return ZenColors.LightSalmon; } }
		public ZenColor LightSeaGreen { get { return ZenColors.LightSeaGreen; } }
		public ZenColor LightSkyBlue { get { return ZenColors.LightSkyBlue; } }
		public ZenColor LightSlateGray { get { return ZenColors.LightSlateGray; } }
		public ZenColor LightSteelBlue { get { return ZenColors.LightSteelBlue; } }
		public ZenColor LightYellow { get { return ZenColors.LightYellow; } }
		public ZenColor Lime { get { return ZenColors.Lime; } }
		public ZenColor LimeGreen { get { return ZenColors.LimeGreen; } }
		public ZenColor Linen { get { return ZenColors.Linen; } }
		/// <summary>
		/// Magenta and Fuchsia are likewise independent properties; any equality between them comes
		/// only from ZenColors.
		/// </summary>
		public ZenColor Magenta { get { return ZenColors.Magenta; } }
		public ZenColor Maroon { get { return ZenColors.Maroon; } }
		public ZenColor MediumAquamarine { get { return ZenColors.MediumAquamarine; } }
		public ZenColor MediumBlue { get { return ZenColors.MediumBlue; } }
		public ZenColor MediumOrchid { get { return ZenColors.MediumOrchid; } }
		public ZenColor MediumPurple { get { return ZenColors.MediumPurple; } }
		public ZenColor MediumSeaGreen { get { return ZenColors.MediumSeaGreen; } }
		public ZenColor MediumSlateBlue { get { return ZenColors.MediumSlateBlue; } }
		public ZenColor MediumSpringGreen { get { return ZenColors.MediumSpringGreen; } }
		public ZenColor MediumTurquoise { get { return ZenColors.MediumTurquoise; } }
		public ZenColor MediumVioletRed { get { return ZenColors.MediumVioletRed; } }
		public ZenColor MidnightBlue { get { return ZenColors.MidnightBlue; } }
		public ZenColor MintCream { get { return ZenColors.MintCream; } }
		public ZenColor MistyRose { get { return ZenColors.MistyRose; } }
		public ZenColor Moccasin { get { return ZenColors.Moccasin; } }
		public ZenColor NavajoWhite { get { return ZenColors.NavajoWhite; } }
		public ZenColor Navy { get { return ZenColors.Navy; } }
		public ZenColor OldLace { get { return ZenColors.OldLace; } }
		public ZenColor Olive { get { return ZenColors.Olive; } }
		public ZenColor OliveDrab { get { return ZenColors.OliveDrab; } }
		public ZenColor Orange { get { return ZenColors.Orange; } }
		public ZenColor OrangeRed { get { return ZenColors.OrangeRed; } }
		public ZenColor Orchid { get { return ZenColors.Orchid; } }
		public ZenColor PaleGoldenrod { get { return ZenColors.PaleGoldenrod; } }
		public ZenColor PaleGreen { get { return ZenColors.PaleGreen; } }
		public ZenColor PaleTurquoise { get { return ZenColors.PaleTurquoise; } }
		public ZenColor PaleVioletRed { get { return ZenColors.PaleVioletRed; } }
		public ZenColor PapayaWhip { get { return ZenColors.PapayaWhip; } }
		public ZenColor PeachPuff { get { return ZenColors.PeachPuff; } }
		public ZenColor Peru { get { return ZenColors.Peru; } }
		public ZenColor Pink { get { return ZenColors.Pink; } }
		public ZenColor Plum { get { return ZenColors.Plum; } }
		public ZenColor PowderBlue { get { return ZenColors.PowderBlue; } }
		public ZenColor Purple { get { return ZenColors.Purple; } }
		public ZenColor Red { get { return ZenColors.Red; } }
		public ZenColor RosyBrown { get { return ZenColors.RosyBrown; } }
		public ZenColor RoyalBlue { get { return ZenColors.RoyalBlue; } }
		public ZenColor SaddleBrown { get { return ZenColors.SaddleBrown; } }
		public ZenColor Salmon { get { return ZenColors.Salmon; } }
		public ZenColor SandyBrown { get { return ZenColors.SandyBrown; } }
		public ZenColor SeaGreen { get { return ZenColors.SeaGreen; } }
		public ZenColor SeaShell { get { return ZenColors.SeaShell; } }
		public ZenColor Sienna { get { return ZenColors.Sienna; } }
		public ZenColor Silver { get { return ZenColors.Silver; } }
		public ZenColor SkyBlue { get { return ZenColors.SkyBlue; } }
		public ZenColor SlateBlue { get { return ZenColors.SlateBlue; } }
		public ZenColor SlateGray { get { return ZenColors.SlateGray; } }
		public ZenColor Snow { get { return ZenColors.Snow; } }
		public ZenColor SpringGreen { get { return ZenColors.SpringGreen; } }
		public ZenColor SteelBlue { get { return ZenColors.SteelBlue; } }
		public ZenColor Tan { get { return ZenColors.Tan; } }
		public ZenColor Teal { get { return ZenColors.Teal; } }
		public ZenColor Thistle { get { return ZenColors.Thistle; } }
		public ZenColor Tomato { get { return ZenColors.Tomato; } }
		/// <summary>
		/// Transparent is forwarded like the rest, and whatever alpha it carries comes from
		/// ZenColors.Transparent, not from this class.
		/// </summary>
		public ZenColor Transparent { get { return ZenColors.Transparent; } }
		public ZenColor Turquoise { get { return ZenColors.Turquoise; } }
		public ZenColor Violet { get { return ZenColors.Violet; } }
		public ZenColor Wheat { get { return ZenColors.Wheat; } }
		public ZenColor White { get { return ZenColors.White; } }
		public ZenColor WhiteSmoke { get { return ZenColors.WhiteSmoke; } }
		public ZenColor Yellow { get { return ZenColors.Yellow; } }
		/// <summary>
		/// Each getter reads ZenColors on every access, so a script holding this object sees the
		/// current static value rather than a snapshot taken when the object was built.
		/// </summary>
		public ZenColor YellowGreen { get { return ZenColors.YellowGreen; } }
	}
}
