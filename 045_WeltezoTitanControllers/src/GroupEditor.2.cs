#if !NETFX_CORE

#define assert
#define trace

#endif
#if !NETFX_CORE
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.General.ExceptionHandling;
using System.Runtime.CompilerServices;
using Weltezo.General.Utilities;
#else
using Microsoft.VisualStudio.TestTools.UnitTesting;
#endif
#if NETFX_CORE && UNITTEST
using Microsoft.VisualStudio.TestPlatform.UnitTestFramework;
#endif

namespace Weltezo.Titan.Controllers
{ 
    [MenuProvider("Group.Editor")]
    public class GroupEditor : ProgrammerEditorItem
    {
        public enum LayoutParameters
        {
            None = -1,
            PositionX,
            PositionY,
            Angle
        }

        private GroupController groupController;

        protected HandleController Handles { get; set; }

        protected FixtureSelectionEditor GroupOrderSelection { get; set; }

        // group editor token
        private AcwTransactionToken groupEditorToken;

        private double wheelTimeDeltaToCreateRestorePoint = 1.0;

        private AcwTransactionToken GetGroupEditorToken(double timeDelta)
        {
            // check existing token is complete
            if (groupEditorToken == null || timeDelta > wheelTimeDeltaToCreateRestorePoint)
            {
                groupEditorToken = Session.CreateScriptToken();
            }
            else
            {
                groupEditorToken.System = true;
            }

            return groupEditorToken;
        }

        #region properties

        [MenuProperty("SelectedGroup", false)]
        private readonly MenuProperty<GroupHandle> selectedGroup = new MenuProperty<GroupHandle>(null);

        [MenuProperty("SelectedGroupName", false)]
        private readonly MenuProperty<string> selectedGroupNameProperty = new MenuProperty<string>(String.Empty);

        [MenuProperty("GroupMaster", false)]
        private readonly MenuProperty<string> groupMaster = new MenuProperty<string>("Scale Master");

        [MenuProperty("Scale", false)]
        private readonly MenuProperty<float> editScale = new MenuProperty<float>(1.0f);

        [MenuProperty("Layout.SelectedParameter", false)]
        private readonly MenuProperty<LayoutParameters> selectedLayoutParameter = new MenuProperty<LayoutParameters>(LayoutParameters.PositionX);

        [MenuProperty("Layout.PositionX", false)]
        private readonly MenuProperty<float> layoutPositionX = new MenuProperty<float>(0.0f);

        [MenuProperty("Layout.PositionY", false)]
        private readonly MenuProperty<float> layoutPositionY = new MenuProperty<float>(0.0f);

        [MenuProperty("Layout.Angle", false)]
        private readonly MenuProperty<float> layoutAngle = new MenuProperty<float>(0.0f);

        public GroupHandle SelectedGroup
        {
            get { return selectedGroup.Value; }
            set { selectedGroup.Value = value; }
        }

        [MenuPropertyChanged("SelectedGroup")]
        private void SelectedGroup_ValueChanged(object sender, EventArgs args)
        {
            var eventArgs = args as ActionParameterChangedEventArgs;

            FillGroupInfo();

            if (eventArgs.OldValue != null)
            {
                var oldInfo = ((GroupHandle)eventArgs.OldValue).Info;
                if (oldInfo != null)
                {
                    oldInfo.Updated -= this.Info_Updated;
                }
            }

            if (eventArgs.NewValue != null)
            {
                var newInfo = ((GroupHandle)eventArgs.NewValue).Info;
                if (newInfo != null)
                    newInfo.Updated += this.Info_Updated;
            }


        }

        void Info_Updated(object sender, EventArgs e)
        {
            RefreshLayoutProperties();
        }

        public string SelectedGroupName
        {
            get { return selectedGroupNameProperty.Value; }
            set { selectedGroupNameProperty.Value = value; }
        }

        public delegate void SelectGroupHandler(GroupHandle palette);

        [MenuAction("SelectGroup", typeof(SelectGroupHandler))]
        public void SelectGroup( GroupHandle group )
        {
            SelectedGroup = group;

        }

