/*
 * Show-load progress codes, with Description text usable as each step's label. Load steps use
 * values 0 to 250 in steps of ten, and sub-steps take the values in between, such as 61 after 60;
 * signals outside the load sequence sit at 9000 and above, and None is -1.
 */
using System.ComponentModel;

namespace Weltezo.Acw.Titan.Show
{
    public enum AcwLoadShowProgressType
    {
        /// <summary>
        /// None uses -1 so it cannot collide with Initialising, which is 0.
        /// </summary>
        [Description("")]
        None = -1,
        
        /// <summary>
        /// The 9000-range members carry empty descriptions, unlike the load steps.
        /// </summary>
        [Description("")]
        NotifyVersion = 9000,

        /// <summary>
        /// Notifications beside NotifyVersion: the show has been saved; the load has finished.
        /// </summary>
        [Description("")]
        ShowSaved = 9001,

        [Description("")]
        Finished = 9002,


        //Load progress state
        [Description("Initialising")]
        Initialising = 0,

        /// <summary>
        /// Load steps are declared after the 9000 notifications, so comparisons and sorting follow
        /// the numbers rather than declaration order.
        /// </summary>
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

        /// <summary>
        /// 61 places node fixtures between fixtures at 60 and shared palette fixtures at 70 without
        /// renumbering later codes.
        /// </summary>
        [Description("Loading Node Fixtures")]
        LoadingNodeFixtures = 61,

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

        [Description("Loading show file")]
        LoadingNewShowFile = 141,

        [Description("Refreshing USB Panels")]
        RefreshingUsbPanels = 150,

        [Description("Clearing console panel items")]
        ClearingConsolePanelItems = 151,

        [Description("Loading import data")]
        LoadingImport = 160,

        [Description("Loading icon data")]
        LoadingGraphics = 170,
        
        [Description("Loading groups")]
        LoadingGroups = 180,
        
        [Description("Loading masters data")]
        LoadingMasters = 190,
        
        [Description("Loading set lists")]
        LoadingSetLists = 200,
        
        [Description("Loading user settings")]
        LoadingShowSections = 210,
        
        [Description("Loading user settings")]
        LoadingDistributedProperties = 220,
        
        [Description("Loading panel data")]
        LoadingHandles = 230,

        [Description("Loading show settings")]
        LoadingShowSettings = 240,

        /// <summary>
        /// 241 falls after show settings at 240 and before the timeline at 250, the highest load
        /// step.
        /// </summary>
        [Description("Starting static parameters")]
        CompleteStartingStaticParameters = 241,

        [Description("Loading timeline")]
        LoadingTimeline = 250,
    }
}
