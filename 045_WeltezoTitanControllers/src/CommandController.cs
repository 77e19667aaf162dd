using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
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
using HandleController = Weltezo.Titan.Controllers.Handles.HandleController;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Receives commands from the command line in the fader panel. Passes them to the parser, which creates a command tree.
	/// This is then run through, and translated into editor-level descriptions of the actions present in the command.
	/// It will then pass these to the editor classes to be executed.
	/// </summary>
	[MenuProvider("Command")]
	public class CommandController : Controller
    {        
        /// <summary>
        /// Different modes to choose fixtures by.
        /// </summary>
        public enum ChannelSelectionModes
        {
            /// <summary>
            /// Selecting by Fixture User Number.
            /// </summary>
            UserNumber,
            /// <summary>
            /// Selecting by the Fixture at position X in its current group.
            /// </summary>
            HandleNumber,
            /// <summary>
            /// Selecting by fixtures that occupy a DMX address.
            /// </summary>
            DMX,
        }

        /// <summary>
        /// Possible states of a command that is currently in the command line.
        /// </summary>
        public enum ParseState
        {
            /// <summary>
            /// Command looks fine.
            /// </summary>
            Valid,
            /// <summary>
            /// Command looks okay so far but isn't complete.
            /// </summary>
            Incomplete,
            /// <summary>
            /// Command won't work no matter what else is typed after it.
            /// </summary>
            Invalid,
        }

        #region Variables and Consts
        //426685 global upper limit seems to be this value for here as well. 
        public static int GroupPatternCommandMaxValue = 1048576;

        #region controllers
        private FixtureController fixtureController;
        private EditorController editor;
        private GroupController groupController;
        private HandleController handles;
        private SelectIfEditor selectIfController;
        #endregion

        #region classes
        /// <summary>
        /// Command parser
        /// </summary>
        private Parser parser;
        #endregion

        #region variables
        [MenuProperty("CommandLineText", false, MenuAPIVisibility.Private)]
        private readonly MenuProperty<string> commandLineText = new MenuProperty<string>(string.Empty);

        [MenuProperty("SelectionMode", false, MenuAPIVisibility.Private)]
        private readonly MenuProperty<ChannelSelectionModes> selectionMode = new MenuProperty<ChannelSelectionModes>(ChannelSelectionModes.UserNumber);

        [MenuProperty("AtVisible", false, MenuAPIVisibility.Private)]
        private readonly MenuProperty<bool> commandAtVisible = new MenuProperty<bool>(false);

        private CommandEvalData evalData = new CommandEvalData();

        [MenuProperty("LastCueSelection", false, MenuAPIVisibility.Private)]
        private readonly MenuProperty<string> lastCueSelection = new MenuProperty<string>(string.Empty);

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// The current command line - changing this updates the command execute label on the GUI.
        /// </summary>
        public string CommandLineText
        {
            get { return this.commandLineText.Value ; }
            set { this.commandLineText.Value = value; }
        }

        /// <summary>
        /// Whether channels should be selected by their user number, by their position in the current group (Handle number), or by their DMX address cobbled together from Universe and Channel
        /// </summary>
        public ChannelSelectionModes SelectionMode
        {
            get { return this.selectionMode.Value; }
            set { this.selectionMode.Value = value; }
        }

        /// <summary>
        /// Whether the '@' button is showing on the GUI.
        /// </summary>
        public bool CommandAtVisible
        {
            get { return this.commandAtVisible.Value; }
            set { this.commandAtVisible.Value = value; }
        }

        /// <summary>
        /// Pulled in from settings. Used when scaling the user input to the range.
        /// </summary>
        public bool SingleDigitLevels
        {
            get
            {
                return Provider.GetPropertyBoolean("UserSettings.SingleDigitLevels");
            }
        }
        /// <summary>
        /// Controller for custom fixtures
        /// </summary>
        public FixtureController Fixtures
        {
            get
            {
                return this.fixtureController;
            }
            set
            {
                this.fixtureController = value;
            }
        }

        /// <summary>
        /// Quick route to the fixture patch
        /// </summary>
        public PatchController FixturePatch
        {
            get
            {
                return this.Fixtures.Patch;
            }
        }

        /// <summary>
        /// Controller that creates commands that edit the console's state.
        /// </summary>
        public EditorController Editor
        {
            get
            {
                return this.editor;
            }
            set
            {
                editor = value;
            }
        }

        /// <summary>
        /// Controller that creates commands which change playbacks
        /// </summary>
        public PlaybackEditorController PlaybackEditor { get; set; }

        /// <summary>
        /// Resolved on every access, so it always reflects the current context selection.
        /// </summary>
        private ISelectionEditor Selection
        {
            get { return this.Editor.SelectionManager.ContextSelection; }
        }

        /// <summary>
        /// Controller that holds group data. Used in certain commands to pull out the ids.
        /// </summary>
        public GroupController Groups
        {
            get
            {
                return this.groupController;
            }
            set
            {
                this.groupController = value;
            }
        }

        /// <summary>
        /// Maps the underlying groups and selections to a system of columns and rows, which are easier to select chunks of 'things'.
        /// </summary>
        public HandleController Handles
        {
            get
            {
                return this.handles;
            }
            set
            {
                this.handles = value;
            }
        }

        /// <summary>
        /// Provides access to underlying 'connected handles', which correspond to the hard faders on the console.
        /// </summary>
        protected ConnectedHandleController ConnectedHandles { get; set; }

        /// <summary>
        /// Performs the logic of the if command
        /// </summary>
        public SelectIfEditor SelectIfController
        {
            get
            {
                return this.selectIfController;
            }
            set
            {
                this.selectIfController = value;
            }
        }

        private PlaybackController Playbacks { get; set; }

        private CopyCuesEditor CopyCuesEditor { get; set; }

        /// <summary>
        /// Parser class that builds command trees.
        /// </summary>
        protected Parser CommandParser
        {
            get
            {
                return this.parser;
            }
            set
            {
                this.parser = value;
            }
        }

		/// <summary>
		/// Data pool that is passed through the eval methods of the CommandTree, so that nodes can co-operate.
		/// </summary>
		public CommandEvalData EvalData
		{
			get { return this.evalData; }
			set { this.evalData = value; }
		}
		#endregion

		public CommandController(FixtureController fixtures, EditorController editor, GroupController groups, HandleController handles, PlaybackController playbacks, ConnectedHandleController connectedHandleCtrl)
        {
            // Editor must be assigned before SelectIfController reads from it, and Playbacks
            // before CopyCuesEditor is taken from it.
            Editor = editor;
            Fixtures = fixtures;
            Groups = groups;
            Handles = handles;
            SelectIfController = this.Editor.SelectIfEditor;
            Playbacks = playbacks;
            CopyCuesEditor = Playbacks.CopyCuesEditor;
            ConnectedHandles = connectedHandleCtrl;

            var scanner = new Scanner();
            this.CommandParser = new Parser(scanner);
            // Tree nodes reach back to this controller through EvalData during Eval.
            EvalData.Controller = this;
            RegisterInterfaces();
            // Reset runs last so the menu properties start at their defaults once the provider is
            // registered.
            Reset();
        }

        /// <summary>
        /// Every controller and the parser stay null here, so members that use them cannot be
        /// called on an instance built this way.
        /// </summary>
        internal CommandController()
        {
        }

        /// <summary>
        /// Inclusive on both ends and follows the typed direction. 3 to 5 gives [3, 4, 5], 5 to 3
        /// gives [5, 4, 3], and equal ends give one number.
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

        /// <summary>
        /// Registers this controller with the menu provider.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Restores the command line properties to their defaults.
        /// </summary>
        protected override void RefreshProperties()
        {
            this.CommandLineText = string.Empty;
            this.CommandAtVisible = false;
            this.SelectionMode = ChannelSelectionModes.UserNumber;
        }

        /// <summary>
        /// We do not save this controller
        /// </summary>
        public override string XmlNodeName
        {
            get { return "commandController"; }
        }

		/// <summary>
		/// Invoked when the console resets
		/// </summary>
		public override void Reset()
		{
			this.RefreshProperties();
		}

		#region Test/Preview methods
		/// <summary>
		/// Appends a float to the command line.
		/// </summary>
		[MenuAction("AppendFloat", typeof(FloatHandler))]
        public void AppendFloat(float value)
        {
            // Invariant culture keeps the decimal separator a point whatever the system culture.
            this.AppendStringAndPreview(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Appends a user number range to the command line.
        /// </summary>
        [MenuAction("AppendUserNumber", typeof(UserNumberHandler))]
        public void AppendUserNumber(AcwUserNumber value)
        {
            this.AppendStringAndPreview(value.ToString());
        }

        /// <summary>
        /// Appends a handle to the command line.
        /// </summary>
        [MenuAction("AppendHandleUserNumber", typeof(Func<Handle, string, bool>))]
        public bool AppendHandle(Handle handle, string handleName)
        {
            // Returns false when the resulting line would be Invalid, in which case nothing is
            // appended.
            return this.AppendStringAndPreview(string.Format("{0} {1}", handleName, this.Handles.GetUserNumber(handle)));
        }

        /// <summary>
        /// Appends an ACW attribute group mask.
        /// </summary>
        [MenuAction("AppendMaskAndPreview", typeof(IntHandler))]
        public void AppendMaskAndPreview(int bankButtonIndex)
        {
            // Attribute syntax already at the end is removed first, so the new mask is appended to
            // a line without it.
            RemoveAttributeSyntaxFromEndOfTree();
            // Bank buttons are counted from 0 and the enum cast adds 1, so button 0 maps to
            // AttributeBankNames value 1.
            string maskString = AttributeGroup.AcwAttributeMaskFromAttributeGroup((AttributeBankNames) (bankButtonIndex + 1)).ToString();
            this.AppendStringAndPreview(maskString);
        }

        [MenuAction("AppendMaskGroupAndPreview", typeof(IntHandler))]
        public void AppendMaskGroupAndPreview(int groupIndex)
        {
            RemoveAttributeSyntaxFromEndOfTree();
            string maskString = ((AcwRecordMask)groupIndex).ToString();
            this.AppendStringAndPreview(maskString);
        }

        /// <summary>
        /// Appends an attribute mask based on its letter alias
        /// </summary>
        [MenuAction("AppendMaskAttribute")]
        public void AppendMaskAttribute(int wheelIndex)
        {
            // An index outside 0-4 leaves the letter empty. The call below then only strips
            // attribute syntax and refreshes the preview.
            string parameter = string.Empty;
            switch (wheelIndex)
            {
                case 0:
                    parameter = "A";
                    break;
                case 1:
                    parameter = "B";
                    break;
                case 2:
                    parameter = "C";
                    break;
                case 3:
                    parameter = "D";
                    break;
                case 4:
                    parameter = "E";
                    break;
            }

            this.AppendMaskFromWheelAlias(parameter);
        }

        [MenuAction("AppendMaskFromWheelAlias")]
        public void AppendMaskFromWheelAlias(string letter)
        {
            RemoveAttributeSyntaxFromEndOfTree();
            if (!string.IsNullOrEmpty(letter))
            {
                // A trailing space separates the alias from whatever is typed next.
                AppendStringAndPreview("@" + letter + " ");
            }
        }

        /// <summary>
        /// Adds a string to the end of the command line, parses that line, then regenerates it, adding newlines and spaces where appropriate. It then updates the label on the GUI.
        /// </summary>
        [MenuAction("AppendString", typeof(StringHandler))]
        public void AppendString(string text)
        {
            // The parse state is not checked here. The line becomes the tree's printed form even
            // when it is Invalid, and no preview runs.
            var commandText = this.CommandLineText + text;
            CommandTree tree;
            this.CheckString(commandText, out tree);
            this.CommandLineText = tree.PrintCommand();
        }

        /// <summary>
        /// Checks if the given line is valid or not.
        /// </summary>
        public ParseState CheckString(string command, out CommandTree tree)
        {
            tree = new CommandTree();

            this.CommandParser.Parse(command, tree);

            // Errors decide the state. None means Valid. Exactly one error with code 2, or any
            // error list whose last error has code 4097, may still become a valid command and is
            // checked further below. Anything else is Invalid.
            if (tree.Errors.Count == 0)
            {
                return ParseState.Valid;
            }
            else if ((tree.Errors.Count == 1 && tree.Errors[0].Code == 2) || (tree.Errors.Count > 0 && tree.Errors[tree.Errors.Count - 1].Code == 4097))
            {
                // There was no script to parse, however it doesn't mean that we can
                // just assume that it was valid at this point. Firstly, it could be because
                // the user has just pressed return (in which case the script is completely
                // missing) or because the user has entered something that is an incomplete
                // command. If it's the latter case, then potentially we can have something
                // like "GRAND @ FULL" outstanding. Therefore, we need to check the node
                // structure and see if an attribute assignment node is the last thing that
                // has been matched since we know that they are greedy. If this is the case,
                // then we still want to tell that the command isn't invalid or the attribute
                // remover would not run the next time round.
                //
                // We have a root node with three child nodes. The first 2 are reduced to
                // Reduce E4 (IPCGBES = EXPR) so we just need to look at the second child node.
                // Using LINQ, we can just go down the chain until we reach a node who's
                // reduction is 'Reduce E4', therefore, we should just be able to use
                // FirstOrDefault to get the node we want and then check to see whether or
                // not it is a SetLevel token.

                ParseNode node = tree.Nodes.FirstOrDefault();

                // A missing root, a root with two or fewer children, or an empty second child all
                // fall through to Incomplete. Only a first node that exists and is not SetLevel
                // makes the line Invalid.
                if (node != null && node.Nodes.Count > 2)
                {
                    node = node.Nodes[1].Nodes.FirstOrDefault();

                    if (node != null && node.Token.Type != TokenType.SetLevel)
                    {
                        return ParseState.Invalid;
                    }
                }

                return ParseState.Incomplete;
            }
            else
            {
                return ParseState.Invalid;
            }
        }
		#endregion

		#region Run Methods

		/// <summary>
		/// Run the command on the command line.
		/// </summary>
		[MenuAction("RunCommand", "{0}", true)]
		public void RunCommand(string command)
		{
			// Null or empty commands do nothing and record no annotation.
			if (string.IsNullOrEmpty(command)) { return; }

			ActionScript.AnnotateContextDescription(command);

			// The command runs inside a history thread token that is disposed when the run ends.
			using (this.Editor.History.Session.TryCreateThreadToken())
			{
                RunCommand(command, false);
            }
        }

        [MenuAction("CheckAtInCommand", typeof(StringHandler))]
        public void CheckAtInCommand(string command)
        {
            CommandAtVisible = command.Contains("@");
        }

        /// <summary>
        /// Runs group number <paramref name="command"/> on the group with number <paramref name="userNumber"/>.
        /// </summary>
        [MenuAction("RunGroupCommand", "{0}")]
        public void RunGroupCommand(AcwUserNumber userNumber, string command)
        {
            // Runs through the toggle path, so groups are applied rather than replacing the
            // selection.
            string commandText = string.Format("GROUP {0} {1}", userNumber, command);

            ActionScript.AnnotateContextDescription(commandText);
            // Need to have this function to apply all non-exclusive selection commands
            RunToggleGroupCommand(commandText);
		}

        [MenuAction("RunToggleGroupCommand", "Select Group {0}")]
        public void RunToggleGroupCommand(string command)
        {
            try
            {
                // The flag is cleared in finally so a throwing command cannot leave later commands
                // in toggle mode.
                ToggleGroups = true;
                RunCommand(command, false);
            }
            finally
            {
                ToggleGroups = false;
            }
        }

        /// <summary>
        /// Appends a Group Pattern Command Option to the command line and runs a preview
        /// </summary>
        [MenuAction("SetGroupPatternCommand", typeof(UserNumberHandler))]
        public void SetGroupPatternCommand(AcwUserNumber groupNumber)
        {
            // The line and any preview are cleared first, so the pattern command always starts a
            // fresh line.
            StartNewCommand();
            this.AppendStringAndPreview(string.Format("GROUP {0} PATTERN ", groupNumber));
        }
		#endregion

		/// <summary>
		/// Given an integer, this appends it to the command line. If <paramref name="preview"/> is true, it will also afterwards immediatley attempt to run the command.
		/// </summary>
		[MenuAction("AppendNumeral", typeof(IntBooleanHandler))]
        public void AppendInteger(int value, bool preview)
        {
            if (preview)
            {
                this.AppendStringAndPreview(value.ToString());
            }
            else
            {
                this.AppendString(value.ToString());
            }
        }

        /// <summary>
        /// Appends a string to the end of the command line, then parses that line, regenerates it, and relabels the command line.
        /// This also immediatley attemps to run the command, and as such, will post a preview of it back to the GUI
        /// </summary>
        [MenuAction("AppendStringAndPreview", typeof(TestStringHandler))]
        public bool AppendStringAndPreview(string text)
        {
            var commandText = this.CommandLineText + text;

            CommandTree commandTree;
            // Invalid text is rejected. The line keeps its previous contents and false is
            // returned.
            if (this.CheckString(commandText, out commandTree) != ParseState.Invalid)
            {
                // The line is replaced by the regenerated text, not by the raw concatenation.
                this.CommandLineText = this.RunCommandTree(commandTree, true);
                return true;
            }
            else
            {
                return false;
            }
        }

		private string RunCommand(string command, bool preview)
		{
			CommandTree commandTree = new CommandTree();
			this.CommandParser.Parse(command, commandTree);
			return RunCommandTree(commandTree, preview);
		}

        private string RunCommandTree(CommandTree tree, bool preview)
        {
            // The preview begins before evaluation so selection commands go into any empty context
            // instead of replacing controls already picked by an earlier preview.
            if (preview)
            {
                // any currently empty context will receive the fixture/group selection commands rather than possibly replacing previously preview selected controls
                this.Selection.PreviewBeginSelect();
            }
            
            // Nodes read PreviewExecute during Eval, so it has to be set first.
            EvalData.PreviewExecute = preview;
            tree.Eval(EvalData);
            // Printed after Eval, so the returned text reflects any changes the evaluation made to
            // the tree.
            string parsedCommand = tree.PrintCommand();
            
            if (preview)
            {
                this.Selection.PreviewShow();
            }
            else
            {
                // A real run clears preview state so no preview highlights remain after execution.
                this.Selection.PreviewClear();
            }

            return parsedCommand;
        }

		#region Utility Methods
		/// <summary>
		/// Clears the command line.
		/// </summary>
		[MenuAction("StartNewCommand", typeof(VoidHandler))]
        public void StartNewCommand()
        {
            this.CommandLineText = string.Empty;
            // Clearing the text also drops any preview selection it produced.
            this.Selection.PreviewClear();
        }

        /// <summary>
        /// Trims the last entry off the command line, then regenerates the text and runs a preview.
        /// </summary>
        [MenuAction("Backspace", typeof(VoidHandler))]
        public void Backspace()
        {
            var tree = new CommandTree();
            this.CommandParser.Parse(this.CommandLineText, tree);
            // The last parsed node is removed, not the last character, and the shortened line is
            // then previewed.
            tree.RemoveLastNode();
            this.CommandLineText = this.RunCommandTree(tree, true);
        }

        private void RemoveAttributeSyntaxFromEndOfTree()
        {
            var tree = new CommandTree();
            this.CommandParser.Parse(this.CommandLineText, tree);

            var tokens = new List<TokenType>();
            tokens.Add(TokenType.Ipcgbes);
            tokens.Add(TokenType.WheelAts);

            // Nodes are trimmed back only when an Ipcgbes or WheelAts node exists. The preview
            // reruns either way.
            if (tree.ContainsNodeOfType(tokens, tree.Nodes))
            {
                tree.RemoveNodesUntilMatchingType(tokens);
            }
            this.CommandLineText = this.RunCommandTree(tree, true);
        }

        internal float ScaleLevelValue(float value)
        {
            // Scales typed levels to a 0-1 fraction. 5 becomes 0.5 with single-digit levels on,
            // and 50 becomes 0.5 with them off.
            return value / (SingleDigitLevels ? 10f : 100f);
        }
        #endregion

        #region Visitor Implementation

        /// <summary>
        /// Sets the intensity level to value, in the range 0-100.
        /// </summary>
        public void SetLevelAbsolute(float level)
        {
            // The level is multiplied by 100 before it is passed on, so 0.5 is sent as 50.
            this.Editor.FixtureEditor.SetDimmerLevel(level * 100);
        }

        /// <summary>
        /// Changes the intensity by a given amount, in the range 0-100
        /// </summary>
        public void ChangeDimmerLevel(float delta)
        {
            this.Editor.FixtureEditor.ChangeDimmerLevel(delta);
        }

        internal void SelectIf(FloatRange valuePair)
        {
            var min = valuePair.Min;
            var max = valuePair.Max;
            // The parse-valid flag is set before the range selection runs.
            this.SelectIfController.LastCommandControlParseValid = true;
            this.SelectIfController.SelectIfIntensityRange(min, max);
        }

        public bool ToggleGroups { get; set; }

        internal void AndSelect(ChannelOrGroupSet selection)
        {
            switch (selection.Type)
            {
                // Channel and SubFixtureChannel sets are selected the same way. Only the type
                // label differs.
                case ChannelOrGroupSet.Types.Channel:
                    this.Selection.AddSelectFixturesWithTitanIds(selection.Ids, selection.Pattern);
                    break;

                case ChannelOrGroupSet.Types.SubFixtureChannel:
                    this.Selection.AddSelectFixturesWithTitanIds(selection.Ids, selection.Pattern);
                    break;

                case ChannelOrGroupSet.Types.Group:
                    // While ToggleGroups is set, groups are applied through ApplyGroup rather than
                    // added to the selection.
                    foreach (int id in selection.Ids)
                    {
                        if (ToggleGroups)
                        {
                            Groups.ApplyGroup(id, selection.Pattern);
                        }
                        else
                        {
                            Groups.AddSelectGroup(id, selection.Pattern);
                        }
                    }
                    break;

                default:
                    // Any other set type aborts the whole command evaluation.
                    throw new ObvolinCommandParseException("Error applying AND selection, unknown selection type " + selection.Type);
            }
        }

        internal void NotSelect(ChannelOrGroupSet selection)
        {
            switch (selection.Type)
            {
                case ChannelOrGroupSet.Types.Channel:
                    this.Selection.DeSelectFixturesWithTitanIds(selection.Ids, selection.Pattern);
                    break;

                case ChannelOrGroupSet.Types.SubFixtureChannel:
                    this.Selection.DeSelectFixturesWithTitanIds(selection.Ids, selection.Pattern);
                    break;

                case ChannelOrGroupSet.Types.Group:
                    foreach (int id in selection.Ids)
                    {
                        Groups.DeSelectGroup(id, selection.Pattern);
                    }
                    break;

                default:
                    throw new ObvolinCommandParseException("Error applying NOT selection, unknown selection type " + selection.Type);
            }
		}

        #region Get Ids for Ranges and Sets

        internal ChannelOrGroupSet GetFixtureIdsForChannelRange(FixtureSelectionCommand commandDescription)
        {
            var idSet = new ChannelOrGroupSet { Type = ChannelOrGroupSet.Types.Channel };
            var fixtureIds = new List<int>();

            switch (commandDescription.FixtureSource)
            {
                case SelectionSource.CurrentSelection:
                    // The current selection is read as super fixture handles, and the set is
                    // marked SubFixtureChannel instead of Channel.
                    fixtureIds.AddRange(this.Selection.SuperFixtureHandles.Select(h => h.FixtureId));
                    idSet.Type = ChannelOrGroupSet.Types.SubFixtureChannel;
                    break;

                case SelectionSource.UserNumberRange:
                    if (commandDescription.FixtureSelection.IsRange)
                    {
                        int startPoint; 
                        int endValue;
                        commandDescription.FixtureSelection.GetRange(out startPoint, out endValue);
                        var numbers = GetNumbersInRange(startPoint, endValue);
                        FindFixtureByUserNumber(fixtureIds, numbers.Select(n => new AcwUserNumber(n)).ToList());
                    }
                    else if (commandDescription.FixtureSelection.IsRangeToLast)
                    {
                        // A range to last expands from the start number through the consecutive
                        // fixtures that follow it in the patch.
                        FindAllConsecutiveFixturesByUserNumber(fixtureIds, (AcwUserNumber)commandDescription.FixtureSelection.StartIndex);
                    }
                    else
                    {  // this shouldn't happen since we parse that we're looking for either one fixture or a range...
                        throw new NotImplementedException();
                    }
                    break;

                case SelectionSource.DmxRange:
                    if (commandDescription.TwoPartFixtureSelection.IsRange)
                    {
                        FindFixturesInDmxRange(fixtureIds, commandDescription.TwoPartFixtureSelection.StartIndex, commandDescription.TwoPartFixtureSelection.EndIndex);
                    }
                    else
                    { // this shouldn't happen since we parse that we're looking for either one fixture or a range...
                        throw new NotImplementedException();
                    }
                    break;

                case SelectionSource.HandleRange:
                    if (commandDescription.TwoPartFixtureSelection.IsRange)
                    {
                        FindFixturesInHandleRange(fixtureIds, commandDescription.TwoPartFixtureSelection.StartIndex, commandDescription.TwoPartFixtureSelection.EndIndex);
                    }
                    else
                    { // this shouldn't happen since we parse that we're looking for either one fixture or a range...
                        throw new NotImplementedException();
                    }
                    break;

                default:
                    throw new NotImplementedException();
            }

            // This is awkward, but we do this here because the subfixture is the only thing that can be attached to anything else,
            // every other single selection type can be applied to all the other ones. So we do it afterwards.
            if (commandDescription.SubFixtureSelection != null)
            {
                fixtureIds = this.ApplySubFixtureConversion(fixtureIds, commandDescription.SubFixtureSelection).ToList();
            }

            idSet.Ids = fixtureIds;
            return idSet;
        }

        private void FindFixturesInHandleRange(List<int> foundFixtures, MajorMinorValue startChannelIdentifier, MajorMinorValue endChannelIdentifier)
        {
            var presetsGroupHandles = this.Handles.Group(HandleGroups.Presets).AllHandles();
            var comparer = new HandleComparer();
            // The handles are sorted with the same comparer used below, so the loop can stop at
            // the first handle past the end of the range.
            presetsGroupHandles.Sort(comparer);

            // Typed minor numbers start at 1 and handle indices start at 0, so 1/5 refers to index
            // 4 on page 1.
            var startHandle = new HandleReference(HandleGroups.Presets, startChannelIdentifier.MajorPart, startChannelIdentifier.MinorPart - 1);
            var endHandle = new HandleReference(HandleGroups.Presets, endChannelIdentifier.MajorPart, endChannelIdentifier.MinorPart - 1);

            Handle firstHandle;
            Handle secondHandle;
            bool reverseRange = false;
            // Bounds are put in ascending order for the scan, and reverseRange remembers the typed
            // direction.
            if (HandleComparer.Compare(startHandle, endHandle) > 0)
            {
                firstHandle = endHandle;
                secondHandle = startHandle;
                reverseRange = true;
            }
            else
            {
                firstHandle = startHandle;
                secondHandle = endHandle;
                reverseRange = false;
            }

            var crossRangefixtures = new List<int>();
            foreach (var handle in presetsGroupHandles)
            {
                var fixtureHandle = handle as FixtureHandle;
                if (fixtureHandle != null)
                {
                    // Non-fixture handles are skipped but still pass through the ordering, so a
                    // gap in the range does not stop the scan.
                    if (HandleComparer.Compare(handle, firstHandle) >= 0)
                    {
                        if (HandleComparer.Compare(handle, secondHandle) > 0)
                        {
                            break;
                        }

                        crossRangefixtures.Add(fixtureHandle.FixtureId);
                    }
                }
            }

            if (reverseRange)
            {
                // A range typed high to low returns fixtures high to low. For example, 1/5 thru
                // 1/2 yields handles 5, 4, 3, 2 in that order.
                crossRangefixtures.Reverse();
            }

            foundFixtures.AddRange(crossRangefixtures);
        }

        private void FindAllConsecutiveFixturesByUserNumber(List<int> foundFixtures, AcwUserNumber userNumber)
        {
            foundFixtures.AddRange(FixturePatch.GetConsecutiveFixturesFromUserNumber(userNumber));
        }

        private void FindFixtureByUserNumber(List<int> foundFixtures, AcwUserNumber userNumber)
        {
            var matchingFixtureInfo = FixturePatch.GetFixtureByUserNumber(userNumber);

            // Negative ids are treated as no match.
            if (matchingFixtureInfo != null && matchingFixtureInfo.Id >= 0)
            {
                foundFixtures.Add(matchingFixtureInfo.Id);
            }
        }

        private void FindFixtureByUserNumber(List<int> foundFixtures, List<AcwUserNumber> userNumbers)
        {
            foundFixtures.AddRange(FixturePatch.GetFixturesByUserNumbers(userNumbers));
        }

        private void FindFixturesInDmxRange(List<int> foundFixtures, MajorMinorValue startChannelIdentifier, MajorMinorValue endChannelIdentifier)
        {
            // Typed channel and universe numbers start at 1 and DmxAssignment starts at 0, so 2/10
            // becomes universe 1, channel 9.
            var startChannel = new DmxAssignment(startChannelIdentifier.MinorPart - 1);
            // Without a major part, the universe keeps whatever DmxAssignment sets by default.
            if (startChannelIdentifier.HasMajor)
            {
                startChannel.Universe = startChannelIdentifier.MajorPart - 1;
            }

            var endChannel = new DmxAssignment(endChannelIdentifier.MinorPart - 1);
            if (endChannelIdentifier.HasMajor)
            {
                endChannel.Universe = endChannelIdentifier.MajorPart - 1;
            }

            // Address lookups always run low to high. A reversed range is looked up in order and
            // then reversed, so the typed direction is kept.
            if (startChannel.AbsoluteAddress() <= endChannel.AbsoluteAddress())
            {
                foundFixtures.AddRange(FixturePatch.GetFixturesInAddressRange(startChannel, endChannel, false));
            }
            else
            {
                var crossRangeDmxfixtures = this.FixturePatch.GetFixturesInAddressRange(endChannel, startChannel, false);
                crossRangeDmxfixtures.Reverse();

                foundFixtures.AddRange(crossRangeDmxfixtures);
            }
        }

        /// <summary>
        /// Same inclusive, direction-preserving walk as GetNumbersInRange. User numbers with no
        /// group are skipped silently, so the result may be shorter than the range.
        /// </summary>
        internal List<int> GetGroupIdsForRange(int startPoint, int endValue)
        {
            var foundGroups = new List<int>();
            if (startPoint <= endValue)
            {
                for (int i = startPoint; i <= endValue; i++)
                {
                    this.FindGroupByUserNumber(i, foundGroups);
                }
            }
            else
            {
                for (int i = startPoint; i >= endValue; i--)
                {
                    this.FindGroupByUserNumber(i, foundGroups);
                }
            }
            return foundGroups;
        }

        internal List<int> GetGroupIdForNumber(int userNumber)
        {
            var foundGroups = new List<int>();
            this.FindGroupByUserNumber(userNumber, foundGroups);
            return foundGroups;
        }

        private void FindGroupByUserNumber(int userNumber, List<int> groupNumbers)
        {
            // Only entries that have GroupInfo contribute an id.
            var info = Groups.GetInfoFromUserNumber((AcwUserNumber)userNumber);
            if (info != null && info.GroupInfo != null)
            {
                groupNumbers.Add(info.GroupInfo.Id);
            }
        }
        #endregion

        #endregion
        
        #region Mode Swapping

		internal void AutoFillMajorPart(MajorMinorValue value)
		{
			switch (SelectionMode)
			{
				case ChannelSelectionModes.HandleNumber:
					// In handle mode a bare number refers to the presets group's current page.
					value.MajorPart = this.Handles.Group(HandleGroups.Presets).Page;
					break;
				
				case ChannelSelectionModes.DMX:
					// A DMX512 universe has 512 channels, so a bare channel up to 512 is placed in
					// universe 1. Larger values keep their major part unchanged.
					if (value.MinorPart < 513)
					{
						value.MajorPart = 1;
					}
					break;
				
				default:
					break;
			}
		}

		#endregion

		#region Selection Pattern Commands

		internal void ClearSelectionPattern()
        {
            this.Selection.ClearSelectionPattern();
        }

        internal void SetSelectionPattern(SelectionPattern selectionPattern)
        {
            this.Selection.SetSelectionPattern(selectionPattern);
        }
        #endregion

        #region Time Commands

        /// <summary>
        /// Uses the command line to set the programmer overall times
        /// </summary>
        internal void SetProgrammerTimes(CueTimeParams times)
        {
            bool startedEdit = false;
            // The edit is opened only if none is active and is finished only if it was opened
            // here. An edit already in progress stays open for its owner.
            if (!this.PlaybackEditor.TimesEditor.ProgrammerTimesEditMode)
            {
                this.PlaybackEditor.TimesEditor.BeginProgrammerTimesEdit();
                startedEdit = true;
            }
            
            // Only the parts present in the command are changed. Absent in/out or delay/fade
            // values keep their current settings.
            if (times.InTimes != null)
            {
                if (times.InTimes.DelayTime != null)
                {
                    this.PlaybackEditor.TimesEditor.ProgrammerCueDelayInTime = times.InTimes.DelayTime.NormalisedStartValue(this.PlaybackEditor.TimesEditor.CueTimeInputConverter);
                }
                if (times.InTimes.FadeTime != null)
                {
                    this.PlaybackEditor.TimesEditor.ProgrammerCueFadeInTime = times.InTimes.FadeTime.NormalisedStartValue(this.PlaybackEditor.TimesEditor.CueTimeInputConverter);
                }
            }
            if (times.OutTimes != null)
            {
                if (times.OutTimes.DelayTime != null)
                {
                    this.PlaybackEditor.TimesEditor.ProgrammerCueDelayOutTime = times.OutTimes.DelayTime.NormalisedStartValue(this.PlaybackEditor.TimesEditor.CueTimeInputConverter);
                }
                if (times.OutTimes.FadeTime != null)
                {
                    this.PlaybackEditor.TimesEditor.ProgrammerCueFadeOutTime = times.OutTimes.FadeTime.NormalisedStartValue(this.PlaybackEditor.TimesEditor.CueTimeInputConverter);
                }
            }
            if (startedEdit)
            {
                this.PlaybackEditor.TimesEditor.FinishProgrammerTimesEdit();
            }
        }

        /// <summary>
        /// Uses the command line to set the times of a cue
        /// </summary>
        internal void SetCueTimes(CueTimeParams times, float cueNumber)
        {
            if (times.InTimes != null)
            {
                if (times.InTimes.DelayTime != null)
                {
                    // An Off value sets AcwTimeSpan.Off directly. Any other value goes through the
                    // converter from its start value's text form.
                    if (times.InTimes.DelayTime.IsOff)
                    {
                        this.PlaybackEditor.TimesEditor.CueDelayInTime = AcwTimeSpan.Off;
                    }
                    else
                    {
                        this.PlaybackEditor.TimesEditor.CueDelayInTime = (AcwTimeSpan) this.PlaybackEditor.TimesEditor.CueTimeInputConverter.ConvertBack(times.InTimes.DelayTime.StartValue.ToString(), null, null);
                    }
                }
                if (times.InTimes.FadeTime != null)
                {
                    if (times.InTimes.FadeTime.IsOff)
                    {
                        this.PlaybackEditor.TimesEditor.CueFadeInTime = AcwTimeSpan.Off;
                    }
                    else
                    {
                        this.PlaybackEditor.TimesEditor.CueFadeInTime = (AcwTimeSpan)this.PlaybackEditor.TimesEditor.CueTimeInputConverter.ConvertBack(times.InTimes.FadeTime.StartValue.ToString(), null, null);
                    }
                }
            }
            if (times.OutTimes != null)
            {
                if (times.OutTimes.DelayTime != null)
                {
                    if (times.OutTimes.DelayTime.IsOff)
                    {
                        this.PlaybackEditor.TimesEditor.CueDelayOutTime = AcwTimeSpan.Off;
                    }
                    else
                    {
                        this.PlaybackEditor.TimesEditor.CueDelayOutTime = (AcwTimeSpan)this.PlaybackEditor.TimesEditor.CueTimeInputConverter.ConvertBack(times.OutTimes.DelayTime.StartValue.ToString(), null, null);
                    }
                }
                if (times.OutTimes.FadeTime != null)
                {
                    if (times.OutTimes.FadeTime.IsOff)
                    {
                        this.PlaybackEditor.TimesEditor.CueFadeOutTime = AcwTimeSpan.Off;
                    }
                    else
                    {
                        this.PlaybackEditor.TimesEditor.CueFadeOutTime = (AcwTimeSpan)this.PlaybackEditor.TimesEditor.CueTimeInputConverter.ConvertBack(times.OutTimes.FadeTime.StartValue.ToString(), null, null);
                    } 
                }
            }
        }

        /// <summary>
        /// Uses the command line to set the times of individual controls in the programmer
        /// </summary>
        internal void SetProgrammerFixtureTimes(TimeParams times)
        {
            // A wheel attribute takes precedence over an attribute group when both are set. Having
            // neither throws.
            if (times.Attribute != null)
            {
                this.Playbacks.SetProgrammerAttributeTimes(times, this.PlaybackEditor.TimesEditor.CueTimeInputConverter);
            }
            else if (times.AttributeGroup != AcwRecordMask.None)
            {
                this.Playbacks.SetProgrammerAttributeGroupTimes(times, this.PlaybackEditor.TimesEditor.CueTimeInputConverter);
            }
            else
            {
                throw new ArgumentException("Tried to set programmer fixture times from command prompt with neither a wheel ID nor an attribute group.");
            }
        }
		#endregion

		#region methods
		internal void SetStartNewSelection(bool startNewSelection)
        {
            // While a toggle group command runs, the selection's new-selection flag is left
            // untouched so earlier selections persist.
            if(!this.ToggleGroups)
            {
                this.Selection.StartNewSelection = startNewSelection;
            }
        }
        #endregion

		private IEnumerable<int> ApplySubFixtureConversion(IEnumerable<int> fixtureIds, FixtureRange<int> fixtureRange)
		{
			var fixturesToConvert = this.Fixtures.GetFixtureHandles(fixtureIds);
			return this.Fixtures.GetFixtureSubfixtures(fixturesToConvert, fixtureRange, false);
		}

        #region Cue Copy and Move Commands

        /// <summary>
        /// Returns a list of Cue IDs given a Playback user number and an inclusive range of start and end cue numbers on that Playback.
        /// </summary>
        internal IEnumerable<int> GetCueIdsFromRange(int playbackId, float minCueNumber, float  maxCueNumber)
        {
            // A playback without a handle is given an unassigned one just to read its cues.
            var playbackHandle = this.Playbacks.GetPlaybackHandle(playbackId);

            if (playbackHandle != null && playbackHandle.Info != null)
            {
                // A reversed range is swapped, so cues are always looked up from low to high.
                if (maxCueNumber < minCueNumber)
                {
                    var tempCueNumber = maxCueNumber;
                    maxCueNumber = minCueNumber;
                    minCueNumber = tempCueNumber;
                }

                // A negative minimum means a single cue. For example, -1 to 3 returns only cue 3.
                if (minCueNumber < 0)
                {
                    minCueNumber = maxCueNumber;
                }
                // Ids come back sorted by ascending cue number whatever order was typed.
                return playbackHandle.Info.GetCuesByNumber(minCueNumber, maxCueNumber)
                                          .OrderBy(cueInfo => cueInfo.CueNumber)
                                          .Select(info => info.Id);
            }
            else
            {
                return Enumerable.Empty<int>();
            }
        }

        internal IEnumerable<float> GetNotExistingCueNumbersFromRange(int playbackId, float minCueNumber, float maxCueNumber)
        {
            var playbackHandle = this.Playbacks.GetPlaybackHandle(playbackId);

            if (playbackHandle != null && playbackHandle.Info != null)
            {
                IEnumerable<float> enumerableCueNumbers = new List<float>();
                // A max of -1 means a single cue, so only minCueNumber is a candidate and the
                // lookup range collapses to that one number.
                if (maxCueNumber == -1)
                {
                    ((List<float>) enumerableCueNumbers).Add(minCueNumber);    
                    maxCueNumber = minCueNumber;
                }
                else
                {
                    if (maxCueNumber < minCueNumber)
                    {
                        var tempCueNumber = maxCueNumber;
                        maxCueNumber = minCueNumber;
                        minCueNumber = tempCueNumber;
                    }

                    // Whole numbers inside the range are candidates. For 1.5 to 4.5 this gives 2,
                    // 3 and 4. Fractional numbers between them, such as 2.5, are never produced.
                    int minInt = (int)Math.Ceiling(minCueNumber);
                    int maxInt = (int)Math.Floor(maxCueNumber);

                    for (int i = minInt; i <= maxInt; i++)
                    {
                        ((List<float>)enumerableCueNumbers).Add((float)i);
                    }

                    // A fractional end point is added as a candidate as well. For 1.5 to 4.5 the
                    // full list is 2, 3, 4, 1.5, 4.5.
                    if (minCueNumber != Math.Ceiling(minCueNumber))
                    {
                        ((List<float>) enumerableCueNumbers).Add(minCueNumber);
                    }

                    if (maxCueNumber != Math.Floor(maxCueNumber))
                    {
                        ((List<float>)enumerableCueNumbers).Add(maxCueNumber);
                    }
                }

                var existingCueNumbers = playbackHandle.Info.GetCuesByNumber(minCueNumber, maxCueNumber).Select(info => info.CueNumber);
                // Except removes cue numbers that already exist and also drops duplicates. The
                // remaining order is whole numbers first, then the fractional ends.
                return enumerableCueNumbers.Except(existingCueNumbers);

            }
            else
            {
                return Enumerable.Empty<float>();
            }
        }

        internal int GetCueIdFromNumber(int playbackId, float cueNumber)
        {
            var playbackHandle = this.Playbacks.GetPlaybackHandle(playbackId);

            if (playbackHandle != null && playbackHandle.Info != null)
            {
                if (cueNumber == -1)
                {
                    // -1 selects the cue with the highest number. An empty cue map yields 0
                    // through FirstOrDefault.
                    return playbackHandle.Info.CueNumberMap.OrderByDescending(kvp => kvp.Key)
                                                           .Select(kvp => kvp.Value.Id)
                                                           .FirstOrDefault();
                }

                var cueInfo = playbackHandle.Info.GetCueByNumber(cueNumber, true);

                if (cueInfo != null)
                {
                    return cueInfo.Id;
                }
            }

            // 0 is the not-found result. Callers compare against 0 rather than null.
            return 0;
        }

        internal void SelectPlaybackCuesForCopy(int playbackId, IEnumerable<int> cueIds, bool preview)
        {
            // The preview flag is passed through, so the copy editor decides whether to highlight
            // or to set the source.
            this.CopyCuesEditor.SetSourceAndHighlight(playbackId, cueIds, preview);
        }

        internal int GetPlaybackIdFromUserNumber(int userNumber)
        {
            var pbHandle = this.Playbacks.GetHandleFromUserNumber((AcwUserNumber)userNumber) as PlaybackHandle;
            if (pbHandle != null)
            {
                return pbHandle.PlaybackId;
            }

            // 0 is returned when the user number does not resolve to a PlaybackHandle.
            // SetPlaybackEditHandles and SetSourceCueHandles treat 0 as no playback.
            return 0;
        }
        internal void CopyPlaybackCues(int playbackId, int cueId, float cueNumberHint)
        {
            // Each copy gets its own script token, and the current CopyLegends setting is passed
            // through.
            this.CopyCuesEditor.CopyPlaybackCues(Handles.Session.CreateScriptToken(), playbackId, cueId, cueNumberHint, Handles.CopyLegends);
        }

        internal void MovePlaybackCues(int playbackId, int cueId, float cueNumberHint)
        {
            this.CopyCuesEditor.MovePlaybackCues(Handles.Session.CreateScriptToken(), playbackId, cueId, cueNumberHint);
        }

        internal int GetConnectedPlaybackId()
        {
            var pbHandle = this.ConnectedHandles.ConnectedHandle as PlaybackHandle;
            if (pbHandle != null)
            {
                return pbHandle.TitanId;
            }

            // 0 when the connected handle is missing or is not a playback.
            return 0;
        }
        #endregion

        #region Cue Record and Update Commands

        internal void SetPlaybackEditHandles(int playbackId, IEnumerable<int> cueIds)
        {
            if (playbackId != 0 && this.Playbacks.GetPlaybackHandle(playbackId) != null)
            {
                if (cueIds != null && cueIds.Any())
                {
                    // Select is deferred, so GetHandle runs each time EditHandles is enumerated,
                    // not when it is assigned here.
                    this.Playbacks.EditHandles = cueIds.Select(cueId => this.Playbacks.CueController.GetHandle(playbackId, cueId)).Cast<Handle>();
                }
                else
                {
                    // With no cue ids, EditHandles holds a single PlaybackCueHandle with cue id 0.
                    this.Playbacks.EditHandles = new PlaybackCueHandle(playbackId, 0).ToEnumerable().Cast<Handle>();
                }
            }
            else
            {
                // A playback id of 0, or a playback with no handle, leaves EditHandles empty
                // rather than null.
                this.Playbacks.EditHandles = Enumerable.Empty<Handle>();
            }
        }

        /// <summary>
        /// Tracks the text in the command line (other then @ signs) that we are using to select a Record Source
        /// </summary>
        public string LastCueSelection
        {
            get { return this.lastCueSelection.Value; }
            set { this.lastCueSelection.Value = value; }
        }

        [MenuAction("RemoveLastCueSelection", typeof(VoidHandler))]
        public void RemoveLastCueSelection()
        {
            if (string.IsNullOrEmpty(this.LastCueSelection))
            {
                return;
            }

            // LastCueSelection must occur in the current line. If it does not, LastIndexOf returns
            // -1 and Remove throws. Everything from its last occurrence to the end is cut, so
            // earlier copies of the same text stay.
            string trimmedCommandLine = this.CommandLineText.Remove(this.CommandLineText.LastIndexOf(this.LastCueSelection));
            var trimmedTree = new CommandTree();
            this.CommandParser.Parse(trimmedCommandLine, trimmedTree);
            trimmedCommandLine = trimmedTree.PrintCommand();
            var tree = new CommandTree();
			this.CommandParser.Parse(this.CommandLineText, tree);
			// Nodes are dropped one at a time and the line is regenerated after each. The loop
			// ends when the printed text equals the printed form of the trimmed text, or when the
			// line is empty.
			while (this.CommandLineText != trimmedCommandLine && !string.IsNullOrEmpty(this.CommandLineText))
			{
				tree.RemoveLastNode();
				this.CommandLineText = this.RunCommandTree(tree, true);
			}
        }


        internal void PerformRecordOperation(int playbackId, IEnumerable<float> missingCueNumbers, bool replace)
        {
            // The pending legend and tracking mode are captured before UpdatePlaybackCues so each
            // appended cue can be given these starting values.
            var pendingLegendBeforeUpdate = this.Playbacks.PendingLegend;
            var trackingModeBeforeUpdate = this.Playbacks.TrackingMode;

            // One script token is created up front and shared by every cue inserted below.
            var scriptToken = Handles.Session.CreateScriptToken();

            this.Playbacks.UpdatePlaybackCues(this.Playbacks.EditHandles, replace, this.Playbacks.UpdateOnly);

            if (missingCueNumbers != null)
            {
                // Missing numbers are inserted in ascending order, whatever order the caller
                // produced them in. For example, {2, 3, 1.5} is inserted as 1.5, 2, 3.
                foreach (float cueNumber in missingCueNumbers.OrderBy(cueNumber => cueNumber))
                {
                    // The captured values are restored before every insert, so each new cue sees
                    // the same legend and tracking mode regardless of what the update or the
                    // previous insert left behind.
                    this.Playbacks.PendingLegend = pendingLegendBeforeUpdate;
                    this.Playbacks.TrackingMode = trackingModeBeforeUpdate;
                    var cueHandle = this.Playbacks.GetHandleFromId(playbackId);
                    this.Playbacks.AppendOrInsertPlaybackStep(scriptToken, cueHandle as SteppedPlaybackHandle, cueNumber);                                 
                }
            }
        }

        internal void PerformUpdateOperation(bool replace)
        {
            this.Playbacks.UpdatePlaybackCues(this.Playbacks.EditHandles, replace, this.Playbacks.UpdateOnly);
        }

        internal void SetSourceCueHandles(int playbackId, IEnumerable<int> cueIds, bool preview)
        {
            if (playbackId != 0 && this.Playbacks.GetPlaybackHandle(playbackId) != null)
            {
                // With no cue ids, a single PlaybackCueHandle with cue id 0 is used as the source.
                IEnumerable<Handle> enumerableHandles = new PlaybackCueHandle(playbackId, 0).ToEnumerable().Cast<Handle>();

                if (cueIds != null && cueIds.Any())
                {
                    enumerableHandles = cueIds.Select(cueId => this.Playbacks.CueController.GetHandle(playbackId, cueId)).Cast<Handle>();
                }

                // Existing highlights are cleared before both preview and run, so only the new
                // source is shown.
                ClearCurrentCueSelection();

                // A preview only highlights the handles. Only a real run sets the source range.
                if (preview)
                {
                    foreach (Handle handle in enumerableHandles)
                    {
                        this.Handles.HighlightHandle(handle);
                    }
                }
                else
                {
                    this.Handles.SetSourceHandleRangeFromHandles(enumerableHandles, this.Handles.RetainPattern);
                }
            }
            else
            {
                // An unknown or zero playback clears the whole handle selection.
                this.Handles.ClearSelection();
            }
        }

        private void ClearCurrentCueSelection()
        {
            // Only highlights in the Unassigned group are cleared.
            this.Handles.Group(HandleGroups.Unassigned).ClearHighlights();
        }
        #endregion
    }
}
