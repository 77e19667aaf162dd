/*
 * Drives a text command line for fixture, group and cue operations. Fragments from menu actions
 * are appended to the line text, parsed into a CommandTree, and classified as valid, incomplete or
 * invalid. The tree is then evaluated either as a preview or for real, and is reprinted back into
 * the line. One evaluation data object is shared across runs; it points back to this controller
 * and carries the preview flag. The internal methods turn user numbers, DMX addresses, Presets
 * handle positions and cue numbers into ids and pass them to the selection, group, times, copy and
 * playback editors. The ToggleGroups flag is raised only while a group command runs, and it
 * changes how groups are selected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.CommandParser;
using Weltezo.Titan.Controllers.CommandParser.TimeValues;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Holds the command line as menu properties and turns typed fragments into parsed, previewed
	/// or executed commands; the main constructor registers the instance with Provider before
	/// resetting its properties.
	/// </summary>
	[MenuProvider("Command")]
	public class CommandController : Controller
	{
		#region Enums

		/// <summary>
		/// Chooses how AutoFillMajorPart completes a two-part channel number: user numbers are left
		/// alone, handle numbers take the Presets page and DMX values may take a default universe.
		/// </summary>
		public enum ChannelSelectionModes
		{
			UserNumber = 0,
			HandleNumber = 1,
			DMX = 2,
		}

		/// <summary>
		/// Returned by CheckString; of the three states, only Invalid makes AppendStringAndPreview
		/// reject the appended text.
		/// </summary>
		public enum ParseState
		{
			/// <summary> Command can be run </summary>
			Valid = 0,
			/// <summary> Command is not valid yet, but could be </summary>
			Incomplete = 1,
			/// <summary> Command will not become valid by adding more text </summary>
			Invalid = 2,
		}

		#endregion

		#region Public Fields

		/// <summary>
		/// Public and static, so the value is shared by every instance and can be reassigned at run
		/// time.
		/// </summary>
		public static int GroupPatternCommandMaxValue = 1048576;

		#endregion

		#region Private Fields

		private FixtureController fixtureController;
		private EditorController editor;
		private GroupController groupController;
		private Handles.HandleController handles;
		private SelectIfEditor selectIfController;
		private Parser parser;
		/// <summary>
		/// Created at declaration, so the internal constructor also yields a non-null EvalData; the
		/// main constructor points its Controller back at this instance.
		/// </summary>
		private CommandEvalData evalData = new CommandEvalData();
		/// <summary>
		/// True only while RunToggleGroupCommand is running a command; it switches group selection
		/// from adding to applying, and it makes SetStartNewSelection do nothing.
		/// </summary>
		private bool toggleGroups;
		
		/// <summary>
		/// Every append, backspace and preview path rewrites this from the reprinted tree, so it
		/// holds the parser's printed form rather than the raw keystrokes.
		/// </summary>
		[MenuProperty("CommandLineText", false)]
		private readonly MenuProperty<string> commandLineText = 
			new MenuProperty<string>(string.Empty);

		[MenuProperty("SelectionMode", false)]
		private readonly MenuProperty<ChannelSelectionModes> selectionMode =
			new MenuProperty<ChannelSelectionModes>(ChannelSelectionModes.UserNumber);

		[MenuProperty("AtVisible", false)]
		private readonly MenuProperty<bool> commandAtVisible = new MenuProperty<bool>(false);

		#endregion

		#region Constructor

		/// <summary>
		/// Order matters: Editor must be set before SelectIfController reads Editor.SelectIfEditor,
		/// and Playbacks must be set before CopyCuesEditor is read from it. Reset runs last so the
		/// menu properties start from their defaults. PlaybackEditor is not set here and must be
		/// assigned before any time-setting method runs.
		/// </summary>
		public CommandController(FixtureController fixtures, EditorController editor,
			GroupController groups, Handles.HandleController handles,
			PlaybackController playbacks)
		{
			Editor = editor;
			Fixtures = fixtures;
			Groups = groups;
			Handles = handles;
			SelectIfController = Editor.SelectIfEditor;
			Playbacks = playbacks;
			CopyCuesEditor = Playbacks.CopyCuesEditor;

			// Setup the command parser
			Scanner scanner = new Scanner();
			CommandParser = new Parser(scanner);

			EvalData.Controller = this;

			RegisterInterfaces();
			Reset();
		}

		/// <summary>
		/// Leaves every collaborator null and registers nothing; only EvalData is non-null, so any
		/// method that touches the editors or the parser fails until the properties are assigned.
		/// </summary>
		internal CommandController()
		{
		}

		/// <summary>
		/// Returns every integer from start to end inclusive, in the direction given: 3 to 5 gives
		/// 3, 4, 5; 5 to 3 gives 5, 4, 3; and equal bounds give a single number.
		/// </summary>
		private static List<int> GetNumbersInRange(int start, int end)
		{
			var numbers = new List<int>();
			if (start <= end)
			{
				for (int i = start; i <= end; i++)
				{
					numbers.Add(i);
				}
			}
			else
			{
				for (int i = start; i >= end; i--)
				{
					numbers.Add(i);
				}
			}
			return numbers;
		}

		#endregion

		#region Override Methods

		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this);
		}

		/// <summary>
		/// Called by Reset; puts the line text, the at-sign flag and the selection mode back to
		/// their starting values.
		/// </summary>
		protected override void RefreshProperties()
		{
			CommandLineText = string.Empty;
			CommandAtVisible = false;
			SelectionMode = ChannelSelectionModes.UserNumber;
		}

		#endregion

		#region Public Properties

		public string CommandLineText
		{
			get { return commandLineText.Value; }
			set { commandLineText.Value = value; }
		}

		public ChannelSelectionModes SelectionMode
		{
			get { return selectionMode.Value; }
			set { selectionMode.Value = value; }
		}

		public bool CommandAtVisible
		{
			get { return commandAtVisible.Value; }
			set { commandAtVisible.Value = value; }
		}

		/// <summary>
		/// Read from the user settings on every access, so a change to the setting affects the next
		/// scaling without any reset.
		/// </summary>
		public bool SingleDigitLevels
		{
			get { return Provider.GetPropertyBoolean("UserSettings.SingleDigitLevels"); }
		}

		public FixtureController Fixtures
		{
			get { return fixtureController; }
			set { fixtureController = value; }
		}

		public PatchController FixturePatch
		{
			get { return Fixtures.Patch; }
		}

		public EditorController Editor
		{
			get { return editor; }
			set { editor = value; }
		}

		public PlaybackEditorController PlaybackEditor { get; set; }

		/// <summary>
		/// Resolved on every access from the selection manager's current context, so preview and
		/// select calls follow whichever selection context is active at that moment.
		/// </summary>
		private ISelectionEditor Selection
		{
			get { return Editor.SelectionManager.ContextSelection; }
		}

		public GroupController Groups
		{
			get { return groupController; }
			set { groupController = value; }
		}

		public Handles.HandleController Handles
		{
			get { return handles; }
			set { handles = value; }
		}

		public SelectIfEditor SelectIfController
		{
			get { return selectIfController; }
			set { selectIfController = value; }
		}

		private PlaybackController Playbacks { get; set; }

		private CopyCuesEditor CopyCuesEditor { get; set; }

		protected Parser CommandParser
		{
			get { return parser; }
			set { parser = value; }
		}

		public CommandEvalData EvalData
		{
			get { return evalData; }
			set { evalData = value; }
		}
		
		#endregion

		#region Input Methods

		[MenuAction("AppendFloat", typeof (FloatHandler))]
		public void AppendFloat(float value)
		{
			// Invariant culture keeps the decimal separator a dot whatever the system locale, so
			// 2.5 is appended as "2.5" and not "2,5".
			AppendStringAndPreview(value.ToString(CultureInfo.InvariantCulture));
		}

		[MenuAction("AppendUserNumber", typeof (UserNumberHandler))]
		public void AppendUserNumber(AcwUserNumber value)
		{
			AppendStringAndPreview(value.ToString());
		}

		[MenuAction("AppendHandleUserNumber", typeof(Func<Handle,string,bool>))]
		public bool AppendHandle(Handle handle, string handleName)
		{
			return AppendStringAndPreview(string.Format("{0} {1}", handleName, Handles.GetUserNumber(handle)));
		}

		[MenuAction("AppendMaskAndPreview", typeof(IntHandler))]
		public void AppendMaskAndPreview(int bankButtonIndex)
		{
			// Trailing attribute syntax is stripped first, so the new mask replaces the previous
			// one instead of following it on the line.
			RemoveAttributeSyntaxFromEndOfTree();
			// Bank button indexes start at 0 but the cast adds 1, so button 0 maps to the
			// AttributeBankNames value 1.
			var attributeMask = AttributeGroup.AcwAttributeMaskFromAttributeGroup((AttributeBankNames) (bankButtonIndex + 1));
			string commandText = attributeMask.ToString();
			AppendStringAndPreview(commandText);
		}

		[MenuAction("AppendMaskGroupAndPreview", typeof(IntHandler))]
		public void AppendMaskGroupAndPreview(int groupIndex)
		{
			RemoveAttributeSyntaxFromEndOfTree();
			string commandText = ((AcwRecordMask) groupIndex).ToString();
			AppendStringAndPreview(commandText);
		}

		[MenuAction("AppendMaskAttribute", typeof(IntHandler))]
		public void AppendMaskAttribute(int wheelIndex)
		{
			RemoveAttributeSyntaxFromEndOfTree();
			string commandText = "";
			if (wheelIndex == 0)
			{
				commandText = "@A ";
			}
			else if (wheelIndex == 1)
			{
				commandText = "@B ";
			}
			else if (wheelIndex == 2)
			{
				commandText = "@C ";
			}

			if (commandText != "")
			{
				AppendStringAndPreview(commandText);
			}
		}

		[MenuAction("AppendString", typeof(StringHandler))]
		public void AppendString(string text)
		{
			string newCommand = CommandLineText + text;
			CommandTree tree;
			CheckString(newCommand, out tree);
			CommandLineText = tree.PrintCommand();
		}

		/// <summary>
		/// Parses into a fresh tree handed back through tree, then classifies the result by its
		/// error list. No errors gives Valid. A lone InvalidInput error, or a last error of
		/// MissingToken, gives Incomplete unless the structural check below finds a non-SetLevel
		/// token. Anything else gives Invalid.
		/// </summary>
		public ParseState CheckString(string command, out CommandTree tree)
		{
			tree = new CommandTree();
			CommandParser.Parse(command, tree);
			if (tree.Errors.Count == 0)
			{
				return ParseState.Valid;
			}
			if ((tree.Errors.Count == 1 && tree.Errors[0].Code == CommandErrorCode.InvalidInput) ||
				(tree.Errors.Count > 0 && tree.Errors[tree.Errors.Count - 1].Code == CommandErrorCode.MissingToken))
			{
				// Special case, this may be a partial setLevel2 command which won't work
				// properly until re-parsed with new tokens added, list the state as Invalid.

				ParseNode mainNode = tree.Nodes.FirstOrDefault();
				// With three or more children under the first node, the first child of child 1 is
				// inspected. A SetLevel token there keeps the result Incomplete, any other token
				// makes it Invalid, and a missing child leaves it Incomplete.
				if (mainNode != null && mainNode.Nodes.Count > 2)
				{
					// Check the thing after the first selection node, it should be a setLevel
					// node, an "at" node, or an "attribute" node.
					mainNode = mainNode.Nodes[1].Nodes.FirstOrDefault();
					if (mainNode != null && mainNode.Token.Type != TokenType.SetLevel)
					{
						return ParseState.Invalid;
					}
				}
				return ParseState.Incomplete;
			}
			return ParseState.Invalid;
		}
		
		[MenuAction("RunCommand", "{0}", true)]
		public void RunCommand(string command)
		{
			if (string.IsNullOrEmpty(command)) {
				return;
			}

			ActionScript.AnnotateContextDescription(command);

			AutoThreadTraceToken token = Editor.History.Session.TryCreateThreadToken();
			try
			{
				RunCommand(command, false);
			}
			finally
			{
				if (token != null) {
					token.Dispose();
				}
			}
		}

		[MenuAction("CheckAtInCommand", typeof(StringHandler))]
		public void CheckAtInCommand(string command)
		{
			// The pattern escapes the at-sign, which still matches a literal one, so the flag is
			// true whenever the text contains "@" anywhere.
			CommandAtVisible = Regex.IsMatch(command, "\\@");
		}

		[MenuAction("RunGroupCommand", "{0}", false)]
		public void RunGroupCommand(AcwUserNumber userNumber, string command)
		{
			// For user number 5 and command "@ 50", the scheduled text is "GROUP 5 @ 50", which
			// then runs with ToggleGroups raised.
			string schedCommand = string.Format("GROUP {0} {1}", userNumber, command);
			ActionScript.AnnotateContextDescription(schedCommand);

			RunToggleGroupCommand(schedCommand);
		}

		[MenuAction("RunToggleGroupCommand", "Select Group {0}", false)]
		public void RunToggleGroupCommand(string command)
		{
			// ToggleGroups is lowered in finally, so an exception during evaluation cannot leave
			// later commands applying groups instead of adding them.
			try
			{
				ToggleGroups = true;
				
				RunCommand(command, false);
			}
			finally
			{
				ToggleGroups = false;
			}
		}

		[MenuAction("SetGroupPatternCommand", typeof(UserNumberHandler))]
		public void SetGroupPatternCommand(AcwUserNumber groupNumber)
		{
			// Clears the line and any preview first, so for group 4 the line becomes the previewed
			// parse of "GROUP 4 PATTERN " alone.
			StartNewCommand();
			AppendStringAndPreview(string.Format("GROUP {0} PATTERN ", groupNumber));
		}

		[MenuAction("AppendNumeral", typeof(IntBooleanHandler))]
		public void AppendInteger(int value, bool preview)
		{
			// The preview flag picks between a checked, previewed append and a plain reprinted
			// append with no evaluation.
			if (preview)
			{
				AppendStringAndPreview(value.ToString());
			}
			else
			{
				AppendString(value.ToString());
			}
		}

		[MenuAction("AppendStringAndPreview", typeof(TestStringHandler))]
		public bool AppendStringAndPreview(string text)
		{
			string newCommand = CommandLineText + text;
			CommandTree tree;
			ParseState parseState = CheckString(newCommand, out tree);
			if (parseState != ParseState.Invalid)
			{
				CommandLineText = RunCommandTree(tree, true);
				return true;
			}
			return false;
		}

		private string RunCommand(string command, bool preview)
		{
			CommandTree tree = new CommandTree();
			CommandParser.Parse(command, tree);
			return RunCommandTree(tree, preview);
		}

		private string RunCommandTree(CommandTree tree, bool preview)
		{
			if (preview)
			{
				Selection.PreviewBeginSelect();
			}
			EvalData.PreviewExecute = preview;
			tree.Eval(EvalData);
			// Printed after evaluation, so the returned text reflects the tree as evaluation left
			// it.
			string commandString = tree.PrintCommand();
			if (preview)
			{
				Selection.PreviewShow();
			}
			else
			{
				Selection.PreviewClear();
			}

			return commandString;
		}

		[MenuAction("StartNewCommand", typeof(VoidHandler))]
		public void StartNewCommand()
		{
			CommandLineText = string.Empty;
			Selection.PreviewClear();
		}

		[MenuAction("Backspace", typeof(VoidHandler))]
		public void Backspace()
		{
			CommandTree tree = new CommandTree();
			CommandParser.Parse(CommandLineText, tree);
			tree.RemoveLastNode();
			CommandLineText = RunCommandTree(tree, true);
		}

		private void RemoveAttributeSyntaxFromEndOfTree()
		{
			CommandTree tree = new CommandTree();
			CommandParser.Parse(CommandLineText, tree);
			var tokensToDelete = new List<TokenType>
			{
				TokenType.Ipcgbes,
				TokenType.WheelAts
			};
			if (tree.ContainsNodeOfType(tokensToDelete, tree.Nodes))
			{
				tree.RemoveNodesUntilMatchingType(tokensToDelete);
			}

			CommandLineText = RunCommandTree(tree, true);
		}
		#endregion
		
		internal float ScaleLevelValue(float value)
		{
			// Divides by 10 when single-digit levels are on and by 100 otherwise, so an entry of 5
			// gives 0.5 or 0.05.
			return value / (SingleDigitLevels ? 10f : 100f);
		}

		/// <summary>
		/// Multiplies by 100 before the fixture editor sees it. A value first scaled by
		/// ScaleLevelValue comes back whole: 50 becomes 0.5 and then 50 normally, and in
		/// single-digit mode 5 becomes 0.5 and then 50.
		/// </summary>
		public void SetLevelAbsolute(float level)
		{
			Editor.FixtureEditor.SetDimmerLevel(level * 100);
		}

		/// <summary>
		/// Passes the delta through unscaled, unlike SetLevelAbsolute.
		/// </summary>
		public void ChangeDimmerLevel(float delta)
		{
			Editor.FixtureEditor.ChangeDimmerLevel(delta);
		}

		/// <summary>
		/// Marks the select-if editor's last parse as valid before asking it to select by intensity
		/// between the range's minimum and maximum.
		/// </summary>
		internal void SelectIf(FloatRange valuePair)
		{
			float min = valuePair.Min;
			float max = valuePair.Max;
			SelectIfController.LastCommandControlParseValid = true;
			SelectIfController.SelectIfIntensityRange(min, max);
		}

		public bool ToggleGroups
		{
			get { return toggleGroups; }
			set { toggleGroups = value; }
		}

		/// <summary>
		/// Channel and sub-fixture sets both add fixtures by id with the set's pattern. Group sets
		/// are handled one id at a time: applied when ToggleGroups is on and added otherwise. Any
		/// other type throws.
		/// </summary>
		internal void AndSelect(ChannelOrGroupSet selection)
		{
			switch (selection.Type)
			{
				case ChannelOrGroupSet.Types.Channel:
					Selection.AddSelectFixturesWithTitanIds(selection.Ids, selection.Pattern);
					break;

				case ChannelOrGroupSet.Types.SubFixtureChannel:
					Selection.AddSelectFixturesWithTitanIds(selection.Ids, selection.Pattern);
					break;

				case ChannelOrGroupSet.Types.Group:
					foreach (int groupId in selection.Ids)
					{
						if (ToggleGroups)
						{
							Groups.ApplyGroup(groupId, selection.Pattern);
						}
						else
						{
							Groups.AddSelectGroup(groupId, selection.Pattern);
						}
					}
					break;

				default:
					throw new ObvolinCommandParseException("Error applying AND selection, unknown selection type " +
													   selection.Type);
			}
		}

		internal void NotSelect(ChannelOrGroupSet selection)
		{
			switch (selection.Type)
			{
				case ChannelOrGroupSet.Types.Channel:
					Selection.DeSelectFixturesWithTitanIds(selection.Ids, selection.Pattern);
					break;

				case ChannelOrGroupSet.Types.SubFixtureChannel:
					Selection.DeSelectFixturesWithTitanIds(selection.Ids, selection.Pattern);
					break;

				case ChannelOrGroupSet.Types.Group:
					foreach (int groupId in selection.Ids)
					{
						Groups.DeSelectGroup(groupId, selection.Pattern);
					}
					break;

				default:
					throw new ObvolinCommandParseException("Error applying NOT selection, unknown selection type " +
													   selection.Type);
			}
		}

		#region Lookup Code

		/// <summary>
		/// Collects fixture ids from the current selection's super-fixture handles, a user-number
		/// range, a DMX address range or a Presets handle range. Only the current-selection source
		/// marks the result SubFixtureChannel; the others stay Channel. Forms not handled here
		/// throw NotImplementedException. A sub-fixture selection replaces the collected ids with
		/// the matching sub-fixture ids.
		/// </summary>
		internal ChannelOrGroupSet GetFixtureIdsForChannelRange(FixtureSelectionCommand commandDescription)
		{
			var foundFixtures = new ChannelOrGroupSet() { Type = ChannelOrGroupSet.Types.Channel };
			var fixtureIds = new List<int>();

			switch (commandDescription.FixtureSource)
			{
				case SelectionSource.CurrentSelection:
					fixtureIds.AddRange(Selection.SuperFixtureHandles.Select(h => h.FixtureId));
					foundFixtures.Type = ChannelOrGroupSet.Types.SubFixtureChannel;
					break;

				case SelectionSource.UserNumberRange:
					if (commandDescription.FixtureSelection.IsRange)
					{
						int start, end;
						commandDescription.FixtureSelection.GetRange(out start, out end);

						// get a range of fixtures, as a subset of the fixture rows
						var rows = GetNumbersInRange(start, end);
						FindFixtureByUserNumber(fixtureIds, rows.Select(n => new AcwUserNumber(n)).ToList());
					}
					else if (commandDescription.FixtureSelection.IsRangeToLast)
					{
						// get fixtures with a start index as the fixture row, and take all rows after this fixture
						// from both tables. Note that if you do this after removing a row in the table could
						// fail
						FindAllConsecutiveFixturesByUserNumber(fixtureIds, commandDescription.FixtureSelection.StartIndex);
					}
					else
					{
						throw new NotImplementedException();
					}
					break;

				case SelectionSource.DmxRange:
					if (commandDescription.TwoPartFixtureSelection.IsRange)
					{
						FindFixturesInDmxRange(fixtureIds, commandDescription.TwoPartFixtureSelection.StartIndex,
							commandDescription.TwoPartFixtureSelection.EndIndex);
					}
					else
					{
						throw new NotImplementedException();
					}
					break;

				case SelectionSource.HandleRange:
					if (commandDescription.TwoPartFixtureSelection.IsRange)
					{
						FindFixturesInHandleRange(fixtureIds, commandDescription.TwoPartFixtureSelection.StartIndex,
							commandDescription.TwoPartFixtureSelection.EndIndex);
					}
					else
					{
						throw new NotImplementedException();
					}
					break;

				default:
					throw new NotImplementedException();
			}

			if (commandDescription.SubFixtureSelection != null)
			{
				fixtureIds = ApplySubFixtureConversion(fixtureIds, commandDescription.SubFixtureSelection).ToList();
			}

			foundFixtures.Ids = fixtureIds;
			return foundFixtures;
		}

		/// <summary>
		/// Minor parts are 1-based on the command line, but the handle references are built
		/// 0-based, so 2.5 refers to major part 2, position 4. Handles are sorted first so the scan
		/// can stop at the first fixture handle past the end. A backward range is scanned forwards
		/// and reversed afterwards.
		/// </summary>
		private void FindFixturesInHandleRange(List<int> foundFixtures, MajorMinorValue startChannelIdentifier, 
			MajorMinorValue endChannelIdentifier)
		{
			// startChannelIdentifier and endChannelIdentifier should be integer based handles.
			// Get the presets group handles, filter to just fixture handles
			// and find which ones are in range.

			var presetsGroupHandles = Handles.Group("Presets").AllHandles();
			var comparer = new HandleComparer();
			presetsGroupHandles.Sort(comparer);

			var realStartHandleIdentifier = new HandleReference("Presets", startChannelIdentifier.MajorPart,
				startChannelIdentifier.MinorPart - 1);
			var realEndHandleIdentifier = new HandleReference("Presets", endChannelIdentifier.MajorPart, 
				endChannelIdentifier.MinorPart - 1);

			Handle firstHandleInRange;
			Handle lastHandleInRange;
			bool reverseRange = false;

			if (HandleComparer.Compare(realStartHandleIdentifier, realEndHandleIdentifier) > 0)
			{
				// The end is lower than the start, enumerate backwards
				firstHandleInRange = realEndHandleIdentifier;
				lastHandleInRange = realStartHandleIdentifier;
				reverseRange = true;
			}
			else
			{
				firstHandleInRange = realStartHandleIdentifier;
				lastHandleInRange = realEndHandleIdentifier;
				reverseRange = false;
			}

			var channelIdGroup = new List<int>();
			foreach (Handle handle in presetsGroupHandles)
			{
				// Non-fixture handles are skipped without ending the scan, even when they sort
				// past the end of the range.
				var fixtureHandle = handle as FixtureHandle;
				if (fixtureHandle != null)
				{
					// Ignore any non fixture handles
					if (HandleComparer.Compare(handle, firstHandleInRange) >= 0)
					{
						// This handle is greater than or equal to the start handle
						// check if it is less than the end handle
						if (HandleComparer.Compare(handle, lastHandleInRange) > 0)
						{
							// Past the end of the range, discontinue enumeration
							break;
						}
						channelIdGroup.Add(fixtureHandle.FixtureId);
					}
				}
			}

			if (reverseRange)
			{
				channelIdGroup.Reverse();
			}
			foundFixtures.AddRange(channelIdGroup);
		}

		private void FindAllConsecutiveFixturesByUserNumber(List<int> foundFixtures, AcwUserNumber userNumber)
		{
			foundFixtures.AddRange(FixturePatch.GetConsecutiveFixturesFromUserNumber(userNumber));
		}

		/// <summary>
		/// Adds nothing when no fixture matches the user number or the match has a negative id.
		/// </summary>
		private void FindFixtureByUserNumber(List<int> foundFixtures, AcwUserNumber userNumber)
		{
			FixtureInformation fixtureInformation = FixturePatch.GetFixtureByUserNumber(userNumber);
			if (fixtureInformation != null && fixtureInformation.Id >= 0)
			{
				foundFixtures.Add(fixtureInformation.Id);
			}
		}

		private void FindFixtureByUserNumber(List<int> foundFixtures, List<AcwUserNumber> userNumbers)
		{
			foundFixtures.AddRange(FixturePatch.GetFixturesByUserNumbers(userNumbers));
		}

		private void FindFixturesInDmxRange(List<int> foundFixtures, MajorMinorValue startChannelIdentifier,
			MajorMinorValue endChannelIdentifier)
		{
			var startAddress = new DmxAssignment(startChannelIdentifier.MinorPart - 1);
			if (startChannelIdentifier.HasMajor)
			{
				startAddress.Universe = startChannelIdentifier.MajorPart - 1;
			}
			var endAddress = new DmxAssignment(endChannelIdentifier.MinorPart - 1);
			if (endChannelIdentifier.HasMajor)
			{
				endAddress.Universe = endChannelIdentifier.MajorPart - 1;
			}

			if (startAddress.AbsoluteAddress() <= endAddress.AbsoluteAddress())
			{
				foundFixtures.AddRange(FixturePatch.GetFixturesInAddressRange(startAddress, endAddress));
			}
			else
			{
				List<int> returnList = FixturePatch.GetFixturesInAddressRange(endAddress, startAddress);
				returnList.Reverse();
				foundFixtures.AddRange(returnList);
			}
		}

		/// <summary>
		/// Walks every user number from start to end in the given direction and skips numbers with
		/// no group. For example, 1 to 5 with only groups 2 and 4 defined gives their two ids, in
		/// that order.
		/// </summary>
		internal List<int> GetGroupIdsForRange(int startPoint, int endValue)
		{
			var foundGroups = new List<int>();
			if (startPoint <= endValue)
			{
				for (int groupNo = startPoint; groupNo <= endValue; groupNo++)
				{
					FindGroupByUserNumber(groupNo, foundGroups);
				}
			}
			else
			{
				for (int groupNo = startPoint; groupNo >= endValue; groupNo--)
				{
					FindGroupByUserNumber(groupNo, foundGroups);
				}
			}

			return foundGroups;
		}

		internal List<int> GetGroupIdForNumber(int userNumber)
		{
			var foundGroups = new List<int>();
			FindGroupByUserNumber(userNumber, foundGroups);
			return foundGroups;
		}

		/// <summary>
		/// Adds an id only when both the state info and its GroupInfo exist.
		/// </summary>
		private void FindGroupByUserNumber(int userNumber, List<int> groupNumbers)
		{
			GroupStateInfo stateInfo = Groups.GetInfoFromUserNumber(userNumber);
			if (stateInfo != null && stateInfo.GroupInfo != null)
			{
				groupNumbers.Add(stateInfo.GroupInfo.Id);
			}
		}

		#endregion

		#region Handle and pattern section

		/// <summary>
		/// Fills in the major part of a two-part number according to SelectionMode and changes
		/// nothing in user-number mode.
		/// </summary>
		internal void AutoFillMajorPart(MajorMinorValue value)
		{
			switch (SelectionMode)
			{
				case ChannelSelectionModes.UserNumber:
					// Don't populate the Major part for user numbers
					return;

				case ChannelSelectionModes.HandleNumber:
					value.MajorPart = Handles.Group("Presets").Page;
					break;

				case ChannelSelectionModes.DMX:
					// In DMX mode, a minor part below 513 fits within one 512-address universe, so
					// major part 1 is filled in; larger minor parts leave the major part as it
					// was.
					if (value.MinorPart < 513)
					{
						value.MajorPart = 1;
					}
					break;
			}
		}

		internal void ClearSelectionPattern()
		{
			Selection.ClearSelectionPattern();
		}

		internal void SetSelectionPattern(SelectionPattern selectionPattern)
		{
			Selection.SetSelectionPattern(selectionPattern);
		}

		#endregion

		#region Programmer Time Code

		internal void SetProgrammerTimes(CueTimeParams times)
		{
			bool stoppedEdit = false;
			if (PlaybackEditor.TimesEditor.ProgrammerTimesEditMode == false)
			{
				PlaybackEditor.TimesEditor.BeginProgrammerTimesEdit();
				stoppedEdit = true;
			}

			if (times.InTimes != null)
			{
				if (times.InTimes.DelayTime != null)
				{
					PlaybackEditor.TimesEditor.ProgrammerCueDelayInTime =
						times.InTimes.DelayTime.NormalisedStartValue(
							PlaybackEditor.TimesEditor.CueTimeInputConverter);
				}

				if (times.InTimes.FadeTime != null)
				{
					PlaybackEditor.TimesEditor.ProgrammerCueFadeInTime = times.InTimes.FadeTime.NormalisedStartValue(
						PlaybackEditor.TimesEditor.CueTimeInputConverter);
				}
			}

			if (times.OutTimes != null)
			{
				if (times.OutTimes.DelayTime != null)
				{
					PlaybackEditor.TimesEditor.ProgrammerCueDelayOutTime = times.OutTimes.DelayTime.NormalisedStartValue(
						PlaybackEditor.TimesEditor.CueTimeInputConverter);
				}

				if (times.OutTimes.FadeTime != null)
				{
					PlaybackEditor.TimesEditor.ProgrammerCueFadeOutTime = times.OutTimes.FadeTime.NormalisedStartValue(
						PlaybackEditor.TimesEditor.CueTimeInputConverter);
				}
			}

			if (stoppedEdit)
			{
				PlaybackEditor.TimesEditor.FinishProgrammerTimesEdit();
			}
		}

		internal void SetCueTimes(CueTimeParams times, float cueNumber)
		{
			if (times.InTimes != null)
			{
				if (times.InTimes.DelayTime != null)
				{
					if (times.InTimes.DelayTime.IsOff)
					{
						PlaybackEditor.TimesEditor.CueDelayInTime = AcwTimeSpan.Off;
					}
					else
					{
						PlaybackEditor.TimesEditor.CueDelayInTime = (AcwTimeSpan)
							PlaybackEditor.TimesEditor.CueTimeInputConverter.ConvertBack(
								times.InTimes.DelayTime.StartValue.ToString(), null, null);
					}
				}

				if (times.InTimes.FadeTime != null)
				{
					if (times.InTimes.FadeTime.IsOff)
					{
						PlaybackEditor.TimesEditor.CueFadeInTime = AcwTimeSpan.Off;
					}
					else
					{
						PlaybackEditor.TimesEditor.CueFadeInTime = (AcwTimeSpan)
							PlaybackEditor.TimesEditor.CueTimeInputConverter.ConvertBack(
								times.InTimes.FadeTime.StartValue.ToString(), null, null);
					}
				}
			}

			if (times.OutTimes != null)
			{
				if (times.OutTimes.DelayTime != null)
				{
					if (times.OutTimes.DelayTime.IsOff)
					{
						PlaybackEditor.TimesEditor.CueDelayOutTime = AcwTimeSpan.Off;
					}
					else
					{
						PlaybackEditor.TimesEditor.CueDelayOutTime = (AcwTimeSpan)
							PlaybackEditor.TimesEditor.CueTimeInputConverter.ConvertBack(
								times.OutTimes.DelayTime.StartValue.ToString(), null, null);
					}
				}

				if (times.OutTimes.FadeTime != null)
				{
					if (times.OutTimes.FadeTime.IsOff)
					{
						PlaybackEditor.TimesEditor.CueFadeOutTime = AcwTimeSpan.Off;
					}
					else
					{
						PlaybackEditor.TimesEditor.CueFadeOutTime = (AcwTimeSpan)
							PlaybackEditor.TimesEditor.CueTimeInputConverter.ConvertBack(
								times.OutTimes.FadeTime.StartValue.ToString(), null, null);
					}
				}
			}
		}

		internal void SetProgrammerFixtureTimes(TimeParams times)
		{
			if (times.Attribute != null)
			{
				Playbacks.SetProgrammerAttributeTimes(times, PlaybackEditor.TimesEditor.CueTimeInputConverter);
			}
			else if (times.AttributeGroup != AttributeGroup.All)
			{
				Playbacks.SetProgrammerAttributeGroupTimes(times, PlaybackEditor.TimesEditor.CueTimeInputConverter);
			}
			else
			{
				throw new ArgumentException("Tried to set programmer fixture times from command prompt with " +
							"neither a wheel ID nor an attribute group.");
			}
		}

		#endregion

		public override string XmlNodeName
		{
			get { return "commandController"; }
		}

		public override void Reset()
		{
			RefreshProperties();
		}

		internal void SetStartNewSelection(bool startNewSelection)
		{
			if (!ToggleGroups)
			{
				Selection.StartNewSelection = startNewSelection;
			}
		}

		internal IEnumerable<int> GetCueIdsFromRange(int playbackId, float minCueNumber, float maxCueNumber)
		{
			var playbackHandle = Playbacks.GetPlaybackHandle(playbackId);
			if (playbackHandle != null && playbackHandle.Info != null)
			{
				if (maxCueNumber < minCueNumber)
				{
					// Swap the numbers in this case.
					float temp = maxCueNumber;
					maxCueNumber = minCueNumber;
					minCueNumber = temp;
				}

				if (minCueNumber < 0)
				{
					minCueNumber = maxCueNumber;
				}

				return playbackHandle.Info.GetCuesByNumber(minCueNumber, maxCueNumber).
					OrderBy(cueInfo => cueInfo.CueNumber).Select(info => info.Id);
			}
			return Enumerable.Empty<int>();
		}

		internal IEnumerable<float> GetNotExistingCueNumbersFromRange(int playbackId, float minCueNumber,
			float maxCueNumber)
		{
			var playbackHandle = Playbacks.GetPlaybackHandle(playbackId);
			if (playbackHandle != null && playbackHandle.Info != null)
			{
				IEnumerable<float> missingCues = new List<float>();
				if (maxCueNumber == -1)
				{
					((List<float>) missingCues).Add(minCueNumber);
					maxCueNumber = minCueNumber;
				}
				else
				{
					if (maxCueNumber < minCueNumber)
					{
						float temp = maxCueNumber;
						maxCueNumber = minCueNumber;
						minCueNumber = temp;
					}

					int firstNotExisting = (int) Math.Ceiling(minCueNumber);
					int lastNotExisting = (int) Math.Floor(maxCueNumber);

					for (int cueNo = firstNotExisting; cueNo <= lastNotExisting; cueNo++)
					{
						((List<float>) missingCues).Add(cueNo);
					}

					if (minCueNumber != Math.Ceiling(minCueNumber))
					{
						((List<float>) missingCues).Add(minCueNumber);
					}

					if (maxCueNumber != Math.Floor(maxCueNumber))
					{
						((List<float>) missingCues).Add(maxCueNumber);
					}
				}

				var rangeCues = playbackHandle.Info.GetCuesByNumber(minCueNumber, maxCueNumber)
					.Select(info => info.CueNumber);

				// Except also drops repeated candidates. It is deferred, so the cue lookup in
				// rangeCues runs only when the caller enumerates the result.
				return missingCues.Except(rangeCues);
			}

			return Enumerable.Empty<float>();
		}

		internal int GetCueIdFromNumber(int playbackId, float cueNumber)
		{
			var playbackHandle = Playbacks.GetPlaybackHandle(playbackId);
			if (playbackHandle != null && playbackHandle.Info != null)
			{
				if (cueNumber == -1)
				{
					// Return the id of the last cue.
					return
						playbackHandle.Info.CueNumberMap.OrderByDescending(kvp => kvp.Key).Select(kvp => kvp.Value.Id).
							FirstOrDefault();
				}
				var cueInfo = playbackHandle.Info.GetCueByNumber(cueNumber, true);
				if (cueInfo != null)
				{
					return cueInfo.Id;
				}
				return 0;
			}
			return 0;
		}

		internal void SelectPlaybackCuesForCopy(int playbackId, IEnumerable<int> cueIds, bool preview)
		{
			CopyCuesEditor.SetSourceAndHighlight(playbackId, cueIds, preview);
		}

		internal int GetPlaybackIdFromUserNumber(int userNumber)
		{
			var handle = Playbacks.GetHandleFromUserNumber(userNumber) as PlaybackHandle;
			if (handle != null)
			{
				return handle.PlaybackId;
			}
			return 0;
		}

		internal void CopyPlaybackCues(int playbackId, int cueId, float cueNumberHint)
		{
			CopyCuesEditor.CopyPlaybackCues(Handles.Session.CreateScriptToken(), playbackId, cueId, cueNumberHint,
				Handles.CopyLegends);
		}

		internal void MovePlaybackCues(int playbackId, int cueId, float cueNumberHint)
		{
			CopyCuesEditor.MovePlaybackCues(Handles.Session.CreateScriptToken(), playbackId, cueId, cueNumberHint);
		}

		internal int GetConnectedPlaybackId()
		{
			var handle = Playbacks.ConnectedPlaybackController.ConnectedHandle as PlaybackHandle;
			if (handle != null)
			{
				return handle.TitanId;
			}
			return 0;
		}

		internal void SetPlaybackEditHandles(int playbackId, IEnumerable<int> cueIds)
		{
			if (playbackId != 0 && Playbacks.GetPlaybackHandle(playbackId) != null)
			{
				if (cueIds != null && cueIds.Any())
				{
					Playbacks.EditHandles = cueIds.Select(cueId => Playbacks.CueController.GetHandle(playbackId, cueId)).
							Cast<Handle>();
				}
				else
				{
					Playbacks.EditHandles = new PlaybackCueHandle(playbackId, 0).ToEnumerable().Cast<Handle>();
				}
			}
			else
			{
				Playbacks.EditHandles = Enumerable.Empty<Handle>();
			}
		}

		/// <summary>
		/// Text of the most recent cue selection; RemoveLastCueSelection searches the line for its
		/// last occurrence.
		/// </summary>
		[MenuProperty("LastCueSelection", false)]
		private readonly MenuProperty<string> lastCueSelection = new MenuProperty<string>(string.Empty);

		public string LastCueSelection
		{
			get { return lastCueSelection.Value; }
			set { lastCueSelection.Value = value; }
		}

		[MenuAction("RemoveLastCueSelection", typeof(VoidHandler))]
		public void RemoveLastCueSelection()
		{
			if (string.IsNullOrEmpty(LastCueSelection))
			{
				return;
			}
			int selectionIndex = CommandLineText.LastIndexOf(LastCueSelection);
			if (selectionIndex < 0)
			{
				return;
			}
			string stringBefore = CommandLineText.Remove(selectionIndex);
			CommandTree trimmedTree = new CommandTree();
			CommandParser.Parse(stringBefore, trimmedTree);
			stringBefore = trimmedTree.PrintCommand();
			CommandTree tree = new CommandTree();
			CommandParser.Parse(CommandLineText, tree);
			// Nodes are removed one at a time and the line is reprinted after each removal until
			// the printed text equals the printed form of the text before the last cue selection,
			// or the line is empty.
			while (CommandLineText != stringBefore && !string.IsNullOrEmpty(CommandLineText))
			{
				tree.RemoveLastNode();
				CommandLineText = RunCommandTree(tree, true);
			}
		}

		internal void PerformRecordOperation(int playbackId, IEnumerable<float> missingCueNumbers, bool replace)
		{
			string pendingLegend = Playbacks.PendingLegend;
			AcwTrackingType trackingMode = Playbacks.TrackingMode;
			AcwTransactionToken token = Handles.Session.CreateScriptToken();

			Playbacks.UpdatePlaybackCues(Playbacks.EditHandles, replace, Playbacks.UpdateOnly);

			if (missingCueNumbers != null)
			{
				foreach (float cue in missingCueNumbers.OrderBy(cueNumber => cueNumber))
				{
					var cueNo = cue;

					Playbacks.PendingLegend = pendingLegend;
					Playbacks.TrackingMode = trackingMode;

					var playbackHandle = Playbacks.GetHandleFromId(playbackId);
					Playbacks.AppendOrInsertPlaybackStep(token, playbackHandle as SteppedPlaybackHandle, cueNo);
				}
			}
		}

		internal void PerformUpdateOperation(bool replace)
		{
			Playbacks.UpdatePlaybackCues(Playbacks.EditHandles, replace, Playbacks.UpdateOnly);
		}

		internal void SetSourceCueHandles(int playbackId, IEnumerable<int> cueIds, bool preview)
		{
			IEnumerable<Handle> handles;

			if (playbackId != 0 && Playbacks.GetPlaybackHandle(playbackId) != null)
			{
				handles = new PlaybackCueHandle(playbackId, 0).ToEnumerable().Cast<Handle>();

				if (cueIds != null && cueIds.Any())
				{
					handles = cueIds.Select(cueId => Playbacks.CueController.GetHandle(playbackId, cueId)).Cast<Handle>();
				}
				ClearCurrentCueSelection();
				if (preview)
				{
					foreach (Handle handle in handles)
					{
						Handles.HighlightHandle(handle);
					}
				}
				else
				{
					Handles.SetSourceHandleRangeFromHandles(handles, Handles.RetainPattern);
				}
			}
			else
			{
				Handles.ClearSelection();
			}
		}

		/// <summary>
		/// Clears highlights only in the Unassigned handle group.
		/// </summary>
		private void ClearCurrentCueSelection()
		{
			HandleGroup group = Handles.Group("Unassigned");
			group.ClearHighlights();
		}

		private IEnumerable<int> ApplySubFixtureConversion(IEnumerable<int> fixtureIds, FixtureRange<int> fixtureRange)
		{
			IEnumerable<FixtureHandle> fixtureHandles = Fixtures.GetFixtureHandles(fixtureIds);
			return Fixtures.GetFixtureSubfixtures(fixtureHandles, fixtureRange, false);
		}
	}
}
