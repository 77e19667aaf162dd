/*
 * Declares the contracts that controllers implement or depend on. These cover attribute views with
 * fade, delay and programmer state, handle lookup, XML save and load, settings providers, and
 * fixture selection with undo support. IFixtureAttribute and IMenuPropertyAttribute both extend
 * IAttribute, and ILoadOldUserSettings builds on IDistributedMenuProperties. ISelectionEditor
 * gathers selection, context fixture and control, ordering and preview calls, and raises events
 * when the selection or context changes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Show;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Undo;
using Direction = Weltezo.Titan.PixelMapper.Info.Direction.Direction;

namespace Weltezo.Titan.Controllers
{
    public interface IActionProvider
    {
        void RegisterInterfaces();
    }

    public interface IAcwGenericEntityInfo
    {
        int IconId { get; }
        string Legend { get; }
        AcwColour Halo { get; }
        AcwUserNumber UserNumber { get; }
        /// <summary>
        /// Try-pattern lookup: the bool result reports whether the key exists, and value is filled
        /// through the out parameter.
        /// </summary>
        bool TryGetProperty(string key, out object value);
    }

    public interface IAcwGenericEntityWrapper
    {
        /// <summary>
        /// Settable identity and display fields paired with LoadProperty and
        /// CreateAcwEntityDescription, so an implementer both reads from and builds an
        /// AcwGenericEntity.
        /// </summary>
        AcwGenericEntity Data { get; set; }
        int TitanId { get; set; }
        string Legend { get; set; }
        int IconId { get; set; }
        AcwColour Halo { get; set; }
        AcwUserNumber UserNumber { get; set; }
        void LoadProperty(string key, object value);
        AcwGenericEntity CreateAcwEntityDescription();
    }

    /// <summary>
    /// Disposable, so holders of an attribute are expected to dispose it.
    /// </summary>
    public interface IAttribute : IDisposable
    {
        string AttributeId { get; }
        string Name { get; }
        AttributeBankNames Group { get; }
        AttributeFunction SelectedFunction { get; }
        bool HasNegativeRange { get; }
        event EventHandler ValueChanged;
    }

    public interface IConsoleSettingsProvider
    {
        IList<string> IgnoreDrives { get; set; }
        AcwShowParts NewShowOptions { get; set; }
        int UpsPowerLossWarningDebouncePeriod { get; set; }
        void Load();
        void ResetToDefaults();
        bool Automatable { get; }
    }

    public interface IDistributedMenuProperties
    {
        string XmlNodeName { get; }
        ActionProvider GetActionProvider();
    }

    /// <summary>
    /// Redeclares SelectedFunction with 'new' and type FixtureFunction. An implementer must satisfy
    /// both this member and IAttribute.SelectedFunction, with one of them usually implemented
    /// explicitly.
    /// </summary>
    public interface IFixtureAttribute : IAttribute, IDisposable
    {
        int ControlId { get; }
        IControlStateInfo ControlInfo { get; }
        int FixtureId { get; }
        event EventHandler FilteredFunctionsChanged;
        List<FixtureFunction> Functions { get; }
        event EventHandler<EventArgs<bool>> SelectedFunctionChanged;
        event EventHandler ProgrammerChanged;
        int SelectedFunctionIndex { get; set; }
        new FixtureFunction SelectedFunction { get; }
        AttributeTime Fade { get; set; }
        event EventHandler<AttributeTimeEventArgs> FadeChanged;
        AttributeTime Delay { get; set; }
        event EventHandler<AttributeTimeEventArgs> DelayChanged;
        bool LevelOff { get; set; }
        bool LevelOn { get; set; }
        bool Frozen { get; set; }
        bool XFade { get; set; }
        bool PlaybackHasPriority { get; set; }
        bool HasLimit { get; set; }
        bool LevelInContextProgrammer { get; set; }
        bool LevelInAnyProgrammer { get; set; }
        bool LevelInABProgrammer { get; set; }
        bool LevelInBlindProgrammer { get; set; }
        bool FadeInProgrammer { get; set; }
        bool DelayInProgrammer { get; set; }
        bool IsEffectBlocked { get; set; }
        bool IsEffectUnblocked { get; set; }
        void SetAttributeProperties(FixtureControlInformation info);
    }

    /// <summary>
    /// Internal, so only this assembly can call these editing operations.
    /// </summary>
    internal interface IFixtureAttributeEdit
    {
        void SetLevel(float level);
        void IncrementFunction(float value, double timeDelta, bool shiftEnabled);
        void NextFunction(bool ignoreRange);
        void PreviousFunction(bool ignoreRange);
    }

    public interface IFixtureTypeColourProvider
    {
        AcwColour GetFixtureTypeColour(string value);
    }

    /// <summary>
    /// Handles can be found by user number, by id within a node name, by group and index with or
    /// without a page, or by HandleReference.
    /// </summary>
    public interface IHandleSearcher
    {
        Handle GetHandleFromUserNumber(string handleXmlNodeName, AcwUserNumber userNumber);
        Handle GetHandleFromId(string handleXmlNodeName, int id);
        Handle GetHandle(string group, int index);
        Handle GetHandle(string group, int page, int index);
        Handle GetHandle(HandleReference handleReference);
    }

    /// <summary>
    /// Inherits XmlNodeName and GetActionProvider, and adds writing settings plus reading them from
    /// an XmlNode.
    /// </summary>
    public interface ILoadOldUserSettings : IDistributedMenuProperties
    {
        void SaveUserSettings(XmlWriter writer);
        void LoadOldUserSettings(XmlNode node);
    }

    public interface IMenuPropertyAttribute : IAttribute, IDisposable
    {
        void Fill();
    }

    internal interface IReset
    {
        void Reset();
        void InitialiseShow();
    }

    /// <summary>
    /// Save writes through an XmlWriter and Load reads from an XmlNode. XmlNodeName names that
    /// node.
    /// </summary>
    public interface ISaveable
    {
        string XmlNodeName { get; }
        void Save(XmlWriter writer);
        void Load(XmlNode node);
    }

    public interface ISelectionEditor : IUndoController
    {
        void Clear(bool clearAllProgrammers);
        void ClearWithRestorePoint();
        void SelectFixture(Handle handle);
        void SelectFixtures(string group, List<int> handleIndexList);
        void PreviewSelectFixtures(string group, List<int> handleIndexList);
        void SelectFixtures(IEnumerable<FixtureHandle> handleList);
        void PreviewSelectFixtures(IEnumerable<FixtureHandle> handleList);
        /// <summary>
        /// The default of true for createRestorePoint is applied at the call site from the
        /// interface signature, so callers who omit it get true.
        /// </summary>
        void SelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern, bool createRestorePoint = true);
        void SelectFixturesWithTitanIds(IEnumerable<AcwFixtureLocation> titanIds, SelectionPattern pattern);
        void DeSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern);
        void AddSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern);
        void AddSelectFixturesWithTitanIds(IEnumerable<AcwFixtureLocation> titanIds, SelectionPattern pattern);
        void SetNewSelection(IEnumerable<FixtureHandle> newSelection);
        bool Contains(int id);
        bool StartNewSelection { get; set; }
        PatternFilteredHandleSelection<FixtureHandle> PatternFilteredSelection { get; }
        void ClearSelectionPattern();
        void SetSelectionPattern(SelectionPattern pattern);
        /// <summary>
        /// Direction is the alias to the PixelMapper Direction type declared in the usings.
        /// </summary>
        void SetSelectionDirection(Direction direction);
        Direction GetSelectionDirection();
        SelectionPattern GetSelectionPattern();
        List<FixtureHandle> SelectedFixtures { get; }
        List<FixtureHandle> AllSelectedFixtures { get; }
        bool Empty { get; }
        List<int> GetAllSelectedFixtureIds();
        List<int> GetSelectedFixtureIds();
        event EventHandler<FixtureSelectionChangedEventArgs> SelectionChanged;
        FixtureHandle ContextFixtureHandle { get; set; }
        int ContextFixtureId { get; }
        IEnumerable<FixtureHandle> SuperFixtureHandles { get; }
        event EventHandler ContextFixtureChanged;
        FixtureHandle ContextMasterFixtureHandle { get; }
        event EventHandler ContextMasterFixtureChanged;
        void SelectMasters();
        void SelectMultipleCells(IEnumerable<int> cellUserNumbers);
        void SelectCells(int cellUserNumber);
        void SelectAllCells(bool retainNoCellMasters);
        FixtureControlHandle ContextControl { get; }
        IEnumerable<FixtureControlHandle> SelectedControls { get; }
        bool SelectedControlsEmpty { get; }
        bool ToggleControl(FixtureControlHandle controlHandle);
        void SetSelectedControl(int controlId);
        event EventHandler ContextControlChanged;
        void SetFixtureOrder(bool consecutive, IEnumerable<IEnumerable<FixtureHandle>> groupedSelection);
        void SetRandomFixtureOrder();
        void PreviewBeginSelect();
        void PreviewShow();
        void PreviewClear();
    }

    /// <summary>
    /// Session can only be assigned, not read, through this interface.
    /// </summary>
    public interface ITitanController : IDisposable
    {
        ITitanSession Session { set; }
    }

    public interface IWheelAttributeSource
    {
        /// <summary>
        /// Raises an int payload when a wheel assignment changes, and SelectedWheelAttribute looks
        /// up the attribute for a given wheel index.
        /// </summary>
        event EventHandler<EventArgs<int>> WheelAssignmentChanged;
        IAttribute SelectedWheelAttribute(int wheelIndex);
    }
}