        private void ContextProgrammerSelection_ContextFixtureChanged(object sender, System.EventArgs e)
        {
            RefreshLayoutProperties();
        }


        public string GroupMaster
        {
            get { return groupMaster.Value; }
            set { groupMaster.Value = value; }
        }

        public void FillGroupInfo()
        {
            if (SelectedGroup != null)
            {
                SelectedGroupName = SelectedGroup.Description;
                GroupMasterInfo masterInfo = TitanGroups.GetGroupMasterInfo(SelectedGroup.Info.GroupInfo.Id);
                switch (masterInfo.Type)
                {
                    case AcwGroupMasterType.Disabled:
                        GroupMaster = "Disabled";
                        break;

                    case AcwGroupMasterType.Scale:
                        GroupMaster = "Scale Master";
                        break;

                    case AcwGroupMasterType.Htp:
                        GroupMaster = "HTP";
                        break;

                    case AcwGroupMasterType.Limit:
                        GroupMaster = "Limit";
                        break;

                    case AcwGroupMasterType.TakeOver:
                        GroupMaster = "Take Over";
                        break;
                }

                EditScale = masterInfo.Scale;
            }
            else
            {
                SelectedGroupName = string.Empty;
                GroupMaster = "Disabled";
                EditScale = 1.0f;
            }
        }

        [MenuAction("UpdateGroupMaster", "Set Group Master Type")]
        public void UpdateGroupMaster(string masterType)
        {
            switch (masterType)
            {
                case "Scale Master":
                default:
                    GroupMaster = "Scale Master";
                    TitanGroups.SetGroupMasterType(Session.CreateToken(), SelectedGroup.GroupId, AcwGroupMasterType.Scale);
                    break;

                case "HTP":
                    GroupMaster = "HTP";
                    TitanGroups.SetGroupMasterType(Session.CreateToken(), SelectedGroup.GroupId, AcwGroupMasterType.Htp);
                    break;

                case "Limit":
                    GroupMaster = "Limit";
                    TitanGroups.SetGroupMasterType(Session.CreateToken(), SelectedGroup.GroupId, AcwGroupMasterType.Limit);
                    break;

                case "Take Over":
                    GroupMaster = "Take Over";
                    TitanGroups.SetGroupMasterType(Session.CreateToken(), SelectedGroup.GroupId, AcwGroupMasterType.TakeOver);
                    break;

                case "Disabled":
                    GroupMaster = "Disabled";
                    TitanGroups.SetGroupMasterType(Session.CreateToken(), SelectedGroup.GroupId, AcwGroupMasterType.Disabled);
                    break;
            }
        }

        public float EditScale
        {
            get { return editScale.Value; }
            set { editScale.Value = value; }
        }

        [MenuPropertyChanged("Scale", "Set Group Master Scale")]
        private void EditScaleChanged(object sender, EventArgs args)
        {
            // don't set scale if group is not scale set
            if (SelectedGroup != null && SelectedGroup.Info.GroupInfo.MasterInfo.Type == AcwGroupMasterType.Scale)
            {
                // create a transaction used both to update the scale and to update levels to  conform to scale
                AcwTransactionToken GroupMasterTransaction = Session.CreateScriptToken();

                // set the group master scale
                TitanGroups.SetGroupMasterScale(GroupMasterTransaction, SelectedGroup.GroupId, EditScale);

                // work out the fader levels for the group - if any of them are over 100% then we need to re-set the group level
                // at 100% to updated the levels of all the fixtures in the group
                if (GetFaderLevelFromMasterLevel(SelectedGroup.Info.GroupInfo.MasterInfo.Level, EditScale) > 1.0f)
                {
                    // get a list of which fixtures are zeroed and pass that to the desk so that the levels it returns don't include fade behaviour
                    // for fixtures which have come down to zero and been fading up
                    // (this should be unecessary since we are fully updating the scale but leave in place to be safe)
                    List<bool> Zeroed = new List<bool> ();
                    foreach (int FixID in SelectedGroup.Info.GroupInfo.FixtureIds)
                    {
                        FixtureHandle TempFix = Fixtures.GetFixtureHandle( FixID );
                        Zeroed.Add( TempFix.ZeroedSinceClear );
                    }
                    // get the new level information from the desk
                    List<SetLevelReturn> NewFixLevels = new List<SetLevelReturn>();
                    NewFixLevels = TitanGroups.UpdateGroupMaster( Session.ClientId, Fixtures.Programmers.CurrentProgrammerIds, SelectedGroup.GroupId, LevelAdjust.Absolute( 1.0f ), false, Zeroed, Fixtures.Programmers.BlindActive );
                    // and update the fixtures' zeroed state from the new levels of the group
                    for (int FixCount = 0; FixCount < NewFixLevels.Count; FixCount++)
                    {
                        FixtureHandle TempFix = Fixtures.GetFixtureHandle( NewFixLevels[ FixCount ].FixtureId );
                        TempFix.ZeroedSinceClear = NewFixLevels[ FixCount ].HasBeenZeroed;
                    }

                    // if the fixtures are set at 100% then fix the group master level at 100%
                    SelectedGroup.Info.GroupInfo.MasterInfo.Level = 1.0f;
                    // update the group
                    SelectedGroup.Info.OnUpdated();
                    
                }
            }
        }

