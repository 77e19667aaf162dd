/*
 * Defines a fixed catalogue of colour filters. Each filter is a public static Filter field built
 * from a number, a display name and a CIE Yxy colour: x and y give its chromaticity and Y its
 * luminance. The static constructor uses reflection to gather every public static field whose
 * declared type is exactly Filter into a LINQ query, and the All property returns that query as it
 * is. The query is deferred, so nothing is read when the type initialises. Each enumeration of All
 * runs GetFields and GetValue again and sees whatever the fields hold at that moment. Adding a
 * filter only needs a new public static Filter field; no separate list has to be kept in step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Weltezo.General.Utilities.Colour.Filters
{
    /// <summary>
    /// Roscolux colour filters.
    /// Note that colour filters are usually specified as x,y which are later converted internally to CIE Yxy.
    /// For that reason, from an application development point of view, Yxy is the native colour representation for filters.
    /// </summary>
    public class Roscolux
    {
        // Generic Clear
        public static Filter Clear = new Filter(0, "Dempster Open White", new Yxy(100, 0.3127159, 0.32900148)); // No filter - open white

        /// <summary>
        /// Every entry passes its arguments in the order (number, name, Yxy), and each Yxy takes
        /// (Y, x, y). Light Bastard Amber, for example, has Y 0.51361 at x 0.392, y 0.324. That x
        /// is higher than the open-white point of about 0.3127, 0.3290 used for Clear, which is the
        /// D65 chromaticity, so the filter sits on the redder side of white. Swapping x and y would
        /// not raise an error; it would just move the colour elsewhere on the diagram.
        /// </summary>
        public static Filter LightBastardAmber = new Filter(1, "Light Bastard Amber", new Yxy(0.51361, 0.392, 0.324));
        public static Filter BastardAmber = new Filter(2, "Bastard Amber", new Yxy(0.68705, 0.36, 0.347));
        public static Filter DarkBastardAmber = new Filter(3, "Dark Bastard Amber", new Yxy(0.55513, 0.394, 0.35));
        public static Filter MediumBastardAmber = new Filter(4, "Medium Bastard Amber", new Yxy(0.594, 0.38, 0.341));
        public static Filter RoseTint = new Filter(5, "Rose Tint", new Yxy(0.70331, 0.341, 0.326));
        public static Filter NoColourStraw = new Filter(6, "No Colour Straw", new Yxy(0.86149, 0.326, 0.347));
        public static Filter PaleYellow = new Filter(7, "Pale Yellow", new Yxy(0.84275, 0.343, 0.374));
        public static Filter PaleGold = new Filter(8, "Pale Gold", new Yxy(0.74521, 0.351, 0.37));
        public static Filter PaleAmberGold = new Filter(9, "Pale Amber Gold", new Yxy(0.67861, 0.385, 0.377));
        public static Filter MediumYellow = new Filter(10, "Medium Yellow", new Yxy(0.78847, 0.44, 0.514));
        public static Filter LightStraw = new Filter(11, "Light Straw", new Yxy(0.70417, 0.428, 0.444));
        public static Filter Straw = new Filter(12, "Straw", new Yxy(0.75162, 0.44, 0.503));
        public static Filter StrawTint = new Filter(13, "Straw Tint", new Yxy(0.70121, 0.396, 0.398));
        public static Filter MediumStraw = new Filter(14, "Medium Straw", new Yxy(0.60857, 0.467, 0.457));
        public static Filter DeepStraw = new Filter(15, "Deep Straw", new Yxy(0.56277, 0.516, 0.464));
        public static Filter LightAmber = new Filter(16, "Light Amber", new Yxy(0.58455, 0.428, 0.383));
        public static Filter LightFlame = new Filter(17, "Light Flame", new Yxy(0.4816, 0.437, 0.361));
        public static Filter Flame = new Filter(18, "Flame", new Yxy(0.46293, 0.445, 0.376));
        /// <summary>
        /// As a worked number, the standard CIE relations are X = x·Y/y and Z = (1−x−y)·Y/y. For
        /// Fire (Y 0.15648, x 0.65, y 0.342), Y/y ≈ 0.4575, which gives X ≈ 0.2974 and Z ≈ 0.0037,
        /// so this deep red leaves Z almost at zero. These values stay finite and non-negative only
        /// while y &gt; 0 and x + y ≤ 1, and every pair in this class keeps that.
        /// </summary>
        public static Filter Fire = new Filter(19, "Fire", new Yxy(0.15648, 0.65, 0.342));
        public static Filter MediumAmber = new Filter(20, "Medium Amber", new Yxy(0.45535, 0.519, 0.433));
        public static Filter GoldenAmber = new Filter(21, "Golden Amber", new Yxy(0.32548, 0.571, 0.398));
        public static Filter DeepAmber = new Filter(22, "Deep Amber", new Yxy(0.21256, 0.623, 0.367));
        public static Filter Orange = new Filter(23, "Orange", new Yxy(0.27553, 0.576, 0.373));
        public static Filter Scarlet = new Filter(24, "Scarlet", new Yxy(0.16949, 0.558, 0.3));
        public static Filter OrangeRed = new Filter(25, "Orange Red", new Yxy(0.1276, 0.637, 0.32));
        public static Filter LightRed = new Filter(26, "Light Red", new Yxy(0.08452, 0.648, 0.306));
        public static Filter MediumRed = new Filter(27, "Medium Red", new Yxy(0.02531, 0.67, 0.294));

        /// <summary>
        /// The codes go straight from 27 to 30 here. Because the numbers have gaps, a filter's
        /// number cannot be used as a position in All, and a lookup by number has to search. In
        /// declaration order the numbers rise strictly, so each one is distinct, but nothing checks
        /// this when a new entry is added.
        /// </summary>
        public static Filter LightSalmonPink = new Filter(30, "Light Salmon Pink", new Yxy(0.40855, 0.422, 0.322));
        public static Filter SalmonPink = new Filter(31, "Salmon Pink", new Yxy(0.40752, 0.391, 0.296));
        public static Filter MediumSalmonPink = new Filter(32, "Medium Salmon Pink", new Yxy(0.26693, 0.461, 0.291));
        public static Filter NoColorPink = new Filter(33, "No Color Pink", new Yxy(0.61892, 0.337, 0.306));
        public static Filter FleshPink = new Filter(34, "Flesh Pink", new Yxy(0.41298, 0.372, 0.297));
        public static Filter LightPink = new Filter(35, "Light Pink", new Yxy(0.61686, 0.335, 0.303));
        public static Filter MediumPink = new Filter(36, "Medium Pink", new Yxy(0.43384, 0.357, 0.278));
        public static Filter PaleRosePink = new Filter(37, "Pale Rose Pink", new Yxy(0.54076, 0.321, 0.288));
        public static Filter LightRose = new Filter(38, "Light Rose", new Yxy(0.47504, 0.328, 0.295));
        /// <summary>
        /// Pinks, purples and lavenders have y well below the white point, here as low as 0.153.
        /// The division by y in the XYZ relations therefore makes X and Z large compared with Y for
        /// these entries.
        /// </summary>
        public static Filter SkeltonExoticSangria = new Filter(39, "Skelton Exotic Sangria", new Yxy(0.07223, 0.373, 0.153));
        public static Filter LightSalmon = new Filter(40, "Light Salmon", new Yxy(0.30213, 0.492, 0.326));
        public static Filter Salmon = new Filter(41, "Salmon", new Yxy(0.20415, 0.564, 0.325));
        public static Filter DeepSalmon = new Filter(42, "Deep Salmon", new Yxy(0.10406, 0.552, 0.273));
        public static Filter DeepPink = new Filter(43, "Deep Pink", new Yxy(0.25574, 0.373, 0.226));
        public static Filter MiddleRose = new Filter(44, "Middle Rose", new Yxy(0.2703, 0.342, 0.215));
        public static Filter Rose = new Filter(45, "Rose", new Yxy(0.08856, 0.447, 0.23));
        public static Filter Magenta = new Filter(46, "Magenta", new Yxy(0.04485, 0.497, 0.225));
        public static Filter LightRosePurple = new Filter(47, "Light Rose Purple", new Yxy(0.09013, 0.264, 0.189));
        public static Filter RosePurple = new Filter(48, "Rose Purple", new Yxy(0.16388, 0.277, 0.186));
        public static Filter MediumPurple = new Filter(49, "Medium Purple", new Yxy(0.04461, 0.268, 0.114));
        public static Filter Mauve = new Filter(50, "Mauve", new Yxy(0.10769, 0.449, 0.293));
        public static Filter SurprisePink = new Filter(51, "Surprise Pink", new Yxy(0.53761, 0.291, 0.286));
        public static Filter LightLavender = new Filter(52, "Light Lavender", new Yxy(0.35537, 0.264, 0.247));
        public static Filter PaleLavender = new Filter(53, "Pale Lavender", new Yxy(0.61933, 0.287, 0.302));
        public static Filter SpecialLavender = new Filter(54, "Special Lavender", new Yxy(0.50418, 0.278, 0.279));
        public static Filter Lilac = new Filter(55, "Lilac", new Yxy(0.36432, 0.243, 0.253));
        public static Filter GypsyLavender = new Filter(56, "Gypsy Lavender", new Yxy(0.06731, 0.165, 0.102));
        public static Filter Lavender = new Filter(57, "Lavender", new Yxy(0.23559, 0.226, 0.201));
        public static Filter DeepLavender = new Filter(58, "Deep Lavender", new Yxy(0.11886, 0.199, 0.14));
        /// <summary>
        /// As a worked number, Indigo (Y 0.01924, x 0.16, y 0.071) gives Y/y ≈ 0.2710, so X ≈
        /// 0.0434 and Z ≈ (1 − 0.231) · 0.2710 ≈ 0.2084. Z is about ten times Y, which shows how
        /// strongly a small y pulls these colours toward the blue-violet corner.
        /// </summary>
        public static Filter Indigo = new Filter(59, "Indigo", new Yxy(0.01924, 0.16, 0.071));
        /// <summary>
        /// The blues start here. They have x well below the white point's 0.3127, and in this run Y
        /// ranges from about 0.04 for the deepest to about 0.65 for the palest.
        /// </summary>
        public static Filter NoColorBlue = new Filter(60, "No Color Blue", new Yxy(0.52701, 0.263, 0.29));
        public static Filter MistBlue = new Filter(61, "Mist Blue", new Yxy(0.64913, 0.272, 0.305));
        public static Filter BoosterBlue = new Filter(62, "Booster Blue", new Yxy(0.44034, 0.248, 0.278));
        public static Filter PaleBlue = new Filter(63, "Pale Blue", new Yxy(0.55977, 0.255, 0.294));
        public static Filter LightSteelBlue = new Filter(64, "Light Steel Blue", new Yxy(0.27301, 0.189, 0.225));
        public static Filter DaylightBlue = new Filter(65, "Daylight Blue", new Yxy(0.3251, 0.188, 0.235));
        public static Filter CoolBlue = new Filter(66, "Cool Blue", new Yxy(0.64345, 0.264, 0.311));
        public static Filter LightSkyBlue = new Filter(67, "Light Sky Blue", new Yxy(0.27426, 0.173, 0.216));
        public static Filter ParrySkyBlue = new Filter(68, "Parry Sky Blue", new Yxy(0.16071, 0.145, 0.64));
        public static Filter BrilliantBlue = new Filter(69, "Brilliant Blue", new Yxy(0.20597, 0.149, 0.212));
        /// <summary>
        /// The greens have y above the white point, rising as high as 0.645 for Dark Yellow Green.
        /// Their x values range from about 0.14 to 0.37.
        /// </summary>
        public static Filter NileBlue = new Filter(70, "Nile Blue", new Yxy(0.4119, 0.215, 0.288));
        public static Filter SeaBlue = new Filter(71, "Sea Blue", new Yxy(0.28812, 0.181, 0.267));
        public static Filter AzureBlue = new Filter(72, "Azure Blue", new Yxy(0.39837, 0.196, 0.269));
        public static Filter PeacockBlue = new Filter(73, "Peacock Blue", new Yxy(0.3147, 0.191, 0.306));
        public static Filter NightBlue = new Filter(74, "Night Blue", new Yxy(0.05957, 0.13, 0.11));
        public static Filter TwilightBlue = new Filter(75, "Twilight Blue", new Yxy(0.15814, 0.145, 0.229));
        public static Filter LightGreenBlue = new Filter(76, "Light Green Blue", new Yxy(0.09758, 0.128, 0.235));
        public static Filter GreenBlue = new Filter(77, "Green Blue", new Yxy(0.09946, 0.138, 0.179));
        public static Filter TrudyBlue = new Filter(78, "Trudy Blue", new Yxy(0.21515, 0.186, 0.196));
        public static Filter BrightBlue = new Filter(79, "Bright Blue", new Yxy(0.09908, 0.137, 0.131));
        public static Filter PrimaryBlue = new Filter(80, "Primary Blue", new Yxy(0.10464, 0.141, 0.132));
        public static Filter UrbanBlue = new Filter(81, "Urban Blue", new Yxy(0.14335, 0.156, 0.161));
        public static Filter SurpriseBlue = new Filter(82, "Surprise Blue", new Yxy(0.0806, 0.151, 0.132));
        public static Filter MediumBlue = new Filter(83, "Medium Blue", new Yxy(0.05941, 0.134, 0.112));
        public static Filter ZephyrBlue = new Filter(84, "Zephyr Blue", new Yxy(0.12751, 0.162, 0.158));
        public static Filter DeepBlue = new Filter(85, "Deep Blue", new Yxy(0.04208, 0.132, 0.113));
        public static Filter PeaGreen = new Filter(86, "Pea Green", new Yxy(0.44902, 0.354, 0.508));
        public static Filter PaleYellowGreen = new Filter(87, "Pale Yellow Green", new Yxy(0.74196, 0.326, 0.374));
        public static Filter LightGreen = new Filter(88, "Light Green", new Yxy(0.69964, 0.338, 0.417));
        public static Filter MossGreen = new Filter(89, "Moss Green", new Yxy(0.32215, 0.293, 0.528));
        public static Filter DarkYellowGreen = new Filter(90, "Dark Yellow Green", new Yxy(0.10339, 0.222, 0.645));
        public static Filter PrimaryGreen = new Filter(91, "Primary Green", new Yxy(0.05013, 0.179, 0.569));
        public static Filter Turquoise = new Filter(92, "Turquoise", new Yxy(0.4943, 0.244, 0.368));
        public static Filter BlueGreen = new Filter(93, "Blue Green", new Yxy(0.28436, 0.21, 0.366));
        public static Filter KellyGreen = new Filter(94, "Kelly Green", new Yxy(0.2136, 0.199, 0.466));
        public static Filter MediumBlueGreen = new Filter(95, "Medium Blue Green", new Yxy(0.13587, 0.143, 0.342));
        public static Filter Lime = new Filter(96, "Lime", new Yxy(0.82425, 0.373, 0.434));
        /// <summary>
        /// The greys keep chromaticities close to open white and only lower Y. Light Grey, at
        /// 0.317, 0.34, passes Y 0.44691, and Medium Grey, at 0.32, 0.345, passes 0.23731. Apart
        /// from the drop in Y, they change the colour very little.
        /// </summary>
        public static Filter LightGrey = new Filter(97, "Light Grey", new Yxy(0.44691, 0.317, 0.34));
        public static Filter MediumGrey = new Filter(98, "Medium Grey", new Yxy(0.23731, 0.32, 0.345));
        public static Filter Chocolate = new Filter(99, "Chocolate", new Yxy(0.29713, 0.378, 0.359));

        /// <summary>
        /// The three-hundred series begins at 302. Its codes skip from 305 to 310 and leave other
        /// gaps further on, which is consistent with numbers acting as identifiers rather than
        /// positions.
        /// </summary>
        public static Filter PaleBastardAmber = new Filter(302, "Pale Bastard Amber", new Yxy(0.79024, 0.332, 0.342));
        public static Filter WarmPeach = new Filter(303, "Warm Peach", new Yxy(0.46273, 0.45, 0.355));
        public static Filter PaleApricot = new Filter(304, "Pale Apricot", new Yxy(0.64969, 0.363, 0.336));
        public static Filter RoseGold = new Filter(305, "Rose Gold", new Yxy(0.6327, 0.356, 0.33));

        public static Filter Daffodil = new Filter(310, "Daffodil", new Yxy(0.78741, 0.399, 0.459));
        public static Filter Canary = new Filter(312, "Canary", new Yxy(0.69675, 0.474, 0.5));
        public static Filter LightReliefYellow = new Filter(313, "Light Relief Yellow", new Yxy(0.68512, 0.452, 0.466));
        public static Filter GalloGold = new Filter(316, "Gallo Gold", new Yxy(0.52362, 0.42, 0.398));
        public static Filter Apricot = new Filter(317, "Apricot", new Yxy(0.46924, 0.452, 0.373));
        public static Filter MayanSun = new Filter(318, "Mayan Sun", new Yxy(0.38363, 0.464, 0.339));
        public static Filter SoftGoldenAmber = new Filter(321, "Soft Golden Amber", new Yxy(0.36468, 0.477, 0.407));
        public static Filter GypsyRed = new Filter(324, "Gypsy Red", new Yxy(0.19138, 0.454, 0.235));
        public static Filter HennaSky = new Filter(325, "Henna Sky", new Yxy(0.10957, 0.573, 0.368));

        /// <summary>
        /// The pinks and magentas in the 330s and 340s follow the same pattern as the earlier
        /// low-number pinks. Their x is above about 0.22 and their y falls toward 0.08 as the
        /// colour deepens; Belladonna Rose, at 0.223, 0.078, passes only Y 0.02217.
        /// </summary>
        public static Filter ShellPink = new Filter(331, "Shell Pink", new Yxy(0.55971, 0.369, 0.314));
        public static Filter CherryRose = new Filter(332, "Cherry Rose", new Yxy(0.1841, 0.494, 0.267));
        public static Filter BlushPink = new Filter(333, "Blush Pink", new Yxy(0.63398, 0.319, 0.306));
        public static Filter BillingtonPark = new Filter(336, "Billington Park", new Yxy(0.41268, 0.332, 0.265));
        public static Filter TruePink = new Filter(337, "True Pink", new Yxy(0.54329, 0.329, 0.283));
        public static Filter BroadwayPink = new Filter(339, "Broadway Pink", new Yxy(0.12001, 0.387, 0.189));
        public static Filter RosePink = new Filter(342, "Rose Pink", new Yxy(0.10215, 0.496, 0.225));
        public static Filter NeonPink = new Filter(343, "Neon Pink", new Yxy(0.24242, 0.393, 0.22));
        public static Filter FolliesPink = new Filter(344, "Follies Pink", new Yxy(0.23268, 0.31, 0.198));
        public static Filter TropicalMagenta = new Filter(346, "Tropical Magenta", new Yxy(0.12535, 0.32, 0.15));
        public static Filter BelladonnaRose = new Filter(347, "Belladonna Rose", new Yxy(0.02217, 0.223, 0.078));
        public static Filter PurpleJazz = new Filter(348, "Purple Jazz", new Yxy(0.11473, 0.25, 0.146));
        public static Filter FisherFuchsia = new Filter(349, "Fisher Fuchsia", new Yxy(0.08575, 0.288, 0.128));

        public static Filter LavenderMist = new Filter(351, "Lavender Mist", new Yxy(0.61308, 0.297, 0.299));
        public static Filter LillyLavender = new Filter(353, "Lilly Lavender", new Yxy(0.31489, 0.236, 0.231));
        public static Filter PaleViolet = new Filter(355, "Pale Violet", new Yxy(0.23162, 0.205, 0.206));
        public static Filter MiddleLavender = new Filter(356, "Middle Lavender", new Yxy(0.28497, 0.244, 0.227));
        public static Filter RoyalLavender = new Filter(357, "Royal Lavender", new Yxy(0.0761, 0.172, 0.107));
        public static Filter RoseIndigo = new Filter(358, "Rose Indigo", new Yxy(0.04776, 0.184, 0.087));
        public static Filter MediumViolet = new Filter(359, "Medium Violet", new Yxy(0.08025, 0.158, 0.109));

        /// <summary>
        /// The 360s and 370s are blues and blue-greens. For similar chromaticities, Y falls as x
        /// and y move away from white, as when Clearwater at 0.271, 0.29 passes 0.48643 and Slate
        /// Blue at 0.181, 0.221 passes 0.28426.
        /// </summary>
        public static Filter Clearwater = new Filter(360, "Clearwater", new Yxy(0.48643, 0.271, 0.29));
        public static Filter HemsleyBlue = new Filter(361, "Hemsley Blue", new Yxy(0.19957, 0.174, 0.203));
        public static Filter TiptonBlue = new Filter(362, "Tipton Blue", new Yxy(0.40532, 0.236, 0.262));
        public static Filter Aquamarine = new Filter(363, "Aquamarine", new Yxy(0.61406, 0.251, 0.306));
        public static Filter BlueBell = new Filter(364, "Blue Bell", new Yxy(0.31764, 0.215, 0.236));
        public static Filter TharonDelftBlue = new Filter(365, "Tharon Delft Blue", new Yxy(0.3073, 0.235, 0.245));
        public static Filter JordanBlue = new Filter(366, "Jordan Blue", new Yxy(0.38691, 0.194, 0.253));
        public static Filter SlateBlue = new Filter(367, "Slate Blue", new Yxy(0.28426, 0.181, 0.221));
        public static Filter WinklerBlue = new Filter(368, "Winkler Blue", new Yxy(0.20532, 0.169, 0.192));
        public static Filter TahitianBlue = new Filter(369, "Tahitian Blue", new Yxy(0.31626, 0.17, 0.237));
        public static Filter ItalianBlue = new Filter(370, "Italian Blue", new Yxy(0.32322, 0.172, 0.313));
        /// <summary>
        /// The three booster grades step toward white as their number rises. Y goes 0.38207,
        /// 0.56259, 0.73524 while x goes 0.228, 0.269, 0.295 and y goes 0.253, 0.296, 0.316, so the
        /// weaker grade both passes more light and shifts the colour less.
        /// </summary>
        public static Filter TheatreBooster1 = new Filter(371, "Theatre Booster 1", new Yxy(0.38207, 0.228, 0.253));
        public static Filter TheatreBooster2 = new Filter(372, "Theatre Booster 2", new Yxy(0.56259, 0.269, 0.296));
        public static Filter TheatreBooster3 = new Filter(373, "Theatre Booster 3", new Yxy(0.73524, 0.295, 0.316));
        public static Filter SeaGreen = new Filter(374, "Sea Green", new Yxy(0.33102, 0.189, 0.317));
        public static Filter CeruleanBlue = new Filter(375, "Cerulean Blue", new Yxy(0.30661, 0.179, 0.293));
        public static Filter BermudaBlue = new Filter(376, "Bermuda Blue", new Yxy(0.20258, 0.177, 0.259));
        public static Filter IrisPurple = new Filter(377, "Iris Purple", new Yxy(0.0893, 0.158, 0.113));
        public static Filter AliceBlue = new Filter(378, "Alice Blue", new Yxy(0.14849, 0.191, 0.167));

        /// <summary>
        /// These deep blues have the lowest Y values among the blues, between 0.01767 and 0.04736.
        /// With y near 0.07 to 0.10, the XYZ relations give them Z values many times their Y.
        /// </summary>
        public static Filter BaldassariBlue = new Filter(381, "Baldassari Blue", new Yxy(0.04736, 0.16, 0.101));
        public static Filter CongoBlue = new Filter(382, "Congo Blue", new Yxy(0.01767, 0.147, 0.07));
        public static Filter SapphireBlue = new Filter(383, "Sapphire Blue", new Yxy(0.04545, 0.14, 0.098));
        public static Filter MidnightBlue = new Filter(384, "Midnight Blue", new Yxy(0.03616, 0.143, 0.075));
        public static Filter RoyalBlue = new Filter(385, "Royal Blue", new Yxy(0.02632, 0.139, 0.08));

        public static Filter LeafGreen = new Filter(386, "Leaf Green", new Yxy(0.262, 0.313, 0.329));

        public static Filter GaslightGreen = new Filter(388, "Gaslight Green", new Yxy(0.68633, 0.351, 0.453));
        public static Filter ChromaGreen = new Filter(389, "Chroma Green", new Yxy(0.38293, 0.246, 0.569));

        public static Filter PacificGreen = new Filter(392, "Pacific Green", new Yxy(0.2925, 0.19, 0.337));
        public static Filter EmeraldGreen = new Filter(393, "Emerald Green", new Yxy(0.18266, 0.169, 0.386));

        public static Filter TealGreen = new Filter(395, "Teal Green", new Yxy(0.17957, 0.167, 0.391));

        /// <summary>
        /// Pale Grey and Neutral Grey sit near white like the earlier greys. Here the one with the
        /// higher Y (0.61828) is the paler.
        /// </summary>
        public static Filter PaleGrey = new Filter(397, "Pale Grey", new Yxy(0.61828, 0.318, 0.337));

        public static Filter NeutralGrey = new Filter(398, "Neutral Grey", new Yxy(0.41487, 0.308, 0.331));

        /// <summary>
        /// The numbers 2001 to 2009 form their own series. Adding an entry to it is only a matter
        /// of picking an unused number above 2009 and below 3150, so that numbers keep rising in
        /// declaration order.
        /// </summary>
        public static Filter StoraroRed = new Filter(2001, "Storaro Red", new Yxy(0.10777, 0.181, 0.154));
        public static Filter StoraroOrange = new Filter(2002, "Storaro Orange", new Yxy(0.27148, 0.522, 0.4));
        public static Filter StoraroYellow = new Filter(2003, "Storaro Yellow", new Yxy(0.27148, 0.522, 0.4));
        public static Filter StoraroGreen = new Filter(2004, "Storaro Green", new Yxy(0.11673, 0.224, 0.631));
        public static Filter StoraroCyan = new Filter(2005, "Storaro Cyan", new Yxy(0.21491, 0.178, 0.323));
        public static Filter StoraroAzure = new Filter(2006, "Storaro Azure", new Yxy(0.10464, 0.143, 0.133));
        public static Filter StoraroBlue = new Filter(2007, "Storaro Blue", new Yxy(0.10777, 0.181, 0.154));
        public static Filter StoraroIndigo = new Filter(2008, "Storaro Indigo", new Yxy(0.02582, 0.171, 0.087));
        public static Filter StoraroViolet = new Filter(2009, "Storaro Violet", new Yxy(0.02911, 0.228, 0.125));

        public static Filter IndustrialVapor = new Filter(3150, "Industrial Vapor", new Yxy(0.43384, 0.372, 0.403));
        public static Filter UrbanVapor = new Filter(3152, "Urban Vapor", new Yxy(0.29934, 0.588, 0.392));

        /// <summary>
        /// In the 32xx series, stronger grades move the chromaticity further toward blue and cut
        /// more light. The Eighth grade (3216) has Y 0.72126 at 0.306, 0.324. Quarter has 0.5991 at
        /// 0.293, 0.311, Half has 0.48635 at 0.272, 0.292, and Full (3202) has 0.30717 at 0.236,
        /// 0.247. The trailing digits of the code therefore do not grow with strength.
        /// </summary>
        public static Filter FullBlueCTB = new Filter(3202, "Full Blue CTB", new Yxy(0.30717, 0.236, 0.247));
        public static Filter ThreeQuarterBlueCTB = new Filter(3203, "Three Quarter Blue CTB", new Yxy(0.39235, 0.253, 0.271));
        public static Filter HalfBlueCTB = new Filter(3204, "Half Blue CTB", new Yxy(0.48635, 0.272, 0.292));
        public static Filter ThirdBlueCTB = new Filter(3206, "Third Blue CTB", new Yxy(0.53791, 0.282, 0.299));
        public static Filter QuarterBlueCTB = new Filter(3208, "Quarter Blue CTB", new Yxy(0.5991, 0.293, 0.311));
        public static Filter EighthBlueCTB = new Filter(3216, "Eighth Blue CTB", new Yxy(0.72126, 0.306, 0.324));
        public static Filter DoubleBlueCTB = new Filter(3220, "Double Blue CTB", new Yxy(0.10777, 0.181, 0.154));

        /// <summary>
        /// The 33xx entries move y away from white in opposite directions. Plusgreen entries raise
        /// y, with Tough Plusgreen at 0.419, and Minusgreen entries lower it, with Tough Minusgreen
        /// at 0.289. The fractional grades lie in between, such as 1/4 Plusgreen at 0.354 and 1/8
        /// Plusgreen at 0.347.
        /// </summary>
        public static Filter ToughPlusgreen = new Filter(3304, "Tough Plusgreen", new Yxy(0.69638, 0.339, 0.419));
        public static Filter ToughMinusgreen = new Filter(3308, "Tough Minusgreen", new Yxy(0.5431, 0.322, 0.289));
        public static Filter ThreeQuarterMinusgreen = new Filter(3309, "3/4 Minusgreen", new Yxy(0.61498, 0.323, 0.299));
        public static Filter Fluorofilter = new Filter(3310, "Fluorofilter", new Yxy(0.33053, 0.464, 0.343));
        public static Filter ToughHalfMinusgreen = new Filter(3313, "Tough 1/2 Minusgreen", new Yxy(0.63374, 0.32, 0.308));
        public static Filter ToughQuarterMinusgreen = new Filter(3314, "Tough 1/4 Minusgreen", new Yxy(0.72503, 0.318, 0.321));
        public static Filter ToughHalfPlusgreen = new Filter(3315, "Tough 1/2 Plusgreen", new Yxy(0.74778, 0.326, 0.375));
        public static Filter ToughQuarterPlusgreen = new Filter(3316, "Tough 1/4 Plusgreen", new Yxy(0.79633, 0.323, 0.354));
        public static Filter ToughEigthPlusgreen = new Filter(3317, "Tough 1/8 Plusgreen", new Yxy(0.81892, 0.323, 0.347));
        public static Filter ToughEigthMinusgreen = new Filter(3318, "Tough 1/8 Minusgreen", new Yxy(0.76118, 0.321, 0.33));

        /// <summary>
        /// The 34xx orange grades trace a path away from white. From 1/8 to 1/4 to 1/2 to 3/4 to
        /// full, x goes 0.33, 0.343, 0.379, 0.42, 0.443, y goes 0.346, 0.357, 0.384, 0.4, 0.408,
        /// and Y falls 0.78869, 0.74444, 0.63837, 0.53399, 0.4516.
        /// </summary>
        public static Filter Roscosun85N3 = new Filter(3405, "Roscosun 85 N.3", new Yxy(0.28683, 0.429, 0.409));
        public static Filter Roscosun85N6 = new Filter(3406, "Roscosun 85 N.6", new Yxy(0.1487, 0.448, 0.406));
        public static Filter RoscosunCTO = new Filter(3407, "Roscosun CTO", new Yxy(0.4516, 0.443, 0.408));
        public static Filter RoscosunHalfCTO = new Filter(3408, "Roscosun 1/2 CTO", new Yxy(0.63837, 0.379, 0.384));
        public static Filter RoscosunQuarterCTO = new Filter(3409, "Roscosun 1/4 CTO", new Yxy(0.74444, 0.343, 0.357));
        public static Filter RoscosunEigthCTO = new Filter(3410, "Roscosun 1/8 CTO", new Yxy(0.78869, 0.33, 0.346));
        public static Filter RoscosunThreeQuarterCTO = new Filter(3411, "Roscosun 3/4 CTO", new Yxy(0.53399, 0.42, 0.4));
        /// <summary>
        /// The straw grades follow the same kind of path. Full has Y 0.54031 at 0.431, 0.416, Half
        /// has 0.66767 at 0.376, 0.391, and Quarter has 0.7721 at 0.341, 0.361.
        /// </summary>
        public static Filter FullStraw = new Filter(3441, "Full Straw (CTS)", new Yxy(0.54031, 0.431, 0.416));
        public static Filter HalfStraw = new Filter(3442, "Half Straw (1/2 CTS)", new Yxy(0.66767, 0.376, 0.391));
        public static Filter QuarterStraw = new Filter(3443, "Quarter Straw (1/4 CTS)", new Yxy(0.7721, 0.341, 0.361));
        public static Filter EighthStraw = new Filter(3444, "Eighth Straw (1/8 CTS)", new Yxy(0.68324, 0.275, 0.33));

        /// <summary>
        /// In the 42xx to 49xx codes, the second digit picks the colour family: 2 Blue, 3 Cyan, 4
        /// Green, 5 Yellow, 6 Red, 7 Magenta, 8 Pink and 9 Lavender. The last two digits give the
        /// strength, with 7.5 stored as 07 in 4307. For Blue, Y falls 0.53971, 0.37303, 0.18996,
        /// 0.08527 as the strength rises from 15 to 90.
        /// </summary>
        public static Filter CalColor15Blue = new Filter(4215, "CalColor 15 Blue", new Yxy(0.53971, 0.281, 0.295));
        public static Filter CalColor30Blue = new Filter(4230, "CalColor 30 Blue", new Yxy(0.37303, 0.25, 0.258));
        public static Filter CalColor60Blue = new Filter(4260, "CalColor 60 Blue", new Yxy(0.18996, 0.211, 0.194));
        public static Filter CalColor90Blue = new Filter(4290, "CalColor 90 Blue", new Yxy(0.08527, 0.175, 0.124));

        public static Filter CalColor7Point5Cyan = new Filter(4307, "CalColor 7.5 Cyan", new Yxy(0.795, 0.304, 0.334));
        public static Filter CalColor15Cyan = new Filter(4315, "CalColor 15 Cyan", new Yxy(0.73292, 0.296, 0.334));
        public static Filter CalColor30Cyan = new Filter(4330, "CalColor 30 Cyan", new Yxy(0.68324, 0.275, 0.33));
        public static Filter CalColor60Cyan = new Filter(4360, "CalColor 60 Cyan", new Yxy(0.81885, 0.368, 0.421));
        public static Filter CalColor90Cyan = new Filter(4390, "CalColor 90 Cyan", new Yxy(0.42984, 0.215, 0.33));

        /// <summary>
        /// For the greens, y rises 0.385, 0.442, 0.525, 0.582 from 15 to 90 while x stays between
        /// 0.324 and 0.332, so the strength moves the colour almost straight up the diagram.
        /// </summary>
        public static Filter CalColor15Green = new Filter(4415, "CalColor 15 Green", new Yxy(0.73701, 0.325, 0.385));
        public static Filter CalColor30Green = new Filter(4430, "CalColor 30 Green", new Yxy(0.61703, 0.331, 0.442));
        public static Filter CalColor60Green = new Filter(4460, "CalColor 60 Green", new Yxy(0.44555, 0.332, 0.525));
        public static Filter CalColor90Green = new Filter(4490, "CalColor 90 Green", new Yxy(0.27443, 0.324, 0.582));

        /// <summary>
        /// For the yellows, x and y rise together, from 0.344, 0.382 at strength 15 to 0.434, 0.501
        /// at 90. Y stays above 0.75 throughout, so these entries pass more light than the other
        /// families' matching grades.
        /// </summary>
        public static Filter CalColor15Yellow = new Filter(4515, "CalColor 15 Yellow", new Yxy(0.86433, 0.344, 0.382));
        public static Filter CalColor30Yellow = new Filter(4530, "CalColor 30 Yellow", new Yxy(0.81885, 0.368, 0.421));
        public static Filter CalColor60Yellow = new Filter(4560, "CalColor 60 Yellow", new Yxy(0.7938, 0.408, 0.48));
        public static Filter CalColor90Yellow = new Filter(4590, "CalColor 90 Yellow", new Yxy(0.75494, 0.434, 0.501));

        /// <summary>
        /// For the reds, x rises 0.342, 0.379, 0.452, 0.532 while y stays between 0.339 and 0.365,
        /// and Y falls from 0.65715 to 0.21788.
        /// </summary>
        public static Filter CalColor15Red = new Filter(4615, "CalColor 15 Red", new Yxy(0.65715, 0.342, 0.339));
        public static Filter CalColor30Red = new Filter(4630, "CalColor 30 Red", new Yxy(0.49998, 0.379, 0.35));
        public static Filter CalColor60Red = new Filter(4660, "CalColor 60 Red", new Yxy(0.3323, 0.452, 0.365));
        public static Filter CalColor90Red = new Filter(4690, "CalColor 90 Red", new Yxy(0.21788, 0.532, 0.361));

        /// <summary>
        /// For the magentas, x stays near 0.31 while y falls 0.299, 0.264, 0.203, 0.184 as the
        /// strength rises.
        /// </summary>
        public static Filter CalColor15Magenta = new Filter(4715, "CalColor 15 Magenta", new Yxy(0.60477, 0.314, 0.299));
        public static Filter CalColor30Magenta = new Filter(4730, "CalColor 30 Magenta", new Yxy(0.43707, 0.314, 0.264));
        public static Filter CalColor60Magenta = new Filter(4760, "CalColor 60 Magenta", new Yxy(0.22775, 0.311, 0.203));
        public static Filter CalColor90Magenta = new Filter(4790, "CalColor 90 Magenta", new Yxy(0.17556, 0.312, 0.184));

        public static Filter CalColor15Pink = new Filter(4815, "CalColor 15 Pink", new Yxy(0.63793, 0.33, 0.317));
        public static Filter CalColor30Pink = new Filter(4830, "CalColor 30 Pink", new Yxy(0.47548, 0.349, 0.302));
        public static Filter CalColor60Pink = new Filter(4860, "CalColor 60 Pink", new Yxy(0.09511, 0.224, 0.142));
        public static Filter CalColor90Pink = new Filter(4890, "CalColor 90 Pink", new Yxy(0.22966, 0.438, 0.287));

        public static Filter CalColor15Lavender = new Filter(4915, "CalColor 15 Lavender", new Yxy(0.5251, 0.295, 0.29));
        public static Filter CalColor30Lavender = new Filter(4930, "CalColor 30 Lavender", new Yxy(0.37862, 0.284, 0.258));
        public static Filter CalColor60Lavender = new Filter(4960, "CalColor 60 Lavender", new Yxy(0.18278, 0.256, 0.191));
        public static Filter CalColor90Lavender = new Filter(4990, "CalColor 90 Lavender", new Yxy(0.09511, 0.224, 0.142));

        /// <summary>
        /// This field holds the query object built in the static constructor, not a materialised
        /// list. It is written only by the static constructor, which the runtime runs before any
        /// static member is accessed, so All does not return null once the type has initialised.
        /// </summary>
        private static IEnumerable<Filter> allFilters = null;
        /// <summary>
        /// All returns the same deferred query each time, so every enumeration repeats the
        /// reflection and the field reads. A caller that needs a fixed snapshot, or enumerates
        /// often, can copy the result once with ToList. Reflection does not guarantee fields in
        /// declaration order, so code should find a filter by number or name rather than by
        /// position. Clear (number 0) is included because it is also a public static Filter field.
        /// </summary>
        public static IEnumerable<Filter> All
        {
            get
            {
                return allFilters;
            }
        }

        /// <summary>
        /// C# runs all static field initialisers, in textual order, before this body. Every Filter
        /// field is therefore already set when the query is built, and because the query is
        /// deferred, nothing reads those fields until All is first enumerated. The runtime runs
        /// this constructor once for the type.
        /// </summary>
        static Roscolux()
        {
            allFilters = null;
            // BindingFlags.Static with Public selects only public static fields, so the private
            // allFilters field is not included. The FieldType test compares types exactly, so a
            // field declared as a subclass of Filter, or as object, would not be gathered.
            // GetValue(null) is the form reflection uses to read static fields. The fields are not
            // readonly and Select runs on every enumeration, so assigning a different Filter, or
            // null, to one of them changes what later enumerations of All yield.
            allFilters = typeof(Roscolux).GetFields(System.Reflection.BindingFlags.Static | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(Filter))
                .Select(f => (Filter)f.GetValue(null));
        }
    }
}
