/*
 * Acts as the media engine's service locator, handing the node's managers to code written against
 * IKennel and IDfeNodeFido. Settings and the id source come from the parent TitanMediaCore, and
 * the stores, DMX and notifications are created with the instance. The media server, caches,
 * database, undo, hub and legend mapper are assigned from outside after construction. Reading any
 * other member throws NotImplementedException, so callers on this node must keep to the backed
 * ones.
 */
#region Using Statements

using System;
using System.Windows.Forms;

using Weltezo.Titan;
using Weltezo.Titan.Managers;

using Weltezo.General.ExceptionHandling;
using System.ServiceModel;
using System.Diagnostics;
using Weltezo.Titan.Fixtures;
using Weltezo.TitanMedia.Engine;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Time;


#endregion

namespace Weltezo.TitanMedia.Managers
{
	public class Kennel :
		IKennel,
		IDfeNodeFido
	{
		#region Constructors

		/// <summary>
		/// Only the parent is set here, so the property-backed managers stay null until assigned.
		/// IdSource and FactorySettings read through the parent on every access.
		/// </summary>
		public Kennel(TitanMediaCore parent)
		{
			this.parent = parent;
		}
		#endregion

		private TitanMediaCore parent = null;
		private ITitanMediaCoreEvents mediaServer = null;
		/// <summary>
		/// MediaDfeHub.GetStatus checks this for null, and when it is set, it also reads
		/// SurfaceCacheManager.
		/// </summary>
		public ITitanMediaCoreEvents MediaServer 
		{
			get { return mediaServer; } 
			set { mediaServer = value;  }
		}		
		public ISurfaceCacheManager SurfaceCacheManager {  get; set; }
		public IGroupMediaInfoCache GroupMediaInfoCache {  get; set; }

		#region IKennel Members

		// IKennel
		public ITitanIdSource IdSource { get { return parent.HubSink; } }
		public IGraphicManager Graphics { get { throw new NotImplementedException(); } }
		public IEntityManager Entities { get { throw new NotImplementedException(); } }
		public IEventLogger EventLog {  get { throw new NotImplementedException(); } }
		public Titan.Handles.IHandleManager Handles { get { throw new NotImplementedException(); } }
		public IDistributedPropertyManager DistributedProperties { get { throw new NotImplementedException(); } }
		public Titan.Users.IUserManager Users { get { throw new NotImplementedException(); } }
		public Titan.Devices.IClientManager Clients { get { throw new NotImplementedException(); } }
		public IFactorySettings FactorySettings { get { return parent.FactorySettings; } }
		Titan.Notifications.INotificationManager IKennel.Notifications { get { throw new NotImplementedException(); } }
		
		/// <summary>
		/// Field initializers run before the constructor, so these stores exist from the start. The
		/// same publisher is returned as EventPublisher and as the IDfeNodeFido notification
		/// manager, so both views act on one object.
		/// </summary>
		private Titan.Notifications.DfeNotificationManager eventPublisher = new Titan.Notifications.DfeNotificationManager();
		public AcwFadeEngineEventsBase EventPublisher { get { return eventPublisher; } }
		Titan.Notifications.IDfeNotificationManager IDfeNodeFido.Notifications { get { return eventPublisher; } }

		public Titan.Notifications.IPanelNotifications PanelNotifications { get { throw new NotImplementedException(); } }
		public IBackupManager Backup { get { throw new NotImplementedException(); } }
		
		/// <summary>
		/// One DmxManager serves both the configuration negotiator view and the IDfeNodeFido DMX
		/// view.
		/// </summary>
		private DmxManager dmx = new DmxManager();
		public IDmxConfigNegotiator Dmx { get { return dmx; } }
		Acw.Titan.IDfeNodeDmx IDfeNodeFido.DmxManager { get { return dmx; } }
		
		public IFixtureManager Fixtures { get { throw new NotImplementedException(); } }
		public Acw.Titan.ICueLibrary CueLibrary { get { throw new NotImplementedException(); } }
		public Titan.Groups.IGroupManager Groups { get { throw new NotImplementedException(); } }
		public IShowManager Show { get { throw new NotImplementedException(); } }
		public Titan.Show.IImportManager Import { get { throw new NotImplementedException(); } }
		/// <summary>
		/// Returns the process-wide TimeLord instance rather than one per kennel.
		/// </summary>
		public ITimeLord TheDoctor { get { return Titan.Time.TimeLord.TheDoctor; } }
		public IPlaybackManager Playbacks { get { throw new NotImplementedException(); } }
		public IMasterManager Masters { get { throw new NotImplementedException(); } }
		/// <summary>
		/// Both interface views read this property, so assigning it updates both.
		/// </summary>
		public IDatabaseManager Database { get; set; }
		IDatabaseManager IKennel.Database { get { return Database; } }
		/// <summary>
		/// This is a hard cast: an assigned Database that does not implement IDfeDatabaseManager
		/// throws InvalidCastException here, while a null Database yields null.
		/// </summary>
		Titan.IDfeDatabaseManager IDfeNodeFido.Database { get { return (Titan.IDfeDatabaseManager)Database; } }
		public IUndoManager Undo { get; set; }
		private Titan.Fixtures.FixtureStore fixtureStore = new Titan.Fixtures.FixtureStore();
		public Titan.Fixtures.FixtureStore FixtureStore { get { return fixtureStore; } }
		private Titan.DfeShapeStore shapeLibrary = new Titan.DfeShapeStore();
		public Titan.DfeShapeStore ShapeStore { get { return shapeLibrary; } }
		/// <summary>
		/// Captures the static shared CurveLibrary.Library instance when the kennel is created.
		/// </summary>
		private Titan.CurveLibrary curveLibrary = Titan.CurveLibrary.Library;
		public Titan.CurveLibrary CurveLibrary { get { return curveLibrary; } }
		private Titan.FadeEnginePlaybackInfoCache playbackInfoCache = new Titan.FadeEnginePlaybackInfoCache();
		public Titan.FadeEnginePlaybackInfoCache PlaybackInfoCache { get { return playbackInfoCache; } }
		public IShowEvents ShowEvents { get { throw new NotImplementedException(); } }
		public IShapeManager Shapes { get { throw new NotImplementedException(); } }
		public IPixelMapManager PixelMaps { get { throw new NotImplementedException(); } }
		public Titan.PersonalityLibrary.IPersonalityLibraryManager PersonalityLibrary { get { throw new NotImplementedException(); } }
		public IEditor Editor { get { throw new NotImplementedException(); } }
		public Titan.Timecode.ITimecodeManager Timecode { get { throw new NotImplementedException(); } }
		public IMediaServerManager MediaServerManager { get { throw new NotImplementedException(); } }
		public IActiveFixtureManager ActiveFixtures { get { throw new NotImplementedException(); } }
		public Titan.Fixtures.IFixtureCueDataWritebackManager FixtureCueDataManager {  get; set; }
		public FixtureManager NewFixtures { get; set; }
		public FileDatabaseManager FileDbManager { get { throw new NotImplementedException(); } }
		public IPhysicalInformationManager PhysicalInfo { get { throw new NotImplementedException(); } }
		public IManagerHub Hub { get { throw new NotImplementedException(); } }
		public Titan.Render.IRenderManager Renderer { get { throw new NotImplementedException(); } }
		public Titan.Show.IShowSettingsManager ShowSettings { get { throw new NotImplementedException(); } }
		public IDfeNodeHub DfeHub {get; set;}
		public IPanelShowSectionManager PanelDataStore { get { throw new NotImplementedException(); } }
		public Titan.Timeline.ITimelineManager Timeline { get { throw new NotImplementedException(); } }
		public Titan.Fixtures.IFixtureControlFunctionLegendMapper FixtureControlFunctionLegendMapper { get; set; }

		/// <summary>
		/// Returns null when FixtureControlFunctionLegendMapper is unset or holds some other
		/// implementation, because of the as cast.
		/// </summary>
		public LayerControlFunctionLegendMapper LayerControlFunctionLegendMapper { get { return FixtureControlFunctionLegendMapper as LayerControlFunctionLegendMapper; } }

		#endregion
	}
}