        /// <summary>
        /// Gets teh fader level which will result in the maximum dimmer level for a given group master level and scale
        /// </summary>
        /// <param name="masterLevel">the level of the group master</param>
        /// <param name="scale">the scale of the master</param>
        /// <returns>the level of the master at which dimmer is full</returns>
        public float GetFaderLevelFromMasterLevel( float masterLevel, float scale )
        {
            // convert a master level to a fader level, where the fader level represents the point where the dimmer is full
            if (scale > 1.0f)
            {
                // up to the point where the scale master becomes a scaling scale master fader (fader above 50%)
                // (cases less than 50 will be linear and dimmer full when fader is 100%)
                if (masterLevel <= 1.0f)
                {
                    masterLevel /= 2.0f;
                }
                // after that the fader level needs to be scaled to work out where 100% of dimmer comes
                else
                {
                    masterLevel = ((masterLevel - 1.0f) / ((scale - 1.0f) * 2.0f)) + 0.5f;
                }
            }
            else if (scale < 1.0f)
            {
                masterLevel /= scale;
            }
            // scale doesn't change the level at which dimmer hits 100% so no action needed
            return masterLevel;

        }

        public LayoutParameters SelectedLayoutParameter
        {
            get { return selectedLayoutParameter.Value; }
            set { selectedLayoutParameter.Value = value; }
        }

        protected void RefreshLayoutProperties()
        {
            // refresh properties
            if (SelectedGroup != null)
            {
                var info = SelectedGroup.Info;
                FixtureLocation location;
                if (info != null &&
                    info.GroupInfo != null &&
                    info.GroupInfo.FixtureLocations != null &&
                    info.GroupInfo.FixtureLocations.TryGetValue(Selection.ContextFixtureId, out location))
                {
                    PositionX = (float)location.XPosition;
                    PositionY = (float)location.YPosition;
                    Angle = ((float)location.Angle).RadiansToDegrees();
                }
                else
                {
                    PositionX = 0;
                    PositionY = 0;
                    Angle = 0;
                }
            }
            else
            {
                PositionX = 0;
                PositionY = 0;
                Angle = 0;
            }
        }

        public float PositionX
        {
            get { return layoutPositionX.Value; }
            set { layoutPositionX.Value = value; }
        }

        public float PositionY
        {
            get { return layoutPositionY.Value; }
            set { layoutPositionY.Value = value; }
        }

        public float Angle
        {
            get { return layoutAngle.Value; }
            set { layoutAngle.Value = value; }
        }

        #endregion

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
        }

