/*
 * Evaluates a parsed command line of selections, levels, patterns, cue
 * copy/move/record/update/delete and timing, node by node, and turns each grammar rule either into
 * a value for its parent or into a call on the CommandController reached through
 * CommandTree.EvalData. EvalStart gathers the separate commands of the line and evaluates each
 * one. Each command node then evaluates its children recursively, and most Eval methods wrap their
 * result or failure in an ErrorReturnObject that the caller checks before casting Value. A bool at
 * paramlist[0] travels down the tree as an ignore flag so a preview can parse without acting, and
 * cue commands append a playback id at paramlist[1]. A few helpers throw
 * ObvolinCommandParseException instead, which the selection methods or EvalStart catch.
 */
using Weltezo.Acw.Titan;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.CommandParser.TimeValues;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Weltezo.Titan.Controllers.CommandParser
{
	/// <summary>
	/// Each EvalX override reads its own children from Nodes, checks their count and token types,
	/// and evaluates the children it needs by calling their Eval with the same tree, usually
	/// passing paramlist on so the ignore flag and playback id reach deeper nodes.
	/// </summary>
	internal class CommandNode : ParseNode
	{

		/// <summary>
		/// Direction parsed by EvalPlusMinus and read back by EvalSetLevel, which negates the
		/// amount for Decrease.
		/// </summary>
		enum RelativeChange
		{
			Increase,
			Decrease
		}

		/// <summary>
		/// Backing store for OverrideChannelValue. It starts null, and only the one-index
		/// GetMajorMinorValue writes it, so it holds the last auto-filled handle or DMX value that
		/// this node resolved.
		/// </summary>
		private MajorMinorValue overrideValue = null;

		// These structs hold the data for how a cue source and destination fit together prior to running the command and are included as part of the return value as necessary.
		private struct CopyCueDestination
		{
			/// <summary>
			/// Built only by EvalCueDestination and read by EvalMoveOrCopy. PlaybackId is the
			/// target playback, CueNumber is -1 when no Cue child was given, and CueId is what
			/// GetCueIdFromNumber returned for that playback and number.
			/// </summary>
			public int PlaybackId; 
			public int CueId;
			public float CueNumber;

			public CopyCueDestination(int playbackId, int cueId, float cueNumber)
			{
				PlaybackId = playbackId;
				CueId = cueId;
				CueNumber = cueNumber;
			}
		}

		/// <summary>
		/// Built by EvalCueSelection, which supplies a playback with matched ids and unmatched
		/// numbers, or by EvalCueSelectionPlayback, which supplies only the playback. It is
		/// consumed by record, update, delete and the copy source selection.
		/// </summary>
		private struct RecordCueDestination
		{
			public int PlaybackId;
			/// <summary>
			/// CueIds are ids of cues that exist in the selected ranges. CueNumbers are the numbers
			/// in those ranges for which GetNotExistingCueNumbersFromRange found no cue, and they
			/// are what PerformRecordOperation receives. Both may be deferred LINQ sequences.
			/// </summary>
			public IEnumerable<int> CueIds; 
			public IEnumerable<float> CueNumbers;

			/// <summary>
			/// Leaves both sequences null, which EvalUpdate treats like an empty selection and
			/// refuses by throwing.
			/// </summary>
			public RecordCueDestination(int playbackId)
			{
				PlaybackId = playbackId;
				CueIds = null;
				CueNumbers = null;
			}

			public RecordCueDestination(int playbackId, IEnumerable<int> cueIds, IEnumerable<float> cueNumbers)
			{
				PlaybackId = playbackId;
				CueIds = cueIds;
				CueNumbers = cueNumbers;
			}
		}


		internal CommandNode(Token token, string text)
			: base(token, text)
		{
		}

		/// <summary>
		/// Children created through this factory get Parent set to the creating node.
		/// </summary>
		public override ParseNode CreateNode(Token token, string text)
		{
			return new CommandNode(token, text) { Parent = this };
		}

		protected override object EvalStart(ParseTree tree, params object[] paramlist)
		{
			// PreviewExecute alone suppresses nothing here. Combined with the position check
			// below, it marks only the final command of the line.
			bool lastCommand = (tree as CommandTree).EvalData.PreviewExecute;
			// Each CommandStream child returns its own Nodes list (see EvalCommandStream), so
			// SelectMany flattens every stream into one sequence of command nodes and the filter
			// drops separators and the end token. Example: a stream yielding [A, SEMICOLON, B,
			// EOF] leaves [A, B].
			List<ParseNode> commands = Nodes.Where(n => n.Token.Type == TokenType.CommandStream).SelectMany(n => (List < ParseNode > )n.Eval(tree)).Where(n => n.Token.Type != TokenType.SEMICOLON && n.Token.Type != TokenType.EOF).ToList();
			int commandCount = 0;
			foreach (ParseNode command in commands)
			{
				commandCount++;
				// A failed command is reported and the loop moves on, so later commands still run.
				// Only ObvolinCommandParseException is caught; any other exception ends the loop.
				try
				{
					// The bool passed here becomes paramlist[0], the ignore flag that
					// GetIgnoreFlagFromParamList reads throughout the tree. With PreviewExecute
					// set and three commands, they receive false, false and true, so only the last
					// one is evaluated with the flag, and the methods that honour it skip their
					// controller calls. The cast assumes every command node returns an
					// ErrorReturnObject.
					ErrorReturnObject retVal = (ErrorReturnObject)command.Eval(tree, lastCommand && (commandCount == commands.Count));
					if (retVal.IsError)
					{
						ReportPartCommandFailed(retVal.Error);
					}
				}
				catch (ObvolinCommandParseException e)
				{
					ReportPartCommandFailed(e);
				}
			}
			// The line as a whole yields null. Its outcome is seen only through the controller
			// calls and ReportPartCommandFailed.
			return null;
		}

		private static void ReportPartCommandFailed(ObvolinCommandParseException e)
		{
		}

		protected override object EvalCommandStream(ParseTree tree, params object[] paramlist)
		{
			return Nodes; // Pass the nodes further up for collation.
		}

		/// <summary>
		/// Concatenates the text of DIGIT children and ignores any other child. An empty string, or
		/// a value beyond Int32.MaxValue such as 3000000000, fails TryParse and comes back as an
		/// error object rather than an exception.
		/// </summary>
		protected override object EvalNumber(ParseTree tree, params object[] paramlist)
		{
			string intString = string.Empty;
			foreach (ParseNode node in Nodes)
			{
				if (node.Token.Type == TokenType.DIGIT)
				{
					intString += node.Token.Text;
				}
			}
			int returnValue = 0;
			if (!Int32.TryParse(intString, out returnValue))
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Couldn't parse number string to int: " + intString));
			}
			return new ErrorReturnObject(returnValue);
		}

		protected override object EvalFloat(ParseTree tree, params object[] paramlist)
		{
			// Collects DIGIT and DOT text, so "12.5" becomes 12.5f. The invariant culture makes
			// the dot the decimal separator whatever the machine's locale. A string with two dots,
			// as in "1.2.3", fails the parse and returns an error.
			string floatString = "";
			foreach (ParseNode node in Nodes)
			{
				if (node.Token.Type == TokenType.DIGIT || node.Token.Type == TokenType.DOT)
				{
					floatString += node.Token.Text;
				}
			}
			float returnValue = 0;
			if (!float.TryParse(floatString, NumberStyles.Any, CultureInfo.InvariantCulture, out returnValue))
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Couldn't parse float string to float value: " + floatString));
			}
			return new ErrorReturnObject(returnValue);
		}

		protected override object EvalDotSeperatedInts(ParseTree tree, params object[] paramlist)
		{
			// Digits before the first DOT form the major part, and all digits after it form the
			// minor part. A later DOT only sets the flag again, so "1.2.3" gives major 1 and minor
			// 23.
			string intPart1 = string.Empty;
			string intPart2 = string.Empty;
			bool onIntPart2 = false;
			foreach (ParseNode node in Nodes)
			{
				if (node.Token.Type == TokenType.DIGIT)
				{
					if (onIntPart2)
					{
						intPart2 += node.Token.Text;
					}
					else
					{
						intPart1 += node.Token.Text;
					}
				}

				if (node.Token.Type == TokenType.DOT)
				{
					onIntPart2 = true;
				}
			}

			// Parse the values to a MajorMinorValue format
			var mmValue = new MajorMinorValue();
			int parsedIntValue;

			// With no DOT, the single number becomes the minor part and the major part keeps its
			// default, so "7" gives minor 7. A part that fails to parse, such as the empty minor
			// in "5.", also keeps its default, so this method returns no error.
			if (onIntPart2) {
				if (Int32.TryParse(intPart1, out parsedIntValue)) {
					mmValue.MajorPart = parsedIntValue;
				}

				if (Int32.TryParse(intPart2, out parsedIntValue))
				{
					mmValue.MinorPart = parsedIntValue;
				}
			} else if (Int32.TryParse(intPart1, out parsedIntValue))
			{
				mmValue.MinorPart = parsedIntValue;
			}

			return new ErrorReturnObject(mmValue);
		}

		protected override object EvalPlusMinus(ParseTree tree, params object[] paramlist)
		{
			// Exactly one PLUS or MINUS child is accepted. The boxed RelativeChange is unboxed
			// again by EvalSetLevel.
			if (Nodes.Count != 1)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("PlusMinus should have exactly one child"));
			}
			RelativeChange relativeChange = RelativeChange.Increase;
			switch (Nodes[0].Token.Type)
			{
				case TokenType.PLUS:
					relativeChange = RelativeChange.Increase;
					break;
				case TokenType.MINUS:
					relativeChange = RelativeChange.Decrease;
					break;
				default:
					return new ErrorReturnObject(new ObvolinCommandParseException("Unknown child for PlusMinus"));
			}
			return new ErrorReturnObject(relativeChange);
		}

		/// <summary>
		/// Applies a selection expression directly to the controller. The children are an optional
		/// leading NOT or AND, a first set, then operator/set pairs. Each set child yields a
		/// ChannelOrGroupSet, and before the first set is added or removed the controller is told
		/// whether this starts a new selection.
		/// </summary>
		protected override object EvalSelection(ParseTree tree, params object[] paramlist)
		{
			CommandTree commandTree = tree as CommandTree;
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			if (Nodes.Count < 1)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing selection, must have at least one child"));
			}
			// newSelection stays true only when the expression starts with a set. A leading AND or
			// NOT keeps the existing selection and moves the first set to index 1.
			int startIndex = 0;
			bool notFirst = false;
			bool newSelection = true;
			if (Nodes[startIndex].Token.Type == TokenType.NOT)
			{
				notFirst = true;
				newSelection = false;
				startIndex++;
				if (Nodes.Count < 2)
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing selection, No channel set following Not"));
				}
			}
			else if (Nodes[startIndex].Token.Type == TokenType.AND)
			{
				newSelection = false;
				startIndex++;
				if (Nodes.Count < 2)
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing selection, No channel set following And"));
				}
			}

			bool isChannelRange = false;
			// Only the set that is the last child is evaluated with the ignore flag; other sets
			// are resolved normally even during a preview. Example with the flag set: [NOT, Set]
			// passes true, while [Set, AND, Set] passes false for the first set.
			isChannelRange = ignoreCommand && (Nodes.Count - startIndex) == 1;
			ErrorReturnObject selectRet = (ErrorReturnObject)Nodes[startIndex].Eval(tree, isChannelRange);
			
			if (selectRet.IsError)
			{
				return selectRet;
			}

			var selection = (ChannelOrGroupSet)selectRet.Value;
			// SetStartNewSelection is called only when the first set has ids, so an empty set
			// leaves the controller's new-selection state as it was.
			if (selection.Ids.Count > 0)
			{
				// Don't want to clear any Intensities if we are defining the next selection in the one line
				if (newSelection)
				{
					commandTree.EvalData.Controller.SetStartNewSelection(true);
				}
				else
				{
					commandTree.EvalData.Controller.SetStartNewSelection(false);
				}
			}
			// A leading NOT removes the first set. A leading AND, or no operator at all, adds it.
			if (notFirst)
			{
				NotSelect(commandTree, selection);
			}
			else
			{
				AndSelect(commandTree, selection);
			}
			// startIndex now points at the first operator, and each iteration reads an operator at
			// startIndex and the set after it. Example: [Set, AND, Set, NOT, Set] adds the second
			// set and removes the third. A trailing operator with no set after it is not read.
			startIndex++;
			for (; startIndex + 1 < Nodes.Count; startIndex += 2)
			{
				// Count minus startIndex is at most 2 only for the final operator/set pair, so
				// here too only the last set receives the ignore flag.
				isChannelRange = ignoreCommand && (Nodes.Count - startIndex) <= 2;
				ErrorReturnObject extraSelectRet = (ErrorReturnObject)Nodes[startIndex + 1].Eval(tree, isChannelRange);
				if (extraSelectRet.IsError)
				{
					return extraSelectRet;
				}
				var nextSelection = (ChannelOrGroupSet)extraSelectRet.Value;
				switch (Nodes[startIndex].Token.Type)
				{
					case TokenType.AND:
						AndSelect(commandTree, nextSelection);
						break;
					case TokenType.NOT:
						NotSelect(commandTree, nextSelection);
						break;
					default:
						// Evaluation stops at the first unknown operator, but sets already applied
						// stay applied on the controller.
						return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing command, Selection aggregation not AND or NOT: " + Nodes[startIndex].Token.Type.ToString()));
				}
			}

			// The value is null; the whole effect is in the controller's selection.
			return new ErrorReturnObject(null);
		}

		private static void NotSelect(CommandTree commandTree, ChannelOrGroupSet selection)
		{
			commandTree.EvalData.Controller.NotSelect(selection);
		}

		private static void AndSelect(CommandTree commandTree, ChannelOrGroupSet selection)
		{
			commandTree.EvalData.Controller.AndSelect(selection);
		}

		/// <summary>
		/// Turns the single child's FixtureSelectionCommand into fixture ids through the
		/// controller. paramlist is passed on unchanged, so the ignore flag reaches the fixture or
		/// current-selection child.
		/// </summary>
		protected override object EvalChannelSet(ParseTree tree, params object[] paramlist)
		{
			CommandTree commandTree = tree as CommandTree;
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			if (Nodes.Count != 1)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing channel set, no child"));
			}
			FixtureSelectionCommand fixtueSelect = null;
			ErrorReturnObject channelRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
			if (channelRet.IsError)
			{
				return channelRet;
			}
			fixtueSelect = (FixtureSelectionCommand)channelRet.Value;
			return new ErrorReturnObject(commandTree.EvalData.Controller.GetFixtureIdsForChannelRange(fixtueSelect));
		}

		protected override object EvalCurrentSelection(ParseTree tree, params object[] paramlist)
		{
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			CommandTree commandTree = tree as CommandTree;
			if (commandTree.EvalData.Controller.SelectionMode != CommandController.ChannelSelectionModes.UserNumber)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Current Selection command is invalid for the selection mode " + commandTree.EvalData.Controller.SelectionMode.ToString()));
			}
			try
			{
				// The children's token type names are joined with spaces into a pattern key, and
				// each key fixes which child indexes hold numbers. Example: ".2 THROUGH 5" arrives
				// as "DOT Number THROUGH Number", so GetNumberValue reads children 1 and 3 and
				// builds Range(2, 5).
				string pattern = string.Join(" ", Nodes.Select(n => n.Token.Type.ToString()).ToArray());
				FixtureSelectionCommand fixtureSelection = null;
				switch (pattern)
				{
					case "DOT":
						fixtureSelection = new FixtureSelectionCommand
						{
							FixtureSource = SelectionSource.CurrentSelection,
							SubFixtureSelection = FixtureRange.All<int>()
						};
						break;
					case "DOT Number":
						fixtureSelection = new FixtureSelectionCommand
						{
							FixtureSource = SelectionSource.CurrentSelection,
							SubFixtureSelection = FixtureRange.Single(GetNumberValue(tree, 1))
						};
						break;
					case "DOT Number THROUGH":
						fixtureSelection = new FixtureSelectionCommand
						{
							FixtureSource = SelectionSource.CurrentSelection,
							SubFixtureSelection = FixtureRange.ToLast(GetNumberValue(tree, 1))
						};
						break;
					case "DOT Number THROUGH Number":
						fixtureSelection = new FixtureSelectionCommand
						{
							FixtureSource = SelectionSource.CurrentSelection,
							SubFixtureSelection = FixtureRange.Range(GetNumberValue(tree, 1), GetNumberValue(tree, 3))
						};
						break;
					case "DOT Number THROUGH DOT Number":
						fixtureSelection = new FixtureSelectionCommand
						{
							FixtureSource = SelectionSource.CurrentSelection,
							SubFixtureSelection = FixtureRange.Range(GetNumberValue(tree, 1), GetNumberValue(tree, 4))
						};
						break;
					// Keys with THROUGH before the only number build FromFirst from it. Keys with
					// THROUGH after the only number build ToLast from it.
					case "DOT THROUGH DOT Number":
						fixtureSelection = new FixtureSelectionCommand
						{
							FixtureSource = SelectionSource.CurrentSelection,
							SubFixtureSelection = FixtureRange.FromFirst(GetNumberValue(tree, 3))
						};
						break;
					case "THROUGH DOT Number":
						fixtureSelection = new FixtureSelectionCommand
						{
							FixtureSource = SelectionSource.CurrentSelection,
							SubFixtureSelection = FixtureRange.FromFirst(GetNumberValue(tree, 2))
						};
						break;
					default:
						return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing CurrentSelection, unrecognised pattern " + pattern));
				}
				return new ErrorReturnObject(fixtureSelection);
			}
			catch (ObvolinCommandParseException e)
			{
				// GetNumberValue throws instead of returning. This catch turns its
				// ObvolinCommandParseException into an error object, so the failure reaches the
				// caller like any other.
				return new ErrorReturnObject(e);
			}
		}

		/// <summary>
		/// Throws rather than returning an error object, and the pattern methods catch
		/// ObvolinCommandParseException around their calls. index must point at a Number child;
		/// otherwise ObvolinComandException is thrown.
		/// </summary>
		private int GetNumberValue(ParseTree tree, int index)
		{
			if (Nodes[index].Token.Type != TokenType.Number)
			{
				throw new ObvolinComandException("Error in parsing code, attempt to parse a node as a number that is not a number");
			}
			// An error from the child is rethrown as the stored exception object, so the caller's
			// catch gets the child's own message. The Value is unboxed straight to int.
			ErrorReturnObject retVal = (ErrorReturnObject)Nodes[index].Eval(tree);
			if (retVal.IsError)
			{
				throw retVal.Error;
			}
			return (int)retVal.Value;
		}

		/// <summary>
		/// Uses the same pattern-key approach as EvalCurrentSelection, split by selection mode.
		/// UserNumber mode fills separate fixture and sub-fixture ranges. HandleNumber and DMX
		/// modes build one TwoPartFixtureSelection from MajorMinorValue endpoints.
		/// </summary>
		protected override object EvalFixtureSelection(ParseTree tree, params object[] paramlist)
		{
			CommandTree commandTree = tree as CommandTree;
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			try
			{
				string pattern = string.Join(" ", Nodes.Select(n => n.Token.Type.ToString()).ToArray());
				FixtureSelectionCommand fixtureSelection = null;
				var selectMode = commandTree.EvalData.Controller.SelectionMode;
				// In UserNumber mode, the number before a DOT is the fixture and the number after
				// it is the sub-fixture. Example: "3 . 2 THROUGH 4 . 6" arrives as "Number DOT
				// Number THROUGH Number DOT Number" and gives fixtures Range(3, 4) with
				// sub-fixtures Range(2, 6). A DOT with no number after it selects All
				// sub-fixtures.
				if (selectMode == CommandController.ChannelSelectionModes.UserNumber)
				{
					switch (pattern)
					{
						case "Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Single(GetNumberValue(tree, 0))
							};
							break;
						case "Number THROUGH DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Single(GetNumberValue(tree, 0)),
								SubFixtureSelection = FixtureRange.FromFirst(GetNumberValue(tree, 3))
							};
							break;
						case "Number THROUGH Number DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Range(GetNumberValue(tree, 0), GetNumberValue(tree, 2)),
								SubFixtureSelection = FixtureRange.Single(GetNumberValue(tree, 4))
							};
							break;
						case "Number THROUGH Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Range(GetNumberValue(tree, 0), GetNumberValue(tree, 2))
							};
							break;
						case "Number THROUGH Number DOT":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Range(GetNumberValue(tree, 0), GetNumberValue(tree, 2)),
								SubFixtureSelection = FixtureRange.All<int>()
							};
							break;
						case "Number THROUGH":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.ToLast(GetNumberValue(tree, 0))
							};
							break;
						case "Number DOT Number THROUGH DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Single(GetNumberValue(tree, 0)),
								SubFixtureSelection = FixtureRange.Range(GetNumberValue(tree, 2), GetNumberValue(tree, 5))
							};
							break;
						case "Number DOT Number THROUGH":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Single(GetNumberValue(tree, 0)),
								SubFixtureSelection = FixtureRange.ToLast(GetNumberValue(tree, 2))
							};
							break;
						case "Number DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Single(GetNumberValue(tree, 0)),
								SubFixtureSelection = FixtureRange.Single(GetNumberValue(tree, 2))
							};
							break;
						case "Number DOT":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Single(GetNumberValue(tree, 0)),
								SubFixtureSelection = FixtureRange.All<int>()
							};
							break;
						case "Number DOT THROUGH Number DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Range(GetNumberValue(tree, 0), GetNumberValue(tree, 3)),
								SubFixtureSelection = FixtureRange.FromFirst(GetNumberValue(tree, 5))
							};
							break;
						case "Number DOT THROUGH Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Single(GetNumberValue(tree, 0)),
								SubFixtureSelection = FixtureRange.FromFirst(GetNumberValue(tree, 3))
							};
							break;
						case "Number DOT THROUGH":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.ToLast(GetNumberValue(tree, 0)),
								SubFixtureSelection = FixtureRange.All<int>()
							};
							break;
						case "Number DOT Number THROUGH Number DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Range(GetNumberValue(tree, 0), GetNumberValue(tree, 4)),
								SubFixtureSelection = FixtureRange.Range(GetNumberValue(tree, 2), GetNumberValue(tree, 6))
							};
							break;
						case "Number DOT Number THROUGH Number DOT":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Range(GetNumberValue(tree, 0), GetNumberValue(tree, 4)),
								SubFixtureSelection = FixtureRange.ToLast(GetNumberValue(tree, 2))
							};
							break;
						case "Number DOT Number THROUGH Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								FixtureSource = SelectionSource.UserNumberRange,
								FixtureSelection = FixtureRange.Single(GetNumberValue(tree, 0)),
								SubFixtureSelection = FixtureRange.Range(GetNumberValue(tree, 2), GetNumberValue(tree, 4))
							};
							break;
						default:
							return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing FixtureSelection, unrecognised pattern " + pattern));
					}
				}
				else if (selectMode == CommandController.ChannelSelectionModes.HandleNumber
					|| selectMode == CommandController.ChannelSelectionModes.DMX)
				{
					// In HandleNumber and DMX modes, every accepted key builds its range and then
					// jumps with goto to the shared block, which stamps the source for the active
					// mode. Example: "1 THROUGH 2.4" ("Number THROUGH Number DOT Number") ranges
					// from 1, with its major part auto-filled, to major 2 minor 4.
					switch (pattern)
					{
						// A lone number goes through the one-index GetMajorMinorValue, so it is
						// taken as a minor part and the controller fills in the major part.
						case "Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								TwoPartFixtureSelection = FixtureRange.Single(GetMajorMinorValue(tree, 0))
							};
							goto case "Number THROUGH Number DOT";
						case "Number THROUGH DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								TwoPartFixtureSelection = FixtureRange.Range(GetMajorMinorValue(tree, 0), GetMajorMinorValue(tree, 3))
							};
							goto case "Number THROUGH Number DOT";
						case "Number THROUGH Number DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								TwoPartFixtureSelection = FixtureRange.Range(GetMajorMinorValue(tree, 0), GetMajorMinorValue(tree, 2, 4))
							};
							goto case "Number THROUGH Number DOT";
						case "Number THROUGH Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								TwoPartFixtureSelection = FixtureRange.Range(GetMajorMinorValue(tree, 0), GetMajorMinorValue(tree, 2))
							};
							goto case "Number THROUGH Number DOT";
						case "Number DOT Number THROUGH DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								TwoPartFixtureSelection = FixtureRange.Range(GetMajorMinorValue(tree, 0, 2), GetMajorMinorValue(tree, 5))
							};
							goto case "Number THROUGH Number DOT";
						case "Number DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								TwoPartFixtureSelection = FixtureRange.Single(GetMajorMinorValue(tree, 0, 2))
							};
							goto case "Number THROUGH Number DOT";
						case "Number DOT Number THROUGH Number DOT Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								TwoPartFixtureSelection = FixtureRange.Range(GetMajorMinorValue(tree, 0, 2), GetMajorMinorValue(tree, 4, 6))
							};
							goto case "Number THROUGH Number DOT";
						case "Number DOT Number THROUGH Number":
							fixtureSelection = new FixtureSelectionCommand
							{
								TwoPartFixtureSelection = FixtureRange.Range(GetMajorMinorValue(tree, 0, 2), GetMajorMinorValue(tree, 4))
							};
							goto case "Number THROUGH Number DOT";
						// Any key listed neither in a case above nor in the shared block is
						// rejected as unrecognised.
						default:
							return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing FixtureSelection, unrecognised pattern " + pattern));
						// Shared block. Keys listed here directly have no handle/DMX meaning, so
						// they arrive with fixtureSelection still null and are refused as invalid
						// for the mode; this includes "Number THROUGH Number DOT", the jump target
						// itself. Keys that jumped here arrive with fixtureSelection set and only
						// need the source stamped.
						case "Number THROUGH Number DOT":
						case "Number THROUGH":
						case "Number DOT Number THROUGH":
						case "Number DOT":
						case "Number DOT THROUGH Number DOT Number":
						case "Number DOT THROUGH Number":
						case "Number DOT THROUGH":
						case "Number DOT Number THROUGH Number DOT":
							if (fixtureSelection != null)
							{
								if (commandTree.EvalData.Controller.SelectionMode == CommandController.ChannelSelectionModes.HandleNumber)
								{
									fixtureSelection.FixtureSource = SelectionSource.HandleRange;
								}
								else
								{
									fixtureSelection.FixtureSource = SelectionSource.DmxRange;
								}
							}
							else
							{
								return new ErrorReturnObject(new ObvolinCommandParseException("Selection command is invalid for the selection mode " + commandTree.EvalData.Controller.SelectionMode.ToString()));
							}
							break;
					}
				}

				// When the mode is none of UserNumber, HandleNumber or DMX, no switch runs and
				// fixtureSelection is still null when it is wrapped here.
				return new ErrorReturnObject(fixtureSelection);
			}
			catch (ObvolinCommandParseException e)
			{
				return new ErrorReturnObject(e);
			}
		}

		private MajorMinorValue GetMajorMinorValue(ParseTree tree, int minorIndex)
		{
			// Handles single minor value input, for selections like: 5.3
			var result = new MajorMinorValue { MinorPart = GetNumberValue(tree, minorIndex) };
			(tree as CommandTree).EvalData.Controller.AutoFillMajorPart(result);
			// Every call records its result here, so in a range such as "1 THROUGH 5" the end
			// value, whose argument is evaluated last, is what stays stored.
			OverrideChannelValue = result;
			return result;
		}

		/// <summary>
		/// Unlike the one-index form, both parts come from the input, the controller fills in
		/// nothing, and OverrideChannelValue is left untouched.
		/// </summary>
		private MajorMinorValue GetMajorMinorValue(ParseTree tree, int majorIndex, int minorIndex)
		{
			// Handles major and minors separately, for selections like: 5.3.3
			return new MajorMinorValue
			{
				MajorPart = GetNumberValue(tree, majorIndex),
				MinorPart = GetNumberValue(tree, minorIndex)
			};
		}

		/// <summary>
		/// Reads the ignore flag from paramlist[0]. A missing or non-bool first argument counts as
		/// false, so children evaluated with Eval(tree) and no extra arguments never see the flag.
		/// </summary>
		private static bool GetIgnoreFlagFromParamList(object[] paramlist)
		{
			bool ignoreCommand = false;
			if (paramlist.Length > 0 && paramlist[0] is bool)
			{
				ignoreCommand = (bool)paramlist[0];
			}
			return ignoreCommand;
		}

		/// <summary>
		/// Resolves a Group child, optionally followed by THROUGH and a Number, into group ids
		/// wrapped as a ChannelOrGroupSet of type Group.
		/// </summary>
		protected override object EvalGroupSet(ParseTree tree, params object[] paramlist)
		{
			CommandTree commandTree = tree as CommandTree;
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			List<int> ids = new List<int>();
			if (Nodes.Count < 1 || Nodes[0].Token.Type != TokenType.Group)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing group set, no initial selection"));
			}
			// With the ignore flag set and at most two children, no lookup is done and an empty
			// Group set is returned. If that set is the first of a selection, EvalSelection
			// therefore skips SetStartNewSelection.
			if (!(ignoreCommand && Nodes.Count <= 2))
			{
				ErrorReturnObject groupRet = (ErrorReturnObject)GetValue(tree, TokenType.Group, 0);
				if (groupRet.IsError)
				{
					return groupRet;
				}

				int groupNumber = (int)groupRet.Value;
				bool throughDone = false;
				// The range form needs exactly three children and no ignore flag. With the flag
				// set and three children, only the start group is resolved.
				if (Nodes.Count == 3 && Nodes[1].Token.Type == TokenType.THROUGH && Nodes[2].Token.Type == TokenType.Number && !ignoreCommand)
				{
					try
					{
						// Execute the rest of the range
						ErrorReturnObject endRangeRet = (ErrorReturnObject)GetValue(tree, TokenType.Number, 0);
						if (endRangeRet.IsError)
						{
							// A failing end number is reported, and the method falls back to the
							// single start group instead of failing the selection.
							ReportPartCommandFailed(endRangeRet.Error);
						}
						else
						{
							int endRange = (int)endRangeRet.Value;
							ids.AddRange(commandTree.EvalData.Controller.GetGroupIdsForRange(groupNumber, endRange));
							throughDone = true;
						}
					}
					catch (ObvolinCommandParseException e)
					{
						ReportPartCommandFailed(e);
					}
				}
				if (!throughDone)
				{
					ids.AddRange(commandTree.EvalData.Controller.GetGroupIdForNumber(groupNumber));
				}
			}
			return new ErrorReturnObject(new ChannelOrGroupSet { Type = ChannelOrGroupSet.Types.Group, Ids = ids });
		}

		/// <summary>
		/// Children are a set, optionally followed by PATTERN and a PatternDescription. The parsed
		/// pattern is attached to the set object itself rather than sent to the controller.
		/// </summary>
		protected override object EvalChannelOrGroupSet(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count != 1 && Nodes.Count != 3)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("ChannelOrGroupSet should have one or three children"));
			}
			ErrorReturnObject setRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
			if (setRet.IsError)
			{
				return setRet;
			}
			var selection = (ChannelOrGroupSet)setRet.Value;
			if (Nodes.Count == 3)
			{
				if (Nodes[1].Token.Type != TokenType.PATTERN || Nodes[2].Token.Type != TokenType.PatternDescription)
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("Extra ChannelOrGroupSet nodes aren't pattern nodes"));
				}
				ErrorReturnObject patternRet = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
				if (patternRet.IsError)
				{
					return patternRet;
				}
				selection.Pattern = (SelectionPattern)patternRet.Value;
			}
			return new ErrorReturnObject(selection);
		}

		/// <summary>
		/// Exposes the last auto-filled major/minor value recorded by the one-index
		/// GetMajorMinorValue.
		/// </summary>
		public MajorMinorValue OverrideChannelValue 
		{
			get { return overrideValue; }
			set { overrideValue = value; }
		}

		/// <summary>
		/// The group number is the Number child's value, returned as GetValue gives it without
		/// further checks.
		/// </summary>
		protected override object EvalGroup(ParseTree tree, params object[] paramlist)
		{
			return GetValue(tree, TokenType.Number, 0);
		}

		/// <summary>
		/// With the ignore flag set, the level is not parsed and nothing changes. Two children
		/// ending in a Level give an absolute level. Any other shape reads children 1 and 2 as a
		/// direction and an amount.
		/// </summary>
		protected override object EvalSetLevel(ParseTree tree, params object[] paramlist)
		{
			CommandTree commandTree = tree as CommandTree;
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			if (ignoreCommand)
			{
				return new ErrorReturnObject(null);
			}
			if (Nodes.Count < 2 || Nodes.Count > 3)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Set level should have two or three children"));
			}
			if (Nodes.Count == 2 && Nodes[1].Token.Type == TokenType.Level)
			{
				ErrorReturnObject levelRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
				if (levelRet.IsError)
				{
					return levelRet;
				}
				var level = (float)levelRet.Value;
				commandTree.EvalData.Controller.SetLevelAbsolute(level);
			}
			else
			{
				ErrorReturnObject relativeRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
				if (relativeRet.IsError)
				{
					return relativeRet;
				}
				var change = (RelativeChange)relativeRet.Value;
				ErrorReturnObject amountRet = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
				if (amountRet.IsError)
				{
					return amountRet;
				}
				var amount = (float)amountRet.Value;

				switch (change)
				{
					case RelativeChange.Increase:
						commandTree.EvalData.Controller.ChangeDimmerLevel(amount);
						break;
					case RelativeChange.Decrease:
						// Decrease negates the amount, so "- 10" calls ChangeDimmerLevel(-10). The
						// amount is used as Nodes[2] returns it, and this method applies no
						// ScaleLevelValue of its own.
						commandTree.EvalData.Controller.ChangeDimmerLevel((amount) * -1f);
						break;
					default:
						return new ErrorReturnObject(new ObvolinCommandParseException("Unknown change"));
				}
			}
			return new ErrorReturnObject(null);
		}

		protected override object EvalLevel(ParseTree tree, params object[] paramlist)
		{
			CommandTree commandTree = tree as CommandTree;
			if (Nodes.Count != 1)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Level should have exactly one child"));
			}
			float returnLevel = 0;

			// FULL and AT both mean 1f, and OFF means 0. Only a typed Float goes through the
			// controller's ScaleLevelValue, so typed numbers are converted by the controller while
			// the keywords are already final.
			switch (Nodes[0].Token.Type)
			{
				case TokenType.FULL:
				case TokenType.AT:
					returnLevel = 1f;
					break;
				case TokenType.OFF:
					returnLevel = 0;
					break;
				case TokenType.Float:
					ErrorReturnObject floatRet = (ErrorReturnObject)Nodes[0].Eval(tree);
					if (floatRet.IsError)
					{
						return floatRet;
					}
					returnLevel = (float)floatRet.Value;
					returnLevel = commandTree.EvalData.Controller.ScaleLevelValue(returnLevel);
					break;
				default:
					return new ErrorReturnObject(new ObvolinCommandParseException("Unknown child of level"));
			}

			return new ErrorReturnObject(returnLevel);
		}

		/// <summary>
		/// A lone child clears the selection pattern unless the ignore flag is set. With two
		/// children, the second is either a PatternDescription to apply or ALL to clear.
		/// </summary>
		protected override object EvalPattern(ParseTree tree, params object[] paramlist)
		{
			CommandTree commandTree = tree as CommandTree;
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			if (Nodes.Count == 1)
			{
				if (!ignoreCommand)
				{
					commandTree.EvalData.Controller.ClearSelectionPattern();
				}
				return new ErrorReturnObject(null);
			}
			if (Nodes.Count != 2)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Pattern should have exactly two children"));
			}
			switch (Nodes[1].Token.Type)
			{
				case TokenType.PatternDescription:
					ErrorReturnObject descriptionRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
					if (descriptionRet.IsError)
					{
						return descriptionRet;
					}
					commandTree.EvalData.Controller.SetSelectionPattern(descriptionRet.Value as SelectionPattern);
					break;
				case TokenType.ALL:
					commandTree.EvalData.Controller.ClearSelectionPattern();
					break;
				default:
					return new ErrorReturnObject(new ObvolinCommandParseException("Unexpected token type for second child of Pattern"));
			}
			return new ErrorReturnObject(null);
		}

		/// <summary>
		/// Builds a repeating on/off list. state starts true, a plain Number appends that many
		/// copies of state, and a DOT flips state. Example: "3 . 2" gives true, true, true, false,
		/// false. No children gives a default SelectionPattern.
		/// </summary>
		protected override object EvalPatternDescription(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count == 0)
			{
				return new ErrorReturnObject(new SelectionPattern());
			}
			List<bool> patternList = new List<bool>();
			bool state = true;
			for (int index = 0; index < Nodes.Count; index++)
			{
				ParseNode node = Nodes[index];
				switch (node.Token.Type)
				{
					case TokenType.Number:
						ErrorReturnObject intRet = (ErrorReturnObject)node.Eval(tree);
						if (intRet.IsError)
						{
							return intRet;
						}
						int runLength = (int)intRet.Value;
						// A Number followed by a PatternGroup ("n IN m") appends m entries, the
						// first n equal to state and the rest its opposite, then flips state.
						// Example with state true: "2 IN 5" gives true, true, false, false, false
						// and leaves state false.
						if (index + 1 < Nodes.Count && Nodes[index + 1].Token.Type == TokenType.PatternGroup)
						{
							index++;
							ErrorReturnObject patternGroupRet = (ErrorReturnObject)Nodes[index].Eval(tree);
							if (patternGroupRet.IsError)
							{
								return patternGroupRet;
							}
							int fullCycle = (int)patternGroupRet.Value;
							// XOR with !state inverts the run when state is false. The cap here
							// limits this group's own length to GroupPatternCommandMaxValue,
							// whereas the plain-run loop below caps the total length of the list.
							for (int patternIndex = 0; (patternIndex < fullCycle) && patternIndex < CommandController.GroupPatternCommandMaxValue; patternIndex++)
							{
								patternList.Add((patternIndex < runLength) ^ (!state));
							}
							state = !state;
						}
						else
						{
							for (int patternIndex = 0; (patternIndex < runLength) && (patternList.Count < CommandController.GroupPatternCommandMaxValue); patternIndex++)
							{
								patternList.Add(state);
							}
						}
						break;
					case TokenType.DOT:
						state = !state;
						break;
					default:
						return new ErrorReturnObject(new ObvolinCommandParseException("Malformed Pattern decription"));
				}
			}
			return new ErrorReturnObject(new SelectionPattern(patternList));
		}

		/// <summary>
		/// Checks the IN Number shape and returns the Number's result unchanged, so
		/// EvalPatternDescription receives an int cycle length.
		/// </summary>
		protected override object EvalPatternGroup(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count != 2)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Pattern group should have exactly two children"));
			}
			if (Nodes[0].Token.Type != TokenType.IN)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Broken parser, first node of Pattern group isn't IN"));
			}
			if (Nodes[1].Token.Type != TokenType.Number)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Broken parser, second node of Pattern group isn't a number"));
			}
			return Nodes[1].Eval(tree, paramlist);
		}

		/// <summary>
		/// Only the SelectIfAt form is accepted. Its FloatRange is computed even under the ignore
		/// flag, so parse errors still surface, but SelectIf runs only without the flag.
		/// </summary>
		protected override object EvalSelectIf(ParseTree tree, params object[] paramlist)
		{
			CommandTree commandTree = tree as CommandTree;
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			if (Nodes.Count != 2)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing select if, must have exactly two children"));
			}
			if (Nodes[1].Token.Type == TokenType.SelectIfAt)
			{
				ErrorReturnObject rangeRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
				if (rangeRet.IsError)
				{
					return rangeRet;
				}
				var onRange = (FloatRange)rangeRet.Value;
				if (!ignoreCommand)
				{
					commandTree.EvalData.Controller.SelectIf(onRange);
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing select if, must be followed by AT"));
			}
			return new ErrorReturnObject(null);
		}

		/// <summary>
		/// Copies Min and Max into a fresh FloatRange from whichever of the three range-producing
		/// children is present. The from-zero form sets Min to 0 a second time.
		/// </summary>
		protected override object EvalSelectIfAt(ParseTree tree, params object[] paramlist)
		{
			var onRange = new FloatRange();
			if (Nodes.Count != 2)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Select If At should contain exactly two children"));
			}
			if (Nodes[1].Token.Type != TokenType.ShortcutAllDimmersOverZero && Nodes[1].Token.Type != TokenType.SelectIfNumber && Nodes[1].Token.Type != TokenType.SelectIfFromZeroRange)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Select If At child unexpected token type"));
			}
			switch (Nodes[1].Token.Type)
			{
				case TokenType.ShortcutAllDimmersOverZero:
					ErrorReturnObject shortcutRangeRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
					if (shortcutRangeRet.IsError)
					{
						return shortcutRangeRet;
					}
					var shortcutRange = (FloatRange)shortcutRangeRet.Value;
					onRange.Max = shortcutRange.Max;
					onRange.Min = shortcutRange.Min;
					break;
				case TokenType.SelectIfNumber:
					ErrorReturnObject numberRangeRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
					if (numberRangeRet.IsError)
					{
						return numberRangeRet;
					}
					var numberRange = (FloatRange)numberRangeRet.Value;
					onRange.Max = numberRange.Max;
					onRange.Min = numberRange.Min;
					break;
				case TokenType.SelectIfFromZeroRange:
					ErrorReturnObject fromZeroRangeRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
					if (fromZeroRangeRet.IsError)
					{
						return fromZeroRangeRet;
					}
					var fromZeroRange = (FloatRange)fromZeroRangeRet.Value;
					onRange.Max = fromZeroRange.Max;
					onRange.Min = 0;
					break;
				default:
					return new ErrorReturnObject(new ObvolinCommandParseException("Unknown child of level"));
			}
			return new ErrorReturnObject(onRange);
		}

		/// <summary>
		/// Nodes[0] is not inspected. Only the SelectIfLevel in Nodes[1] matters, giving a range
		/// from 0 up to that level.
		/// </summary>
		protected override object EvalSelectIfFromZeroRange(ParseTree tree, params object[] paramlist)
		{
			var range = new FloatRange();
			if (Nodes.Count != 2)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Select If From Zero Range should contain exactly two children"));
			}
			if (Nodes[1].Token.Type != TokenType.SelectIfLevel)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Select If From Zero Range unknown child"));
			}
			ErrorReturnObject levelRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
			if (levelRet.IsError)
			{
				return levelRet;
			}
			range.Max = (float)levelRet.Value;
			range.Min = 0f;
			return new ErrorReturnObject(range);
		}

		protected override object EvalSelectIfNumber(ParseTree tree, params object[] paramlist)
		{
			var range = new FloatRange();
			if (Nodes.Count != 2 && Nodes.Count != 1)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Select If Number should contain one or two children"));
			}
			// One level gives a range with Min equal to Max, which matches an exact level. A level
			// followed by an end range takes Min from the level and Max from EvalSelectIfEndRange.
			// Example: a first level of 0.5 and a bare THROUGH give Min 0.5 and Max 1.
			if (Nodes.Count == 1 && Nodes[0].Token.Type == TokenType.SelectIfLevel)
			{
				ErrorReturnObject levelRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
				if (levelRet.IsError)
				{
					return levelRet;
				}
				range.Max = (float)levelRet.Value;
				range.Min = range.Max;
			}
			else if (Nodes.Count == 2 && nodes[0].Token.Type == TokenType.SelectIfLevel && Nodes[1].Token.Type == TokenType.SelectIfEndRange)
			{
				ErrorReturnObject minRangeRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
				if (minRangeRet.IsError)
				{
					return minRangeRet;
				}
				range.Min = (float)minRangeRet.Value;
				ErrorReturnObject maxRangeRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
				if (maxRangeRet.IsError)
				{
					return maxRangeRet;
				}
				range.Max = (float)maxRangeRet.Value;
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Select If Number could not parse, an invalid token or token order was provided"));
			}
			return new ErrorReturnObject(range);
		}

		/// <summary>
		/// Uses the same mapping as EvalLevel, except that AT is not accepted here.
		/// </summary>
		protected override object EvalSelectIfLevel(ParseTree tree, params object[] paramlist)
		{
			CommandTree commandTree = tree as CommandTree;
			if (Nodes.Count != 1)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Select If Level should have exactly one child"));
			}
			float returnLevel = 0;
			switch (Nodes[0].Token.Type)
			{
				case TokenType.FULL:
					returnLevel = 1f;
					break;
				case TokenType.OFF:
					returnLevel = 0;
					break;
				case TokenType.Float:
					ErrorReturnObject floatRet = (ErrorReturnObject)Nodes[0].Eval(tree);
					if (floatRet.IsError)
					{
						return floatRet;
					}
					returnLevel = (float)floatRet.Value;
					returnLevel = commandTree.EvalData.Controller.ScaleLevelValue(returnLevel);
					break;
				default:
					return new ErrorReturnObject(new ObvolinCommandParseException("Unknown child of level"));
			}

			return new ErrorReturnObject(returnLevel);
		}

		protected override object EvalSelectIfEndRange(ParseTree tree, params object[] paramlist)
		{
			float endRange = 0;
			if (Nodes.Count != 1 && Nodes.Count != 2)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Select If End Range should have one or two children"));
			}

			// A bare THROUGH means up to 1f, the value FULL gives. In the two-child form, a
			// SelectIfLevel second child gives an explicit end, and Nodes[0] is not checked.
			if (Nodes.Count == 1 && Nodes[0].Token.Type == TokenType.THROUGH)
			{
				endRange = 1f;
			}
			else if (Nodes.Count == 2 && Nodes[1].Token.Type == TokenType.SelectIfLevel)
			{
				ErrorReturnObject levelRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
				if (levelRet.IsError)
				{
					return levelRet;
				}
				endRange = (float)levelRet.Value;
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Select If End Range did find a valid parse token type"));
			}

			return new ErrorReturnObject(endRange);
		}

		protected override object EvalShortcutAllDimmersOverZero(ParseTree tree, params object[] paramlist)
		{
			// The shortcut covers levels from 0.01f to 1.0f, so a dimmer at exactly 0 is excluded.
			return new ErrorReturnObject(new FloatRange() { Min = 0.01f, Max = 1.0f });
		}

		/// <summary>
		/// Copy and move share EvalMoveOrCopy, which chooses between them from the token type of
		/// Nodes[0].
		/// </summary>
		protected override object EvalCopy(ParseTree tree, params object[] paramlist)
		{
			return EvalMoveOrCopy(tree, paramlist);
		}
		protected override object EvalMove(ParseTree tree, params object[] paramlist)
		{
			return EvalMoveOrCopy(tree, paramlist);
		}
		protected object EvalMoveOrCopy(ParseTree tree, params object[] paramlist)
		{
			var commandController = (tree as CommandTree).EvalData.Controller;
			// The global PreviewExecute is read here, not the per-command ignore flag, so under
			// preview no copy or move runs, even for commands before the last. The source and
			// destination are still evaluated, so their cue selection and edit-handle calls on the
			// controller still happen.
			var previewExecute = (tree as CommandTree).EvalData.PreviewExecute;

			if (Nodes.Count != 2)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing copy or move, must have exactly two children"));
			}
			if (Nodes[1].Token.Type == TokenType.PlaybackCueSourceAndDestination)
			{
				ErrorReturnObject copyCueRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
				if (copyCueRet.IsError)
				{
					return copyCueRet;
				}
				var cueDestination = (CopyCueDestination)copyCueRet.Value;
				if (!previewExecute)
				{
					// Any first-child token other than MOVE is treated as copy.
					if (Nodes[0].Token.Type == TokenType.MOVE)
					{
						commandController.MovePlaybackCues(cueDestination.PlaybackId, cueDestination.CueId, cueDestination.CueNumber);
					}
					else
					{
						commandController.CopyPlaybackCues(cueDestination.PlaybackId, cueDestination.CueId, cueDestination.CueNumber);
					}
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException($"Error parsing {Nodes[0].Token.Type} command, must be followed by cue selection"));
			}
			return new ErrorReturnObject(null);
		}

		/// <summary>
		/// Children 1 and 2 are a playback and a CueSourceAndDestination; Nodes[0] is not checked.
		/// The resolved playback id is appended to paramlist so the cue nodes below can read it at
		/// index 1.
		/// </summary>
		protected override object EvalPlaybackCueSourceAndDestination(ParseTree tree, params object[] paramlist)
		{
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			if (Nodes.Count != 3)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing playback cue source and destination, must have at least three children"));
			}
			ErrorReturnObject playbackRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
			if (playbackRet.IsError)
			{
				return playbackRet;
			}
			if (!(playbackRet.Value is int))
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing playback cue source and destination, cannot parse playback number"));
			}
			var playbackId = (int)playbackRet.Value;

			if (Nodes[2].Token.Type != TokenType.CueSourceAndDestination)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing playback cue source and destination, cannot parse cue source or destination"));
			}

			// Appending keeps the ignore flag at index 0, which relies on paramlist already
			// holding it, as EvalStart supplies. With an empty paramlist the id would land at
			// index 0, and GetPlaybackIdFromParamList would return 0.
			return Nodes[2].Eval(tree, paramlist.Concat(Enumerable.Repeat<Object>(playbackId, 1)).ToArray());
		}

		/// <summary>
		/// Returns 0 when index 1 holds no int.
		/// </summary>
		private int GetPlaybackIdFromParamList(params Object[] paramlist)
		{
			if (paramlist.Length < 2 || !(paramlist[1] is int))
			{
				return 0;
			}
			return (int)paramlist[1];
		}

		/// <summary>
		/// Resolves the source cues first, then tells the controller to select them for copy and
		/// sets edit handles on them, and only afterwards checks and evaluates the destination. A
		/// bad destination therefore still leaves those controller calls made.
		/// </summary>
		protected override object EvalCueSourceAndDestination(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count != 3)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing cue source and destination, must have at least three children"));
			}
			if (Nodes[1].Token.Type != TokenType.CueSelection)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing cue source and destination, error parsing source cue selection"));
			}
			var sourceRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
			if (sourceRet.IsError)
			{
				return sourceRet;
			}
			if (!(sourceRet.Value is RecordCueDestination))
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing playback cue source, cannot get list of cues"));
			}
			RecordCueDestination source = (RecordCueDestination)sourceRet.Value;
			int playbackId = GetPlaybackIdFromParamList(paramlist);
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			var commandController= (tree as CommandTree).EvalData.Controller;
			commandController.SelectPlaybackCuesForCopy(playbackId, source.CueIds, ignoreCommand);

			commandController.SetPlaybackEditHandles(playbackId, source.CueIds);

			if (Nodes[2].Token.Type != TokenType.CueDestination)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing cue source and destination, error parsing destination"));
			}
			return Nodes[2].Eval(tree, paramlist);
		}

		/// <summary>
		/// Children alternate cue sets and AND/NOT operators, so the loop steps by two. The first
		/// set seeds both the existing cue ids and the numbers with no cue. Each later set is added
		/// with Union after AND or removed with Except after NOT. Example: "1 THROUGH 5 NOT 3"
		/// keeps the ids of cues from 1 to 5 except 3.
		/// </summary>
		protected override object EvalCueSelection(ParseTree tree, params object[] paramlist)
		{
			var controller = (tree as CommandTree).EvalData.Controller;
			int playbackId = GetPlaybackIdFromParamList(paramlist);
			IEnumerable<int> ids = Enumerable.Empty<int>();
			IEnumerable<float> nonexistingIds = Enumerable.Empty<float>();
			for (int index = 0; index < Nodes.Count; index += 2) 
			{
				ErrorReturnObject cueRet = (ErrorReturnObject)Nodes[index].Eval(tree, paramlist);
				// When a cue set fails, LastCueSelection is adjusted before the error is returned.
				// A failing three-child range ending in a Cue either appends " THRO " to the
				// stored text or, if the text already contains THRO, trims it to end just after
				// "THRO ". A failing single cue clears the text.
				if (cueRet.IsError)
				{
					if (Nodes[index].Token.Type == TokenType.CueSet)
					{
						if (Nodes[index].Nodes.Count == 3 && Nodes[index].Nodes[1].Token.Type == TokenType.THROUGH && Nodes[index].Nodes[2].Token.Type == TokenType.Cue) {
							if (controller.LastCueSelection.Contains("THRO"))
							{
								// LastIndexOf plus 5 keeps the four letters and the one character
								// after them. Example: "3 THRO 7" becomes "3 THRO ".
								controller.LastCueSelection = controller.LastCueSelection.Remove(controller.LastCueSelection.LastIndexOf("THRO") + 5);
							}
							else
							{
								controller.LastCueSelection = $"{controller.LastCueSelection} THRO ";
							}
						}
						if (Nodes[index].Nodes.Count == 1) {
							controller.LastCueSelection = string.Empty;
						}
					}
					return cueRet;
				}
				var cueSet = cueRet.Value as FloatRange;
				if (cueSet == null)
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing cue selection, cannot parse cue range"));
				}

				if (index == 0)
				{
					ids = controller.GetCueIdsFromRange(playbackId, cueSet.Min, cueSet.Max);
					nonexistingIds = controller.GetNotExistingCueNumbersFromRange(playbackId, cueSet.Min, cueSet.Max);
					// LastCueSelection holds only the most recent range's text, not the whole
					// expression.
					controller.LastCueSelection = cueSet.ToString();
				}
				else
				{

					switch (Nodes[index - 1].Token.Type)
					{
						case TokenType.AND:
							// Union and Except are deferred LINQ sequences that drop duplicates,
							// and they are enumerated only when a consumer walks CueIds or
							// CueNumbers. The controller range lookups themselves run here.
							ids = ids.Union(controller.GetCueIdsFromRange(playbackId, cueSet.Min, cueSet.Max));
							nonexistingIds = nonexistingIds.Union(controller.GetNotExistingCueNumbersFromRange(playbackId, cueSet.Min, cueSet.Max));
							controller.LastCueSelection = cueSet.ToString();
							break;
						case TokenType.NOT:
							ids = ids.Except(controller.GetCueIdsFromRange(playbackId, cueSet.Min, cueSet.Max));
							nonexistingIds = nonexistingIds.Except(controller.GetNotExistingCueNumbersFromRange(playbackId, cueSet.Min, cueSet.Max));
							controller.LastCueSelection = cueSet.ToString();
							break;
						default:
							return new ErrorReturnObject(new ObvolinCommandParseException($"Error parsing cue selection, unexpected range operator: {Nodes[index - 1].Token.Type}"));
					}
				}
			}
			// playbackId comes from paramlist and is 0 when none was appended.
			return new ErrorReturnObject(new RecordCueDestination(playbackId, ids, nonexistingIds));
		}

		protected override object EvalCueDestination(ParseTree tree, params object[] paramlist)
		{
			var commandController= (tree as CommandTree).EvalData.Controller;
			int playbackId = GetPlaybackIdFromParamList(paramlist);
			// -1 stands when no Cue child is given and is passed as it is to GetCueIdFromNumber.
			// The playback defaults to the source playback, and a Playback child overrides it.
			// AT carries no data here.
			float cueNumber = -1;
			// Children may come in any order, and a later Playback or Cue child overwrites the
			// value from an earlier one.
			foreach (ParseNode node in Nodes)
			{
				ErrorReturnObject nextRet;
				switch (node.Token.Type)
				{
					case TokenType.Playback:
					case TokenType.Cue:
						nextRet = (ErrorReturnObject)node.Eval(tree, paramlist);
						if (nextRet.IsError)
						{
							return nextRet;
						}
						if (node.Token.Type == TokenType.Playback)
						{
							if (!(nextRet.Value is int))
							{
								return new ErrorReturnObject(new ObvolinCommandParseException($"Error parsing cue destination, could not read playback ID, received: {nextRet.Value}"));
							}
							playbackId = (int)nextRet.Value;
						}
						else
						{
							if (!(nextRet.Value is float))
							{
								return new ErrorReturnObject(new ObvolinCommandParseException($"Error parsing cue destination, could not read cue number, received: {nextRet.Value}"));
							}
							cueNumber = (float)nextRet.Value;
						}
						break;
					case TokenType.AT:
						break;
					default:
						return new ErrorReturnObject(new ObvolinCommandParseException($"Error parsing optional cue selection, unexpected token: {node.Token.Type}"));
				}
			}
			// GetCueIdFromNumber runs against the final playback id, so a destination on another
			// playback is looked up on that playback.
			return new ErrorReturnObject(new CopyCueDestination(playbackId, commandController.GetCueIdFromNumber(playbackId, cueNumber), cueNumber));
		}

		/// <summary>
		/// One child sets only Min and leaves Max at FloatRange's default. Three children read the
		/// end cue first and the start cue second, so when both fail, the end's error is the one
		/// returned.
		/// </summary>
		protected override object EvalCueSet(ParseTree tree, params object[] paramlist)
		{
			var cueSet = new FloatRange();
			if (Nodes.Count == 1)
			{
				ErrorReturnObject cue1Ret = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
				if (cue1Ret.IsError)
				{
					return cue1Ret;
				}
				cueSet.Min = (float)cue1Ret.Value;
			}
			else if (Nodes.Count == 3)
			{
				ErrorReturnObject cue2Ret = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
				if (cue2Ret.IsError)
				{
					return cue2Ret;
				}
				cueSet.Max = (float)cue2Ret.Value;
				ErrorReturnObject cue1Ret = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
				if (cue1Ret.IsError)
				{
					return cue1Ret;
				}
				cueSet.Min = (float)cue1Ret.Value;
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing cue range, must have one or three children"));
			}
			return new ErrorReturnObject(cueSet);
		}

		protected override object EvalCue(ParseTree tree, params object[] paramlist)
		{
			// The cue number comes from the Float child through GetValue and is returned without
			// unwrapping.
			object result = GetValue(tree, TokenType.Float, 0);
			if (result == null)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing cue number as a float value"));
			}
			return result;
		}

		/// <summary>
		/// Converts the typed playback user number into the controller's playback id, which callers
		/// read back as an int.
		/// </summary>
		protected override object EvalPlayback(ParseTree tree, params object[] paramlist)
		{
			var controller = (tree as CommandTree).EvalData.Controller;
			var retVal = (ErrorReturnObject)GetValue(tree, TokenType.Number, 0);
			if (retVal.IsError)
			{
				return retVal;
			}
			if (!(retVal.Value is int))
			{
				new ErrorReturnObject(new ObvolinCommandParseException("Error parsing playback user number as an integer value"));
			}
			return new ErrorReturnObject(controller.GetPlaybackIdFromUserNumber((int)retVal.Value));
		}

		/// <summary>
		/// Accepts three shapes: TIME with CueTimeParams sets programmer times, a CueId before TIME
		/// sets times on that cue, and TIME FIXTURE with TimeParams sets programmer fixture times.
		/// The parameters are parsed in every case so errors surface, but with the ignore flag set
		/// nothing is applied and the final success return is reached.
		/// </summary>
		protected override object EvalTimeCommand(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count == 2)
			{
				if (Nodes[0].Token.Type == TokenType.TIME && Nodes[1].Token.Type == TokenType.CueTimeParams)
				{
					ErrorReturnObject cueTimeParamsRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
					if (cueTimeParamsRet.IsError)
					{
						return cueTimeParamsRet;
					}
					if (!GetIgnoreFlagFromParamList(paramlist))
					{
						var cueTimeParams = (CueTimeParams)cueTimeParamsRet.Value;
						(tree as CommandTree).EvalData.Controller.SetProgrammerTimes(cueTimeParams);
						return new ErrorReturnObject(null);
					}
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("EvalTime must be followed by TIME or CueId tokens"));
				}
			}
			else if (Nodes.Count == 3)
			{
				if (Nodes[0].Token.Type == TokenType.CueId && Nodes[1].Token.Type == TokenType.TIME && Nodes[2].Token.Type == TokenType.CueTimeParams)
				{
					// The time parameters are evaluated before the cue id, so an error in the
					// times is reported ahead of an error in the cue.
					ErrorReturnObject cueTimeParamsRet = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
					if (cueTimeParamsRet.IsError)
					{
						return cueTimeParamsRet;
					}
					ErrorReturnObject cueIdRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
					if (cueIdRet.IsError)
					{
						return cueIdRet;
					}
					var cueId = (float)cueIdRet.Value;
					var cueTimeParams = (CueTimeParams)cueTimeParamsRet.Value;

					if (!GetIgnoreFlagFromParamList(paramlist))
					{
						(tree as CommandTree).EvalData.Controller.SetCueTimes(cueTimeParams, cueId);
						return new ErrorReturnObject(null);
					}
				}
				else if (Nodes[0].Token.Type == TokenType.TIME && Nodes[1].Token.Type == TokenType.FIXTURE && Nodes[2].Token.Type == TokenType.TimeParams)
				{
					ErrorReturnObject timeParamsRet = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
					if (timeParamsRet.IsError)
					{
						return timeParamsRet;
					}

					var timeParams = (TimeParams)timeParamsRet.Value;

					if (!GetIgnoreFlagFromParamList(paramlist))
					{
						(tree as CommandTree).EvalData.Controller.SetProgrammerFixtureTimes(timeParams);
						return new ErrorReturnObject(null);
					}
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("EvalTime must be followed by TIME, TIME FIXTURE or CueId tokens."));
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("EvalTime had wrong number of nodes."));
			}

			return new ErrorReturnObject(null);
		}

		/// <summary>
		/// One TimeValues child uses the default mask AcwRecordMask.Ipcgbes. Two children put an
		/// attribute group from EvalIpcgbes or a wheel name from EvalWheelAts in front of the
		/// TimeValues and pick the matching TimeParams constructor.
		/// </summary>
		protected override object EvalTimeParams(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count == 1) // Default mask with TimeValues
			{
				if (Nodes[0].Token.Type == TokenType.TimeValues)
				{
					ErrorReturnObject timeValuesRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
					if (timeValuesRet.IsError)
					{
						return timeValuesRet;
					}
					var timeValues = (TimeValues.TimeValues)timeValuesRet.Value;
					var timeParams = new TimeParams(AcwRecordMask.Ipcgbes, timeValues);
					return new ErrorReturnObject(timeParams);
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeParams had invalid node."));
				}
			}
			else if (Nodes.Count == 2)
			{
				if (Nodes[1].Token.Type == TokenType.TimeValues)
				{
					if (Nodes[0].Token.Type == TokenType.Ipcgbes || Nodes[0].Token.Type == TokenType.WheelAts)
					{
						// Both children are evaluated before the constructor is picked, so an
						// error in either is returned first.
						ErrorReturnObject ipcgbesRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
						if (ipcgbesRet.IsError)
						{
							return ipcgbesRet;
						}
						ErrorReturnObject timeValuesRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
						if (timeValuesRet.IsError)
						{
							return timeValuesRet;
						}
						var timeValues = (TimeValues.TimeValues)timeValuesRet.Value;
						if (Nodes[0].Token.Type == TokenType.Ipcgbes)
						{
							return new ErrorReturnObject(new TimeParams((AcwRecordMask)ipcgbesRet.Value, timeValues));
						}
						else if (Nodes[0].Token.Type == TokenType.WheelAts)
						{
							return new ErrorReturnObject(new TimeParams((String)ipcgbesRet.Value, timeValues));
						}
						else
						{
							return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeParams had invalid nodes."));
						}
					}
				}
				// Any two-child shape not matched above ends here with the same invalid-nodes
				// error.
				return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeParams had invalid nodes."));
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeParams had wrong number of nodes."));
			}
		}

		/// <summary>
		/// One TimeRange gives a fade time. Three children take the fade from the first and the
		/// delay from the third, and a failure in the middle child also stops the parse. A Slash
		/// followed by a TimeRange gives a delay alone.
		/// </summary>
		protected override object EvalTimeValues(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count == 1 || Nodes.Count == 3) // TimeRange
			{
				if (Nodes[0].Token.Type == TokenType.TimeRange)
				{
					if (Nodes.Count == 1)
					{
						ErrorReturnObject fadeTimeRangeRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
						if (fadeTimeRangeRet.IsError)
						{
							return fadeTimeRangeRet;
						}
						var fadeTimeRange = (TimeRange)fadeTimeRangeRet.Value;
						var values = new TimeValues.TimeValues
						{
							FadeTime = fadeTimeRange
						};
						return new ErrorReturnObject(values);
					}
					else if (Nodes.Count == 3)
					{
						ErrorReturnObject fadeTimeRangeRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
						if (fadeTimeRangeRet.IsError)
						{
							return fadeTimeRangeRet;
						}
						ErrorReturnObject delayTimeRangeRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
						if (delayTimeRangeRet.IsError)
						{
							return delayTimeRangeRet;
						}
						ErrorReturnObject delayTimeValueRet = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
						if (delayTimeValueRet.IsError)
						{
							return delayTimeValueRet;
						}
						var values = new TimeValues.TimeValues();
						TimeRange fadeTimeRange = (TimeRange)fadeTimeRangeRet.Value;
						TimeRange delayTimeRange = (TimeRange)delayTimeValueRet.Value;
						// A null range leaves the TimeValues default for that field in place.
						if (fadeTimeRange != null)
						{
							values.FadeTime = fadeTimeRange;
						}
						if (delayTimeRange != null)
						{
							values.DelayTime = delayTimeRange;
						}
						return new ErrorReturnObject(values);
					}
					else
					{
						return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of nodes for EvalTimeValues after initial if statement."));
					}
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("Invalid first token passed into EvalTimeValues."));
				}
			}
			else if (Nodes.Count == 2) // Single Delay Time
			{
				if (Nodes[0].Token.Type == TokenType.Slash && Nodes[1].Token.Type == TokenType.TimeRange)
				{
					ErrorReturnObject slashRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
					if (slashRet.IsError)
					{
						return slashRet;
					}

					ErrorReturnObject delayTimeRangeRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
					if (delayTimeRangeRet.IsError)
					{
						return delayTimeRangeRet;
					}

					
					var values = new TimeValues.TimeValues();
					TimeRange delayTimeRange = (TimeRange)delayTimeRangeRet.Value;
					values.DelayTime = delayTimeRange;
					return new ErrorReturnObject(values);
				}
				else {
					return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeValues for 2 nodes should be in form Slash TimeRange."));
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeValues had wrong number of nodes."));
			}
		}

		/// <summary>
		/// Mirrors EvalTimeValues for cue times but refuses any fade or delay TimeRange whose
		/// TimeSpan is not zero.
		/// </summary>
		protected override object EvalCueTimeValues(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count == 1 || Nodes.Count == 3) // TimeRange
			{
				if (Nodes[0].Token.Type == TokenType.CueTimeRange)
				{
					if (Nodes.Count == 1)
					{
						ErrorReturnObject fadeTimeRangeRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
						if (fadeTimeRangeRet.IsError)
						{
							return fadeTimeRangeRet;
						}
						var fadeTimeRange = (TimeRange)fadeTimeRangeRet.Value;
						if (fadeTimeRange.TimeSpan != TimeSpan.Zero)
						{
							return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues had a time range value returned, which is not valid for a Global playback time."));
						}

						var values = new TimeValues.TimeValues
						{
							FadeTime = fadeTimeRange
						};
						return new ErrorReturnObject(values);
					}
					else if (Nodes.Count == 3)
					{
						ErrorReturnObject fadeTimeRangeRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
						if (fadeTimeRangeRet.IsError)
						{
							return fadeTimeRangeRet;
						}
						ErrorReturnObject delayTimeRangeRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
						if (delayTimeRangeRet.IsError)
						{
							return delayTimeRangeRet;
						}
						ErrorReturnObject delayTimeValueRet = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
						if (delayTimeValueRet.IsError)
						{
							return delayTimeValueRet;
						}
						var values = new TimeValues.TimeValues();
						TimeRange fadeTimeRange = (TimeRange)fadeTimeRangeRet.Value;
						if (fadeTimeRange.TimeSpan != TimeSpan.Zero)
						{
							return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues had a fade time range value returned, which is not valid for a Global playback time."));
						}
						TimeRange delayTimeRange = (TimeRange)delayTimeValueRet.Value;
						if (delayTimeRange.TimeSpan != TimeSpan.Zero)
						{
							return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues had a delay time range value returned, which is not valid for a Global playback time."));
						}
						values.DelayTime = delayTimeRange;
						values.FadeTime = fadeTimeRange;
						return new ErrorReturnObject(values);
					}
					else
					{
						return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of nodes for EvalCueTimeValues after initial if statement."));
					}
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("Invalid first token passed into EvalCueTimeValues."));
				}
			}
			else if (Nodes.Count == 2) // Single Delay Time
			{
				if (Nodes[0].Token.Type == TokenType.Slash && Nodes[1].Token.Type == TokenType.CueTimeRange)
				{
					ErrorReturnObject slashRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
					if (slashRet.IsError)
					{
						return slashRet;
					}

					ErrorReturnObject delayTimeRangeRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
					if (delayTimeRangeRet.IsError)
					{
						return delayTimeRangeRet;
					}


					var values = new TimeValues.TimeValues();
					TimeRange delayTimeRange = (TimeRange)delayTimeRangeRet.Value;
					if (delayTimeRange.TimeSpan != TimeSpan.Zero)
					{
						return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues had a single delay time range value returned, which is not valid for a Global playback time."));
					}
					values.DelayTime = delayTimeRange;
					return new ErrorReturnObject(values);
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues for 2 nodes should be in form Slash CueTimeRange."));
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues had wrong number of nodes."));
			}
		}

		/// <summary>
		/// OFF gives a default TimeRange, one Float a single-value TimeRange, and Float THROUGH
		/// Float a two-value TimeRange built from the first and third children, so 2 and 5 give
		/// TimeRange(2, 5).
		/// </summary>
		protected override object EvalTimeRange(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count == 1) // OFF or Float
			{
				if (Nodes[0].Token.Type == TokenType.OFF)
				{
					return new ErrorReturnObject(new TimeRange());
				}
				else if (Nodes[0].Token.Type == TokenType.Float)
				{
					ErrorReturnObject floatRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
					if (floatRet.IsError)
					{
						return floatRet;
					}
					else
					{
						var range = new TimeRange((float)floatRet.Value);
						return new ErrorReturnObject(range);
					}
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeRange had invalid first node type."));
				}
			}
			else if (Nodes.Count == 3)
			{
				if (Nodes[0].Token.Type == TokenType.Float && Nodes[1].Token.Type == TokenType.THROUGH && Nodes[2].Token.Type == TokenType.Float)
				{
					ErrorReturnObject floatRet0 = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
					if (floatRet0.IsError)
					{
						return floatRet0;
					}
					ErrorReturnObject floatRet2 = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
					if (floatRet2.IsError)
					{
						return floatRet2;
					}
					var range = new TimeRange((float)floatRet0.Value, (float)floatRet2.Value);
					return new ErrorReturnObject(range);
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeRange had invalid set of nodes."));
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeRange had wrong number of nodes."));
			}
		}
		/// <summary>
		/// Accepts only OFF or one Float, never a THROUGH form, and still rejects a single-value
		/// range whose TimeSpan is not zero.
		/// </summary>
		protected override object EvalCueTimeRange(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count == 1) // OFF or Float
			{
				if (Nodes[0].Token.Type == TokenType.OFF)
				{
					return new ErrorReturnObject(new TimeRange());
				}
				else if (Nodes[0].Token.Type == TokenType.Float)
				{
					ErrorReturnObject floatRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
					if (floatRet.IsError)
					{
						return floatRet;
					}
					else
					{
						var range = new TimeRange((float)floatRet.Value);
						if (range.TimeSpan != TimeSpan.Zero)
						{
							return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeRange returned a range of time rather than a single value - this is not valid for Playback selections."));
						}
						return new ErrorReturnObject(range);
					}
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeRange had invalid first node type."));
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeRange had wrong number of nodes."));
			}
		}

		/// <summary>
		/// Accepts exactly CUE followed by a Float and returns the float, which EvalTimeCommand
		/// passes to SetCueTimes as the cue number.
		/// </summary>
		protected override object EvalCueId(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count == 2)
			{
				if(Nodes[0].Token.Type == TokenType.CUE && Nodes[1].Token.Type == TokenType.Float)
				{
					ErrorReturnObject floatRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
					if (floatRet.IsError)
					{
						return floatRet;
					}
					else
					{
						var cueId = (float)floatRet.Value;
						return new ErrorReturnObject(cueId);
					}
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueId was passed invalid tokens."));
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueId had the wrong number of nodes."));
			}
		}

		/// <summary>
		/// One CueTimeValues builds CueTimeParams from a single set. Two sets joined by AND pass
		/// the first (downRet) and then the second (upRet) to the two-argument constructor, in that
		/// order.
		/// </summary>
		protected override object EvalCueTimeParams(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count == 1)
			{
				if (Nodes[0].Token.Type == TokenType.CueTimeValues)
				{
					ErrorReturnObject valuesRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
					if (valuesRet.IsError)
					{
						return valuesRet;
					}
					return new ErrorReturnObject(new CueTimeParams((TimeValues.TimeValues)valuesRet.Value));
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("Invalid token passed into EvalCueTimeParams."));
				}
			}
			else if(Nodes.Count == 3)
			{
				if (Nodes[0].Token.Type == TokenType.CueTimeValues && Nodes[1].Token.Type == TokenType.AND && Nodes[2].Token.Type == TokenType.CueTimeValues)
				{
					ErrorReturnObject downRet = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
					if (downRet.IsError)
					{
						return downRet;
					}
					ErrorReturnObject upRet = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
					if (upRet.IsError)
					{
						return upRet;
					}
					return new ErrorReturnObject(new CueTimeParams((TimeValues.TimeValues)downRet.Value, (TimeValues.TimeValues)upRet.Value));
				}
				else
				{
					return new ErrorReturnObject(new ObvolinCommandParseException("Invalid token(s) passed into EvalCueTimeParams."));
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of nodes passed into EvalCueTimeParams."));
			}
		}

		/// <summary>
		/// Each single-letter token, or FX, maps to exactly one AcwRecordMask value. Only one child
		/// is allowed, so no mask combining several groups can be formed here.
		/// </summary>
		protected override object EvalIpcgbes(ParseTree tree, params object[] paramlist)
		{
			if(Nodes.Count == 1)
			{
				switch(Nodes[0].Token.Type)
				{
					case TokenType.I:
						return new ErrorReturnObject(AcwRecordMask.Intensity);
					case TokenType.P:
						return new ErrorReturnObject(AcwRecordMask.Position);
					case TokenType.C:
						return new ErrorReturnObject(AcwRecordMask.Colour);
					case TokenType.G:
						return new ErrorReturnObject(AcwRecordMask.Gobo);
					case TokenType.B:
						return new ErrorReturnObject(AcwRecordMask.Beam);
					case TokenType.E:
						return new ErrorReturnObject(AcwRecordMask.Effect);
					case TokenType.S:
						return new ErrorReturnObject(AcwRecordMask.Special);
					case TokenType.FX:
						return new ErrorReturnObject(AcwRecordMask.FX);
					default:
						return new ErrorReturnObject(new ObvolinCommandParseException("Unknown attribute group type passed to EvalIpcgbes."));
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of tokens passed into EvalIpcgbes."));
			}
		}

		/// <summary>
		/// Returns the token's name as a plain string, which EvalTimeParams passes to the string
		/// overload of TimeParams.
		/// </summary>
		protected override object EvalWheelAts(ParseTree tree, params object[] paramlist)
		{
			if(Nodes.Count == 1)
			{
				switch (Nodes[0].Token.Type)
				{
					case TokenType.ATA:
						return new ErrorReturnObject("ATA");
					case TokenType.ATB:
						return new ErrorReturnObject("ATB");
					case TokenType.ATC:
						return new ErrorReturnObject("ATC");
					case TokenType.ATD:
						return new ErrorReturnObject("ATD");
					case TokenType.ATE:
						return new ErrorReturnObject("ATE");
					case TokenType.ATL:
						return new ErrorReturnObject("ATL");
					default:
						return new ErrorReturnObject(new ObvolinCommandParseException("Unknown wheel type passed into EvalWheelAts."));
				}
			}
			else
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of tokens passed into EvalWheelAts."));
			}
		}

		/// <summary>
		/// Accepts a single AT or SLASH child and returns a null value. Any other shape throws
		/// instead of returning an error object, so the caller receives an exception.
		/// </summary>
		protected override object EvalSlash(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count == 1)
			{
				if (Nodes[0].Token.Type == TokenType.AT || Nodes[0].Token.Type == TokenType.SLASH)
				{
					return new ErrorReturnObject(null);
				}
			}
			throw new ObvolinCommandParseException("Slash contained more than the terminal AT command");
		}

		protected override object EvalRecord(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count != 2 && Nodes.Count != 3 && Nodes.Count != 4)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of tokens passed into EvalRecord."));
			}
			// "RECORD AT cues", with or without a trailing REPLACE, puts the cues at index 2;
			// every other shape reads index 1.
			int cueIndex = 1;
			if (Nodes.Count >= 3 && Nodes[1].Token.Type == TokenType.AT)
			{
				cueIndex = 2;
			}
			ErrorReturnObject cueRet = (ErrorReturnObject)Nodes[cueIndex].Eval(tree, paramlist);
			if (cueRet.IsError)
			{
				return cueRet;
			}
			if (!(cueRet.Value is RecordCueDestination))
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing EvalRecord, cannot parse destination"));
			}

			bool replace = false;
			// A trailing REPLACE switches the record into replace mode.
			if (Nodes.Count > 1 && Nodes[Nodes.Count - 1].Token.Type == TokenType.REPLACE)
			{
				replace = true;
			}

			RecordCueDestination cueDestination = (RecordCueDestination)cueRet.Value;
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			var commandController = (tree as CommandTree).EvalData.Controller;
			// Edit handles are set even under the ignore flag; only PerformRecordOperation is
			// skipped. It receives CueNumbers, the numbers with no existing cue, which are null
			// when the destination came from EvalCueSelectionPlayback without a cue selection.
			commandController.SetPlaybackEditHandles(cueDestination.PlaybackId, cueDestination.CueIds);
			if (!ignoreCommand)
			{
				commandController.PerformRecordOperation(cueDestination.PlaybackId, cueDestination.CueNumbers, replace);
			}
			return new ErrorReturnObject(null);
		}

		/// <summary>
		/// Uses the same child layout as EvalRecord without REPLACE, so at most three children.
		/// </summary>
		protected override object EvalUpdate(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count != 2 && Nodes.Count != 3)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of tokens passed into EvalRecord."));
			}
			int cueIndex = 1;
			if (Nodes.Count == 3 && Nodes[1].Token.Type == TokenType.AT)
			{
				cueIndex = 2;
			}
			ErrorReturnObject cueRet = (ErrorReturnObject)Nodes[cueIndex].Eval(tree, paramlist);
			if (cueRet.IsError)
			{
				return cueRet;
			}
			if (!(cueRet.Value is RecordCueDestination))
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing EvalRecord, cannot parse destination"));
			}
			RecordCueDestination cueDestination = (RecordCueDestination)cueRet.Value;
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			var commandController = (tree as CommandTree).EvalData.Controller;
			commandController.SetPlaybackEditHandles(cueDestination.PlaybackId, cueDestination.CueIds);
			if (!ignoreCommand)
			{
				// With no existing cue, the update is refused by throwing
				// ObvolinMenuErrorUpdateException rather than returning an error object.
				// PerformUpdateOperation gets no cues; the cue ids reach the controller only
				// through SetPlaybackEditHandles above.
				if (cueDestination.CueIds == null || !cueDestination.CueIds.Any())
				{
					throw new Weltezo.Menus.ObvolinMenuErrorUpdateException();
				}
				else
				{
					commandController.PerformUpdateOperation(false);
				}
			}
			return new ErrorReturnObject(null);
		}

		/// <summary>
		/// Delegates entirely to EvalUpdate, so both grammar rules behave the same.
		/// </summary>
		protected override object EvalRecordUpdate(ParseTree tree, params object[] paramlist)
		{
			return EvalUpdate(tree, paramlist);
		}

		/// <summary>
		/// Hands only the source cues and the ignore flag to SetSourceCueHandles; this method asks
		/// for no removal itself.
		/// </summary>
		protected override object EvalDelete(ParseTree tree, params object[] paramlist)
		{
			if (Nodes.Count != 2)
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of tokens passed into EvalDelete."));
			}
			ErrorReturnObject cueRet = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
			if (cueRet.IsError)
			{
				return cueRet;
			}
			if (!(cueRet.Value is RecordCueDestination))
			{
				return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing EvalDelete, cannot parse destination"));
			}
			RecordCueDestination cueDestination = (RecordCueDestination)cueRet.Value;
			bool ignoreCommand = GetIgnoreFlagFromParamList(paramlist);
			(tree as CommandTree).EvalData.Controller.SetSourceCueHandles(cueDestination.PlaybackId, cueDestination.CueIds, ignoreCommand);
			return new ErrorReturnObject(null);
		}

		/// <summary>
		/// The child count decides both the playback and the cue source. One or two children use
		/// the connected playback, while three or four take the playback from the last child. An
		/// even count means child 1 is a cue selection, evaluated with the playback appended; an
		/// odd count means no cues were named and yields a RecordCueDestination with null ids and
		/// numbers.
		/// </summary>
		protected override object EvalCueSelectionPlayback(ParseTree tree, params object[] paramlist)
		{
			var commandController = (tree as CommandTree).EvalData.Controller;
			int playbackId = 0;

			switch (Nodes.Count)
			{
				case 1:
				case 2:
					playbackId = commandController.GetConnectedPlaybackId();
					break;
				case 3:
				case 4:
					var retVal = (ErrorReturnObject)Nodes[Nodes.Count - 1].Eval(tree, paramlist);
					if (retVal.IsError)
					{
						return retVal;
					}

					if (!(retVal.Value is int))
					{
						return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing EvalPlaybackCueSelection, cannot parse playback number"));
					}
					playbackId = (int)retVal.Value;
					break;
				default:
					return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of tokens passed into EvalPlaybackCueSelection."));
			}

			if (Nodes.Count%2 == 0)
			{
				// Append puts the id after the existing arguments, so with the ignore flag at
				// index 0 it lands at index 1, where GetPlaybackIdFromParamList looks.
				return (ErrorReturnObject)Nodes[1].Eval(tree, Weltezo.General.Utilities.IEnumerableExtensions.Append<object>(paramlist, playbackId).ToArray());
			}
			else
			{
				return new ErrorReturnObject(new RecordCueDestination(playbackId));
			}
		}
	}
}
