/*
 * Edits the master type and the master scale of the selected groups. Each user change is queued as
 * an action that receives a transaction token, applies the value to every filtered group through
 * Groups.TitanGroups, and then clears the property's mixed-values flag. A scale change also maps
 * each group's current master level to a fader position under the new scale. If that position
 * would be above 1, the master is set to an absolute level of 1 for the current AB output stream,
 * and the fixtures' zeroed flags and the group's cached level are brought up to date.
 */
using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    /// <summary>
    /// This class contains the game-logic for the Option Editor for Groups. It provides the collection of all Options that
    /// are visible in the Option Editor
    /// </summary>
    [MenuProvider(ProviderName)]
    public class GroupOptionsEditor : BaseOptionsEditor<GroupHandle, GroupStateInfo>
    {
        private const string ProviderName = "HandleOptions.Groups";
        /// <summary>
        /// Set once in the constructor; the queued actions use it for the group calls and to read
        /// session and programmer state.
        /// </summary>
        protected GroupController Groups { get; private set;}
        protected override string Name { get { return ProviderName; } }

        public const string MasterTypePropertyId = ProviderName + ".MasterType";

        [MenuProperty("MasterType", MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwGroupMasterType> masterTypeProperty = new MenuProperty<AcwGroupMasterType>(AcwGroupMasterType.Normal)
                                                  {
                                                      DisplayName = "Master Type"
                                                  };

        public const string ScalePropertyId = ProviderName + ".Scale";

        /// <summary>
        /// The default scale is One, so levels pass through GetFaderLevelFromMasterLevel unchanged.
        /// </summary>
        [MenuProperty("Scale", MenuAPIVisibility.None)]
        private readonly MenuProperty<GroupScaleOptions> scaleProperty = new MenuProperty<GroupScaleOptions>(GroupScaleOptions.One)
                                                  {
                                                      DisplayName = "Scale",
                                                      ConvertCallback = (value) =>
                                                      {
                                                          // A float is truncated through int and byte before
                                                          // the cast: 4.0f gives Four, but 3.7f gives 3, which
                                                          // is not a named member.
                                                          if (value is float) {
                                                              float convertValue = (float) value;
                                                              return (GroupScaleOptions) (byte) (int) convertValue;
                                                          } else {
                                                              return (GroupScaleOptions) value;
                                                          }
                                                      }
                                                  };

        #region Constructors
        
        public GroupOptionsEditor(GroupController groupController, FixtureController fixtureController, HandleController handleController)
            : base(fixtureController, handleController)
        {
            // Groups is assigned before RegisterInterfaces runs.
            this.Groups = groupController;   

            RegisterInterfaces();
        }
        #endregion
        
        protected override void FillFilteredHandles()
        {
            // Groups are picked out of the selection by handle type; other handle types are left
            // out.
            FilteredHandles = GetHandlesOfType<GroupHandle>(AllSelectedHandles);
        }

        public AcwGroupMasterType MasterType
        {
            get { return masterTypeProperty.Value; }
            set { masterTypeProperty.Value = value; }
        }

        [MenuPropertyChanged("MasterType", "Set Group Master Type")]
        protected void MasterType_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                QueueAction(delegate(AcwTransactionToken token)
                {
                    foreach (GroupStateInfo group in FilteredItems)
                    {
                        // Every filtered group receives the single current MasterType, so the
                        // selection ends up uniform.
                        Groups.TitanGroups.SetGroupMasterType(token, group.GroupInfo.Id, MasterType);
                    }
                    // The flag is cleared only after the loop, because by then all groups share
                    // one value.
                    masterTypeProperty.MixedValues = false;
                });
            }
        }

        public GroupScaleOptions Scale
        {
            get { return scaleProperty.Value; }
            set { scaleProperty.Value = value; }
        }

        [MenuPropertyChanged("Scale", "Set Group Scale")]
        protected void Scale_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                QueueAction(delegate(AcwTransactionToken token)
                {
                    // The enum's byte value is the multiplier itself, so Six becomes 6f.
                    float convertedValue = (byte) Scale;
                    foreach (GroupStateInfo group in FilteredItems)
                    {
                        Groups.TitanGroups.SetGroupMasterScale(token, group.GroupInfo.Id, convertedValue);
                        
                        // With a group level of 0.8, scale One keeps 0.8 and nothing happens;
                        // under a scale below 1 such as 0.5 the position is 0.8 / 0.5 = 1.6, which
                        // is above 1, so the master is reset.
                        if (GetFaderLevelFromMasterLevel(group.Level, convertedValue) > 1) {
                            var zeroedBy = new List<bool>();

                            // Sets the group master to an absolute level of 1, using the session's
                            // client id, the current programmer ids, the blind state and the AB
                            // output stream; zeroedBy is a fresh list for each group.
                            var returns = Groups.TitanGroups.UpdateGroupMaster(Groups.Session.ClientId, Groups.Programmers.CurrentProgrammerIds, group.GroupInfo.Id, LevelAdjust.Absolute(1), false, zeroedBy, Groups.Programmers.BlindActive, Groups.Programmers.ABOutputStream);

                            foreach (var output in returns)
                            {
                                // Copies each returned output's zeroed state onto its fixture
                                // handle.
                                Fixtures.GetFixtureHandle(output.FixtureId).ZeroedSinceClear = output.HasBeenZeroed;
                            }

                            // The cached level is changed only for the current AB stream;
                            // OnUpdated then tells listeners about the new level.
                            group.GroupInfo.MasterInfo.Levels[Groups.Programmers.ABOutputStream].Level = 1;
                            group.OnUpdated();
                        }
                    }
                    scaleProperty.MixedValues = false;
                });
            }
        }

        /// <summary>
        /// For scale &gt; 1, levels 0 to 1 fill the lower half of the fader and levels 1 to scale
        /// fill the upper half: with scale 4, master 0.6 gives 0.3, master 2.5 gives 1.5 / 6 + 0.5
        /// = 0.75, and master 4 gives 1. For scale &lt; 1 the level is divided by the scale. Scale
        /// 1 returns the level unchanged.
        /// </summary>
        public float GetFaderLevelFromMasterLevel(float masterLevel, float scale) {
            if (scale > 1) {
                //Property sets scale on nodezero, so this conversion is for nodezero.
                if (masterLevel <= 1) {
                    masterLevel /= 2;
                } else {
                    masterLevel = (masterLevel - 1) / ((scale - 1) * 2) + .5f;
                }
            } else if (scale < 1) {
                masterLevel /= scale;
            }
            return masterLevel;
        }

        /// <summary>
        /// Each member's value equals its multiplier, and Scale_ValueChanged uses that byte
        /// directly as the float scale.
        /// </summary>
        public enum GroupScaleOptions : byte { 
            One = 0x1,
            Two = 0x2,
            Four = 0x4,
            Six = 0x6,
            Ten = 0xa
        }
    }
}
