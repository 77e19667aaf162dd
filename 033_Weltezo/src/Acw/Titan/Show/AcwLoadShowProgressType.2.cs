/*
 * Stages reported while a show loads, each carrying a Description attribute with display text. The
 * working stages run from Initialising at 0 up to LoadingHandles at 230 in steps of 10, in the
 * listed order. None at -1 and NotifyVersion at 9000 lie outside that range and have empty
 * descriptions.
 */
namespace Weltezo.Acw.Titan.Show
{
    using System.ComponentModel;

    public enum AcwLoadShowProgressType
    {
        /// <summary>
        /// Declared before Initialising but valued -1, so it is lower than every stage when values
        /// are compared.
        /// </summary>
        [Description("")]
        None = -1,

        /// <summary>
        /// At 9000 this lies far above the last stage, 230.
        /// </summary>
        [Description("")]
        NotifyVersion = 9000,

        [Description("Initialising")]
        Initialising = 0,

        [Description("Buffering show file into memory")]
        BufferingFile = 10,

        [Description("Uncompressing show file from ZIP archive")]
        UncompressingFile = 20,

        [Description("Loading ID pool")]
        LoadingIdPool = 30,

        [Description("Loading TitanNet information")]
        LoadingDfeInfo = 40,

        [Description("Loading fixture exchange information")]
        LoadingExchanges = 50,

        [Description("Loading fixtures")]
        LoadingFixtures = 60,

        [Description("Loading shared palette fixtures")]
        LoadingDummyFixtures = 70,

        [Description("Loading playbacks")]
        LoadingPlaybacks = 80,

        [Description("Loading fixtures on master")]
        LoadingServerFixtures = 90,

        [Description("Loading shapes")]
        LoadingShapes = 100,

        [Description("Importing show to current version")]
        CleaningShow = 110,

        [Description("Loading timecode information")]
        LoadingTcData = 120,

        [Description("Loading pixel mapper effects")]
        LoadingPixelEffect = 130,

        [Description("Loading workspaces")]
        LoadingUserInterface = 140,

        [Description("Refreshing USB Panels")]
        RefreshingUsbPanels = 150,

        [Description("Loading import data")]
        LoadingImport = 160,

        [Description("Loading icon data")]
        LoadingGraphics = 170,

        [Description("Loading groups")]
        LoadingGroups = 180,

        [Description("Loading masters data")]
        LoadingMasters = 190,

        [Description("Loading set lists")]
        LoadingSetLists =200,

        /// <summary>
        /// Shares its description text with LoadingDistributedProperties, so the two stages show
        /// the same text.
        /// </summary>
        [Description("Loading user settings")]
        LoadingShowSections = 210,

        [Description("Loading user settings")]
        LoadingDistributedProperties = 220,

        [Description("Loading panel data")]
        LoadingHandles = 230
    }
}
