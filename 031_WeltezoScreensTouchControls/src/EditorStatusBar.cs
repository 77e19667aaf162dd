/*
 * Header control that shows a one-line summary of the editor's current context selection, naming
 * selected groups first and then listing leftover fixtures by model. Controllers arrive as layout
 * properties in OnPropertiesChanged. Setting Editor subscribes to the selection's change events,
 * which queue UpdateStatusText on the dispatcher so the caption is rebuilt on the control's
 * thread. BuildStatusText reads the selected fixture ids from the editor, the selected groups from
 * the group controller, and the model and user number of each fixture from the fixture controller.
 * Dispose clears Editor first so the handlers are detached before the base control is torn down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Screens.Gdi;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Wintellect.PowerCollections;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Editor;
namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("StatusBar")]
    public class EditorStatusBar : HeaderControl
    {
        private EditorController editor;
        private static Converter<int, string> intToStringConverter = new Converter<int, string>(ConvertIntToString);
        private static Converter<AcwUserNumber, string> userNumberToStringConverter = new Converter<AcwUserNumber, string>(ConvertUserNumberToString);
        static EditorStatusBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditorStatusBar), new FrameworkPropertyMetadata(typeof(EditorStatusBar)));
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                ActionParameter param;
                // A controller is replaced only when its key is present, so missing keys keep the
                // previous value, and a value of another type throws on the cast.
                if (this.Properties.TryGetValue("GroupController", out param))
                {
                    Groups = (GroupController)param.Value;
                }

                if (this.Properties.TryGetValue("FixtureController", out param))
                {
                    Fixtures = (FixtureController)param.Value;
                }

                if (this.Properties.TryGetValue("Editor", out param))
                {
                    this.Editor = (EditorController)param.Value;
                }
            }
        }

        protected FixtureController Fixtures
        {
            get;
            set;
        }

        protected GroupController Groups
        {
            get;
            set;
        }

        public EditorController Editor
        {
            get
            {
                return editor;
            }
            set
            {
                // Handlers move from the old editor to the new one, so at most one editor raises
                // updates here; assigning null detaches them, which Dispose relies on.
                if (editor != value)
                {
                    if (editor != null)
                    {
                        editor.SelectionManager.ContextSelection.SelectionChanged -= Selection_FixtureSelectionChanged;
                        editor.SelectionManager.ContextSelection.ContextSelectionChanged -= SelectionManager_ContextSelectionChanged;
                    }

                    editor = value;

                    if (editor != null)
                    {
                        editor.SelectionManager.ContextSelection.SelectionChanged += Selection_FixtureSelectionChanged;
                        editor.SelectionManager.ContextSelection.ContextSelectionChanged += SelectionManager_ContextSelectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Both selection events lead to the same rebuild, and BeginInvoke queues it instead of
        /// running it inside the event.
        /// </summary>
        void SelectionManager_ContextSelectionChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new VoidHandler(UpdateStatusText));
        }

        void Selection_FixtureSelectionChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new VoidHandler(UpdateStatusText));
        }

        private void UpdateStatusText()
        {
            this.Caption = BuildStatusText();
        }


        private string BuildStatusText()
        {
            if (this.Editor != null)
            {
                // This set holds the selected fixture ids that are still undescribed; groups
                // remove the ids they claim, so each fixture appears at most once in the text.
                Set<int> selectedFixtureIds = new Set<int>(editor.SelectionManager.ContextSelection.GetAllSelectedFixtureIds());
                List<string> statusItems = new List<string>();
                foreach (GroupHandle handle in this.Groups.GetSelectedGroupHandles(false, true))
                {
                    GroupStateInfo info = handle.Info;
                    if (info != null)
                    {
                        IEnumerable<int> groupFixtures = info.GroupInfo.FixtureIds;
                        // A group is listed when it shares any fixture with the remaining set, and
                        // then its whole fixture list is removed. For example, remaining {1,2,3,7}
                        // and a group of {1,2,3,4} add the group's name and leave {7}.
                        if (Overlaps(groupFixtures.ToList(), selectedFixtureIds))
                        {
                            // An empty group name falls back to the handle's description.
                            statusItems.Add(string.IsNullOrEmpty(info.GroupInfo.Name) ? handle.Description : info.GroupInfo.Name);
                            selectedFixtureIds.RemoveMany(groupFixtures);
                        }
                    }
                    // Scanning of groups stops once every selected fixture is accounted for.
                    if (selectedFixtureIds.Count == 0) break;
                }
                
                if (selectedFixtureIds.Count > 0)
                {
                    // Leftover fixtures are grouped by model name; fixtures whose handle or info
                    // is missing add nothing to the text.
                    Dictionary<string, List<AcwUserNumber>> fixtures = new Dictionary<string, List<AcwUserNumber>>();
                    foreach (int fixtureId in selectedFixtureIds)
                    {
                        FixtureHandle handle = this.Fixtures.GetFixtureHandle(fixtureId);
                        if (handle != null)
                        {
                            FixtureStateInfo info = handle.Info;
                            if (info != null)
                            {
                                List<AcwUserNumber> list;
                                if (!fixtures.TryGetValue(info.Model, out list))
                                {
                                    list = new List<AcwUserNumber>();
                                    fixtures[info.Model] = list;
                                }
                                list.Add(info.UserNumber);
                            }
                        }
                    }

                    foreach (KeyValuePair<string, List<AcwUserNumber>> kvp in fixtures)
                    {
                        // User numbers are sorted before they are joined, so each model entry
                        // lists its numbers in ascending order inside the parentheses.
                        kvp.Value.Sort();
                        
                        
                        List<String> convertList= new List<String>(Algorithms.Convert(kvp.Value, userNumberToStringConverter));
                        statusItems.Add(string.Format("{0}({1})", kvp.Key, string.Join(",", convertList.ToArray())));
                    }
                }

                // Entries are joined with "; ", so one group and one model give "GroupName;
                // Model(n1,n2)". With no selection, or when nothing matches, the result is an
                // empty string.
                return string.Join("; ", statusItems.ToArray());
            }

            return string.Empty;
        }

        private static string ConvertIntToString(int number)
        {
            return number.ToString();
        }

        private static string ConvertUserNumberToString(AcwUserNumber number)
        {
            return number.ToString();
        }

        /// <summary>
        /// Walks the larger collection and probes the smaller one with Contains; when the counts
        /// are equal, b is walked. For example, a = {1,2,3} and b = {3,9}: a is walked, 3 is found
        /// in b, and the result is true. If either collection is empty, the result is false.
        /// </summary>
        private static bool Overlaps<T>(ICollection<T> a, ICollection<T> b)
        {
            ICollection<T> big;
            ICollection<T> small;
            if (a.Count > b.Count)
            {
                big = a;
                small = b;
            }
            else
            {
                big = b;
                small = a;
            }

            foreach (T item in big)
            {
                if (small.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        public override void Dispose()
        {
            this.Editor = null;
            this.Fixtures = null;
            this.Groups = null;

            base.Dispose();
        }
    }
}