        public void IncrementFixtureOrder(float xOffset, float yOffset, float angleOffset, bool fan, bool rotateFixture, AcwTransactionToken token)
        {
            var xFanOffset = fan ? xOffset : 0; var yFanOffset = fan ? yOffset : 0;
            var angleFanOffset = fan ? 360f / Selection.SelectedFixtures.Count * angleOffset / 64 : 0;

            if (SelectedGroup != null)
            {
                if(fan && Selection.SelectedFixtures.Count > 1)
                {
                    angleOffset = 0;
                }
                
                // update information
                var list = new List<FixtureLocation>();

                var locations = SelectedGroup.Info.GroupInfo.FixtureLocations;
                FixtureLocation location;
                // scaling
                if (rotateFixture || fan || xOffset != 0 || yOffset != 0)
                {
                    if (fan && (xOffset != 0 || yOffset != 0))
                    {
                        foreach (var fixture in Selection.SelectedFixtures)
                        {
                            if (locations.TryGetValue(fixture.FixtureId, out location))
                            {
                                list.Add(location);
                            }
                        }

                        if (list.Count == 0)
                            return;

                        var minX = list.Min(l => l.XPosition);
                        var minY = list.Min(l => l.YPosition);
                        
                        foreach (var loc in list)
                        {
                            var x = (loc.XPosition - minX) * (1f + xFanOffset) + minX;
                            var y = (loc.YPosition - minY) * (1f + yFanOffset) + minY;
                            loc.XPosition = (float)x;
                            loc.YPosition = (float)y;
                        }
                        
                    }
                    else
                    {
                        // translation
                        foreach (var fixture in Selection.SelectedFixtures)
                        {
                            if (locations.TryGetValue(fixture.FixtureId, out location))
                            {
                                location.XPosition = Math.Max(location.XPosition + xOffset, 0);
                                location.YPosition = Math.Max(location.YPosition + yOffset, 0);
                                if (angleOffset != 0)
                                    location.Angle = NumericExtensions.DegreesToRadians(NumericExtensions.NormaliseDegreeAngle(NumericExtensions.RadiansToDegrees(location.Angle) + angleOffset));
                                list.Add(location);
                                if (fan)
                                {
                                    xOffset += xFanOffset;
                                    yOffset += yFanOffset;
                                    angleOffset += angleFanOffset;
                                }
                            }
                        }
                    }
                }
                // rotation
                else
                {
                    foreach (var fixture in Selection.SelectedFixtures)
                    {
                        if (locations.TryGetValue(fixture.FixtureId, out location))
                        {
                            list.Add(location);
                        }
                    }

                    if (list.Count == 0)
                        return;

                    var midX = list.Average(l => l.XPosition);
                    var midY = list.Average(l => l.YPosition);

                    var rads = NumericExtensions.DegreesToRadians(angleOffset);
                    var cos = Math.Cos(rads);
                    var sin = Math.Sin(rads);

                    foreach (var loc in list)
                    {
                        var newX = (cos * (loc.XPosition - midX)) - (sin * (loc.YPosition - midY)) + midX;
                        var newY = (sin * (loc.XPosition - midX)) + (cos * (loc.YPosition - midY)) + midY;
                        loc.XPosition = (float)newX;
                        loc.YPosition = (float)newY;
                    }
                }

                TitanGroups.SetGroupFixtureOrder(token, SelectedGroup.GroupId, list);
            }
        }

        
        [MenuAction("SnapToGrid", "Snap To Grid")]
        public void SnapToGrid()
        {
            var locations = new List<FixtureLocation>();
            var groupLocations = SelectedGroup.Info.GroupInfo.FixtureLocations;
            FixtureLocation location;
            foreach (var fixture in Selection.SelectedFixtures)
            {
                if(groupLocations.TryGetValue(fixture.FixtureId, out location))
                {
                    locations.Add(location);
                    location.XPosition = (float)Math.Round(location.XPosition);
                    location.YPosition = (float)Math.Round(location.YPosition);
                }
            }
            
            TitanGroups.SetGroupFixtureOrder(Session.CreateToken(), SelectedGroup.GroupId, locations);
            Selection.StartNewSelection = true;
            SelectedGroup.Info.OnUpdated();
        }

