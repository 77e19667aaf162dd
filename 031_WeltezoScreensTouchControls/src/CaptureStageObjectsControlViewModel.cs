/*
 * Keeps a tree of capture stage object view models in step with a controller's handles, and builds
 * one merged property list from whichever objects in that tree are selected. The controller's
 * update event is posted to the dispatcher that created this view model. There SyncStageObjects
 * reconciles the collection and then rebuilds the properties. SelectElements replaces or extends
 * selectedItems, depending on AddSelect, the one-shot nextSelectionIsSolo flag and the Control
 * key, and then recomputes the properties. Properties are merged by id across selected objects,
 * and each property edit writes back through the ContextExecutor and then resets AddSelect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;
using Weltezo.Titan.Controllers.Console.CaptureVisualiser;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Screens.Touch.Controls
{
  public class CaptureStageObjectsControlViewModel : ViewModelBase
  {
    private Dispatcher Dispatcher { get; set; }
    private CaptureStageObjectsController captureObjectsController;
    private ObservableCollection<CaptureStageObjectViewModel> stageObjects = new ObservableCollection<CaptureStageObjectViewModel>();
    private List<CaptureStageObjectViewModel> selectedItems = new List<CaptureStageObjectViewModel>();
    private ContextExecutor executor;
    private bool itemSelected;
    private ObservableCollection<ElementPropertyViewModel> selectedElementsProperties = new ObservableCollection<ElementPropertyViewModel>();
    private bool addPaneVisible;
    private bool addSelect;
    private bool nextSelectionIsSolo;
    private int numberOfWheels;

    public CaptureStageObjectsControlViewModel()
    {
      // Captures the creating thread's dispatcher so that handlers raised later on other threads
      // can post work back to it.
      Dispatcher = Dispatcher.CurrentDispatcher;
    }

    public CaptureStageObjectsController CaptureObjectsController
    {
      get { return captureObjectsController; }
      set
      {
        // The old controller is unsubscribed before the new one is hooked, so a handler is never
        // attached twice. Setting null still runs SyncStageObjects, which then disposes and clears
        // the collection.
        if (captureObjectsController != value)
        {
          if (captureObjectsController != null)
          {
            captureObjectsController.StageObjectsUpdated -= stageObjects_Updated;
          }

          captureObjectsController = value;

          if (captureObjectsController != null)
          {
            captureObjectsController.StageObjectsUpdated += stageObjects_Updated;
          }

          SyncStageObjects();
        }
      }
    }

    public ContextExecutor ContextExecutor
    {
      get { return executor; }
      set { executor = value; }
    }

    public ObservableCollection<CaptureStageObjectViewModel> StageObjects
    {
      get
      {
        return stageObjects;
      }
      set
      {
        if (stageObjects != value)
        {
          stageObjects = value;
          OnPropertyChanged(nameof(StageObjects));
        }
      }
    }

    private void stageObjects_Updated(object sender, EventArgs e)
    {
      // BeginInvoke only queues the sync, so StageObjects does not change until the dispatcher
      // runs it, and the controller's thread never touches the collection.
      Dispatcher.BeginInvoke(new Action(() =>
      {
        SyncStageObjects();
      }));
    }

    private void SyncStageObjects()
    {
      if (CaptureObjectsController != null)
      {
        // ToArray takes a snapshot of the handles, so the sync works on a fixed list.
        var allStageObjects = CaptureObjectsController.GetAllHandles(typeof(CaptureStageObjectHandle), true).ToArray();

        // The type name from GetViewModelTypeName picks the view model class through
        // CreateViewModel, and the final callback sets a model's Handle from its matching handle
        // info.
        StageObjects.SyncModels(allStageObjects,
          GetViewModelTypeName,
          model => ((IEffectEditorTreeItemViewModel)model).ReuseId,
          typeId => CreateViewModel(typeId),
          (info, model) =>
          {
            model.Handle = info;
          });

        // The set of objects may have changed, so the merged properties are rebuilt after every
        // sync.
        UpdateSelectedProperties();
      }
      else
      {
        StageObjects.DisposeAndClear();
      }
    }

    public CaptureStageObjectViewModel CreateViewModel(string typeId)
    {
      // Only the "PhysicalBox" type id gets the box view model. Any other id, including the empty
      // string from GetViewModelTypeName, gets the base view model.
      if (typeId == "PhysicalBox")
      {
        return new CaptureBoxObjectViewModel();
      }

      return new CaptureStageObjectViewModel();
    }

    string GetViewModelTypeName(Handle item)
    {
      var typeName = string.Empty;

      // Handles that are not CaptureStageObjectHandle give an empty type name.
      if (item is CaptureStageObjectHandle boxPixelEffectHandle)
      {
        typeName = boxPixelEffectHandle.StageObjectTypeId;
      }
      return typeName;
    }

    public bool ItemSelected
    {
      get { return itemSelected; }
      set
      {
        if (itemSelected != value)
        {
          itemSelected = value;
          OnPropertyChanged(nameof(ItemSelected));
        }
      }
    }

    private void UpdateItemSelected()
    {
      ItemSelected = selectedItems.Count > 0;
    }

    public IReadOnlyList<CaptureStageObjectViewModel> SelectedItems
    {
      get { return selectedItems; }
    }

    public void SelectElement(CaptureStageObjectViewModel selectedElement)
    {
      // SelectElement(null) passes a one-item sequence holding null. That sequence never equals
      // selectedItems, so under replace rules it clears the selection and adds nothing.
      SelectElements(Enumerable.Repeat(selectedElement, 1));
    }

    public void SelectElements(IEnumerable<CaptureStageObjectViewModel> selectedElements)
    {
      // Returns early when the same elements are passed again in the same order, so a repeated
      // selection does not rebuild the properties.
      if (selectedElements != null
        && selectedElements.SequenceEqual(selectedItems))
      {
        return;
      }

      // Replace mode applies when AddSelect is off, or on the first selection after AddSelect was
      // turned on. Holding Control still keeps the existing selection.
      if (AddSelect == false
        || nextSelectionIsSolo)
      {
        if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
        {
          foreach (var oldSelectedItem in selectedItems)
          {
            oldSelectedItem.Selected = false;
            // Unhooks the handler so deselected items no longer trigger property rebuilds.
            oldSelectedItem.DisplayPropertiesInvalidated -= oldSelectedItem_DisplayPropertiesInvalidated;
          }

          selectedItems.Clear();
        }
      }
      // The solo flag lasts for one call only. Later calls while AddSelect is on extend the
      // selection.
      nextSelectionIsSolo = false;

      if (selectedElements != null)
      {
        foreach (var element in selectedElements)
        {
          if (element != null)
          {
            element.Selected = true;
            element.IsExpanded = true;
            selectedItems.Add(element);
            // Subscribing means any change to a selected item's display properties refreshes the
            // merged panel.
            element.DisplayPropertiesInvalidated += oldSelectedItem_DisplayPropertiesInvalidated;
          }
        }
      }

      UpdateItemSelected();
      UpdateSelectedProperties();
      // Selection changes can alter which commands are enabled, so WPF is asked to requery
      // CanExecute.
      CommandManager.InvalidateRequerySuggested();
    }

    public ObservableCollection<ElementPropertyViewModel> SelectedElementsProperties
    {
      get
      {
        return selectedElementsProperties;
      }
      set
      {
        if (selectedElementsProperties != value)
        {
          selectedElementsProperties = value;
          OnPropertyChanged(nameof(SelectedElementsProperties));
        }
      }
    }

    public bool AddPaneVisible
    {
      get { return addPaneVisible; }
      set
      {
        if (addPaneVisible != value)
        {
          addPaneVisible = value;
          OnPropertyChanged(nameof(AddPaneVisible));
        }
      }
    }

    public bool AddSelect
    {
      get
      {
        return addSelect;
      }
      set
      {
        if (addSelect != value)
        {
          addSelect = value;
          // Turning AddSelect on arms a one-time replace for the next selection. Turning it off
          // clears the flag.
          nextSelectionIsSolo = addSelect;
          OnPropertyChanged(nameof(AddSelect));
        }
      }
    }



    public int NumberOfWheels
    {
      get
      {
        return numberOfWheels;
      }
      set
      {
        if (numberOfWheels != value)
        {
          numberOfWheels = value;
          OnPropertyChanged(nameof(NumberOfWheels));
        }
      }
    }

    private void oldSelectedItem_DisplayPropertiesInvalidated(object sender, EventArgs e)
    {
      // The event may be raised off the UI thread. On the dispatcher thread the rebuild runs at
      // once, and otherwise it is queued.
      if (Dispatcher.CheckAccess())
      {
        UpdateSelectedProperties();
      }
      else
      {
        Dispatcher.BeginInvoke(new VoidHandler(UpdateSelectedProperties));
      }
    }

    private void UpdateSelectedProperties()
    {
      // Walks the whole StageObjects tree and reads each element's Selected flag rather than
      // selectedItems. The merge is keyed by property id.
      var combinedPropertyViewModels = new Dictionary<string, ElementPropertyViewModel>();

      foreach (var element in StageObjects)
      {
        AddProperties(element, combinedPropertyViewModels);
      }

      var sortedProperties = combinedPropertyViewModels.Values.ToList();
      sortedProperties.Sort((a, b) => a.CompareTo(b));

      // Wheels are assigned after sorting, so the assignment follows the CompareTo order and
      // NumberOfWheels.
      ElementPropertyViewModel.AssignWheels(sortedProperties, NumberOfWheels);

      SelectedElementsProperties.DisposeAndClear();
      // A new collection instance is assigned so the setter raises PropertyChanged. The old
      // instance's items were already disposed.
      SelectedElementsProperties = new ObservableCollection<ElementPropertyViewModel>(sortedProperties);
    }

    private void AddProperties(CaptureStageObjectViewModel elementViewModel, Dictionary<string, ElementPropertyViewModel> propertyViewModels)
    {
      // An unselected element adds nothing itself, but its children are still visited.
      if (elementViewModel.Selected == true)
      {
        if (elementViewModel.Source != null)
        {
          var thisElementProperties = new Dictionary<string, KeyValuePair<EffectInfoBase, MenuProperty>>();

          foreach (var p in elementViewModel.GetSourceProperties().Where(p => p.Value.Visible != VisibilityMode.Hidden))
          {
            // Each visible property's Value must be an ActionParameter, or the cast throws.
            // Duplicate ids within one element make Add throw.
            thisElementProperties.Add(((ActionParameter)p.Value).Id, p);
          }

          MergeElementPropertyViewModels(elementViewModel, thisElementProperties, propertyViewModels);
        }
      }

      foreach (CaptureStageObjectViewModel child in elementViewModel.Children)
      {
        AddProperties(child, propertyViewModels);
      }
    }

    private void MergeElementPropertyViewModels(
      CaptureStageObjectViewModel elementViewModel,
      Dictionary<string, KeyValuePair<EffectInfoBase, MenuProperty>> elementProperties,
      Dictionary<string, ElementPropertyViewModel> mergedPropertyViewModels)
    {
      // Colour and orientation run first, and each removes the ids it consumes, so the loop below
      // only sees the remaining properties.
      TryBindColourPickerModel(elementViewModel, elementProperties, mergedPropertyViewModels);

      TryBindPropertyModel<ElementRotatePropertyViewModel>("OrientationX", elementViewModel, elementProperties, mergedPropertyViewModels);
      TryBindPropertyModel<ElementRotatePropertyViewModel>("OrientationY", elementViewModel, elementProperties, mergedPropertyViewModels);
      TryBindPropertyModel<ElementRotatePropertyViewModel>("OrientationZ", elementViewModel, elementProperties, mergedPropertyViewModels);

      foreach (var remainingElementProperty in elementProperties)
      {
        var container = new ElementPropertyContainer
        {
          Property = remainingElementProperty.Value.Value,
          WriteBackAction = CreateWriteBackAction(remainingElementProperty.Value.Key, elementViewModel)
        };

        // For example, if two selected objects both have an "Intensity" property, the first
        // creates the view model and the second adds its container to it.
        if (mergedPropertyViewModels.TryGetValue(remainingElementProperty.Key, out ElementPropertyViewModel existingModel))
        {
          existingModel.Add(container);
        }
        else
        {
          var newModel = ElementPropertyViewModel.GetPropertyViewModel(container);
          // Properties for which no view model type exists are left out of the panel.
          if (newModel != null)
          {
            mergedPropertyViewModels.Add(remainingElementProperty.Key, newModel);
          }
        }
      }
    }

    private void TryBindColourPickerModel(CaptureStageObjectViewModel elementViewModel, Dictionary<string, KeyValuePair<EffectInfoBase, MenuProperty>> elementProperties, Dictionary<string, ElementPropertyViewModel> mergedPropertyViewModels)
    {
      // All three channels are required. An element with only Red and Green goes through the
      // generic loop as separate properties. The write-back targets the element info held with
      // Red.
      if (elementProperties.ContainsKey("Red") &&
        elementProperties.ContainsKey("Green") &&
        elementProperties.ContainsKey("Blue"))
      {
        var container = new ElementColourPropertyContainer(
          elementProperties["Red"].Value,
          elementProperties["Green"].Value,
          elementProperties["Blue"].Value)
        {
          WriteBackAction = CreateWriteBackAction(elementProperties["Red"].Key, elementViewModel),
        };

        // Colours from several selected objects share the single "ColourPicker" entry.
        if (mergedPropertyViewModels.TryGetValue("ColourPicker", out ElementPropertyViewModel existingModel))
        {
          existingModel.Add(container);
        }
        else
        {
          existingModel = new ElementColourPropertyViewModel(container);

          mergedPropertyViewModels.Add("ColourPicker", existingModel);
        }

        elementProperties.Remove("Red");
        elementProperties.Remove("Green");
        elementProperties.Remove("Blue");
      }
    }

    private void TryBindPropertyModel<TModel>(
      string id,
      CaptureStageObjectViewModel elementViewModel,
      Dictionary<string, KeyValuePair<EffectInfoBase, MenuProperty>> thisElementProperties,
      Dictionary<string, ElementPropertyViewModel> propertyViewModels)
      where TModel : ElementPropertyViewModel
    {
      if (thisElementProperties.TryGetValue(id, out KeyValuePair<EffectInfoBase, MenuProperty> rotateProperty))
      {
        var container = new ElementPropertyContainer
        {
          Property = rotateProperty.Value,
          WriteBackAction = CreateWriteBackAction(rotateProperty.Key, elementViewModel)
        };

        if (propertyViewModels.TryGetValue(id, out ElementPropertyViewModel existingModel))
        {
          existingModel.Add(container);
        }
        else
        {
          // TModel must have a public constructor that accepts an IEnumerable of containers, or
          // CreateInstance throws.
          existingModel = (ElementPropertyViewModel)Activator.CreateInstance(typeof(TModel), Enumerable.Repeat(container, 1));

          propertyViewModels.Add(id, existingModel);
        }

        // Removing the id keeps the generic loop from creating a second model for it.
        thisElementProperties.Remove(id);
      }
    }

    /// <summary>
    /// The callback posts to the dispatcher. After a write it turns AddSelect off and raises an
    /// update on the element's info. That info must be a StateInfo, or the cast throws.
    /// </summary>
    private Action<Dictionary<string, object>> CreateWriteBackAction(EffectInfoBase element, CaptureStageObjectViewModel elementViewModel)
    {
      return WriteBackEventFactory.CreateWriteBackAction(element, ContextExecutor, () =>
      {
        // After writing an element event we want to reset to using control selection rules rather than add.
        Dispatcher.BeginInvoke(new Action(() =>
        {
          AddSelect = false;
          ((StateInfo)elementViewModel.Info).OnUpdated();
        }));
      });
    }

    protected override void OnDispose()
    {
      // Setting the controller to null last unsubscribes the event, and its SyncStageObjects call
      // clears an already-empty collection. The finally block ensures base disposal runs even if
      // one of these steps throws.
      try
      {
        StageObjects.DisposeAndClear();
        SelectedElementsProperties.DisposeAndClear();
        selectedItems.DisposeAndClear();
        CaptureObjectsController = null;
      }
      finally
      {
        base.OnDispose();
      }
    }
  }
}
