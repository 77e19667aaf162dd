/*
 * Holds a fixed catalogue of Lee colour filters as public static Filter objects, each built from
 * an integer, a display name and a Yxy value, and exposes them all through the All property. All
 * of the data lives in the field initialisers. The static constructor then builds a LINQ query
 * over this class's own public static fields of type Filter, so a new field of that type shows up
 * in All without any other change. The query is deferred: it does not run until a caller
 * enumerates All, and it runs its reflection again on every enumeration. Callers need no set order
 * of calls, because the runtime finishes the field initialisers and the constructor before any
 * static member is first used.
 */
namespace Weltezo.General.Utilities.Colour.Filters
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Colour definition of Lee Filters.
	/// </summary>
	public class Lee
	{
		/// <summary>
		/// Every entry follows the same pattern: the integer, then the display name shown to users,
		/// then a Yxy built from the three numbers in the order given. The fields are public,
		/// static and not readonly, so any code can replace an entry at run time. All reads the
		/// fields each time it is enumerated, so a replacement shows up in All straight away. A
		/// field set to null would be yielded by All as a null element.
		/// </summary>
		public static Filter RosePink = new Filter(2, "Rose Pink", new Yxy ( 0.327, 0.328, 0.202 ));
		public static Filter LavenderTint = new Filter(3, "Lavender Tint", new Yxy ( 0.757, 0.303, 0.300 ));
		public static Filter MediumBastardAmber = new Filter(4, "Medium Bastar Amber", new Yxy ( 0.641, 0.370, 0.335 ));
		public static Filter PaleYellow = new Filter(7, "Pale Yellow", new Yxy ( 0.854, 0.339, 0.363 ));
		public static Filter DarkSalmon = new Filter(8, "Dark Salmon", new Yxy ( 0.354, 0.498, 0.347 ));
		public static Filter PaleAmberGold = new Filter(9, "Pale Amber Gold", new Yxy ( 0.711, 0.376, 0.371 ));
		public static Filter MediumYellow = new Filter(10, "Medium Yellow", new Yxy ( 0.865, 0.426, 0.509 ));
		public static Filter StrawTint = new Filter(13, "Straw Tint", new Yxy ( 0.721, 0.392, 0.392 ));
		public static Filter DeepStraw = new Filter(15, "Deep Straw", new Yxy ( 0.608, 0.517, 0.460 ));
		public static Filter SurprisePeach = new Filter(17, "Surprise Peach", new Yxy ( 0.196, 0.439, 0.372 ));
		public static Filter Fire = new Filter(19, "Fire", new Yxy ( 0.189, 0.664, 0.310 ));
		public static Filter MediumAmber = new Filter(20, "Medium Amber", new Yxy ( 0.507, 0.523, 0.419 ));
		public static Filter GoldAmber = new Filter(21, "Gold Amber", new Yxy ( 0.311, 0.586, 0.396 ));
		public static Filter DarkAmber = new Filter(22, "Dark Amber", new Yxy ( 0.239, 0.647, 0.339 ));
		public static Filter Scarlet = new Filter(24, "Scarlet", new Yxy ( 0.187, 0.561, 0.296 ));
		public static Filter SunsetRed = new Filter(25, "Sunset Red", new Yxy ( 0.264, 0.566, 0.359 ));
		public static Filter BrightRed = new Filter(26, "Bright Red", new Yxy ( 0.086, 0.712, 0.281 ));
		public static Filter MediumRed = new Filter(27, "Medium Red", new Yxy ( 0.036, 0.712, 0.261 ));
		public static Filter PlasaRed = new Filter(29, "Plasa Red", new Yxy ( 0.058, 0.693, 0.303 ));
		public static Filter LightPink = new Filter(35, "Light Pink", new Yxy ( 0.613, 0.335, 0.289 ));
		public static Filter MediumPink = new Filter(36, "Medium Pink", new Yxy ( 0.454, 0.360, 0.268 ));
		public static Filter DarkMagenta = new Filter(46, "Dark Magenta", new Yxy ( 0.060, 0.572, 0.223 ));
		public static Filter RosePurple = new Filter(48, "Rose Purple", new Yxy ( 0.139, 0.288, 0.167 ));
		public static Filter MediumPurple = new Filter(49, "Medium Purple", new Yxy ( 0.470, 0.283, 0.101 ));
		public static Filter LightLavender = new Filter(52, "Light Lavender", new Yxy ( 0.330, 0.259, 0.218 ));
		public static Filter PalerLavender = new Filter(53, "Paler Lavender", new Yxy ( 0.622, 0.284, 0.284 ));
		public static Filter Lavender = new Filter(58, "Lavender", new Yxy ( 0.089, 0.212, 0.099 ));
		public static Filter MistBlue = new Filter(61, "Mist Blue", new Yxy ( 0.624, 0.268, 0.284 ));
		public static Filter PaleBlue = new Filter(63, "Pale Blue", new Yxy ( 0.544, 0.252, 0.270 ));
		public static Filter SkyBlue = new Filter(68, "Sky Blue", new Yxy ( 0.134, 0.151, 0.128 ));
		public static Filter TokyoBlue = new Filter(71, "Tokyo Blue", new Yxy ( 0.010, 0.151, 0.030 ));
		public static Filter EveningBlue = new Filter(75, "Evening Blue", new Yxy ( 0.125, 0.158, 0.117 ));
		public static Filter JustBlue = new Filter(79, "Just Blue", new Yxy ( 0.056, 0.145, 0.072 ));
		public static Filter DeeperBlue = new Filter(85, "Deeper Blue", new Yxy ( 0.025, 0.143, 0.065 ));
		public static Filter LimeGreen = new Filter(88, "Lime Green", new Yxy ( 0.709, 0.356, 0.511 ));
		public static Filter MossGreen = new Filter(89, "Moss Green", new Yxy ( 0.298, 0.259, 0.547 ));
		public static Filter DarkYellowGreen = new Filter(90, "Dark Yellow Green", new Yxy ( 0.109, 0.184, 0.641 ));
		/// <summary>
		/// In this list the integers rise strictly from 2 to 799, with gaps such as the jump from
		/// 90 to 100 here. Nothing in the class checks that they are unique or ordered. An entry
		/// added with an integer that is already used would be accepted and would appear in All
		/// next to the older one. Code that looks filters up by integer must decide for itself
		/// which match wins.
		/// </summary>
		public static Filter SpringYellow = new Filter(100, "Spring Yellow", new Yxy ( 0.842, 0.410, 0.502 ));
		public static Filter Yellow = new Filter(101, "Yellow", new Yxy ( 0.800, 0.451, 0.507 ));
		public static Filter LightAmber = new Filter(102, "Light Amber", new Yxy ( 0.751, 0.434, 0.440 ));
		public static Filter Straw = new Filter(103, "Straw", new Yxy ( 0.816, 0.336, 0.359 ));
		public static Filter DeepAmber = new Filter(104, "Deep Amber", new Yxy ( 0.639, 0.496, 0.462 ));
		public static Filter Orange = new Filter(105, "Orange", new Yxy ( 0.413, 0.563, 0.428 ));
		public static Filter PrimaryRed = new Filter(106, "Primary Red", new Yxy ( 0.093, 0.699, 0.285 ));
		public static Filter LightRose = new Filter(107, "Light Rose", new Yxy ( 0.480, 0.407, 0.284 ));
		public static Filter EnglishRose = new Filter(108, "English Rose", new Yxy ( 0.571, 0.412, 0.352 ));
		public static Filter LightSalmon = new Filter(109, "Light Salmon", new Yxy ( 0.549, 0.391, 0.295 ));
		public static Filter MiddleRose = new Filter(110, "Middle Rose", new Yxy ( 0.475, 0.351, 0.249 ));
		public static Filter DarkPink = new Filter(111, "Dark Pink", new Yxy ( 0.319, 0.389, 0.215 ));
		public static Filter Magenta = new Filter(113, "Magenta", new Yxy ( 0.109, 0.563, 0.217 ));
		public static Filter PeacockBlue = new Filter(115, "Peacock Blue", new Yxy ( 0.352, 0.134, 0.296 ));
		public static Filter MediumBlueGreen = new Filter(116, "Medium Blue-Green", new Yxy ( 0.165, 0.113, 0.280 ));
		public static Filter SteelBlue = new Filter(117, "Steel Blue", new Yxy ( 0.547, 0.223, 0.278 ));
		public static Filter LightBlue = new Filter(118, "Light Blue", new Yxy ( 0.222, 0.149, 0.113 ));
		public static Filter DarkBlue = new Filter(119, "Dark Blue", new Yxy ( 0.031, 0.142, 0.054 ));
		public static Filter DeepBlue = new Filter(120, "Deep Blue", new Yxy ( 0.021, 0.149, 0.051 ));
		public static Filter LEEGreen = new Filter(121, "LEE Green", new Yxy ( 0.640, 0.302, 0.534 ));
		public static Filter FernGreen = new Filter(122, "Fern Green", new Yxy ( 0.515, 0.234, 0.543 ));
		public static Filter DarkGreen = new Filter(124, "Dark Green", new Yxy ( 0.297, 0.123, 0.586 ));
		public static Filter Mauve = new Filter(126, "Mauve", new Yxy ( 0.041, 0.287, 0.082 ));
		public static Filter SmokeyPink = new Filter(127, "Smokey Pink", new Yxy ( 0.120, 0.397, 0.265 ));
		public static Filter BrightPink = new Filter(128, "Bright Pink", new Yxy ( 0.137, 0.401, 0.151 ));
		public static Filter Clear = new Filter(130, "Clear", new Yxy ( 0.950, 0.311, 0.317 ));
		public static Filter MarineBlue = new Filter(131, "Marine Blue", new Yxy ( 0.413, 0.199, 0.305 ));
		public static Filter MediumBlue = new Filter(132, "Medium Blue", new Yxy ( 0.083, 0.137, 0.110 ));
		public static Filter GoldenAmber = new Filter(134, "Golden Amber", new Yxy ( 0.378, 0.501, 0.371 ));
		public static Filter DeepGoldenAmber = new Filter(135, "Deep Golden Amber", new Yxy ( 0.195, 0.667, 0.326 ));
		public static Filter PaleLavender = new Filter(136, "Pale Lavender", new Yxy ( 0.432, 0.288, 0.254 ));
		public static Filter SpecialLavender = new Filter(137, "Special Lavender", new Yxy ( 0.264, 0.231, 0.175 ));
		public static Filter PaleGreen = new Filter(138, "Pale Green", new Yxy ( 0.799, 0.331, 0.433 ));
		public static Filter PrimaryGreen = new Filter(139, "Primary Green", new Yxy ( 0.119, 0.196, 0.712 ));
		public static Filter SummerBlue = new Filter(140, "Summer Blue", new Yxy ( 0.414, 0.201, 0.245 ));
		public static Filter BrightBlue = new Filter(141, "Bright Blue", new Yxy ( 0.179, 0.129, 0.159 ));
		public static Filter PaleViolet = new Filter(142, "Pale Violet", new Yxy ( 0.201, 0.209, 0.148 ));
		public static Filter PaleNavyBlue = new Filter(143, "Pale Navy Blue", new Yxy ( 0.162, 0.170, 0.205 ));
		public static Filter NoColourBlue = new Filter(144, "No Colour Blue", new Yxy ( 0.324, 0.183, 0.228 ));
		public static Filter Apricot = new Filter(147, "Apricot", new Yxy ( 0.530, 0.446, 0.381 ));
		public static Filter BrightRose = new Filter(148, "Bright Rose", new Yxy ( 0.144, 0.482, 0.238 ));
		public static Filter GoldTint = new Filter(151, "Gold Tint", new Yxy ( 0.694, 0.361, 0.321 ));
		public static Filter PaleGold = new Filter(152, "Pale Gold", new Yxy ( 0.707, 0.370, 0.332 ));
		public static Filter PaleSalmon = new Filter(153, "Pale Salmon", new Yxy ( 0.649, 0.362, 0.303 ));
		public static Filter PaleRose = new Filter(154, "Pale Rose", new Yxy ( 0.734, 0.350, 0.318 ));
		public static Filter Chocolate = new Filter(156, "Chocolate", new Yxy ( 0.264, 0.380, 0.363 ));
		public static Filter Pink = new Filter(157, "Pink", new Yxy ( 0.364, 0.457, 0.272 ));
		public static Filter DeepOrange = new Filter(158, "Deep Orange", new Yxy ( 0.299, 0.588, 0.403 ));
		public static Filter NoColourStraw = new Filter(159, "No Colour Straw", new Yxy ( 0.894, 0.325, 0.337 ));
		public static Filter SlateBlue = new Filter(161, "Slate Blue", new Yxy ( 0.248, 0.176, 0.176 ));
		public static Filter BastardAmber = new Filter(162, "Bastard Amber", new Yxy ( 0.777, 0.348, 0.328 ));
		public static Filter FlameRed = new Filter(164, "Flame Red", new Yxy ( 0.180, 0.659, 0.302 ));
		public static Filter DaylightBlue = new Filter(165, "Daylight Blue", new Yxy ( 0.200, 0.159, 0.580 ));
		public static Filter LilacTint = new Filter(169, "Lilac Tint", new Yxy ( 0.595, 0.294, 0.281 ));
		public static Filter DeepLavender = new Filter(170, "Deep Lavender", new Yxy ( 0.257, 0.278, 0.211 ));
		public static Filter LagoonBlue = new Filter(172, "Lagoon Blue", new Yxy ( 0.254, 0.141, 0.220 ));
		public static Filter DarkSteelBlue = new Filter(174, "Dark Steel Blue", new Yxy ( 0.300, 0.204, 0.205 ));
		public static Filter LovingAmber = new Filter(176, "Loving Amber", new Yxy ( 0.502, 0.407, 0.321 ));
		public static Filter ChromeOrange = new Filter(179, "Chrome Orange", new Yxy ( 0.540, 0.520, 0.460 ));
		public static Filter DarkLavender = new Filter(180, "Dark Lavender", new Yxy ( 0.066, 0.191, 0.072 ));
		public static Filter CongoBlue = new Filter(181, "Congo Blue", new Yxy ( 0.008, 0.158, 0.035 ));
		public static Filter LightRed = new Filter(182, "Light Red", new Yxy ( 0.110, 0.670, 0.313 ));
		public static Filter MoonlightBlue = new Filter(183, "Moonlight Blue", new Yxy ( 0.187, 0.128, 0.168 ));
		public static Filter FleshPink = new Filter(192, "Flesh Pink", new Yxy ( 0.349, 0.410, 0.237 ));
		public static Filter SurprisePink = new Filter(194, "Surprise Pink", new Yxy ( 0.223, 0.240, 0.183 ));
		public static Filter ZenithBlue = new Filter(195, "Zenith Blue", new Yxy ( 0.027, 0.142, 0.046 ));
		public static Filter TrueBlue = new Filter(196, "True Blue", new Yxy ( 0.266, 0.175, 0.197 ));
		public static Filter AliceBlue = new Filter(197, "Alice Blue", new Yxy ( 0.104, 0.164, 0.118 ));
		public static Filter PalaceBlue = new Filter(198, "Palace Blue", new Yxy ( 0.017, 0.159, 0.066 ));
		public static Filter RegalBlue = new Filter(199, "Regal Blue", new Yxy ( 0.054, 0.161, 0.070 ));
		/// <summary>
		/// Strength variants such as Double, Full, Half, Quarter and later Eighth, Three Quarter
		/// and One and a Half are separate Filter objects with their own integers. No member links
		/// them, so code that wants a whole family of strengths has to pick the fields out by name.
		/// The only shared part of a family is its wording.
		/// </summary>
		public static Filter DoubleCTB = new Filter(200, "Double CTB", new Yxy ( 0.162, 0.179, 0.155 ));
		public static Filter FullCTB = new Filter(201, "Full CTB", new Yxy ( 0.340, 0.228, 0.233 ));
		public static Filter HalfCTB = new Filter(202, "Half CTB", new Yxy ( 0.549, 0.261, 0.273 ));
		public static Filter QuarterCTB = new Filter(203, "Quarter CTB", new Yxy ( 0.693, 0.285, 0.294 ));
		public static Filter FullCTO = new Filter(204, "Full CTO", new Yxy ( 0.554, 0.437, 0.392 ));
		public static Filter HalfCTO = new Filter(205, "Half CTO", new Yxy ( 0.708, 0.374, 0.364 ));
		public static Filter QuarterCTO = new Filter(206, "Quarter CTO", new Yxy ( 0.791, 0.346, 0.340 ));
		/// <summary>
		/// A field name cannot hold characters such as "+", "." or spaces, so the field spells the
		/// value out, as FullCTOPoint3ND does for "Full CTO + .3 ND". The same applies to the
		/// bracketed text in "LCT Yellow (Y1)" just below. Because of this, a field name and a
		/// display string are not interchangeable keys: stripping spaces from a display name does
		/// not, in general, give the field name.
		/// </summary>
		public static Filter FullCTOPoint3ND = new Filter(207, "Full CTO + .3 ND", new Yxy ( 0.325, 0.435, 0.386 ));
		public static Filter FullCTOPoint6ND = new Filter(208, "Full CTO + .6 ND", new Yxy ( 0.156, 0.442, 0.394 ));
		public static Filter LCTYellow = new Filter(212, "LCT Yellow (Y1)", new Yxy ( 0.887, 0.340, 0.363 ));
		public static Filter WhiteFlameGreen = new Filter(213, "White Flame Green", new Yxy ( 0.800, 0.317, 0.359 ));
		public static Filter EighthCTB = new Filter(218, "Eighth CTB", new Yxy ( 0.813, 0.299, 0.307 ));
		public static Filter LEEFluorescentGreen = new Filter(219, "LEE Fluorescent Green", new Yxy ( 0.310, 0.219, 0.334 ));
		public static Filter EighthCTO = new Filter(223, "Eighth CTO", new Yxy ( 0.852, 0.328, 0.332 ));
		public static Filter SuperCorrectionLCTYellow = new Filter(230, "Super Correction LCT Yellow", new Yxy ( 0.419, 0.367, 0.368 ));
		public static Filter SuperCorrectionWFGreen = new Filter(232, "Super Correction W.F. Green", new Yxy ( 0.374, 0.423, 0.385 ));
		public static Filter HMIToTungsten = new Filter(236, "HMI (to Tungsten)", new Yxy ( 0.582, 0.426, 0.376 ));
		public static Filter CIDToTungsten = new Filter(237, "CID (to Tungsten)", new Yxy ( 0.385, 0.430, 0.365 ));
		public static Filter CSIToTungsten = new Filter(238, "CSI (to Tungsten)", new Yxy ( 0.298, 0.372, 0.331 ));
		/// <summary>
		/// The kelvin figures in these three entries exist only inside the display strings. They
		/// are not passed to the constructor as separate numbers, so code here has nothing numeric
		/// to sort or compare them by.
		/// </summary>
		public static Filter LEEFluorescent5700Kelvin = new Filter(241, "LEE Fluorescent 5700 Kelvin", new Yxy ( 0.274, 0.231, 0.290 ));
		public static Filter LEEFluorescent4300Kelvin = new Filter(242, "LEE Fluorescent 4300 Kelvin", new Yxy ( 0.373, 0.262, 0.346 ));
		public static Filter LEEFluorescent3600Kelvin = new Filter(243, "LEE Fluorescent 3600 Kelvin", new Yxy ( 0.457, 0.286, 0.370 ));
		public static Filter LEEPlusGreen = new Filter(244, "LEE Plus Green", new Yxy ( 0.742, 0.324, 0.388 ));
		public static Filter HalfPlusGreen = new Filter(245, "Half Plus Green", new Yxy ( 0.817, 0.319, 0.355 ));
		public static Filter QuarterPlusGreen = new Filter(246, "Quarter Plus Green", new Yxy ( 0.846, 0.315, 0.337 ));
		public static Filter LEEMinusGreen = new Filter(247, "LEE Minus Green", new Yxy ( 0.578, 0.325, 0.279 ));
		public static Filter HalfMinusGreen = new Filter(248, "Half Minus Green", new Yxy ( 0.720, 0.317, 0.297 ));
		public static Filter QuarterMinusGreen = new Filter(249, "Quarter Minus Green", new Yxy ( 0.824, 0.312, 0.307 ));
		/// <summary>
		/// Entries are ordered by integer, not by family. That is why the eighth-strength greens
		/// sit here, after 249, rather than next to the full, half and quarter plus and minus
		/// greens above. Keep to integer order when inserting, so the list stays easy to scan. All
		/// does not depend on the position of a field.
		/// </summary>
		public static Filter EighthPlusGreen = new Filter(278, "Eighth Plus Green", new Yxy ( 0.878, 0.313, 0.327 ));
		public static Filter EighthMinusGreen = new Filter(279, "Eighth Minus Green", new Yxy ( 0.865, 0.312, 0.311 ));
		public static Filter ThreeQuarterCTB = new Filter(281, "Three Quarter CTB", new Yxy ( 0.455, 0.239, 0.258 ));
		public static Filter OneAndAHalfCTB = new Filter(283, "One and a Half CTB", new Yxy ( 0.244, 0.201, 0.188 ));
		public static Filter ThreeQuarterCTO = new Filter(285, "Three Quarter CTO", new Yxy ( 0.613, 0.400, 0.387 ));
		public static Filter OneAndAHalfCTO = new Filter(286, "One and a Half CTO", new Yxy ( 0.482, 0.478, 0.422 ));
		public static Filter DoubleCTO = new Filter(287, "Double CTO", new Yxy ( 0.409, 0.514, 0.424 ));
		public static Filter SoftGreen = new Filter(322, "Soft Green", new Yxy ( 0.383, 0.201, 0.364 ));
		public static Filter Jade = new Filter(323, "Jade", new Yxy ( 0.320, 0.165, 0.367 ));
		public static Filter ForestGreen = new Filter(327, "Forest Green", new Yxy ( 0.042, 0.162, 0.496 ));
		public static Filter FolliesPink = new Filter(328, "Follies Pink", new Yxy ( 0.216, 0.335, 0.180 ));
		public static Filter SpecialRosePink = new Filter(332, "Special Rose Pink", new Yxy ( 0.105, 0.465, 0.193 ));
		public static Filter SpecialMediumLavender = new Filter(343, "Special Medium Lavender", new Yxy ( 0.060, 0.182, 0.081 ));
		public static Filter FuchsiaPink = new Filter(345, "Fuchsia Pink", new Yxy ( 0.155, 0.252, 0.156 ));
		public static Filter GlacierBlue = new Filter(352, "Glacier Blue", new Yxy ( 0.234, 0.171, 0.190 ));
		public static Filter LighterBlue = new Filter(353, "Lighter Blue", new Yxy ( 0.410, 0.193, 0.246 ));
		public static Filter SpecialSteelBlue = new Filter(354, "Special Steel Blue", new Yxy ( 0.392, 0.173, 0.265 ));
		public static Filter SpecialMediumBlue = new Filter(363, "Special Medium Blue", new Yxy ( 0.042, 0.141, 0.070 ));
		public static Filter Cornflower = new Filter(366, "Cornflower", new Yxy ( 0.177, 0.193, 0.190 ));
		public static Filter FullCTStraw = new Filter(441, "Full CT Straw", new Yxy ( 0.573, 0.426, 0.407 ));
		public static Filter HalfCTStraw = new Filter(442, "Half CT Straw", new Yxy ( 0.712, 0.370, 0.378 ));
		public static Filter QuarterCTStraw = new Filter(443, "Quarter CT Straw", new Yxy ( 0.798, 0.338, 0.349 ));
		public static Filter EighthCTStraw = new Filter(444, "Eighth CT Straw", new Yxy ( 0.831, 0.323, 0.332 ));
		public static Filter DoubleNewColourBlue = new Filter(500, "Double New Colour Blue", new Yxy ( 0.233, 0.200, 0.187 ));
		public static Filter NewColourBlue = new Filter(501, "New Colour Blue (Robertson Blue)", new Yxy ( 0.434, 0.246, 0.249 ));
		public static Filter HalfNewColourBlue = new Filter(502, "Half New Colour Blue", new Yxy ( 0.616, 0.276, 0.281 ));
		public static Filter QuarterNewColourBlue = new Filter(503, "Quarter New Colour Blue", new Yxy ( 0.745, 0.293, 0.299 ));
		public static Filter WaterfrontGreen = new Filter(504, "Waterfront Green", new Yxy ( 0.582, 0.271, 0.317 ));
		public static Filter SallyGreen = new Filter(505, "Sally Green", new Yxy ( 0.724, 0.370, 0.520 ));
		public static Filter Marlene = new Filter(506, "Marlene", new Yxy ( 0.673, 0.358, 0.344 ));
		public static Filter Madge = new Filter(507, "Madge", new Yxy ( 0.136, 0.662, 0.337 ));
		public static Filter MidnightMaya = new Filter(508, "Midnight Maya", new Yxy ( 0.030, 0.164, 0.061 ));
		public static Filter BaconBrown = new Filter(511, "Bacon Brown", new Yxy ( 0.016, 0.563, 0.406 ));
		public static Filter AmberDelight = new Filter(512, "Amber Delight", new Yxy ( 0.115, 0.595, 0.390 ));
		public static Filter IceAndASlice = new Filter(513, "Ice and a Slice", new Yxy ( 0.871, 0.380, 0.447 ));
		/// <summary>
		/// The ampersand in "Double G&amp;T" appears only in the display string, and the identifier
		/// drops it. The same happens with the apostrophe in PrettyNPink below. Searching the code
		/// by display text will not find these fields by name.
		/// </summary>
		public static Filter DoubleGT = new Filter(514, "Double G&T", new Yxy ( 0.873, 0.403, 0.486 ));
		public static Filter ArgentBlue = new Filter(525, "Argent Blue", new Yxy ( 0.171, 0.171, 0.143 ));
		public static Filter ALDGold = new Filter(550, "ALD Gold", new Yxy ( 0.468, 0.471, 0.461 ));
		public static Filter ArcticWhite = new Filter(600, "Arctic White", new Yxy ( 0.095, 0.230, 0.223 ));
		public static Filter Silver = new Filter(601, "Silver", new Yxy ( 0.090, 0.244, 0.248 ));
		public static Filter Platinum = new Filter(602, "Platinum", new Yxy ( 0.153, 0.261, 0.267 ));
		public static Filter MoonlightWhite = new Filter(603, "Moonlight White", new Yxy ( 0.283, 0.268, 0.271 ));
		public static Filter FullCTEightFive = new Filter(604, "Full CT Eight Five", new Yxy ( 0.559, 0.422, 0.389 ));
		public static Filter HalfMustardYellow = new Filter(642, "Half Mustard Yellow", new Yxy ( 0.137, 0.500, 0.496 ));
		public static Filter QuarterMustardYellow = new Filter(643, "Quarter Mustard Yellow", new Yxy ( 0.313, 0.483, 0.493 ));
		public static Filter IndustrySodium = new Filter(650, "Industry Sodium", new Yxy ( 0.341, 0.397, 0.424 ));
		public static Filter HISodium = new Filter(651, "HI Sodium", new Yxy ( 0.488, 0.444, 0.396 ));
		public static Filter UrbanSodium = new Filter(652, "Urban Sodium", new Yxy ( 0.219, 0.535, 0.399 ));
		public static Filter LOSodium = new Filter(653, "LO Sodium", new Yxy ( 0.024, 0.540, 0.443 ));
		public static Filter PerfectLavender = new Filter(700, "Perfect Lavender", new Yxy ( 0.048, 0.177, 0.070 ));
		public static Filter Provence = new Filter(701, "Provence", new Yxy ( 0.094, 0.199, 0.098 ));
		public static Filter SpecialPaleLavender = new Filter(702, "Special Pale Lavender", new Yxy ( 0.541, 0.281, 0.269 ));
		public static Filter ColdLavender = new Filter(703, "Cold Lavender", new Yxy ( 0.204, 0.255, 0.181 ));
		public static Filter Lily = new Filter(704, "Lily", new Yxy ( 0.400, 0.267, 0.221 ));
		public static Filter KingFalsLavende = new Filter(706, "King Fals Lavender", new Yxy ( 0.055, 0.186, 0.091 ));
		public static Filter UltimateViolet = new Filter(707, "Ultimate Violet", new Yxy ( 0.020, 0.170, 0.042 ));
		public static Filter CoolLavender = new Filter(708, "Cool Lavender", new Yxy ( 0.0434, 0.257, 0.26 ));
		public static Filter ElectricLilac = new Filter(709, "Electric Lilac", new Yxy ( 0.352, 0.240, 0.228 ));
		public static Filter SpirSpecialBlue = new Filter(710, "Spir Special Blue", new Yxy ( 0.122, 0.180, 0.133 ));
		public static Filter ColdBlue = new Filter(711, "Cold Blue", new Yxy ( 0.144, 0.223, 0.198 ));
		public static Filter BedfordBlue = new Filter(712, "Bedford Blue", new Yxy ( 0.179, 0.184, 0.158 ));
		public static Filter JWinterBlue = new Filter(713, "J.Winter Blue", new Yxy ( 0.011, 0.148, 0.037 ));
		public static Filter ElysianBlue = new Filter(714, "Elysian Blue", new Yxy ( 0.071, 0.151, 0.099 ));
		public static Filter CabanaBlue = new Filter(715, "Cabana Blue", new Yxy ( 0.068, 0.152, 0.075 ));
		public static Filter MikkelBlue = new Filter(716, "Mikkel Blue", new Yxy ( 0.039, 0.146, 0.054 ));
		public static Filter ColourWashBlue = new Filter(719, "Colour Wash Blue", new Yxy ( 0.193, 0.188, 0.171 ));
		public static Filter BerryBlue = new Filter(721, "Berry Blue", new Yxy ( 0.065, 0.147, 0.084 ));
		public static Filter BrayBlue = new Filter(722, "Bray Blue", new Yxy ( 0.052, 0.139, 0.085 ));
		public static Filter VirginBlue = new Filter(723, "Virgin Blue", new Yxy ( 0.070, 0.158, 0.100 ));
		public static Filter OceanBlue = new Filter(724, "Ocean Blue", new Yxy ( 0.362, 0.189, 0.222 ));
		public static Filter OldSteelBlue = new Filter(725, "Old Steel Blue", new Yxy ( 0.562, 0.239, 0.270 ));
		public static Filter QFDBlue = new Filter(727, "QFD Blue", new Yxy ( 0.066, 0.109, 0.210 ));
		public static Filter SteelGreen = new Filter(728, "Steel Green", new Yxy ( 0.459, 0.256, 0.302 ));
		public static Filter ScubaBlue = new Filter(729, "Scuba Blue", new Yxy ( 0.087, 0.110, 0.241 ));
		public static Filter LibertyGreen = new Filter(730, "Liberty Green", new Yxy ( 0.675, 0.277, 0.330 ));
		public static Filter DirtyIce = new Filter(731, "Dirty Ice", new Yxy ( 0.638, 0.293, 0.339 ));
		public static Filter DampSquib = new Filter(733, "Damp Squib", new Yxy ( 0.636, 0.312, 0.351 ));
		public static Filter VelvetGreen = new Filter(735, "Velvet Green", new Yxy ( 0.115, 0.103, 0.536 ));
		public static Filter TwickenhamGreen = new Filter(736, "Twickenham Green", new Yxy ( 0.072, 0.175, 0.740 ));
		public static Filter JasGreen = new Filter(738, "Jas Green", new Yxy ( 0.523, 0.315, 0.587 ));
		public static Filter AuroraBorealisGreen = new Filter(740, "Aurora Borealis Green", new Yxy ( 0.037, 0.337, 0.617 ));
		public static Filter MustardYellow = new Filter(741, "Mustard Yellow", new Yxy ( 0.033, 0.506, 0.491 ));
		public static Filter BramBrown = new Filter(742, "Bram Brown", new Yxy ( 0.115, 0.430, 0.423 ));
		public static Filter DirtyWhite = new Filter(744, "Dirty White", new Yxy ( 0.579, 0.421, 0.412 ));
		public static Filter Brown = new Filter(746, "Brown", new Yxy ( 0.015, 0.498, 0.437 ));
		public static Filter EasyWhite = new Filter(747, "Easy White", new Yxy ( 0.311, 0.389, 0.344 ));
		public static Filter SeedyPink = new Filter(748, "Seedy Pink", new Yxy ( 0.148, 0.371, 0.263 ));
		public static Filter Wheat = new Filter(763, "Wheat", new Yxy ( 0.843, 0.343, 0.357 ));
		public static Filter SunColourStraw = new Filter(764, "Sun Colour Straw", new Yxy ( 0.805, 0.365, 0.380 ));
		public static Filter LEEYellow = new Filter(765, "LEE Yellow", new Yxy ( 0.802, 0.389, 0.412 ));
		public static Filter OklahomaYellow = new Filter(767, "Oklahoma Yellow", new Yxy ( 0.673, 0.480, 0.501 ));
		public static Filter EggYolkYellow = new Filter(768, "Egg Yolk Yellow", new Yxy ( 0.556, 0.522, 0.469 ));
		public static Filter BurntYellow = new Filter(770, "Burnt Yellow", new Yxy ( 0.477, 0.545, 0.477 ));
		public static Filter CardboxAmber = new Filter(773, "Cardbox Amber", new Yxy ( 0.602, 0.400, 0.351 ));
		public static Filter Nectarine = new Filter(776, "Nectarine", new Yxy ( 0.529, 0.424, 0.368 ));
		public static Filter Rust = new Filter(777, "Rust", new Yxy ( 0.243, 0.576, 0.416 ));
		public static Filter MillenniumGold = new Filter(778, "Millennium Gold", new Yxy ( 0.273, 0.606, 0.382 ));
		public static Filter BastardPink = new Filter(779, "Bastard Pink", new Yxy ( 0.388, 0.501, 0.336 ));
		public static Filter ASGoldenAmber = new Filter(780, "AS Golden Amber", new Yxy ( 0.258, 0.623, 0.376 ));
		public static Filter TerryRed = new Filter(781, "Terry Red", new Yxy ( 0.191, 0.643, 0.348 ));
		public static Filter MariusRed = new Filter(787, "Marius Red", new Yxy ( 0.010, 0.714, 0.283 ));
		public static Filter BloodRed = new Filter(789, "Blood Red", new Yxy ( 0.012, 0.677, 0.314 ));
		public static Filter MoroccanPink = new Filter(790, "Moroccan Pink", new Yxy ( 0.581, 0.378, 0.324 ));
		public static Filter VanityFair = new Filter(793, "Vanity Fair", new Yxy ( 0.120, 0.419, 0.170 ));
		public static Filter PrettyNPink = new Filter(794, "Pretty 'n Pink", new Yxy ( 0.485, 0.333, 0.255 ));
		public static Filter MagicalMagenta = new Filter(795, "Magical Magenta", new Yxy ( 0.133, 0.323, 0.138 ));
		public static Filter DeepPurple = new Filter(797, "Deep Purple", new Yxy ( 0.023, 0.235, 0.065 ));
		public static Filter ChrysalisPink = new Filter(798, "Chrysalis Pink", new Yxy ( 0.038, 0.191, 0.061 ));
		/// <summary>
		/// This is the last entry. A new filter can be added anywhere in the list, because All
		/// finds the entries by reflection rather than from a hand-kept list. The only condition is
		/// that the new field is public, static and declared with the type Filter itself.
		/// </summary>
		public static Filter SpecialKHLavender = new Filter(799, "Special KH Lavender", new Yxy ( 0.014, 0.158, 0.035 ));

		/// <summary>
		/// Holds the deferred query built in the static constructor, not a materialised collection.
		/// It keeps no Filter objects of its own, and each enumeration reads the fields afresh.
		/// Being private and typed IEnumerable&lt;Filter&gt;, it fails both tests in the query, so
		/// it never picks itself up.
		/// </summary>
		private static IEnumerable<Filter> allFilters = null;

		/// <summary>
		/// The runtime runs this once, before the first use of any static member of Lee. It runs
		/// only after every static field initialiser above has run in textual order, so each Filter
		/// field already holds its object when the query is built. If a Filter or Yxy constructor
		/// throws during that initialisation, callers get a TypeInitializationException on their
		/// first access to Lee, and later accesses to the type throw in the same way.
		/// </summary>
		static Lee()
		{
			allFilters = null;

			// GetFields with Static and Public returns the public static fields declared on Lee.
			// The where clause then keeps only those whose declared type is exactly Filter, so a
			// field typed as a subclass of Filter or as object would be skipped even if it held a
			// Filter. GetValue(null) reads each one, with null as the target because the fields
			// are static. Reflection promises no field order, so callers should not assume All
			// comes back in declaration or integer order.
			allFilters = (from f in typeof(Lee).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public) where f.FieldType == typeof(Filter) select (Filter)f.GetValue(null));
		
		}

		/// <summary>
		/// Gets all the known lee filters.
		/// </summary>
		public static IEnumerable<Filter> All
		{
			// Returns the same query object on every call. Each foreach over it repeats the
			// GetFields call and the GetValue reads, and yields whatever the fields hold at that
			// moment. For example, counting All and then iterating it does the reflection twice. A
			// caller that enumerates often, or needs a snapshot that later field changes cannot
			// alter, can call ToList once and keep the list.
			get
			{
				return allFilters;
			}
		}
	}
}
