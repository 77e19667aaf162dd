using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace Weltezo.General.Utilities.Colour.Filters
{

	/// <summary>
	/// Catalogue of colour filters, one public static field per gel. Each field passes the
	/// catalogue number, the display name and a Yxy value whose first argument is the brightness
	/// and the next two the chromaticity. Any new gel added as a public static field of type Filter
	/// shows up in All with no other change. Two entries, Opera White and Blue Ice, carry identical
	/// Yxy values, so a colour match can tie between them.
	/// </summary>
	public class GamColor
	{
		/// <summary>
		/// Gypsy Pink color filter
		/// </summary>
		public static Filter GypsyPink = new Filter(100, "Gypsy Pink", new Yxy(0.202, 0.373, 0.266));

		/// <summary>
		/// Lavender Blue color filter
		/// </summary>
		public static Filter LavenderBlue = new Filter(101, "Lavender Blue", new Yxy(0.33044, 0.303, 0.251));

		/// <summary>
		/// Blue Rose color filter
		/// </summary>
		public static Filter BlueRose = new Filter(103, "Blue Rose", new Yxy(0.227667, 0.314, 0.253));

		/// <summary>
		/// Broadway Rose color filter
		/// </summary>
		public static Filter BroadwayRose = new Filter(104, "Broadway Rose", new Yxy(0.424813, 0.333, 0.279));

		/// <summary>
		/// Antique Rose color filter
		/// </summary>
		public static Filter AntiqueRose = new Filter(105, "Antique Rose", new Yxy(0.558023, 0.324, 0.293));

		/// <summary>
		/// 1/2 Antique Rose color filter
		/// </summary>
		public static Filter HalfAntiqueRose = new Filter(106, "1/2 Antique Rose", new Yxy(0.688905, 0.321, 0.311));

		/// <summary>
		/// 1/4 Antique Rose color filter
		/// </summary>
		public static Filter QuarterAntiqueRose = new Filter(107, "1/4 Antique Rose", new Yxy(0.709891, 0.318, 0.317));

		/// <summary>
		/// 1/8 Antique Rose color filter
		/// </summary>
		public static Filter EighthAntiqueRose = new Filter(108, "1/8 Antique Rose", new Yxy(0.742185, 0.316, 0.322));

		/// <summary>
		/// Naked Pink color filter
		/// </summary>
		public static Filter NakedPink = new Filter(109, "Naked Pink", new Yxy(0.793285, 0.318, 0.329));

		/// <summary>
		/// Dark Rose color filter
		/// </summary>
		public static Filter DarkRose = new Filter(110, "Dark Rose", new Yxy(0.182454, 0.352, 0.194));

		/// <summary>
		/// Bright Pink color filter
		/// </summary>
		public static Filter BrightPink = new Filter(120, "Bright Pink", new Yxy(0.0181863, 0.384, 0.2));

		/// <summary>
		/// Soft Pink color filter
		/// </summary>
		public static Filter SoftPink = new Filter(135, "Soft Pink", new Yxy(0.365991, 0.338, 0.294));

		/// <summary>
		/// Dark Magenta color filter
		/// </summary>
		public static Filter DarkMagenta = new Filter(140, "Dark Magenta", new Yxy(0.0728947, 0.408, 0.172));

		/// <summary>
		/// Pink Punch color filter
		/// </summary>
		public static Filter PinkPunch = new Filter(150, "Pink Punch", new Yxy(0.185905, 0.427, 0.224));

		/// <summary>
		/// Party Pink color filter
		/// </summary>
		public static Filter PartyPink = new Filter(152, "Party Pink", new Yxy(0.419953, 0.361, 0.281));

		/// <summary>
		/// Light Pink color filter
		/// </summary>
		public static Filter LightPink = new Filter(155, "Light Pink", new Yxy(0.619099, 0.333, 0.311));

		/// <summary>
		/// Chorus Pink color filter
		/// </summary>
		public static Filter ChorusPink = new Filter(160, "Chorus Pink", new Yxy(0.56983, 0.347, 0.302));

		/// <summary>
		/// Cherry color filter
		/// </summary>
		public static Filter Cherry = new Filter(180, "Cherry", new Yxy(0.198999, 0.474, 0.246));

		/// <summary>
		/// Cold Pink color filter
		/// </summary>
		public static Filter ColdPink = new Filter(190, "Cold Pink", new Yxy(0.43702, 0.385, 0.302));

		/// <summary>
		/// Nymph Pink color filter
		/// </summary>
		public static Filter NymphPink = new Filter(195, "Nymph Pink", new Yxy(0.426, 0.406, 0.314));

		/// <summary>
		/// Pink Magenta color filter
		/// </summary>
		public static Filter PinkMagenta = new Filter(220, "Pink Magenta", new Yxy(0.122806, 0.529, 0.254));

		/// <summary>
		/// Pink Red color filter
		/// </summary>
		public static Filter PinkRed = new Filter(235, "Pink Red", new Yxy(0.131318, 0.577, 0.289));

		/// <summary>
		/// Light Red color filter
		/// </summary>
		public static Filter LightRed = new Filter(245, "Light Red", new Yxy(0.0927715, 0.646, 0.308));

		/// <summary>
		/// Medium Red XT color filter
		/// </summary>
		public static Filter MediumRedXT = new Filter(250, "Medium Red XT", new Yxy(0.0567433, 0.673, 0.307));

		/// <summary>
		/// Red Orange color filter
		/// </summary>
		public static Filter RedOrange = new Filter(270, "Red Orange", new Yxy(0.126804, 0.656, 0.328));

		/// <summary>
		/// Fire Red color filter
		/// </summary>
		public static Filter FireRed = new Filter(280, "Fire Red", new Yxy(0.169585, 0.628, 0.336));

		/// <summary>
		/// Fire Orange color filter
		/// </summary>
		public static Filter FireOrange = new Filter(290, "Fire Orange", new Yxy(0.185104, 0.617, 0.345));

		/// <summary>
		/// French Rose color filter
		/// </summary>
		public static Filter FrenchRose = new Filter(305, "French Rose", new Yxy(0.607787, 0.37, 0.332));

		/// <summary>
		/// English Rose color filter
		/// </summary>
		public static Filter EnglishRose = new Filter(310, "English Rose", new Yxy(0.448036, 0.424, 0.336));

		/// <summary>
		/// Autumn Glory color filter
		/// </summary>
		public static Filter AutumnGlory = new Filter(315, "Autumn Glory", new Yxy(0.252382, 0.601, 0.369));

		/// <summary>
		/// Peach color filter
		/// </summary>
		public static Filter Peach = new Filter(320, "Peach", new Yxy(0.368808, 0.463, 0.352));

		/// <summary>
		/// Indian Summer color filter
		/// </summary>
		public static Filter IndianSummer = new Filter(323, "Indian Summer", new Yxy(0.339494, 0.478, 0.357));

		/// <summary>
		/// Dark Bastard Amber color filter
		/// </summary>
		public static Filter DarkBastardAmber = new Filter(324, "Dark Bastard Amber", new Yxy(0.44426, 0.422, 0.356));

		/// <summary>
		/// Bastard Amber color filter
		/// </summary>
		public static Filter BastardAmber = new Filter(325, "Bastard Amber", new Yxy(0.635076, 0.377, 0.351));

		/// <summary>
		/// Pale Sepia color filter
		/// </summary>
		public static Filter PaleSepia = new Filter(327, "Pale Sepia", new Yxy(0.745295, 0.328, 0.341));

		/// <summary>
		/// Tan Tone color filter
		/// </summary>
		public static Filter TanTone = new Filter(328, "Tan Tone", new Yxy(0.557535, 0.353, 0.352));

		/// <summary>
		/// Sepia color filter
		/// </summary>
		public static Filter Sepia = new Filter(330, "Sepia", new Yxy(0.302304, 0.388, 0.357));

		/// <summary>
		/// Coral color filter
		/// </summary>
		public static Filter Coral = new Filter(335, "Coral", new Yxy(0.360975, 0.516, 0.402));

		/// <summary>
		/// Forever Amber color filter
		/// </summary>
		public static Filter ForeverAmber = new Filter(338, "Forever Amber", new Yxy(0.806349, 0.334, 0.341));

		/// <summary>
		/// Light Bastard Amber color filter
		/// </summary>
		public static Filter LightBastardAmber = new Filter(340, "Light Bastard Amber", new Yxy(0.699227, 0.361, 0.352));

		/// <summary>
		/// Light Honey color filter
		/// </summary>
		public static Filter LightHoney = new Filter(342, "Light Honey", new Yxy(0.575265, 0.411, 0.4));

		/// <summary>
		/// Honey color filter
		/// </summary>
		public static Filter Honey = new Filter(343, "Honey", new Yxy(0.513059, 0.44, 0.409));

		/// <summary>
		/// Deep Amber color filter
		/// </summary>
		public static Filter DeepAmber = new Filter(345, "Deep Amber", new Yxy(0.288989, 0.587, 0.384));

		/// <summary>
		/// Dark Amber color filter
		/// </summary>
		public static Filter DarkAmber = new Filter(350, "Dark Amber", new Yxy(0.349994, 0.555, 0.409));

		/// <summary>
		/// Amber Flame color filter
		/// </summary>
		public static Filter AmberFlame = new Filter(355, "Amber Flame", new Yxy(0.383253, 0.565, 0.426));

		/// <summary>
		/// Amber Blush color filter
		/// </summary>
		public static Filter AmberBlush = new Filter(360, "Amber Blush", new Yxy(0.635319, 0.381, 0.386));

		/// <summary>
		/// Sand color filter
		/// </summary>
		public static Filter Sand = new Filter(363, "Sand", new Yxy(0.796033, 0.332, 0.347));

		/// <summary>
		/// Pale Honey color filter
		/// </summary>
		public static Filter PaleHoney = new Filter(364, "Pale Honey", new Yxy(0.740204, 0.348, 0.361));

		/// <summary>
		/// Warm Straw color filter
		/// </summary>
		public static Filter WarmStraw = new Filter(365, "Warm Straw", new Yxy(0.0724326, 0.359, 0.37));

		/// <summary>
		/// Spice color filter
		/// </summary>
		public static Filter Spice = new Filter(370, "Spice", new Yxy(0.183312, 0.43, 0.389));

		/// <summary>
		/// Flame color filter
		/// </summary>
		public static Filter Flame = new Filter(375, "Flame", new Yxy(0.475827, 0.471, 0.392));

		/// <summary>
		/// Golden Tan color filter
		/// </summary>
		public static Filter GoldenTan = new Filter(380, "Golden Tan", new Yxy(0.270686, 0.423, 0.397));

		/// <summary>
		/// Brass color filter
		/// </summary>
		public static Filter Brass = new Filter(382, "Brass", new Yxy(0.426253, 0.479, 0.446));

		/// <summary>
		/// Light Amber color filter
		/// </summary>
		public static Filter LightAmber = new Filter(385, "Light Amber", new Yxy(0.645652, 0.42, 0.39));

		/// <summary>
		/// Gold Rush color filter
		/// </summary>
		public static Filter GoldRush = new Filter(388, "Gold Rush", new Yxy(0.48654, 0.519, 0.429));

		/// <summary>
		/// Walnut color filter
		/// </summary>
		public static Filter Walnut = new Filter(390, "Walnut", new Yxy(0.0832398, 0.416, 0.377));

		/// <summary>
		/// Golden Sunset color filter
		/// </summary>
		public static Filter GoldenSunset = new Filter(395, "Golden Sunset", new Yxy(0.510086, 0.481, 0.414));

		/// <summary>
		/// Yellow Gold color filter
		/// </summary>
		public static Filter YellowGold = new Filter(410, "Yellow Gold", new Yxy(0.588217, 0.483, 0.442));

		/// <summary>
		/// Medium Amber color filter
		/// </summary>
		public static Filter MediumAmber = new Filter(420, "Medium Amber", new Yxy(0.628864, 0.452, 0.471));

		/// <summary>
		/// Sunflower color filter
		/// </summary>
		public static Filter Sunflower = new Filter(425, "Sunflower", new Yxy(0.622801, 0.473, 0.488));

		/// <summary>
		/// Warm Ivory color filter
		/// </summary>
		public static Filter WarmIvory = new Filter(430, "Warm Ivory", new Yxy(0.59962, 0.357, 0.373));

		/// <summary>
		/// Double Ivory color filter
		/// </summary>
		public static Filter DoubleIvory = new Filter(433, "Double Ivory", new Yxy(0.696925, 0.341, 0.36));

		/// <summary>
		/// Ivory color filter
		/// </summary>
		public static Filter Ivory = new Filter(435, "Ivory", new Yxy(0.816366, 0.331, 0.348));

		/// <summary>
		/// Very Light Straw color filter
		/// </summary>
		public static Filter VeryLightStraw = new Filter(440, "Very Light Straw", new Yxy(0.791052, 0.339, 0.361));

		/// <summary>
		/// Saffron color filter
		/// </summary>
		public static Filter Saffron = new Filter(450, "Saffron", new Yxy(0.718234, 0.437, 0.485));

		/// <summary>
		/// Yellow Sun color filter
		/// </summary>
		public static Filter YellowSun = new Filter(455, "Yellow Sun", new Yxy(0.49923, 0.461, 0.462));

		/// <summary>
		/// Mellow Yellow color filter
		/// </summary>
		public static Filter MellowYellow = new Filter(460, "Mellow Yellow", new Yxy(0.780646, 0.407, 0.468));

		/// <summary>
		/// Pale Gold color filter
		/// </summary>
		public static Filter PaleGold = new Filter(470, "Pale Gold", new Yxy(0.80978, 0.39, 0.453));

		/// <summary>
		/// Medium Yellow color filter
		/// </summary>
		public static Filter MediumYellow = new Filter(480, "Medium Yellow", new Yxy(0.764319, 0.434, 0.497));

		/// <summary>
		/// Lime Yellow color filter
		/// </summary>
		public static Filter LimeYellow = new Filter(515, "Lime Yellow", new Yxy(0.82029, 0.323, 0.349));

		/// <summary>
		/// Lime Sun color filter
		/// </summary>
		public static Filter LimeSun = new Filter(525, "Lime Sun", new Yxy(0.832519, 0.321, 0.351));

		/// <summary>
		/// Lime color filter
		/// </summary>
		public static Filter Lime = new Filter(535, "Lime", new Yxy(0.78035, 0.329, 0.383));

		/// <summary>
		/// Pale Green color filter
		/// </summary>
		public static Filter PaleGreen = new Filter(540, "Pale Green", new Yxy(0.718241, 0.329, 0.414));

		/// <summary>
		/// Light Green Yellow color filter
		/// </summary>
		public static Filter LightGreenYellow = new Filter(570, "Light Green Yellow", new Yxy(0.488278, 0.333, 0.539));

		/// <summary>
		/// Grass Green color filter
		/// </summary>
		public static Filter GrassGreen = new Filter(650, "Grass Green", new Yxy(0.0703902, 0.207, 0.595));

		/// <summary>
		/// Rich Green color filter
		/// </summary>
		public static Filter RichGreen = new Filter(655, "Rich Green", new Yxy(0.126569, 0.219, 0.612));

		/// <summary>
		/// Medium Green color filter
		/// </summary>
		public static Filter MediumGreen = new Filter(660, "Medium Green", new Yxy(0.409443, 0.271, 0.518));

		/// <summary>
		/// Wicked Green color filter
		/// </summary>
		public static Filter WickedGreen = new Filter(666, "Wicked Green", new Yxy(0.363678, 0.243, 0.519));

		/// <summary>
		/// Emerald Green color filter
		/// </summary>
		public static Filter EmeraldGreen = new Filter(670, "Emerald Green", new Yxy(0.102242, 0.159, 0.528));

		/// <summary>
		/// Kelly Green color filter
		/// </summary>
		public static Filter KellyGreen = new Filter(680, "Kelly Green", new Yxy(0.451242, 0.226, 0.376));

		/// <summary>
		/// Pistachio color filter
		/// </summary>
		public static Filter Pistachio = new Filter(685, "Pistachio", new Yxy(0.376518, 0.204, 0.382));

		/// <summary>
		/// Bluegrass color filter
		/// </summary>
		public static Filter Bluegrass = new Filter(690, "Bluegrass", new Yxy(0.250799, 0.166, 0.348));

		/// <summary>
		/// Blue Green color filter
		/// </summary>
		public static Filter BlueGreen = new Filter(710, "Blue Green", new Yxy(0.20636, 0.171, 0.308));

		/// <summary>
		/// Light Steel Blue color filter
		/// </summary>
		public static Filter LightSteelBlue = new Filter(720, "Light Steel Blue", new Yxy(0.574849, 0.258, 0.308));

		/// <summary>
		/// Princess Blue color filter
		/// </summary>
		public static Filter PrincessBlue = new Filter(725, "Princess Blue", new Yxy(0.365425, 0.189, 0.283));

		/// <summary>
		/// Azure Blue color filter
		/// </summary>
		public static Filter AzureBlue = new Filter(730, "Azure Blue", new Yxy(0.278791, 0.212, 0.298));

		/// <summary>
		/// Off Blue color filter
		/// </summary>
		public static Filter OffBlue = new Filter(740, "Off Blue", new Yxy(0.256146, 0.155, 0.224));

		/// <summary>
		/// Nile Blue color filter
		/// </summary>
		public static Filter NileBlue = new Filter(750, "Nile Blue", new Yxy(0.227244, 0.164, 0.219));

		/// <summary>
		/// Aqua Blue color filter
		/// </summary>
		public static Filter AquaBlue = new Filter(760, "Aqua Blue", new Yxy(0.191074, 0.17, 0.259));

		/// <summary>
		/// Cristel Blue color filter
		/// </summary>
		public static Filter CristelBlue = new Filter(770, "Cristel Blue", new Yxy(0.269812, 0.188, 0.259));

		/// <summary>
		/// Shark Blue color filter
		/// </summary>
		public static Filter SharkBlue = new Filter(780, "Shark Blue", new Yxy(0.362982, 0.218, 0.283));

		/// <summary>
		/// Beverly Blue color filter
		/// </summary>
		public static Filter BeverlyBlue = new Filter(785, "Beverly Blue", new Yxy(0.610816, 0.264, 0.304));

		/// <summary>
		/// Moon Blue color filter
		/// </summary>
		public static Filter MoonBlue = new Filter(810, "Moon Blue", new Yxy(0.193158, 0.166, 0.192));

		/// <summary>
		/// Dark Moon Blue color filter
		/// </summary>
		public static Filter DarkMoonBlue = new Filter(813, "Dark Moon Blue", new Yxy(0.0976966, 0.137, 0.134));

		/// <summary>
		/// Moody Blue color filter
		/// </summary>
		public static Filter MoodyBlue = new Filter(815, "Moody Blue", new Yxy(0.261233, 0.183, 0.216));

		/// <summary>
		/// North Sky Blue color filter
		/// </summary>
		public static Filter NorthSkyBlue = new Filter(830, "North Sky Blue", new Yxy(0.547459, 0.272, 0.296));

		/// <summary>
		/// Aztec Blue color filter
		/// </summary>
		public static Filter AztecBlue = new Filter(835, "Aztec Blue", new Yxy(0.128821, 0.148, 0.145));

		/// <summary>
		/// Steel Blue color filter
		/// </summary>
		public static Filter SteelBlue = new Filter(840, "Steel Blue", new Yxy(0.260232, 0.193, 0.215));

		/// <summary>
		/// Diamond Blue color filter
		/// </summary>
		public static Filter DiamondBlue = new Filter(841, "Diamond Blue", new Yxy(0.14956, 0.166, 0.162));

		/// <summary>
		/// Wisper Blue color filter
		/// </summary>
		public static Filter WisperBlue = new Filter(842, "Wisper Blue", new Yxy(0.435046, 0.249, 0.273));

		/// <summary>
		/// Cobalt color filter
		/// </summary>
		public static Filter Cobalt = new Filter(845, "Cobalt", new Yxy(0.0671791, 0.146, 0.111));

		/// <summary>
		/// City Blue color filter
		/// </summary>
		public static Filter CityBlue = new Filter(847, "City Blue", new Yxy(0.159863, 0.183, 0.177));

		/// <summary>
		/// Bonus Blue color filter
		/// </summary>
		public static Filter BonusBlue = new Filter(848, "Bonus Blue", new Yxy(0.157139, 0.18, 0.173));

		/// <summary>
		/// Blue (Primary) color filter
		/// </summary>
		public static Filter BluePrimary = new Filter(850, "Blue (Primary)", new Yxy(0.0586642, 0.146, 0.098));

		/// <summary>
		/// Blue Jazz color filter
		/// </summary>
		public static Filter BlueJazz = new Filter(855, "Blue Jazz", new Yxy(0.0206121, 0.152, 0.063));

		/// <summary>
		/// Winter White color filter
		/// </summary>
		public static Filter WinterWhite = new Filter(870, "Winter White", new Yxy(0.701913, 0.3, 0.32));

		/// <summary>
		/// Opera White color filter
		/// </summary>
		public static Filter OperaWhite = new Filter(872, "Opera White", new Yxy(0.621558, 0.283, 0.306));

		/// <summary>
		/// Daylight Blue color filter
		/// </summary>
		public static Filter DaylightBlue = new Filter(880, "Daylight Blue", new Yxy(0.266207, 0.223, 0.233));

		/// <summary>
		/// Southern Sky color filter
		/// </summary>
		public static Filter SouthernSky = new Filter(882, "Southern Sky", new Yxy(0.269655, 0.21, 0.224));

		/// <summary>
		/// Blue Ice color filter
		/// </summary>
		public static Filter BlueIce = new Filter(885, "Blue Ice", new Yxy(0.621558, 0.283, 0.306));

		/// <summary>
		/// Blue Belle color filter
		/// </summary>
		public static Filter BlueBelle = new Filter(888, "Blue Belle", new Yxy(0.355999, 0.235, 0.253));

		/// <summary>
		/// Hot Blue color filter
		/// </summary>
		public static Filter HotBlue = new Filter(889, "Hot Blue", new Yxy(0.0165572, 0.153, 0.054));

		/// <summary>
		/// Dark Sky Blue color filter
		/// </summary>
		public static Filter DarkSkyBlue = new Filter(890, "Dark Sky Blue", new Yxy(0.0434403, 0.145, 0.086));

		/// <summary>
		/// Dark Blue color filter
		/// </summary>
		public static Filter DarkBlue = new Filter(905, "Dark Blue", new Yxy(0.029627, 0.147, 0.073));

		/// <summary>
		/// Alice Blue color filter
		/// </summary>
		public static Filter AliceBlue = new Filter(910, "Alice Blue", new Yxy(0.150626, 0.193, 0.169));

		/// <summary>
		/// Twilight color filter
		/// </summary>
		public static Filter Twilight = new Filter(915, "Twilight", new Yxy(0.0684585, 0.164, 0.109));

		/// <summary>
		/// Pale Lavender color filter
		/// </summary>
		public static Filter PaleLavender = new Filter(920, "Pale Lavender", new Yxy(0.632179, 0.297, 0.308));

		/// <summary>
		/// Cosmic Blue color filter
		/// </summary>
		public static Filter CosmicBlue = new Filter(925, "Cosmic Blue", new Yxy(0.0452495, 0.16, 0.085));

		/// <summary>
		/// Real Congo Blue color filter
		/// </summary>
		public static Filter RealCongoBlue = new Filter(930, "Real Congo Blue", new Yxy(0.0144279, 0.16, 0.057));

		/// <summary>
		/// Light Purple color filter
		/// </summary>
		public static Filter LightPurple = new Filter(940, "Light Purple", new Yxy(0.225432, 0.224, 0.203));

		/// <summary>
		/// African Violet color filter
		/// </summary>
		public static Filter AfricanViolet = new Filter(948, "African Violet", new Yxy(0.0540152, 0.183, 0.117));

		/// <summary>
		/// Medium Lavender color filter
		/// </summary>
		public static Filter MediumLavender = new Filter(960, "Medium Lavender", new Yxy(0.271908, 0.251, 0.221));

		/// <summary>
		/// Special Lavender color filter
		/// </summary>
		public static Filter SpecialLavender = new Filter(970, "Special Lavender", new Yxy(0.352199, 0.27, 0.245));

		/// <summary>
		/// Surprise Pink color filter
		/// </summary>
		public static Filter SurprisePink = new Filter(980, "Surprise Pink", new Yxy(0.532655, 0.296, 0.29));

		/// <summary>
		/// Lovely Lavender color filter
		/// </summary>
		public static Filter LovelyLavender = new Filter(982, "Lovely Lavender", new Yxy(0.417646, 0.296, 0.282));

		/// <summary>
		/// Ripe Plum color filter
		/// </summary>
		public static Filter RipePlum = new Filter(985, "Ripe Plum", new Yxy(0.0237441, 0.211, 0.082));

		/// <summary>
		/// Dark Lavender color filter
		/// </summary>
		public static Filter DarkLavender = new Filter(990, "Dark Lavender", new Yxy(0.159503, 0.259, 0.176));

		/// <summary>
		/// Orchid color filter
		/// </summary>
		public static Filter Orchid = new Filter(995, "Orchid", new Yxy(0.0450904, 0.265, 0.106));

        /// <summary>
        /// Private, so the reflection query below never picks this field up. It is also not of type
        /// Filter. It holds a query, not a list of filters.
        /// </summary>
        private static IEnumerable<Filter> allFilters = null;

        /// <summary>
        /// Static field initializers run, in declaration order, before this body. The filter fields
        /// are therefore already set when the query is built. The query itself does not read them
        /// until All is enumerated.
        /// </summary>
        static GamColor()
        {
            // This LINQ query is deferred, so reflection runs again on every enumeration of All.
            // Each pass reads the fields' current values. The fields are not readonly, so
            // reassigning one changes what All yields, and a field set to null yields a null
            // entry. Only fields whose declared type is exactly Filter match; a field declared as
            // a subtype or as object is skipped. GetFields does not promise any order, so callers
            // should not rely on the sequence following catalogue numbers.
            allFilters =
                from f in typeof(GamColor).GetFields(BindingFlags.Public | BindingFlags.Static)
                where f.FieldType == typeof(Filter)
                select (Filter)f.GetValue(null);
        }

        /// <summary>
        /// Every filter declared in this class, found by reflection rather than by a hand-kept
        /// list. Callers that enumerate it repeatedly pay the reflection cost each time, and can
        /// materialise it once with ToList if that matters.
        /// </summary>
        public static IEnumerable<Filter> All
        {
            // The same query object is handed out every time. Enumerating it is read-only and does
            // not alter the catalogue.
            get { return allFilters; }
        }
	}
}
