/*
 * Exposes menu actions and properties for editing one selected fixture group: its group master
 * type and scale, its fade in and fade out times, and the 2D positions, angles and cell scales of
 * its fixtures. Selecting a group refills the master, scale and fade readouts and moves an Updated
 * subscription onto that group's info, so the layout readouts follow the context fixture. Wheel,
 * step and set actions turn a wheel index into a LayoutParameters value and call
 * IncrementFixtureOrder. That method edits the cached fixture locations of the current selection
 * and sends them through TitanGroups.SetGroupFixtureOrder, under a transaction token that quick
 * successive edits share. Auto layout places group fixtures in rectangle, triangle or oval
 * patterns, and either writes the result or only simulates it to report the resulting width and
 * height.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using System.Linq;
using System.Collections.Generic;
using System;using System.Drawing;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Registers itself with Provider in the constructor; each MenuProperty field below backs a
	/// public property, and the attribute strings name the menu properties and actions.
	/// </summary>
	[MenuProvider("Group.Editor")]
	public class GroupEditor : ProgrammerEditorItem
	{
		public delegate void SelectGroupHandler(GroupHandle palette);
		/// <summary>
		/// Parameter list for the CalculateLayoutDimension action: the int is the known dimension,
		/// the string names the menu property that receives the computed one, and the first bool
		/// picks width-to-height.
		/// </summary>
		public delegate void CalculateLayoutDimensionHandler(Handle handle, int intValue, string stringValue, bool boolValue, bool selected, GroupLayoutMode mode);
		/// <summary>
		/// Parameter list for the AutoLayoutFixtures action; width and height bound the layout,
		/// columns fills downwards before across, and cropGrid resizes the group afterwards.
		/// </summary>
		public delegate void AutoLayoutFixturesHandler(Handle handle, int width, int height, bool columns, bool cropGrid, bool selected, GroupLayoutMode mode);
		private delegate void IndexFlagHandler(int index, bool flag, bool fineMode, bool rotateGroup);
		private delegate void IndexLevelFlagHandler(int index, float value, double timeDelta, bool fan, bool fineMode, bool rotateGroup);

		#region Private Members
		private GroupController groupController = null;
		/// <summary>
		/// Gap threshold for GetGroupEditorToken: an edit whose timeDelta exceeds 3 starts a new
		/// script token, and anything closer reuses the previous one.
		/// </summary>
		private double wheelTimeDeltaToCreateRestorePoint = 3;
		/// <summary>
		/// Token shared by consecutive layout edits; null until the first wheel, step or set
		/// action.
		/// </summary>
		private AcwTransactionToken groupEditorToken;
		#endregion

		#region Public Properties

		protected HandleController Handles { get; set; }

		protected FixtureSelectionEditor GroupOrderSelection { get; set; }

		#endregion

		/// <summary>
		/// Order matters: the group controller and handles are stored before registration. The
		/// separate GroupOrderSelection is then created, registered with the selection controller
		/// under its own name, and wired so that edits to it are written back as fixture order.
		/// </summary>
		public GroupEditor(FixtureController fixtures, GroupController groups, HandleController handles, FixtureSelectionController selection)
			: base(fixtures, selection.ContextProgrammerSelection)
		{
			groupController = groups;
			Handles = handles;

			// register interfaces and attributes
			RegisterInterfaces();

			// refresh properties
			RefreshProperties();

			GroupOrderSelection = new FixtureSelectionEditor("GroupOrderSelection", handles, fixtures, selection.History);
			selection.RegisterSelection("GroupOrderSelection", GroupOrderSelection);
			
			GroupOrderSelection.SelectionChanged += this.GroupEditSelection_SelectionChanged;

			// Layout readouts describe the context fixture, so they are refreshed whenever it
			// changes.
			Selection.ContextFixtureChanged += this.ContextProgrammerSelection_ContextFixtureChanged;
		}

		#region Transaction Token Helper

		/// <summary>
		/// Returns a token for a layout edit. A new script token is made when none exists or when
		/// timeDelta is above the threshold; otherwise the previous token is returned with System
		/// set. Example: wheel events at timeDelta 0.1, 0.2 and 0.1 all share one token, and a move
		/// after a pause of 5 starts a new one. SetWheelParameter passes 0, so it reuses any
		/// existing token.
		/// </summary>
		private AcwTransactionToken GetGroupEditorToken(double timeDelta)
		{
			if (groupEditorToken == null || timeDelta > wheelTimeDeltaToCreateRestorePoint)
			{
				groupEditorToken = Session.CreateScriptToken();
			}
			else
			{
				// Next one is major...
				groupEditorToken.System = true;
			}

			return groupEditorToken;
		}
		#endregion

		#region Menu Setup

		/// <summary>
		/// Exposes this editor's menu properties and actions through Provider; called from the
		/// constructor.
		/// </summary>
		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this);
		}

		protected override void RefreshProperties()
		{
			// Do Nothing
		}

		#endregion

		#region ViewGroup Items

		#region SelectedGroup

		/// <summary>
		/// Looks up the handle for groupId, makes it SelectedGroup and also hands it to the group
		/// controller as its source handle.
		/// </summary>
		[MenuAction("SetSelectedViewGroup", "Set selected group")]
		public void SetSelectedViewGroup(int groupId)
		{
			GroupHandle groupHandle = groupController.GetGroupHandle(groupId);
			SelectedGroup = groupHandle;

			groupController.SetSourceHandle(groupHandle);
		}

		/// <summary>
		/// Starts empty; most editing actions below expect it to be set.
		/// </summary>
		[MenuProperty("SelectedGroup", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<GroupHandle> selectedGroup = new MenuProperty<GroupHandle>(null);
		public virtual GroupHandle SelectedGroup
		{
			get { return selectedGroup.Value; }
			set { selectedGroup.Value = value; }
		}

		/// <summary>
		/// Refills the readouts from the new group, then moves the Info_Updated subscription from
		/// the old group's info to the new one, so only the current group's updates refresh the
		/// layout readouts. Either side may be null, for example when the selection is cleared.
		/// </summary>
		[MenuPropertyChanged("SelectedGroup")]
		private void SelectedGroup_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs typedArgs = args as ActionParameterChangedEventArgs;

            FillGroupInfo();

            if (typedArgs.OldValue != null)
			{
				GroupStateInfo oldValue = ((GroupHandle)typedArgs.OldValue).Info;
				if (oldValue != null) { oldValue.Updated -= new EventHandler(Info_Updated); }
			}

			if (typedArgs.NewValue != null)
			{
				GroupStateInfo newValue = ((GroupHandle)typedArgs.NewValue).Info;
				if (newValue != null) { newValue.Updated += new EventHandler(Info_Updated); }
			}
		}

		/// <summary>
		/// Keeps the layout readouts in step with the selected group's info; EditScaleChanged and
		/// SnapToGrid call OnUpdated on that info after changing it.
		/// </summary>
		private void Info_Updated(object sender, EventArgs e)
		{
			RefreshLayoutProperties();
		}

		[MenuProperty("SelectedGroupName", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<string> selectedGroupNameProperty = new MenuProperty<string>("SelectedGroupName");
		public string SelectedGroupName
		{
			get { return selectedGroupNameProperty.Value; }
			set { selectedGroupNameProperty.Value = value; }
		}

        /// <summary>
        /// Menu entry point that only assigns SelectedGroup; unlike SetSelectedViewGroup, it leaves
        /// the group controller's source handle alone.
        /// </summary>
        [MenuAction("SelectGroup", typeof(SelectGroupHandler))]
		public void SelectGroup(GroupHandle group)
		{
			SelectedGroup = group;
		}

		/// <summary>
		/// Rotation has no stored counterpart in a fixture location, and RefreshLayoutProperties
		/// keeps it whenever the context fixture has a location. Resetting it here makes the
		/// readout a running total since the context fixture last changed.
		/// </summary>
		private void ContextProgrammerSelection_ContextFixtureChanged(object sender, EventArgs e)
		{
			RefreshLayoutProperties();
			Rotation = 0;
		}
		
		#endregion // SelectedGroup

		#region GroupMaster

		[MenuProperty("GroupMaster", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<string> groupMaster = new MenuProperty<string>("GroupMaster");
		public string GroupMaster
		{
			get { return groupMaster.Value; }
			set { groupMaster.Value = value; }
		}

		/// <summary>
		/// Copies the selected group's name, master type, scale and fade times into the menu
		/// properties, reading the master info through TitanGroups by group id. With no group it
		/// shows an empty name, Disabled and scale 1, and leaves the fade times as they were.
		/// </summary>
		public void FillGroupInfo()
		{
			if (SelectedGroup != null)
			{
				SelectedGroupName = SelectedGroup.Description;
				GroupMasterInfo info = TitanGroups.GetGroupMasterInfo(SelectedGroup.Info.GroupInfo.Id);

				// The display strings are the same ones UpdateGroupMaster accepts; a type not
				// listed leaves GroupMaster unchanged.
				switch (info.Type)
				{
					case AcwGroupMasterType.Disabled:
						GroupMaster = "Disabled";
						break;

					case AcwGroupMasterType.ScaleMaster:
						GroupMaster = "Scale Master";
						break;

					case AcwGroupMasterType.HTP:
						GroupMaster = "HTP";
						break;

					case AcwGroupMasterType.Limit:
						GroupMaster = "Limit";
						break;

					case AcwGroupMasterType.TakeOver:
						GroupMaster = "Take Over";
						break;
				}

				EditScale = info.Scale;

                GroupFadeInTime = info.FadeIn;
                GroupFadeOutTime = info.FadeOut;
			}
			else
			{
				SelectedGroupName = string.Empty;
				GroupMaster = "Disabled";
				EditScale = 1.0f;
			}
		}

		/// <summary>
		/// Maps a display string back to a master type, updates the readout and sends the type for
		/// SelectedGroup with a fresh token, so a group is expected to be selected.
		/// </summary>
		[MenuAction("UpdateGroupMaster", "Set Group Master Type")]
		public void UpdateGroupMaster(string masterType)
		{
			switch (masterType)
			{
				case "HTP":
					GroupMaster = "HTP";
					TitanGroups.SetGroupMasterType(Session.CreateToken(), SelectedGroup.GroupId, AcwGroupMasterType.HTP);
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

				// Any other string, including null, is treated as Scale Master.
				case "Scale Master":
				default:
					GroupMaster = "Scale Master";
					TitanGroups.SetGroupMasterType(Session.CreateToken(), SelectedGroup.GroupId, AcwGroupMasterType.ScaleMaster);
					break;
			}
		}

		#endregion // GroupMaster

		#region Scale

		[MenuProperty("Scale", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<float> editScale = new MenuProperty<float>(1.0f);
		public float EditScale
		{
			get { return editScale.Value; }
			set { editScale.Value = value; }
		}

		/// <summary>
		/// Writes the new scale only when the selected group's cached master type is ScaleMaster.
		/// If the current master level would then need a fader level above 1, the master is pushed
		/// to absolute level 1 for the current programmers and the cached level is set to match.
		/// Example: cached level 1.0 with scale 0.5 gives fader level 2, so the reset runs; level
		/// 0.4 at scale 0.5 gives 0.8, and nothing more happens.
		/// </summary>
		[MenuPropertyChanged("Scale", "Set Group Master Scale")]
		private void EditScaleChanged(object sender, EventArgs args)
		{
			//{{This code is dodgy. The scale property works but is not reflected by an update in the front screen, so we have to artificially adjust fader levels instead in the M.

			if (SelectedGroup != null && SelectedGroup.Info.GroupInfo.MasterInfo.Type == AcwGroupMasterType.ScaleMaster)
			{
				AcwTransactionToken token = Session.CreateScriptToken();
				TitanGroups.SetGroupMasterScale(token, SelectedGroup.GroupId, EditScale);

				if (GetFaderLevelFromMasterLevel(SelectedGroup.Info.Level, EditScale) > 1.0f)
				{
					// One ZeroedSinceClear flag per group fixture, in FixtureIds order, is handed
					// to UpdateGroupMaster with the level change.
					List<bool> zeroedSinceClears = new List<bool>();
					foreach (int fixtureId in SelectedGroup.Info.GroupInfo.FixtureIds)
					{
						FixtureHandle fixture = Fixtures.GetFixtureHandle(fixtureId);
						zeroedSinceClears.Add(fixture.ZeroedSinceClear);
					}
					List<SetLevelReturn> slrs = new List<SetLevelReturn>();

					int j;
					slrs = TitanGroups.UpdateGroupMaster(Session.ClientId, Fixtures.Programmers.CurrentProgrammerIds, SelectedGroup.GroupId, LevelAdjust.Absolute(1.0f), false, zeroedSinceClears, Fixtures.Programmers.BlindActive, Fixtures.Programmers.ABOutputStream);
					j = 0;
					foreach (SetLevelReturn slr in slrs)
					{
						// Each returned entry updates its own fixture's flag, found by FixtureId.
						Fixtures.GetFixtureHandle(slr.FixtureId).ZeroedSinceClear = slr.HasBeenZeroed;
						++j;
					}

					// Only the level for the current AB output stream is cached here.
					SelectedGroup.Info.GroupInfo.MasterInfo.Levels[Fixtures.Programmers.ABOutputStream].Level = 1.0f;
					SelectedGroup.Info.OnUpdated();
				}
			}//}}
		}

		/// <summary>
		/// Converts a master level into a fader position for a given scale. Above scale 1, master
		/// levels up to 1 take the lower half of the fader and levels from 1 to the scale take the
		/// upper half: scale 3 with master 2 gives 1/4 + 0.5 = 0.75, and master 3 gives 1. Below
		/// scale 1 the level is divided by the scale, so scale 0.5 turns 0.6 into 1.2. Scale
		/// exactly 1 returns the level unchanged. Scale 0 divides by zero, giving infinity for a
		/// positive level and NaN for level 0.
		/// </summary>
		public float GetFaderLevelFromMasterLevel(float masterLevel, float scale)
		{
			if (scale > 1.0f)
			{
				if (masterLevel <= 1.0f)
				{
					masterLevel /= 2.0f;
				}
				else
				{
					masterLevel = ((masterLevel - 1.0f) / ((scale - 1.0f) * 2.0f)) + 0.5f;
				}
			}
			else if (scale < 1.0f)
			{
				masterLevel /= scale;
			}

			return masterLevel;
		}

		#endregion // Scale		

		#region Layout Editing

		/// <summary>
		/// Numeric order matters: WheelIndexToLayoutParameter adds the wheel index to
		/// SelectedLayoutParameter. With PositionX selected, wheels 0 to 4 reach PositionX,
		/// PositionY, Angle, Rotation and CellScale. Sums outside 0 to 4 match no case in the
		/// switches, so they do nothing.
		/// </summary>
		public enum LayoutParameters
		{
			None = -1,
			PositionX,
			PositionY,
			Angle,
			Rotation,
			CellScale
		}

		[MenuProperty("Layout.SelectedParameter", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<LayoutParameters> selectedLayoutParameter = new MenuProperty<LayoutParameters>(LayoutParameters.PositionX);

		public LayoutParameters SelectedLayoutParameter
		{
			get { return selectedLayoutParameter.Value; }
			set { selectedLayoutParameter.Value = value; }
		}

		/// <summary>
		/// Passes rotateGroup false, so index 2 is never redirected to Rotation here.
		/// </summary>
		[MenuAction("Layout.GetParameterFromIndex")]
		public LayoutParameters GetParameterFromIndex(int index)
		{
			return WheelIndexToLayoutParameter(index, false);
		}

		/// <summary>
		/// Reads the context fixture's location in the selected group into the readouts, converting
		/// its stored radian angle to degrees. Without a group, group info or a location for the
		/// context fixture, it falls back to position 0, angle 0, rotation 0 and cell scale 1. When
		/// a location is found, Rotation keeps its current value.
		/// </summary>
		protected void RefreshLayoutProperties()
		{
			if (SelectedGroup != null)
			{
				GroupStateInfo info = SelectedGroup.Info;
				AcwFixtureLocation location;
				if (info != null && info.GroupInfo != null && info.GroupInfo.FixtureLocations != null && info.GroupInfo.FixtureLocations.TryGetValue(Selection.ContextFixtureId, out location))
				{
					PositionX = location.XPosition;
					PositionY = location.YPosition;
					Angle = location.Angle.RadiansToDegrees();
					CellScale = location.SubLocationScale;
				}
				else { PositionX = 0; PositionY = 0; Angle = 0; Rotation = 0; CellScale = 1; }
			}
			else { PositionX = 0; PositionY = 0; Angle = 0; Rotation = 0; CellScale = 1; }
		}

		[MenuProperty("Layout.PositionX", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<float> layoutPositionX = new MenuProperty<float>(0.0f);
		public float PositionX
		{
			get { return layoutPositionX.Value; }
			set { layoutPositionX.Value = value; }
		}

		[MenuProperty("Layout.PositionY", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<float> layoutPositionY = new MenuProperty<float>(0.0f);
		public float PositionY
		{
			get { return layoutPositionY.Value; }
			set { layoutPositionY.Value = value; }
		}

		[MenuProperty("Layout.Angle", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<float> layoutAngle = new MenuProperty<float>(0.0f);
		public float Angle
		{
			get { return layoutAngle.Value; }
			set { layoutAngle.Value = value; }
		}

		[MenuProperty("Layout.Rotation", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<float> layoutRotation = new MenuProperty<float>(0.0f);
		public float Rotation
		{
			get { return layoutRotation.Value; }
			set { layoutRotation.Value = value; }
		}

		[MenuProperty("Layout.CellScale", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<float> cellScaleProperty = new MenuProperty<float>(1.0f);
		public float CellScale
		{
			get { return cellScaleProperty.Value; }
			set { cellScaleProperty.Value = value; }
		}

		/// <summary>
		/// Edits the group locations of the selected fixtures and sends them with the given token,
		/// by one of three paths. Fan with an x or y offset spreads the cluster from its minimum
		/// corner. Otherwise, any of rotateFixture, fan, a nonzero offset or a scale adjustment
		/// edits each fixture on its own. With none of these, the selection is rotated about its
		/// centre by angleOffset.Level degrees. AcwFixtureLocation is a class, so the cached
		/// FixtureLocations entries are changed in place before sending. Selected fixtures not in
		/// the group are skipped, and with no group nothing happens.
		/// </summary>
		public void IncrementFixtureOrder(float xOffset, float yOffset, LevelAdjust angleOffset, LevelAdjust scaleOffset, bool fan, bool rotateFixture, AcwTransactionToken token, bool snap = false)
		{
			float xa = fan ? xOffset : 0;
			float ya = fan ? yOffset : 0;
			// Per-fixture angle step for fanning, taken from the original angle level: 8 fixtures
			// and level 16 give 360 / 8 * 16 / 64 = 11.25 degrees.
			float aa = fan ? ((360f / (float)Selection.SelectedFixtures.Count) * angleOffset.Level) / 64f : 0; // spread properly even for non 8/64 select sizes

			if (SelectedGroup != null)
			{
				// With a Delta adjustment the first fanned fixture keeps its angle, since a zero
				// Delta is skipped below; with Absolute its angle is set to 0. Either way, each
				// later fixture gets one more aa step.
				if (fan && Selection.SelectedFixtures.Count > 1)
				{
					// Fan uses angle offset
					angleOffset.Level = 0;
				}

				List<AcwFixtureLocation> fixtures = new List<AcwFixtureLocation>();
				Dictionary<int, AcwFixtureLocation> ogLocs = SelectedGroup.Info.GroupInfo.FixtureLocations;

				// These operators don't short-circuit, so every operand is evaluated. The
				// centre-rotation branch is reached only when none of them holds, as the Rotation
				// wheel, step and set actions without fan arrange.
				if (rotateFixture | fan | xOffset != 0 | yOffset != 0 | scaleOffset.Adjustment != AdjustmentType.None)
				{
					// Fanning an x or y offset scales each distance from the cluster's minimum
					// corner by 1 plus the offset: x positions 2, 4 and 6 with offset 0.5 become
					// 2, 5 and 8. Angles and cell scales are not touched on this path.
					if (fan && (xOffset != 0 || yOffset != 0))
					{
						// If we are fanning then we are expanding the current cluster rather than fanning around the centre...												
						foreach (FixtureHandle selectedFixture in Selection.SelectedFixtures)
						{
							AcwFixtureLocation ogLoc;
							if (ogLocs.TryGetValue(selectedFixture.FixtureId, out ogLoc))
							{
								fixtures.Add(ogLoc);
							}
						}

						// No selected fixture has a location in the group, so nothing is sent.
						if (fixtures.Count == 0)
						{
							return;
						}

						float minX = fixtures.Min(l => l.XPosition);
						float minY = fixtures.Min(l => l.YPosition);
						foreach (AcwFixtureLocation location in fixtures)
						{
							double xPos = ((location.XPosition - minX) * (1 + xa)) + minX;
							double yPos = ((location.YPosition - minY) * (1 + ya)) + minY;

							location.XPosition = (float)xPos;
							location.YPosition = (float)yPos;
						}
					}
					else
					{
						// Loop through and edit location 					
						float currentXOffset = 0;
						float currentYOffset = 0;
						foreach (FixtureHandle fixture in Selection.SelectedFixtures)
						{
							AcwFixtureLocation location;
							if (ogLocs.TryGetValue(fixture.FixtureId, out location))
							{
								// With snap, the first fixture's move is rounded to a whole
								// position in the direction of travel, and that actual shift is
								// reused for the rest to keep their spacing. At x 2.3, an offset
								// of +1 gives 3.3, floored to 3, so every later fixture moves 0.7.
								// If the snapped shift comes out 0, the next fixture snaps on its
								// own.
								if (snap && xOffset != 0)
								{
									if (currentXOffset == 0)
									{
										float newXPos = location.XPosition;
										location.XPosition = Math.Max(location.XPosition + xOffset, 0);
										location.XPosition = xOffset < 0 ? (float)Math.Ceiling(location.XPosition) : (float)Math.Floor(location.XPosition);
										currentXOffset = location.XPosition - newXPos;
									}
									else
									{
										location.XPosition = Math.Max(location.XPosition + currentXOffset, 0);
									}
								}
								else
								{
									// Without snap the raw offset is added, still clamped so the
									// position never goes negative.
									location.XPosition = Math.Max(location.XPosition + xOffset, 0);
								}
								if (snap && yOffset != 0)
								{
									if (currentYOffset == 0)
									{
										float newYPos = location.YPosition;
										location.YPosition = Math.Max(location.YPosition + yOffset, 0);
										location.YPosition = yOffset < 0 ? (float)Math.Ceiling(location.YPosition) : (float)Math.Floor(location.YPosition);
										currentYOffset = location.YPosition - newYPos;
									}
									else
									{
										location.YPosition = Math.Max(location.YPosition + currentYOffset, 0);
									}
								}
								else
								{
									location.YPosition = Math.Max(location.YPosition + yOffset, 0);
								}

								// The angle changes unless the adjustment is None or a zero Delta.
								// Absolute sets the angle in degrees; Delta adds to the current
								// angle and rounds to two decimals.
								if (angleOffset.Adjustment != AdjustmentType.None
								&& (angleOffset.Adjustment != AdjustmentType.Delta || angleOffset.Level != 0.0f))
								{
									float value;
									switch (angleOffset.Adjustment)
									{
										case AdjustmentType.Absolute:
											{
												value = angleOffset.Level;
											}
											break;

										case AdjustmentType.Delta:
											{
												value = (float)Math.Round(location.Angle.RadiansToDegrees() + angleOffset.Level, 2);

												// Positive steps floor to a multiple of 45 and
												// negative steps ceil to one: from 30 degrees, +45
												// gives 75, floored to 45, and -45 gives -15, which
												// ceils to 0.
												if (snap)
												{
													// Snap to 45 degrees
													value = angleOffset.Level < 0 ? (float)(Math.Ceiling(value / 45) * 45) : (float)(Math.Floor(value / 45) * 45);
												}
											}
											break;

										default:
											{
												throw new NotSupportedException();
											}
									}


									// The value is normalised in degrees and stored back in
									// radians, matching the radian reading in
									// RefreshLayoutProperties.
									location.Angle = NumericExtensions.DegreesToRadians(NumericExtensions.NormaliseDegreeAngle(value));
								}

								// Cell scale is set or offset and clamped at 0; as with the angle,
								// other adjustment types throw NotSupportedException.
								if (scaleOffset.Adjustment != AdjustmentType.None)
								{
									float value;
									switch (scaleOffset.Adjustment)
									{
										case AdjustmentType.Absolute:
											{
												value = scaleOffset.Level;
											}
											break;

										case AdjustmentType.Delta:
											{
												value = location.SubLocationScale + scaleOffset.Level;
											}
											break;

										default:
											{
												throw new NotSupportedException();
											}
									}
									location.SubLocationScale = Math.Max(value, 0);
								}

								fixtures.Add(location);

								// On this path fan implies zero x and y offsets, since a fanned
								// offset takes the branch above, so only the angle step advances
								// per fixture.
								if (fan)
								{
									xOffset += xa;
									yOffset += ya;
									angleOffset.Level += aa;
								}
							}
						}
					}
				}
				else
				{
					// Rotate the selection around its centre
					foreach (FixtureHandle fixture in Selection.SelectedFixtures)
					{
						AcwFixtureLocation location;
						if (ogLocs.TryGetValue(fixture.FixtureId, out location))
						{
							fixtures.Add(location);
						}
					}

					if (fixtures.Count == 0)
					{
						return;
					}

					// Standard 2D rotation about the mean position, using Level as degrees
					// whatever the adjustment type: (0,0) and (2,0) rotated by 90 become (1,-1)
					// and (1,1). Results are not clamped at 0 here.
					double avgX = fixtures.Average(l => l.XPosition);
					double avgY = fixtures.Average(l => l.YPosition);

					double theta = NumericExtensions.DegreesToRadians(angleOffset.Level);
					double cosTheta = Math.Cos(theta);
					double sinTheta = Math.Sin(theta);
					foreach (AcwFixtureLocation location in fixtures)
					{
						double x = (cosTheta * (location.XPosition - avgX) - sinTheta * (location.YPosition - avgY)) + avgX;
						double y = (sinTheta * (location.XPosition - avgX) + cosTheta * (location.YPosition - avgY)) + avgY;

						location.XPosition = (float)x;
						location.YPosition = (float)y;
					}
				}

				// Only the edited locations are sent, not the whole group.
				TitanGroups.SetGroupFixtureOrder(token, SelectedGroup.GroupId, fixtures);
			}
		}

		/// <summary>
		/// Rounds each selected fixture's group position to the nearest whole number and sends the
		/// results. Math.Round uses banker's rounding, so 2.5 becomes 2. A group is expected to be
		/// selected.
		/// </summary>
		[MenuAction("SnapToGrid", "Snap To Grid")]
		public void SnapToGrid()
		{
			List<AcwFixtureLocation> fixtures = new List<AcwFixtureLocation>();
			Dictionary<int, AcwFixtureLocation> ogLocs = SelectedGroup.Info.GroupInfo.FixtureLocations;

			foreach (FixtureHandle fixture in Selection.SelectedFixtures)
			{
				AcwFixtureLocation location;
				if (ogLocs.TryGetValue(fixture.FixtureId, out location))
				{
					fixtures.Add(location);

					location.XPosition = (float)Math.Round(location.XPosition);
					location.YPosition = (float)Math.Round(location.YPosition);
				}
			}
			TitanGroups.SetGroupFixtureOrder(Session.CreateToken(), SelectedGroup.GroupId, fixtures);
			Selection.StartNewSelection = true;
			SelectedGroup.Info.OnUpdated();
		}

		/// <summary>
		/// Loads every group fixture into GroupOrderSelection and gives each one the X and Y order
		/// of its group location; locations whose id resolves to no fixture handle are dropped.
		/// Throws a menu error report when no group is selected.
		/// </summary>
		[MenuAction("UpdateFixtureOrderSelection", typeof(VoidHandler))]
		public void UpdateFixtureOrderSelection()
		{
			if (SelectedGroup == null)
			{
				throw new ObvolinMenuErrorReportException("No group selected for editting!");
			}

			GroupInformation group = SelectedGroup.Info.GroupInfo;
			GroupOrderSelection.SetNewSelection(Fixtures.GetFixtureHandles(group.FixtureIds).ToList());
			GroupOrderSelection.SetFixtureOrder(group.FixtureLocations.Values.Select(loc =>
				new HandleOrderPair<FixtureHandle>(Fixtures.GetFixtureHandle(loc.Id))
				{
					OrderX = loc.XPosition,
					OrderY = loc.YPosition
				}).Where(op => op.Handle != null));
		}

		/// <summary>
		/// Writes order changes from GroupOrderSelection back to the group. Added and removed
		/// pattern fixtures are merged with Union, which drops duplicates by default equality.
		/// Entries with OrderX of at least -1 get a fresh location with that X, and take OrderY
		/// only when it is also at least -1. Angle and cell scale stay at the new object's
		/// defaults, and nothing is sent when no entry qualifies.
		/// </summary>
		private void GroupEditSelection_SelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
		{
			if (SelectedGroup != null)
			{
				List<AcwFixtureLocation> fixtures = new List<AcwFixtureLocation>();
				foreach (HandleOrderPair<FixtureHandle> fixture in e.PatternAddedFixtures.Union(e.PatternRemovedFixtures))
				{
					if (fixture.OrderX >= -1)
					{
						AcwFixtureLocation location = new AcwFixtureLocation();
						location.Id = fixture.Handle.FixtureId;
						location.XPosition = fixture.OrderX;

						if (fixture.OrderY >= -1)
						{
							location.YPosition = fixture.OrderY;
						}

						fixtures.Add(location);
					}
				}

				if (fixtures.Count > 0)
				{
                    AcwTransactionToken token = Session.CreateToken("Set Group Fixture Order");
                    token.System = true;
					TitanGroups.SetGroupFixtureOrder(token, SelectedGroup.GroupId, fixtures);
				}
			}
		}

		#region Wheel Input

		/// <summary>
		/// Wheel movement acts only in fineMode; coarse changes come from the step actions, which
		/// act only outside it. Angle and rotation move value * 120 degrees and cell scale value *
		/// 12, so a value of 0.01 turns 1.2 degrees or changes the scale by 0.12. rotateFixture is
		/// the inverse of rotateGroup, except for Rotation, which passes false. StartNewSelection
		/// is set even when nothing moved.
		/// </summary>
		[MenuAction("IncrementWheelParameter", "Change Group Fixture Order")]
		public void IncrementWheelParameter(int wheelIndex, float value, double timeDelta, bool fan, bool fineMode, bool rotateGroup)
		{
			LayoutParameters param = WheelIndexToLayoutParameter(wheelIndex, rotateGroup);
			switch (param)
			{
				case LayoutParameters.PositionX:
					{
						if (fineMode)
						{
							IncrementFixtureOrder(value, 0, LevelAdjust.Empty, LevelAdjust.Empty, fan, !rotateGroup, GetGroupEditorToken(timeDelta));
							PositionX += value;
						}
					}
					break;

				case LayoutParameters.PositionY:
					{
						if (fineMode)
						{
							IncrementFixtureOrder(0, value, LevelAdjust.Empty, LevelAdjust.Empty, fan, !rotateGroup, GetGroupEditorToken(timeDelta));
							PositionY += value;
						}
					}
					break;

				case LayoutParameters.Angle:
					{
						if (fineMode)
						{
							IncrementFixtureOrder(0, 0, LevelAdjust.Delta(value * 120, false), LevelAdjust.Empty, fan, !rotateGroup, GetGroupEditorToken(timeDelta));
						}
					}
					break;

				case LayoutParameters.Rotation:
					{
						if (fineMode)
						{
							// With fan off this reaches the centre-rotation path of
							// IncrementFixtureOrder; with fan on, each fixture is turned by its
							// own fanned step.
							IncrementFixtureOrder(0, 0, LevelAdjust.Delta(value * 120, false), LevelAdjust.Empty, fan, false, GetGroupEditorToken(timeDelta));
							Rotation += value * 120;
						}
					}
					break;

				case LayoutParameters.CellScale:
					{
						if (fineMode)
						{
							IncrementFixtureOrder(0, 0, LevelAdjust.Empty, LevelAdjust.Delta(value * 12, false), fan, !rotateGroup, GetGroupEditorToken(timeDelta));
							CellScale += value * 12;
						}
					}
					break;
			}
			Selection.StartNewSelection = true;
		}

		/// <summary>
		/// Multiplies value by 20 for every named layout parameter before the normal wheel
		/// handling: 0.01 on Angle becomes 0.2, which is 24 degrees.
		/// </summary>
		[MenuAction("IncrementWheelParameterFast", "Change Group Fixture Order")]
		public void IncrementWheelParameterFast(int wheelIndex, float value, double timeDelta, bool fan, bool fineMode, bool rotateGroup)
		{
			LayoutParameters param = WheelIndexToLayoutParameter(wheelIndex, rotateGroup);
			switch (param)
			{
				case LayoutParameters.PositionX:
				case LayoutParameters.PositionY:
				case LayoutParameters.Angle:
				case LayoutParameters.Rotation:
				case LayoutParameters.CellScale:
					value *= 20.0f;
					break;
			}

			IncrementWheelParameter(wheelIndex, value, timeDelta, fan, fineMode, rotateGroup);
		}

		/// <summary>
		/// With rotateGroup set, wheel index 2 is Rotation; otherwise the index is added to
		/// SelectedLayoutParameter as an enum offset.
		/// </summary>
		private LayoutParameters WheelIndexToLayoutParameter(int wheelIndex, bool rotateGroup)
		{
			if (wheelIndex == 2 && rotateGroup)
			{
				return LayoutParameters.Rotation;
			}

			return SelectedLayoutParameter + wheelIndex;
		}
		#endregion // Wheel Input

		#region Step Input

		/// <summary>
		/// Coarse step forward outside fineMode, with snap on: positions move 1 and snap to whole
		/// numbers, angle and rotation move 45 degrees, and cell scale moves 0.25. Angle passes
		/// rotateFixture true and Rotation passes false, whatever rotateGroup is.
		/// </summary>
		[MenuAction("StepNextWheelParameter", "Change Group Fixture Order")]
		public void StepNextWheelParameter(int wheelIndex, double timeDelta, bool fan, bool fineMode, bool rotateGroup)
		{
			if (!fineMode)
			{
				LayoutParameters param = WheelIndexToLayoutParameter(wheelIndex, rotateGroup);
				switch (param)
				{
					case LayoutParameters.PositionX:
						{
							IncrementFixtureOrder(1.0f, 0.0f, LevelAdjust.Empty, LevelAdjust.Empty, fan, !rotateGroup, GetGroupEditorToken(timeDelta), true);
							PositionX += 1.0f;
						}
						break;

					case LayoutParameters.PositionY:
						{
							IncrementFixtureOrder(0.0f, 1.0f, LevelAdjust.Empty, LevelAdjust.Empty, fan, !rotateGroup, GetGroupEditorToken(timeDelta), true);
							PositionY += 1.0f;
						}
						break;

					case LayoutParameters.Angle:
						{
							IncrementFixtureOrder(0.0f, 0.0f, LevelAdjust.Delta(45.0f, false), LevelAdjust.Empty, fan, true, GetGroupEditorToken(timeDelta), true);
							Angle += 45.0f;
						}
						break;

					case LayoutParameters.Rotation:
						{
							IncrementFixtureOrder(0.0f, 0.0f, LevelAdjust.Delta(45.0f, false), LevelAdjust.Empty, fan, false, GetGroupEditorToken(timeDelta), true);
							Rotation += 45.0f;
						}
						break;

					case LayoutParameters.CellScale:
						{
							IncrementFixtureOrder(0.0f, 0.0f, LevelAdjust.Empty, LevelAdjust.Delta(0.25f, false), fan, !rotateGroup, GetGroupEditorToken(timeDelta), true);
							CellScale += 0.25f;
						}
						break;
				}

				Selection.StartNewSelection = true;
			}
		}

		/// <summary>
		/// Mirror of StepNextWheelParameter with negative steps, so snapping rounds up rather than
		/// down.
		/// </summary>
		[MenuAction("StepPreviousWheelParameter", "Change Group Fixture Order")]
		public void StepPreviousWheelParameter(int wheelIndex, double timeDelta, bool fan, bool fineMode, bool rotateGroup)
		{
			if (!fineMode)
			{
				LayoutParameters param = WheelIndexToLayoutParameter(wheelIndex, rotateGroup);
				switch (param)
				{
					case LayoutParameters.PositionX:
						{
							IncrementFixtureOrder(-1.0f, 0.0f, LevelAdjust.Empty, LevelAdjust.Empty, fan, !rotateGroup, GetGroupEditorToken(timeDelta), true);
							PositionX -= 1.0f;
						}
						break;

					case LayoutParameters.PositionY:
						{
							IncrementFixtureOrder(0.0f, -1.0f, LevelAdjust.Empty, LevelAdjust.Empty, fan, !rotateGroup, GetGroupEditorToken(timeDelta), true);
							PositionY -= 1.0f;
						}
						break;

					case LayoutParameters.Angle:
						{
							IncrementFixtureOrder(0.0f, 0.0f, LevelAdjust.Delta(-45.0f, false), LevelAdjust.Empty, fan, true, GetGroupEditorToken(timeDelta), true);
							Angle -= 45.0f;
						}
						break;

					case LayoutParameters.Rotation:
						{
							IncrementFixtureOrder(0.0f, 0.0f, LevelAdjust.Delta(-45.0f, false), LevelAdjust.Empty, fan, false, GetGroupEditorToken(timeDelta), true);
							Rotation -= 45.0f;
						}
						break;

					case LayoutParameters.CellScale:
						{
							IncrementFixtureOrder(0.0f, 0.0f, LevelAdjust.Empty, LevelAdjust.Delta(-0.25f, false), fan, !rotateGroup, GetGroupEditorToken(timeDelta), true);
							CellScale -= 0.25f;
						}
						break;
				}

				Selection.StartNewSelection = true;
			}
		}
		#endregion // Step Input

		#region Set Input
		/// <summary>
		/// Sets a parameter to an entered value; negative entries are ignored. Passing timeDelta 0
		/// reuses the current edit token whenever one exists. Angle is sent as an absolute angle
		/// for every selected fixture.
		/// </summary>
		[MenuAction("SetWheelParameter", "Change Group Fixture Order")]
		public void SetWheelParameter(int wheelIndex, float value, bool fan, bool rotateGroup)
		{
			if (value >= 0)
			{
				LayoutParameters param = WheelIndexToLayoutParameter(wheelIndex, rotateGroup);
				switch (param)
				{
					case LayoutParameters.PositionX:
						{
							// The offset is measured from the PositionX readout: readout 2 and
							// entry 5 move the selection by 5 - 2 = 3 before snapping, and the
							// readout becomes 5.
							IncrementFixtureOrder(value - PositionX, 0, LevelAdjust.Empty, LevelAdjust.Empty, fan, !rotateGroup, GetGroupEditorToken(0), true);
							PositionX = value;
						}
						break;

					case LayoutParameters.PositionY:
						{
							IncrementFixtureOrder(0, value - PositionY, LevelAdjust.Empty, LevelAdjust.Empty, fan, !rotateGroup, GetGroupEditorToken(0), true);
							PositionY = value;
						}
						break;

					case LayoutParameters.Angle:
						{
							IncrementFixtureOrder(0, 0, LevelAdjust.Absolute(value), LevelAdjust.Empty, fan, true, GetGroupEditorToken(0), true);
							Angle = value;
						}
						break;

					case LayoutParameters.Rotation:
						{
							// Without fan, the rotation is taken relative to the readout and
							// applied in degrees by the centre-rotation path: readout 30 and entry
							// 90 rotate by 60. With fan, the value itself seeds the per-fixture
							// fan step.
							IncrementFixtureOrder(0, 0, LevelAdjust.Absolute(fan ? value : value - Rotation), LevelAdjust.Empty, fan, false, GetGroupEditorToken(0), true);
							Rotation = value;
						}
						break;

					case LayoutParameters.CellScale:
						{
							// Cell scale is entered as a percentage: 150 sets a scale of 1.5.
							IncrementFixtureOrder(0, 0, LevelAdjust.Empty, LevelAdjust.Absolute(value / 100), fan, !rotateGroup, GetGroupEditorToken(0), true);
							CellScale = value / 100;
						}
						break;
				}
				Selection.StartNewSelection = true;
			}
		}
		#endregion // Set Input


		/// <summary>
		/// Finds the missing layout dimension by simulating an auto layout with only the known one
		/// set and the other at 0. The result is written into the menu property named by
		/// outputDimensionProperty, with System as author. Given a width it lays out in rows, and
		/// given a height in columns, so the zero dimension is never the one checked for wrapping.
		/// Nothing happens for a non-group handle, a zero input or a zero result.
		/// </summary>
		[MenuAction("CalculateLayoutDimension", typeof(CalculateLayoutDimensionHandler))]
		public void CalculateLayoutDimension(Handle handle, int inputDimension, string outputDimensionProperty, bool widthToHeight, bool selected, GroupLayoutMode mode)
		{
			if (handle is GroupHandle && inputDimension != 0)
			{
				int width = 0;
				int height = 0;

				if (widthToHeight)
				{
					width = inputDimension;
				}
				else
				{
					height = inputDimension;
				}

				AutoLayoutFixtures(handle, ref width, ref height, !widthToHeight, true, selected, mode);

				// Width and Height from cache is derived from simulating the result from the autolayout above...
				int toOutput = width;
				if (widthToHeight) { toOutput = height; }

				if (toOutput != 0)
				{
					Provider.SetProperty(outputDimensionProperty, toOutput, MenuPropertyAuthorCredentials.System);
				}
			}
		}

		/// <summary>
		/// Performs a real layout; cropGrid then resizes the group to its fixtures, but only when
		/// the whole group was laid out.
		/// </summary>
		[MenuAction("AutoLayoutFixtures", "Auto Layout")]
		public void AutoLayoutFixtures(Handle handle, int width, int height, bool columns, bool cropGrid, bool selected, GroupLayoutMode mode)
		{
			AutoLayoutFixtures(handle, ref width, ref height, columns, false, selected, mode);

			if (!selected & cropGrid)
			{
				groupController.ResizeGroupToFixtures(handle);
			}
		}

		/// <summary>
		/// Lays out either the selected fixtures that belong to the group, in selection order, or
		/// every group fixture that has a handle, ordered by user number. Each fixture's new spot
		/// comes from the mode's helper; its bounds are moved there and unioned into totalBounds,
		/// whose size is returned through width and height. Unless simulate is set, the new
		/// locations keep each fixture's angle and are sent in one call. An empty fixture list
		/// leaves width and height at 0 and sends nothing.
		/// </summary>
		public void AutoLayoutFixtures(Handle handle, ref int width, ref int height, bool columns, bool simulate, bool selected, GroupLayoutMode mode)
		{
			GroupHandle group = handle as GroupHandle;
			if (group != null && group.Info != null)
			{
				GroupInformation groupInfo = group.Info.GroupInfo;
				if (groupInfo != null)
				{
					IEnumerable<FixtureHandle> fixtureHandles;
					if (selected)
					{
						// We only layout fixtures that are in the group 
						fixtureHandles = Selection.SelectedFixtures.Where(fh => groupInfo.FixtureLocations.ContainsKey(fh.TitanId)).ToList();
					}
					else
					{
						fixtureHandles = group.Info.GroupInfo.FixtureIds.Select(id => Handles.GetHandleFromId("fixtureHandle", id) as FixtureHandle).Where(fixture => fixture != null).OrderBy(fixture => fixture.Info.FixtureInfo.UserNumber).ToList();
					}

					double newX = 0;
					double newY = 0;
					Point bottomLeftCorner = new Point();

					// A selected layout is anchored at the smallest X and Y among the selected
					// fixtures, so it stays where the selection was, while a whole-group layout
					// starts at 0,0. The scan stops early once both minima reach 0.
					if (selected)
					{
						float totalX = float.MaxValue;
						float totalY = float.MaxValue;
						foreach (AcwFixtureLocation location in fixtureHandles.Select(fh => groupInfo.FixtureLocations[fh.TitanId]))
						{
							totalX = Math.Min(location.XPosition, totalX);
							totalY = Math.Min(location.YPosition, totalY);

							if (totalX == 0 && totalY == 0) { break; }
						}

						bottomLeftCorner = new Point((int)totalX, (int)totalY);
					}

					// Oval mode spaces fixtures evenly, starting at -90 degrees: four fixtures sit
					// at -90, 0, 90 and 180.
					double angleFan = ((Math.PI * 2) / (double)fixtureHandles.Count());
					double theta = -Math.PI / 2;

					int count = 0;
					int row = 0;
					int columnCount = 1;

					// The triangle needs the smallest n with n(n + 1) / 2 at least the fixture
					// count, so 6 fixtures need 3 rows and 7 need 4. The widest row is 2n - 1
					// units, and spacing is width divided by that, doubled: width 10 with 3 rows
					// gives 10 / 5 * 2 = 4.
					int rows = (int)Math.Ceiling(((Math.Sqrt((1 + 8 * fixtureHandles.Count())) - 1) / 2));
					int triangleWidth = (rows) + (rows - 1);
					double triangleSpacing = ((double)width / (triangleWidth) * 2);

					Rectangle totalBounds = Rectangle.Empty;
					Rectangle previousLocation = Rectangle.Empty;

					List<AcwFixtureLocation> outputLocations = new List<AcwFixtureLocation>();

					foreach (FixtureHandle fixture in fixtureHandles)
					{
						// Only this rectangle's size matters for placement, since it is moved
						// below.
						Rectangle location = groupInfo.FixtureLocations[fixture.TitanId].GetBounds();

						switch (mode)
						{
							case GroupLayoutMode.Rectangle:
								CalculateNextRectangleLocation(width, height, columns, ref newX, ref newY, previousLocation, totalBounds, location);
								break;
							case GroupLayoutMode.Triangle:
								// row, count and columnCount fill the callee's index, row and
								// rowCount parameters in that order. row is therefore the slot
								// within the current triangle row, and columnCount is that row's
								// length.
								CalculateNextTriangleLocation(width, height, columns, ref newX, ref newY, ref row, ref count, ref columnCount, triangleSpacing, previousLocation, totalBounds, location);
								break;
							case GroupLayoutMode.Oval:
								CalculateNextOvalLocation(width, height, out newX, out newY, theta, location);
								theta += angleFan;
								break;
						}

						if (!simulate)
						{
							outputLocations.Add(new AcwFixtureLocation()
							{
								Id = fixture.TitanId,
								XPosition = (float)newX - location.Left + bottomLeftCorner.X,
								YPosition = (float)newY - location.Top + bottomLeftCorner.Y,
								Angle = groupInfo.FixtureLocations[fixture.TitanId].Angle,
							});
						}

						previousLocation = location;
						// Rectangle is a value type, so this moves only the local copy, truncating
						// newX and newY to whole numbers, to build totalBounds.
						location.Offset((int)newX - location.Left, (int)newY - location.Top);
						totalBounds = Rectangle.Union(totalBounds, location);
					}

					// The union starts from an empty rectangle at 0,0, so the origin is always
					// inside totalBounds, and the returned width and height reach from 0 to the
					// far edges.
					width = totalBounds.Width;
					height = totalBounds.Height;

					if (!simulate && outputLocations.Count > 0)
					{
						TitanGroups.SetGroupFixtureOrder(Session.CreateToken(), group.TitanId, outputLocations);

						if (selected)
						{
							Selection.StartNewSelection = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Places a fixture on an ellipse filling width by height, centred at half of each: with
		/// width 10 and height 6, the first fixture, at -90 degrees, lands at 5, 0.
		/// </summary>
		private void CalculateNextOvalLocation(int width, int height, out double x, out double y, double theta, Rectangle location)
		{
			x = ((width / 2d) * Math.Cos(theta)) + (width / 2);
			y = ((height / 2d) * Math.Sin(theta)) + (height / 2);
		}

		/// <summary>
		/// The first fixture stays at the starting 0,0. In row mode each next fixture moves right
		/// by the previous width and wraps to x 0, below everything placed so far, when it would
		/// pass width. With width 10 and fixtures 4 wide, x runs 0, 4, 8, and the fourth fixture
		/// would end at 16, so it wraps. Column mode does the same downwards against height and
		/// wraps to the right edge. Each mode checks only one limit.
		/// </summary>
		private static void CalculateNextRectangleLocation(int width, int height, bool columns, ref double x, ref double y, Rectangle previousLocation, Rectangle totalBounds, Rectangle location)
		{
			if (previousLocation != Rectangle.Empty)
			{
				if (columns)
				{
					y = y + previousLocation.Height;

					if (y + location.Height > height)
					{
						y = 0;
						x = totalBounds.Right;
					}
				}
				else
				{
					x = x + previousLocation.Width;

					if (x + location.Width > width)
					{
						x = 0;
						y = totalBounds.Bottom;
					}
				}
			}
		}

		/// <summary>
		/// Centres each triangle row on width and puts it at y = rowCount - 1, one unit per row.
		/// After each fixture the slot advances, and a full row starts the next one with one more
		/// slot, so rows hold 1, 2, 3 and so on. With spacing 4 and width 10, the first row's
		/// fixture sits at x 4.5 and the second row's at 2.5 and 6.5.
		/// </summary>
		private static void CalculateNextTriangleLocation(int width, int height, bool columns, ref double x, ref double y, ref int index, ref int row, ref int rowCount, double spacing, Rectangle previousLocation, Rectangle totalBounds, Rectangle location)
		{
			x = spacing * index + (width - ((rowCount - 1) * spacing + 1)) / 2;
			y = rowCount - 1;

			++index;
			if (index >= rowCount)
			{
				index = 0;
				++rowCount;
			}
		}


		/// <summary>
		/// Group operations and the session both come from the group controller passed to the
		/// constructor.
		/// </summary>
		public virtual IGroups TitanGroups
		{
			get
			{
				return groupController.TitanGroups;
			}
		}

		#endregion // Layout Editing

		protected ITitanSession Session
		{
			get
			{
				return groupController.Session;
			}
		}

        #region Group Fade Values

        [MenuProperty("GroupFadeInTime", false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> groupFadeInTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Zero);
        public AcwTimeSpan GroupFadeInTime
        {
            get { return groupFadeInTime.Value; }
            set { groupFadeInTime.Value = value; }
        }

        /// <summary>
        /// Sends only changes that have a value and were not authored by Owner, each with its own
        /// Fade token, for SelectedGroup, so a group is expected to be selected.
        /// </summary>
        [MenuPropertyChanged("GroupFadeInTime", "Set Fade In Time")]
        protected void GroupFadeInTime_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs typedArgs = args as ActionParameterChangedEventArgs;

            if (typedArgs != null && typedArgs.Author != MenuPropertyAuthorCredentials.Owner && typedArgs.NewValue != null)
            {
                AcwTransactionToken token = Session.CreateToken("Fade");
                TitanGroups.SetFadeIn(token, SelectedGroup.GroupId, (AcwTimeSpan)typedArgs.NewValue);
            }
        }

        [MenuProperty("GroupFadeOutTime", false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> groupFadeOutTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Zero);
        public AcwTimeSpan GroupFadeOutTime
        {
            get { return groupFadeOutTime.Value; }
            set { groupFadeOutTime.Value = value; }
        }

        /// <summary>
        /// Same rule as the fade-in handler, writing the fade-out time.
        /// </summary>
        [MenuPropertyChanged("GroupFadeOutTime", "Set Fade Out Time")]
        protected void GroupFadeOutTime_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs typedArgs = args as ActionParameterChangedEventArgs;

            if (typedArgs != null && typedArgs.Author != MenuPropertyAuthorCredentials.Owner && typedArgs.NewValue != null)
            {
                AcwTransactionToken token = Session.CreateToken("Fade");
                TitanGroups.SetFadeOut(token, SelectedGroup.GroupId, (AcwTimeSpan)typedArgs.NewValue);
            }
        }
        #endregion // Group Fade Times
    }
    #endregion // ViewGroup Items
}