        [MenuAction("UpdateFixtureOrderSelection", typeof(VoidHandler))]
        public void UpdateFixtureOrderSelection()
        {
            if (SelectedGroup == null) throw new ObvolinMenuErrorReportException("No group selected for editting!");

            var info = SelectedGroup.Info.GroupInfo;

            GroupOrderSelection.SetNewSelection(Fixtures.GetFixtureHandles(info.FixtureIds).ToList());
            GroupOrderSelection.SetFixtureOrder(
                info.FixtureLocations.Values
                    .Select(
                        loc => new HandleOrderPair<FixtureHandle>(
                                   Fixtures.GetFixtureHandle(loc.Id)
                                   )
                               {
                                   OrderX = loc.XPosition,
                                   OrderY = loc.YPosition
                               }
                    )
                    .Where((op) => op.Handle != null)
                );

        }

        private void GroupEditSelection_SelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            if (this.SelectedGroup != null)
            {
                var list = new List<FixtureLocation>();
                foreach (var fix in e.PatternAddedFixtures.Union(e.PatternRemovedFixtures))
                {
                    if (fix.OrderX >= -1 ) 
                    {
                        var loc = new FixtureLocation();
                        loc.Id = fix.Handle.FixtureId;
                        loc.XPosition = fix.OrderX;
                        if (fix.OrderY >= -1)
                        {
                            loc.YPosition = fix.OrderY;
                        }
                        list.Add(loc);
                    }
                }
                if (list.Count > 0)
                {
                    // data is applied to projector syncronously - not as part of current update so make new transaction
                    var token = this.Session.CreateToken();
                    token.System = true;
                    TitanGroups.SetGroupFixtureOrder(token, SelectedGroup.GroupId, list);
                }
            }
        }
        
        [MenuAction("IncrementWheelParameter", "Change Group Fixture Order")]
        public void IncrementWheelParameter(int wheelIndex, float value, double timeDelta, bool fan, bool fineMode, bool rotateGroup)
        {
            // switch to the appropriate parameter based on wheel index
            var location = (LayoutParameters)((int)SelectedLayoutParameter + wheelIndex);
            
            switch (location)
            {
                case LayoutParameters.PositionX:
                    if (fineMode)
                    {
                        IncrementFixtureOrder(value, 0, 0, fan, !rotateGroup, GetGroupEditorToken(timeDelta));
                        PositionX += value;
                    }
                    break;

                case LayoutParameters.PositionY:
                    if (fineMode)
                    {
                        IncrementFixtureOrder(0, value, 0, fan, !rotateGroup, GetGroupEditorToken(timeDelta));
                        PositionY += value;
                    }
                    break;

                case LayoutParameters.Angle:
                    IncrementFixtureOrder(0, 0, value * 120, fan, !rotateGroup, GetGroupEditorToken(timeDelta));
                    break;

            }

            Selection.StartNewSelection = true;
        }

        private delegate void IndexLevelFlagHandler(int index, float value, double timeDelta, 
                                                    bool fan, bool fineMode, bool rotateGroup);

        [MenuAction("IncrementWheelParameterFast", typeof(IndexLevelFlagHandler))]
        public void IncrementWheelParameterFast(int wheelIndex, float value, double timeDelta,
                                                bool fan, bool fineMode, bool rotateGroup)
        {
            // switch to the appropriate parameter based on wheel index
            var location = (LayoutParameters)((int)SelectedLayoutParameter + wheelIndex);

            switch (location)
            {
                case LayoutParameters.PositionX:
                case LayoutParameters.PositionY:
                case LayoutParameters.Angle:
                    value *= 20;
                    break;

            }

            IncrementWheelParameter(wheelIndex, value, timeDelta, fan, fineMode, rotateGroup);
        }

        [MenuAction("StepNextWheelParameter", "Change Group Fixture Order")]
        public void StepNextWheelParameter(int wheelIndex, double timeDelta, bool fan, bool fineMode, bool rotateGroup)
        {
            if (!fineMode)
            {
                // switch to the appropriate parameter based on wheel index
                var location = (LayoutParameters)((int)SelectedLayoutParameter + wheelIndex);

                switch (location)
                {
                    case LayoutParameters.PositionX:
                        IncrementFixtureOrder(1, 0, 0, fan, !rotateGroup, GetGroupEditorToken(timeDelta));
                        PositionX += 1;
                        break;

                    case LayoutParameters.PositionY:
                        IncrementFixtureOrder(0, 1, 0, fan, !rotateGroup, GetGroupEditorToken(timeDelta));
                        PositionY += 1;
                        break;
                }

                Selection.StartNewSelection = true;
            }

        }

        [MenuAction("StepPreviousWheelParameter", "Change Group Fixture Order")]
        public void StepPreviousWheelParameter(int wheelIndex, double timeDelta, bool fan, bool fineMode, bool rotateGroup)
        {
            if (!fineMode)
            {
                // switch to the appropriate parameter based on wheel index
                var location = (LayoutParameters)((int)SelectedLayoutParameter + wheelIndex);

                switch (location)
                {
                    case LayoutParameters.PositionX:
                        IncrementFixtureOrder(-1, 0, 0, fan, !rotateGroup, GetGroupEditorToken(timeDelta));
                        PositionX -= 1;
                        break;

                    case LayoutParameters.PositionY:
                        IncrementFixtureOrder(0, -1, 0, fan, !rotateGroup, GetGroupEditorToken(timeDelta));
                        PositionY -= 1;
                        break;
                }

                Selection.StartNewSelection = true;
            }
        }

        public delegate void CalculateLayoutDimensionHandler(Handle handle, int intValue, string stringValue, bool boolValue, bool selected, GroupLayoutMode mode);

        [MenuAction("CalculateLayoutDimension", typeof(CalculateLayoutDimensionHandler))]
        public void CalculateLayoutDimension(Handle handle, int inputDimension, string outputDimensionProperty, 
                                             bool widthToHeight, bool selected, GroupLayoutMode mode)
        {
            var groupHandle = handle as GroupHandle;
            if (groupHandle != null && inputDimension != 0)
            {
                int width = 0, height = 0;
                if (widthToHeight)
                {
                    width = inputDimension;
                }
                else
                {
                    height = inputDimension;
                }

                AutoLayoutFixtures(handle, ref width, ref height, !widthToHeight, true, selected, mode);

                // Provide output
                int outputDimension = width;
                if (widthToHeight)
                    outputDimension = height;

                if (outputDimension != 0)
                {
                    Provider.SetProperty(outputDimensionProperty, outputDimension, MenuPropertyAuthorCredentials.System);
                }
            }
        }

        public delegate void AutoLayoutFixturesHandler(Handle handle, int width, int height, bool columns, bool cropGrid, bool selected, GroupLayoutMode mode);

        [MenuAction("AutoLayoutFixtures", "Auto Layout")]
        public void AutoLayoutFixtures(Handle handle, int width, int height, bool columns, bool cropGrid, bool selected, GroupLayoutMode mode)
        {
            AutoLayoutFixtures(handle, ref width, ref height, columns, false, selected, mode);

            // resize group to fixtures
            if (!selected)
            {
                if (cropGrid)
                {
                    this.groupController.ResizeGroupToFixtures(handle);
                }
            }
        }

        public void AutoLayoutFixtures(Handle handle, ref int width, ref int height, bool columns, bool simulate, bool selected, GroupLayoutMode mode)
        {
            var groupHandle = handle as GroupHandle;
            if (groupHandle != null && groupHandle.Info != null && groupHandle.Info.GroupInfo != null)
            {
                var group = groupHandle.Info.GroupInfo;
                
                List<FixtureHandle> fixtures;
                if (selected)
                {
                    fixtures = Selection.SelectedFixtures.Where(fh => group.FixtureLocations.ContainsKey(fh.TitanId)).ToList();
                }
                else
                {
                    fixtures = group.FixtureIds
                                    .Select(id => Handles.GetHandleFromId("fixtureHandle", id) as FixtureHandle)
                                    .Where(fixture => fixture != null)
                                    .OrderBy(fixture => fixture.Info.FixtureInfo.UserNumber)
                                    .ToList();
                }

                double nextX = 0.0f, nextY = 0.0f;

                // see if we need to keep where the other fixtures are located:
                var pos = new Point();
                if (selected)
                {
                    var minX = float.MaxValue; var minY = float.MaxValue;
                    foreach (var loc in fixtures.Select(fh => group.FixtureLocations[fh.TitanId]))
                    {
                        minX = Math.Min(loc.XPosition, minX);
                        minY = Math.Min(loc.YPosition, minY);
                        if (minX == 0 && minY == 0)
                            break;
                    }
                    pos = new Point((int)minX, (int)minY);
                }

                var theta = 2 * Math.PI / fixtures.Count();
                var ovalTheta = -Math.PI / 2;

                int triangleIndex = 0, triangleRow = 0, triangleCount = 1;
                
                int maxFixCount = (int)Math.Ceiling((Math.Sqrt(1 + 8 * fixtures.Count()) - 1) / 2);
                int triangleWidth = maxFixCount + maxFixCount - 1;

                var triangleSpacing = (double)width / triangleWidth * 2;
                
                var previousLocation = Rectangle.Empty;
                var totalBounds = Rectangle.Empty;

                var locations = new List<FixtureLocation>();

                foreach (var fixture in fixtures)
                {
                    var location = group.FixtureLocations[fixture.TitanId].GetBounds();

                    switch (mode)
                    {
                        case GroupLayoutMode.Rectangle:
                            CalculateNextRectangleLocation(width, height, columns, ref nextX, ref nextY, previousLocation, totalBounds, location);
                            break;

                        case GroupLayoutMode.Triangle:
                            CalculateNextTriangleLocation(width, height, columns, ref nextX, ref nextY, ref triangleIndex, ref triangleRow, ref triangleCount, triangleSpacing, previousLocation, totalBounds, location);
                            break;

                        case GroupLayoutMode.Oval:
                            CalculateNextOvalLocation(width, height, out nextX, out nextY, ovalTheta, location);
                            ovalTheta += theta;
                            break;
                    }

                    if (!simulate)
                        locations.Add(new FixtureLocation()
                        { 
                            Id = fixture.TitanId, 
                            XPosition = (float)nextX - location.Left + pos.X, 
                            YPosition = (float)nextY - location.Top + pos.Y, 
                            Angle = group.FixtureLocations[fixture.TitanId].Angle 
                        });

                    previousLocation = location;
                    location.Offset((int)nextX - location.Left, (int)nextY - location.Top);

                    totalBounds = Rectangle.Union(totalBounds, location);
                }

                width = totalBounds.Width;
                height = totalBounds.Height;

                if (!simulate && locations.Count > 0)
                {
                    TitanGroups.SetGroupFixtureOrder(Session.CreateToken(), groupHandle.TitanId, locations);
                    if (selected)
                    {
                        Selection.StartNewSelection = true;
                    }
                }
            }
        }

        private void CalculateNextOvalLocation(int width, int height, out double x, out double y, double theta, Rectangle location)
        {
            x = (width / 2d * Math.Cos(theta)) + (width / 2);
            y = (height / 2d * Math.Sin(theta)) + (height / 2);
        }

        private static void CalculateNextRectangleLocation(int width, int height, bool columns, ref double x, ref double y, Rectangle previousLocation, Rectangle totalBounds, Rectangle location)
        {
            // has it been calculated?
            if (previousLocation != Rectangle.Empty)
            {
                if (columns)
                {
                    y += previousLocation.Height;
                    if (y + location.Height > height)
                    {
                        y = 0;
                        x = totalBounds.Right;
                    }
                }
                else
                {
                    x += previousLocation.Width;
                    if (x + location.Width > width)
                    {
                        x = 0;
                        y = totalBounds.Bottom;
                    }
                }
            }
        }

        private static void CalculateNextTriangleLocation(int width, int height, bool columns, ref double x, ref double y, ref int index, ref int row, ref int rowCount, double spacing, Rectangle previousLocation, Rectangle totalBounds, Rectangle location)
        {
            x = (spacing * index) + ((width - ((rowCount - 1) * spacing + 1)) / 2);
            y = rowCount - 1;

            index++;
            if(index >= rowCount)
            {
                index = 0;
                rowCount++;
            }
        }

        public virtual IGroups TitanGroups => groupController.TitanGroups;

        protected ITitanSession Session => groupController.Session;

        private delegate void IndexFlagHandler( int index, bool flag, bool fineMode, bool rotateGroup );
    }
}
