/*
 * Turns a parsed console command line into calls on the command controller. Each Eval override
 * checks its children's token types and evaluates the children it needs. It then passes a typed
 * value up to its parent inside an ErrorReturnObject: an int, float, range, selection, mask, time
 * parameters or cue destination. EvalStart runs every sub-command of the line in order and passes
 * a true ignore flag only to the last one, and only in preview mode. Playback-aware nodes append
 * the playback id to the parameter array before evaluating cue children, which read it back from
 * the second slot. Controller state such as the current selection and LastCueSelection carries
 * over from one sub-command to the next, so evaluation order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Globalization;

using Weltezo.Titan.Controllers.CommandParser.TimeValues;
using Weltezo.Titan.Models.Playback;
using Weltezo.Menus;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.CommandParser
{
    /// <summary>
    /// Evaluates one node of a parsed console command line. Each Eval method returns an
    /// ErrorReturnObject that holds either a value for the parent node or an
    /// ObvolinCommandParseException; a few paths throw instead. By convention paramlist[0], when it is
    /// a bool, is the ignore flag used while previewing, and paramlist[1], when it is an int, is
    /// the playback id passed down by an enclosing playback node.
    /// </summary>
    class CommandNode : ParseNode
    {
        /// <summary>
        /// Backing field for OverrideChannelValue, written by the one-index GetMajorMinorValue each
        /// time it builds a two-part value, so it holds the last such value built through this
        /// node.
        /// </summary>
        private MajorMinorValue overrideValue;

        /// <summary>
        /// Result type of EvalPlusMinus; EvalSetLevel uses it to decide whether the evaluated level
        /// is added to or subtracted from the current dimmer level.
        /// </summary>
        private enum RelativeChange
        {
            Increase,
            Decrease
        }

        /// <summary>
        /// Passes the token and its text straight through to ParseNode; no state of this class is
        /// set here.
        /// </summary>
        internal CommandNode(Token token, string text) : base(token, text)
        {}

        /// <summary>
        /// Factory used while the tree is built; the child is created as a CommandNode so that
        /// evaluating it dispatches to the overrides in this class.
        /// </summary>
        public override ParseNode CreateNode(Token token, string text)
        {
            ParseNode node = new CommandNode(token, text);
            // Setting Parent here links the new child back to this node; callers receive it
            // already attached.
            node.Parent = this;
            return node;
        }

        #region SemanticAbstractEvaluator methods

        /// <summary>
        /// Root evaluator for a whole command line. Returns null rather than an ErrorReturnObject
        /// because failures are handled per sub-command inside this loop.
        /// </summary>
        protected override object EvalStart(ParseTree tree, params object[] paramlist)
        {
            var commandTree = tree as CommandTree;
            var preview = commandTree.EvalData.PreviewExecute;
            // Each CommandStream child evaluates to its raw child list (see EvalCommandStream);
            // SelectMany joins the lists and the SEMICOLON and EOF separators are dropped, leaving
            // one node per sub-command in typed order.
            var commands = Nodes.Where(n => n.Token.Type == TokenType.CommandStream).SelectMany(n => (List<ParseNode>)n.Eval(tree)).Where(n => n.Token.Type != TokenType.SEMICOLON && n.Token.Type != TokenType.EOF).ToList();
            // One-based position of the current sub-command, compared with commands.Count so the
            // last sub-command can be recognised.
            int count = 0;
            foreach (var node in commands)
            {
                count++;
                try
                {
                    // The ignore flag is true only for the final sub-command and only in preview
                    // mode, so earlier sub-commands run fully. Example: three sub-commands with
                    // preview on get flags false, false, true; with preview off all three get
                    // false.
                    var val = (ErrorReturnObject)node.Eval(tree, (preview && (count == commands.Count)));
                    // A sub-command that fails, whether by error result or by thrown parse
                    // exception, goes to ReportPartCommandFailed and the loop carries on, so one
                    // failure does not stop the sub-commands after it.
                    if (val.IsError)
                    {
                        ReportPartCommandFailed(val.Error);
                    }
                }
                catch (ObvolinCommandParseException ex)
                {
                    ReportPartCommandFailed(ex);
                }
            }
            // Results of the sub-commands are not returned; their effects live in the controller.
            return null;
        }

        private static void ReportPartCommandFailed(ObvolinCommandParseException e)
        {
        }

        /// <summary>
        /// Returns the child list itself, not an ErrorReturnObject; EvalStart casts the result to
        /// List&lt;ParseNode&gt;, so this method must keep returning that type.
        /// </summary>
        protected override object EvalCommandStream(ParseTree tree, params object[] paramlist)
        {
            return Nodes;
        }

        /// <summary>
        /// Builds the number by joining the text of the DIGIT children in order and ignoring every
        /// other child. Example: children "1", "2", "0" give the string "120" and the int 120.
        /// </summary>
        protected override object EvalNumber(ParseTree tree, params object[] paramlist)
        {
            var numString = String.Empty;
            foreach (var node in Nodes)
            {
                if (node.Token.Type == TokenType.DIGIT)
                {
                    numString += node.Token.Text;
                }
            }
            int value = 0;
            // No DIGIT children give an empty string, and a value beyond the int range such as
            // "99999999999" fails TryParse; both come back as an error result rather than
            // throwing.
            if (!Int32.TryParse(numString, out value))
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Couldn't parse number string to int: " + numString));
            }
            return new ErrorReturnObject(value);
        }

        /// <summary>
        /// Same joining as EvalNumber but DOT children are kept too, so "5", ".", "2", "5" give
        /// "5.25".
        /// </summary>
        protected override object EvalFloat(ParseTree tree, params object[] paramlist)
        {
            var numString = "";
            foreach (var node in Nodes)
            {
                if (node.Token.Type == TokenType.DIGIT || node.Token.Type == TokenType.DOT)
                {
                    numString += node.Token.Text;
                }
            }
            float value = 0;
            // The invariant culture makes "." the decimal separator on every system locale; a
            // string with two dots such as "1.2.3" fails and comes back as an error result.
            if (!Single.TryParse(numString, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Couldn't parse float string to float value: " + numString));
            }
            return new ErrorReturnObject(value);
        }

        /// <summary>
        /// Two part selection (for setting intensities of attributes within fixtures)
        /// </summary>
        protected override object EvalDotSeperatedInts(ParseTree tree, params object[] paramlist)
        {
            // Digits seen before the first DOT go into first and every digit after it into second.
            // Later DOTs only set firstIsSet again, so "1.2.3" gives first "1" and second "23".
            var first = String.Empty;
            var second = String.Empty;
            var firstIsSet = false;
            foreach (var node in Nodes)
            {
                if (node.Token.Type == TokenType.DIGIT)
                {
                    if (firstIsSet)
                    {
                        second += node.Token.Text;
                    }
                    else
                    {
                        first += node.Token.Text;
                    }
                }
                if (node.Token.Type == TokenType.DOT)
                {
                    firstIsSet = true;
                }
            }
            // With a dot the parts fill MajorPart and MinorPart, e.g. "3.12" gives Major 3, Minor
            // 12. Without a dot the lone number fills MinorPart, so "12" gives Minor 12 and leaves
            // Major as new MajorMinorValue() set it.
            var val = new MajorMinorValue();
            {
                int part = 0;
                if (firstIsSet)
                {
                    if (Int32.TryParse(first, out part))
                    {
                        val.MajorPart = part;
                    }
                    // A part that fails to parse, such as the empty minor of "3.", leaves that
                    // field at its initial value and does not produce an error.
                    if (Int32.TryParse(second, out part))
                    {
                        val.MinorPart = part;
                    }
                }
                else
                {
                    if (Int32.TryParse(first, out part))
                    {
                        val.MinorPart = part;
                    }
                }
            }
            return new ErrorReturnObject(val);
        }

        // PlusMinus nodes have one child, a PLUS or MINUS
        protected override object EvalPlusMinus(ParseTree tree, params object[] paramlist)
        {
            // The grammar gives a PlusMinus exactly one PLUS or MINUS child; any other count or
            // token type becomes an error result.
            if (Nodes.Count != 1)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("PlusMinus should have exactly one child"));
            }
            // The initial Increase is always overwritten or abandoned by the switch below; it only
            // satisfies definite assignment.
            RelativeChange change = RelativeChange.Increase;
            switch (Nodes[0].Token.Type)
            {
                case TokenType.PLUS:
                    change = RelativeChange.Increase;
                    break;
                case TokenType.MINUS:
                    change = RelativeChange.Decrease;
                    break;
                default:
                    return new ErrorReturnObject(new ObvolinCommandParseException("Unknown child for PlusMinus"));
            }
            return new ErrorReturnObject(change);
        }

        // selection can have optional not or and and at the start
        // there then can be any number of optional commands and selections
        protected override object EvalSelection(ParseTree tree, params object[] paramlist)
        {
            // Child layout: an optional leading NOT or AND, then a set, then any number of
            // (operator, set) pairs. Each set is pushed into the controller as soon as it is
            // evaluated.
            var commandTree = tree as CommandTree;
            var ignore = GetIgnoreFlagFromParamList(paramlist);
            // this should have at least one child
            if (Nodes.Count < 1)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing selection, must have at least one child"));
            }
            // inPos points at the next child to read; it moves past the leading operator, if any,
            // and then past the first set.
            int inPos = 0;
            bool isNot = false;
            // A selection without a leading operator replaces the existing selection. A leading
            // AND or NOT keeps it, so later sets add to it or remove from it.
            bool clearExisting = true;
            if (Nodes[inPos].Token.Type == TokenType.NOT)
            {
                isNot = true;
                clearExisting = false;
                inPos++;
                // Checked after the leading operator so that a set is known to follow it; a lone
                // "AND" or "NOT" is an error.
                if (Nodes.Count < 2)
                {
                    return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing selection, No channel set following Not"));
                }
            }
            else if (Nodes[inPos].Token.Type == TokenType.AND)
            {
                clearExisting = false;
                inPos++;
                if (Nodes.Count < 2)
                {
                    return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing selection, No channel set following And"));
                }
            }

            var selectionIgnore = false;
            // The ignore flag reaches the first set only when it is the last child. Example: "AND
            // 5" has two children, inPos 1, and 2 - 1 = 1, so the set is previewed; "5 AND 6" has
            // three children, so the first set gets false.
            selectionIgnore = ignore && (Nodes.Count - inPos) == 1;
            var selObj = (ErrorReturnObject)Nodes[inPos].Eval(tree, selectionIgnore);

            if (selObj.IsError)
            {
                return selObj;
            }
            var selection = (ChannelOrGroupSet)selObj.Value;
            // SetStartNewSelection is only called for a set that resolved to at least one id; an
            // empty set leaves the controller's start-new state as it was.
            if (selection.Ids.Count > 0)
            {
                if (clearExisting)
                {
                    commandTree.EvalData.Controller.SetStartNewSelection(true);
                }
                else
                {
                    commandTree.EvalData.Controller.SetStartNewSelection(false);
                }
            } 

            // A leading NOT removes the set from the selection; a leading AND, or no operator,
            // adds it through AndSelect.
            if (isNot)
            {
                NotSelect(commandTree, selection);
            }
            else
            {
                AndSelect(commandTree, selection);
            }

            // After the first set the loop reads an operator at inPos and its set at inPos + 1.
            inPos++;
            // Runs only while both the operator and its set exist. Example with children [set,
            // AND, set, NOT, set]: inPos 1 evaluates child 2 with AND, inPos 3 evaluates child 4
            // with NOT, and inPos 5 ends the loop.
            while (inPos + 1 < Nodes.Count)
            {
                // Only the final pair receives the ignore flag: the count minus inPos is at most 2
                // only for the last pair. With five children, inPos 3 gives 2 (ignore passed) and
                // inPos 1 gives 4 (false).
                selectionIgnore = ignore && !((Nodes.Count - inPos) > 2);
                // The set is evaluated before its operator is checked, so an unknown operator is
                // reported only after its set has been evaluated.
                var val = (ErrorReturnObject)Nodes[inPos + 1].Eval(tree, selectionIgnore);

                if (val.IsError)
                {
                    return val;
                }
                selection = (ChannelOrGroupSet)val.Value;

                // Sets applied by earlier iterations stay applied in the controller if a later set
                // or operator returns an error.
                switch (Nodes[inPos].Token.Type)
                {
                    case TokenType.AND:
                        AndSelect(commandTree, selection);
                        break;
                    case TokenType.NOT:
                        NotSelect(commandTree, selection);
                        break;
                    default:
                        return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing command, Selection aggregation not AND or NOT: " + Nodes[inPos].Token.Type));
                }
                inPos += 2;
            }
            // The value is null because the result of a selection lives in the controller, not in
            // the returned object.
            return new ErrorReturnObject(null);
        }

        /// <summary>
        /// Thin wrapper that forwards a resolved set to the controller's NotSelect.
        /// </summary>
        private static void NotSelect(CommandTree commandTree, ChannelOrGroupSet selection)
        {
            commandTree.EvalData.Controller.NotSelect(selection);
        }

        /// <summary>
        /// Thin wrapper that forwards a resolved set to the controller's AndSelect.
        /// </summary>
        private static void AndSelect(CommandTree commandTree, ChannelOrGroupSet selection)
        {
            commandTree.EvalData.Controller.AndSelect(selection);
        }


        /// <summary>
        /// Wraps exactly one selection child: it evaluates that child to a FixtureSelectionCommand
        /// and asks the controller to turn it into fixture ids.
        /// </summary>
        protected override object EvalChannelSet(ParseTree tree, params object[] paramlist)
        {
            var commandTree = tree as CommandTree;
            var ignore = GetIgnoreFlagFromParamList(paramlist);
            if (Nodes.Count != 1)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing channel set, no child"));
            }
            FixtureSelectionCommand selection = null;
            // The full paramlist, ignore flag included, is passed unchanged to the child.
            var val = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
            if (val.IsError)
            {
                return val;
            }
            selection = (FixtureSelectionCommand)val.Value;
            // The controller's result becomes the value; EvalSelection later casts a set's value
            // to ChannelOrGroupSet.
            return new ErrorReturnObject(commandTree.EvalData.Controller.GetFixtureIdsForChannelRange(selection));
        }

        /// <summary>
        /// Builds a sub-fixture selection that applies to the fixtures already selected, with a
        /// dot-led syntax. It is only valid in the UserNumber selection mode.
        /// </summary>
        protected override object EvalCurrentSelection(ParseTree tree, params object[] paramlist)
        {
            // check the mode is valid
            var ignore = GetIgnoreFlagFromParamList(paramlist);
            var commandTree = tree as CommandTree;
            // Other selection modes get an error result before any child is read.
            if (commandTree.EvalData.Controller.SelectionMode != CommandController.ChannelSelectionModes.UserNumber)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Current Selection command is invalid for the selection mode " + commandTree.EvalData.Controller.SelectionMode));
            }

            try
            {
                // The children's token type names are joined with spaces into a pattern string,
                // e.g. ". 3 THRU 5" becomes "DOT Number THROUGH Number". The indexes passed to
                // GetNumberValue are positions in that sequence.
                var val = String.Join(" ", Nodes.Select(n => n.Token.Type.ToString()).ToArray());
                var command = (FixtureSelectionCommand)null;
                switch (val)
                {
                    // A lone dot selects every sub-fixture of each fixture in the current
                    // selection.
                    case "DOT":
                        command = new FixtureSelectionCommand
                        {
                            FixtureSource = SelectionSource.CurrentSelection,
                            SubFixtureSelection = FixtureRange.All<int>()
                        };
                        break;
                    case "DOT Number":
                        command = new FixtureSelectionCommand
                        {
                            FixtureSource = SelectionSource.CurrentSelection,
                            SubFixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 1))
                        };
                        break;
                    // "DOT Number THROUGH" runs from the given sub-fixture up to the last one
                    // through ToLast.
                    case "DOT Number THROUGH":
                        command = new FixtureSelectionCommand
                        {
                            FixtureSource = SelectionSource.CurrentSelection,
                            SubFixtureSelection = FixtureRange.ToLast<int>(GetNumberValue(tree, 1))
                        };
                        break;
                    case "DOT Number THROUGH Number":
                        command = new FixtureSelectionCommand
                        {
                            FixtureSource = SelectionSource.CurrentSelection,
                            SubFixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 1), GetNumberValue(tree, 3))
                        };
                        break;
                    // The second number sits at index 4 because the extra DOT before it also
                    // counts as a child.
                    case "DOT Number THROUGH DOT Number":
                        command = new FixtureSelectionCommand
                        {
                            FixtureSource = SelectionSource.CurrentSelection,
                            SubFixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 1), GetNumberValue(tree, 4))
                        };
                        break;
                    // A range with no start runs from the first sub-fixture up to the number, here
                    // at index 3.
                    case "DOT THROUGH DOT Number":
                        command = new FixtureSelectionCommand
                        {
                            FixtureSource = SelectionSource.CurrentSelection,
                            SubFixtureSelection = FixtureRange.FromFirst<int>(GetNumberValue(tree, 3))
                        };
                        break;
                    case "THROUGH DOT Number":
                        command = new FixtureSelectionCommand
                        {
                            FixtureSource = SelectionSource.CurrentSelection,
                            SubFixtureSelection = FixtureRange.FromFirst<int>(GetNumberValue(tree, 2))
                        };
                        break;
                    default:
                        return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing CurrentSelection, unrecognised pattern " + val));
                }
                return new ErrorReturnObject(command);
            }
            catch (ObvolinCommandParseException ex)
            {
                return new ErrorReturnObject(ex);
            }
        }
        
        /// <summary>
        /// Evaluates the Number child at index and returns its int, throwing on failure. Throwing
        /// lets the selection switches call it inline inside object initialisers.
        /// </summary>
        private int GetNumberValue(ParseTree tree, int index)
        {
            // Guards against indexes that do not point at a Number child, which would mean a
            // pattern string and its indexes disagree.
            if (Nodes[index].Token.Type != TokenType.Number)
            {
                throw new ObvolinComandException("Error in parsing code, attempt to parse a node as a number that is not a number");
            }
            var val = (ErrorReturnObject)Nodes[index].Eval(tree);
            if (val.IsError)
            {
                throw val.Error;
            }
            // The cast relies on a Number child evaluating to an int, as EvalNumber returns.
            return (int)val.Value;
        }
        
        /// <summary>
        /// Builds a FixtureSelectionCommand from a fixture selection. The same pattern string is
        /// read differently in each selection mode: plain ints with optional sub-fixtures in
        /// UserNumber mode, two-part values in HandleNumber and DMX modes.
        /// </summary>
        protected override object EvalFixtureSelection(ParseTree tree, params object[] paramlist)
        {
            var commandTree = tree as CommandTree;
            var ignore = GetIgnoreFlagFromParamList(paramlist);
            // possible selection forms in user mode
            try
            {
                // Same joined token-type pattern as EvalCurrentSelection, e.g. "3.1 THRU 6"
                // becomes "Number DOT Number THROUGH Number".
                var val = String.Join(" ", Nodes.Select(n => n.Token.Type.ToString()).ToArray());
                var command = (FixtureSelectionCommand)null;
                // A mode outside the three cases below leaves command null, and that null is
                // returned as the value.
                switch (commandTree.EvalData.Controller.SelectionMode)
                {
                    case CommandController.ChannelSelectionModes.UserNumber:
                        switch (val)
                        {
                            // A single number selects one fixture, with no SubFixtureSelection
                            // set.
                            case "Number":
                                command = new FixtureSelectionCommand
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 0))
                                };
                                break;
                            // Example "5 THRU .3": fixture 5 alone, with sub-fixtures from the
                            // first up to 3 (number at index 3).
                            case "Number THROUGH DOT Number":
                                command = new FixtureSelectionCommand
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 0)),
                                    SubFixtureSelection = FixtureRange.FromFirst<int>(GetNumberValue(tree, 3))
                                };
                                break;
                            // Example "1 THRU 4.2": fixtures 1 to 4 (indexes 0 and 2), and
                            // sub-fixture 2 of each (index 4).
                            case "Number THROUGH Number DOT Number":
                                command = new FixtureSelectionCommand
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 0), GetNumberValue(tree, 2)),
                                    SubFixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 4))
                                };
                                break;
                            case "Number THROUGH Number":
                                command = new FixtureSelectionCommand
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 0), GetNumberValue(tree, 2))
                                };
                                break;
                            // A trailing dot after a fixture range selects all sub-fixtures of
                            // fixtures in that range.
                            case "Number THROUGH Number DOT":
                                command = new FixtureSelectionCommand
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 0), GetNumberValue(tree, 2)),
                                    SubFixtureSelection = FixtureRange.All<int>()
                                };
                                break;
                            // A trailing THROUGH runs from the given fixture to the last one.
                            case "Number THROUGH":
                                command = new FixtureSelectionCommand
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.ToLast<int>(GetNumberValue(tree, 0))
                                };
                                break;
                            // Example "3.1 THRU .4": fixture 3, with sub-fixtures 1 to 4 (indexes
                            // 2 and 5).
                            case "Number DOT Number THROUGH DOT Number":
                                command = new FixtureSelectionCommand
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 0)),
                                    SubFixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 2), GetNumberValue(tree, 5))
                                };
                                break;
                            // Example "3.2 THRU": fixture 3, with sub-fixtures from 2 to the last.
                            case "Number DOT Number THROUGH":
                                command = new FixtureSelectionCommand
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 0)),
                                    SubFixtureSelection = FixtureRange.ToLast<int>(GetNumberValue(tree, 2))
                                };
                                break;
                            case "Number DOT Number":
                                command = new FixtureSelectionCommand
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 0)),
                                    SubFixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 2))
                                };
                                break;
                            // A number followed by a dot selects one fixture with all of its
                            // sub-fixtures.
                            case "Number DOT":
                                command = new FixtureSelectionCommand()
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 0)),
                                    SubFixtureSelection = FixtureRange.All<int>()
                                };
                                break;
                            // Example "1. THRU 4.2": fixtures 1 to 4 (indexes 0 and 3), with
                            // sub-fixtures from the first up to 2 (index 5).
                            case "Number DOT THROUGH Number DOT Number":
                                command = new FixtureSelectionCommand()
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 0), GetNumberValue(tree, 3)),
                                    SubFixtureSelection = FixtureRange.FromFirst<int>(GetNumberValue(tree, 5))
                                };
                                break;
                            // Unlike the previous case this keeps a single fixture at index 0 and
                            // applies the range only to its sub-fixtures, from the first up to the
                            // number at index 3.
                            case "Number DOT THROUGH Number":
                                command = new FixtureSelectionCommand()
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 0)),
                                    SubFixtureSelection = FixtureRange.FromFirst<int>(GetNumberValue(tree, 3))
                                };
                                break;
                            // "Number DOT THROUGH" selects from that fixture to the last fixture,
                            // with all sub-fixtures of each.
                            case "Number DOT THROUGH":
                                command = new FixtureSelectionCommand()
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.ToLast<int>(GetNumberValue(tree, 0)),
                                    SubFixtureSelection = FixtureRange.All<int>()
                                };
                                break;
                            // Example "1.2 THRU 4.5": fixtures 1 to 4 (indexes 0 and 4), with
                            // sub-fixtures 2 to 5 (indexes 2 and 6).
                            case "Number DOT Number THROUGH Number DOT Number":
                                command = new FixtureSelectionCommand()
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 0), GetNumberValue(tree, 4)),
                                    SubFixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 2), GetNumberValue(tree, 6))
                                };
                                break;
                            // Fixtures run from index 0 to index 4, and sub-fixtures from the
                            // number at index 2 to the last.
                            case "Number DOT Number THROUGH Number DOT":
                                command = new FixtureSelectionCommand()
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 0), GetNumberValue(tree, 4)),
                                    SubFixtureSelection = FixtureRange.ToLast<int>(GetNumberValue(tree, 2))
                                };
                                break;
                            // Read as sub-fixtures of one fixture, not as a fixture range. Example
                            // "3.1 THRU 6": fixture 3, with sub-fixtures 1 to 6.
                            case "Number DOT Number THROUGH Number":
                                command = new FixtureSelectionCommand()
                                {
                                    FixtureSource = SelectionSource.UserNumberRange,
                                    FixtureSelection = FixtureRange.Single<int>(GetNumberValue(tree, 0)),
                                    SubFixtureSelection = FixtureRange.Range<int>(GetNumberValue(tree, 2), GetNumberValue(tree, 4))
                                };
                                break;
                            default:
                                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing FixtureSelection, unrecognised pattern " + val));
                        }
                        break;
                    // Both modes share one set of patterns. A number without its own major part
                    // goes through the one-index GetMajorMinorValue, so the controller fills in
                    // the major part.
                    case CommandController.ChannelSelectionModes.HandleNumber:
                    case CommandController.ChannelSelectionModes.DMX:
                        switch (val)
                        {
                            // A lone number becomes a single two-part value whose major part is
                            // filled in by the controller.
                            case "Number":
                                command = new FixtureSelectionCommand
                                {
                                    TwoPartFixtureSelection = FixtureRange.Single<MajorMinorValue>(GetMajorMinorValue(tree, 0))
                                };
                                break;
                            // Both ends are single numbers (indexes 0 and 3), each with an
                            // auto-filled major part.
                            case "Number THROUGH DOT Number":
                                command = new FixtureSelectionCommand
                                {
                                    TwoPartFixtureSelection = FixtureRange.Range<MajorMinorValue>(GetMajorMinorValue(tree, 0), GetMajorMinorValue(tree, 3))
                                };
                                break;
                            // The start is auto-filled and the end is explicit. Example "5 THRU
                            // 2.10": start minor 5 with filled major, end major 2 and minor 10
                            // (indexes 2 and 4).
                            case "Number THROUGH Number DOT Number":
                                command = new FixtureSelectionCommand
                                {
                                    TwoPartFixtureSelection = FixtureRange.Range<MajorMinorValue>(GetMajorMinorValue(tree, 0), GetMajorMinorValue(tree, 2, 4))
                                };
                                break;
                            case "Number THROUGH Number":
                                command = new FixtureSelectionCommand
                                {
                                    TwoPartFixtureSelection = FixtureRange.Range<MajorMinorValue>(GetMajorMinorValue(tree, 0), GetMajorMinorValue(tree, 2))
                                };
                                break;
                            // The start is explicit (indexes 0 and 2) and the end is auto-filled
                            // from the number at index 5.
                            case "Number DOT Number THROUGH DOT Number":
                                command = new FixtureSelectionCommand
                                {
                                    TwoPartFixtureSelection = FixtureRange.Range<MajorMinorValue>(GetMajorMinorValue(tree, 0, 2), GetMajorMinorValue(tree, 5))
                                };
                                break;
                            case "Number DOT Number":
                                command = new FixtureSelectionCommand
                                {
                                    TwoPartFixtureSelection = FixtureRange.Single<MajorMinorValue>(GetMajorMinorValue(tree, 0, 2))
                                };
                                break;
                            // Both ends are explicit two-part values. Example "1.2 THRU 3.4":
                            // major 1 minor 2 to major 3 minor 4.
                            case "Number DOT Number THROUGH Number DOT Number":
                                command = new FixtureSelectionCommand
                                {
                                    TwoPartFixtureSelection = FixtureRange.Range<MajorMinorValue>(GetMajorMinorValue(tree, 0, 2), GetMajorMinorValue(tree, 4, 6))
                                };
                                break;
                            case "Number DOT Number THROUGH Number":
                                command = new FixtureSelectionCommand
                                {
                                    TwoPartFixtureSelection = FixtureRange.Range<MajorMinorValue>(GetMajorMinorValue(tree, 0, 2), GetMajorMinorValue(tree, 4))
                                };
                                break;
                            // These patterns are valid in UserNumber mode but have no two-part
                            // meaning, so they get a mode-specific error instead of the
                            // unrecognised-pattern error.
                            case "Number THROUGH Number DOT":
                            case "Number THROUGH":
                            case "Number DOT Number THROUGH":
                            case "Number DOT":
                            case "Number DOT THROUGH Number DOT Number":
                            case "Number DOT THROUGH Number":
                            case "Number DOT THROUGH":
                            case "Number DOT Number THROUGH Number DOT":
                                return new ErrorReturnObject(new ObvolinCommandParseException("Selection command is invalid for the selection mode " + commandTree.EvalData.Controller.SelectionMode));
                            default:
                                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing FixtureSelection, unrecognised pattern " + val));
                        }
                        // None of the two-part cases sets FixtureSource, so the source is chosen
                        // here after the inner switch, from the active mode.
                        if (commandTree.EvalData.Controller.SelectionMode == CommandController.ChannelSelectionModes.HandleNumber)
                        {
                            command.FixtureSource = SelectionSource.HandleRange;
                        }
                        else
                        {
                            command.FixtureSource = SelectionSource.DmxRange;
                        }
                        break;
                }
                return new ErrorReturnObject(command);
            }
            catch (ObvolinCommandParseException ex)
            {
                return new ErrorReturnObject(ex);
            }
        }

        /// <summary>
        /// Builds a value with only MinorPart taken from the tree and lets the controller's
        /// AutoFillMajorPart complete it. Each call also stores the value in OverrideChannelValue,
        /// so "5 THRU 8" leaves the value for 8 there.
        /// </summary>
        private MajorMinorValue GetMajorMinorValue(ParseTree tree, int minorIndex)
        {
            MajorMinorValue c = new MajorMinorValue { MinorPart = GetNumberValue(tree, minorIndex) };
            CommandTree commandTree = tree as CommandTree;
            commandTree.EvalData.Controller.AutoFillMajorPart(c);
            OverrideChannelValue = c;
            return c;
        }

        /// <summary>
        /// Both parts come from the tree, with no auto-fill; this overload does not update
        /// OverrideChannelValue.
        /// </summary>
        private MajorMinorValue GetMajorMinorValue(ParseTree tree, int majorIndex, int minorIndex)
        {
            return new MajorMinorValue
            {
                MajorPart = GetNumberValue(tree, majorIndex),
                MinorPart = GetNumberValue(tree, minorIndex)
            };
        }

        /// <summary>
        /// Reads the ignore flag from paramlist[0]. An empty array, or a first element that is not
        /// a bool, counts as false, as when children are evaluated with no parameters.
        /// </summary>
        private static bool GetIgnoreFlagFromParamList(object[] paramlist)
        {
            bool ignore = false;
            if (paramlist.Length > 0 && paramlist[0] is bool)
            {
                ignore = (bool)paramlist[0];
            }
            return ignore;
        }

        /// <summary>
        /// Resolves a group selection, either one group number or "n THROUGH m", into group ids
        /// wrapped in a Group-typed ChannelOrGroupSet.
        /// </summary>
        protected override object EvalGroupSet(ParseTree tree, params object[] paramlist)
        {
            var commandTree = tree as CommandTree;
            var ignore = GetIgnoreFlagFromParamList(paramlist);

            var groupIds = new List<int>();

            // first node is always a group
            if (Nodes.Count < 1 || Nodes[0].Token.Type != TokenType.Group)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing group set, no initial selection"));
            }

            // In preview, a group set with at most two children resolves nothing and returns an
            // empty id list, so a partly typed group leaves the controller untouched.
            if (ignore && Nodes.Count <= 2)
            {
                // this is a no-op
            }
            else
            {
                // this is first node of the group range
                var node1 = (ErrorReturnObject)GetValue(tree, TokenType.Group, 0);
                // The group number comes from the Group child's value, fetched by token type
                // through GetValue and cast to int.
                if (node1.IsError)
                {
                    return node1;
                }
                var node1Val = (int)node1.Value;

                var resolved = false;

                // if the second node exists and is a to then this could be the start of a range
                if (Nodes.Count == 3 && Nodes[1].Token.Type == TokenType.THROUGH && Nodes[2].Token.Type == TokenType.Number && !ignore)
                {
                    // this is the first node of the group range
                    try
                    {
                        // The range form needs exactly three children (Group, THROUGH, Number) and
                        // a false ignore flag. The end value is fetched from the Number child by
                        // token type.
                        var node3 = (ErrorReturnObject)GetValue(tree, TokenType.Number, 0);
                        if (node3.IsError)
                        {
                            // A failing end number is reported and resolved stays false, so the
                            // code below falls back to treating the start as a single group.
                            ReportPartCommandFailed(node3.Error);
                        }
                        else
                        {
                            var node3Val = (int)node3.Value;
                            // Example "Group 2 THROUGH 5": the controller returns the ids for
                            // groups 2 to 5.
                            groupIds.AddRange(commandTree.EvalData.Controller.GetGroupIdsForRange(node1Val, node3Val));
                            resolved = true;
                        }
                    }
                    catch (ObvolinCommandParseException ex)
                    {
                        // if this fails then it shouldn't matter, and should just get caught by the below
                        ReportPartCommandFailed(ex);
                    }
                }

                // Reached for the one-group form, for a range whose end failed, and for a
                // three-child range while the ignore flag is set.
                if (!resolved)
                {
                    // this is just a regular group selection
                    groupIds.AddRange(commandTree.EvalData.Controller.GetGroupIdForNumber(node1Val));
                }
            }
            // The result is always Group-typed; its Ids may be empty in the preview case above.
            var group = new ChannelOrGroupSet()
            {
                Type = ChannelOrGroupSet.Types.Group, 
                Ids = groupIds
            };
            return new ErrorReturnObject(group);
        }

        /// <summary>
        /// A set is either a bare channel or group set, or a set followed by PATTERN and a pattern
        /// description. The pattern is stored on the returned selection object.
        /// </summary>
        protected override object EvalChannelOrGroupSet(ParseTree tree, params object[] paramlist)
        {
            if (Nodes.Count != 1 && Nodes.Count != 3)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("ChannelOrGroupSet should have one or three children"));
            }

            // the first node is a channel set or group
            var retVal = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
            // Errors from the channel or group child pass straight up, before the pattern children
            // are looked at.
            if (retVal.IsError)
            {
                return retVal;
            }

            // The first child's value must be a ChannelOrGroupSet; the pattern is attached to that
            // same object.
            var selection = (ChannelOrGroupSet)retVal.Value;

            // if the second node exists then it must be a pattern expression
            if (Nodes.Count == 3)
            {
                // Both extra children are checked by token type before the description is
                // evaluated.
                if (Nodes[1].Token.Type != TokenType.PATTERN || Nodes[2].Token.Type != TokenType.PatternDescription)
                {
                    return new ErrorReturnObject(new ObvolinCommandParseException("Extra ChannelOrGroupSet nodes aren't pattern nodes"));
                }
                var pattern = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
                if (pattern.IsError)
                {
                    return pattern;
                }
                // The pattern travels with the selection object instead of being set on the
                // controller, unlike EvalPattern.
                selection.Pattern = (SelectionPattern)pattern.Value;
            }

            return new ErrorReturnObject(selection);
        }

        /// <summary>
        /// Exposes the last two-part value auto-filled by the one-index GetMajorMinorValue.
        /// </summary>
        public MajorMinorValue OverrideChannelValue
        {
            get { return overrideValue; }
            set { overrideValue = value; }
        }

        /// <summary>
        /// Returns the Number child's value, fetched by token type; EvalGroupSet casts the result
        /// to ErrorReturnObject and its value to int.
        /// </summary>
        protected override object EvalGroup(ParseTree tree, params object[] paramlist)
        {
            return GetValue(tree, TokenType.Number, 0);
        }

        /// <summary>
        /// Applies a level to the current selection, either absolutely or as a relative change.
        /// </summary>
        protected override object EvalSetLevel(ParseTree tree, params object[] paramlist)
        {
            var commandTree = tree as CommandTree;
            var ignore = GetIgnoreFlagFromParamList(paramlist);

            // During preview nothing is evaluated or applied; the node returns a null value at
            // once.
            if (ignore)
            {
                return new ErrorReturnObject(null);
            }

            // there must be    either two nodes:
            //                  left hand level
            //                  right hand level
            // or three:
            //                  left hand level
            //                  plus or minus operator
            //                  right hand level
            if (Nodes.Count < 2 || Nodes.Count > 3)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Set level should have two or three children"));
            }
            // Two children with a Level second is an absolute set. Any other shape is read as
            // relative: Nodes[1] must yield a RelativeChange and Nodes[2] a float.
            if (Nodes.Count == 2 && Nodes[1].Token.Type == TokenType.Level)
            {
                // this is a simple set
                var val = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                if (val.IsError)
                {
                    return val;
                }
                var level = (float)val.Value;
                // The level arrives already mapped by EvalLevel: FULL and AT give 1, OFF gives 0,
                // and a float goes through ScaleLevelValue.
                commandTree.EvalData.Controller.SetLevelAbsolute(level);
            }
            else
            {
                // this is a relative set
                var val1 = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                if (val1.IsError)
                {
                    return val1;
                }
                // Nodes[1] is the PlusMinus child, so its value is a RelativeChange.
                var change = (RelativeChange)val1.Value;
                var val2 = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
                if (val2.IsError)
                {
                    return val2;
                }
                var level = (float)val2.Value;
                // A decrease is sent as the negated level. Example: a level value of 0.2 with
                // MINUS becomes ChangeDimmerLevel(-0.2).
                switch (change)
                {
                    case RelativeChange.Increase:
                        commandTree.EvalData.Controller.ChangeDimmerLevel(level);
                        break;
                    case RelativeChange.Decrease:
                        commandTree.EvalData.Controller.ChangeDimmerLevel(level * -1);
                        break;
                    default:
                        return new ErrorReturnObject(new ObvolinCommandParseException("Unknown change"));
                }
            }
            return new ErrorReturnObject(null);
        }
        
        /// <summary>
        /// Turns one level child into a float for EvalSetLevel.
        /// </summary>
        protected override object EvalLevel(ParseTree tree, params object[] paramlist)
        {
            var commandTree = tree as CommandTree;
            if (Nodes.Count != 1)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Level should have exactly one child"));
            }
            // the child is a float, at or full
            float valueReturned = 0;
            // FULL and a lone AT give 1 and OFF gives 0 directly; only a typed Float passes
            // through the controller's ScaleLevelValue.
            switch (Nodes[0].Token.Type)
            {
                case TokenType.FULL:
                    valueReturned = 1f;
                    break;
                case TokenType.OFF:
                    valueReturned = 0f;
                    break;
                case TokenType.Float:
                    var val = (ErrorReturnObject)Nodes[0].Eval(tree);
                    if (val.IsError)
                    {
                        return val;
                    }
                    valueReturned = (float)val.Value;
                    valueReturned = commandTree.EvalData.Controller.ScaleLevelValue(valueReturned);
                    break;
                case TokenType.AT:
                    valueReturned = 1f;
                    break;
                default:
                    return new ErrorReturnObject(new ObvolinCommandParseException("Unknown child of level"));
            }

            return new ErrorReturnObject(valueReturned);
        }

        /// <summary>
        /// Sets or clears the controller's selection pattern, depending on the child after the
        /// keyword.
        /// </summary>
        protected override object EvalPattern(ParseTree tree, params object[] paramlist)
        {
            var commandTree = tree as CommandTree;
            var ignore = GetIgnoreFlagFromParamList(paramlist);
            // A lone keyword clears the pattern, and only when the ignore flag is false.
            if (Nodes.Count == 1)
            {
                // this is just 'Pattern'
                if (!ignore)
                {
                    commandTree.EvalData.Controller.ClearSelectionPattern();
                }
                return new ErrorReturnObject(null);
            }
            if (Nodes.Count != 2)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Pattern should have exactly two children"));
            }
            // Unlike the one-child form, these two branches do not check the ignore flag, so they
            // also act during preview.
            switch (Nodes[1].Token.Type)
            {
                case TokenType.PatternDescription:
                    var ret = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                    if (ret.IsError)
                    {
                        return ret;
                    }
                    commandTree.EvalData.Controller.SetSelectionPattern(ret.Value as SelectionPattern);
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
        /// Builds a SelectionPattern as a list of bools. Number children add entries carrying the
        /// current position value, which starts true, and DOT children flip that value. Example "2
        /// . 1" gives true, true, false.
        /// </summary>
        protected override object EvalPatternDescription(ParseTree tree, params object[] paramlist)
        {
            // Returns an empty SelectionPattern when there are no children.
            if (Nodes.Count == 0)
            {
                // just section dots is a valid command and has the same affect as no dots
                return new ErrorReturnObject(new SelectionPattern());
            }

            var pattern = new List<bool>();
            var patternPosition = true;
            for (var i = 0; i < Nodes.Count; i++)
            {
                var node = Nodes[i];
                switch (node.Token.Type)
                {
                    case TokenType.Number:
                        var retNum = (ErrorReturnObject)node.Eval(tree);
                        if (retNum.IsError)
                        {
                            return retNum;
                        }
                        var intBlock = (int)retNum.Value;
                        // A Number followed by a PatternGroup ("n IN m") is handled as one unit; i
                        // is moved past the group so it is not read again as a separate child.
                        if (i + 1 < Nodes.Count && Nodes[i + 1].Token.Type == TokenType.PatternGroup)
                        {
                            i++;
                            var retGroup = (ErrorReturnObject)Nodes[i].Eval(tree);
                            if (retGroup.IsError)
                            {
                                return retGroup;
                            }
                            var groupNum = (int)retGroup.Value;
                            // Emits groupNum entries; the first intBlock match the current
                            // position value and the rest are its opposite. Example from the
                            // start, "2 IN 5": true, true, false, false, false. The cap here
                            // counts only this group's entries.
                            for (var j = 0; j < groupNum && j < CommandController.GroupPatternCommandMaxValue; j++)
                            {
                                pattern.Add(((j < intBlock) ^ !patternPosition));
                            }
                            // The position value flips after each group, so the next block starts
                            // with the opposite value.
                            patternPosition = !patternPosition;
                        }
                        else
                        {
                            // Adds intBlock copies of the current value, stopping once the whole
                            // list reaches GroupPatternCommandMaxValue entries.
                            for (var j = 0; j < intBlock && pattern.Count < CommandController.GroupPatternCommandMaxValue; j++)
                            {
                                pattern.Add(patternPosition);
                            }
                        }
                        break;
                    case TokenType.DOT:
                        patternPosition = !patternPosition;
                        break;
                    default:
                        return new ErrorReturnObject(new ObvolinCommandParseException("Malformed Pattern decription"));
                }
            }
            var sp = new SelectionPattern(pattern);
            return new ErrorReturnObject(sp);
        }

        /// <summary>
        /// Checks that a pattern group is IN followed by a Number and returns the Number's
        /// evaluation, which EvalPatternDescription casts to int.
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
        #endregion

        #region SelectIf
        /// <summary>
        /// Selects by level range. The first child is not inspected; the second must be SelectIfAt,
        /// which yields the FloatRange passed to the controller.
        /// </summary>
        protected override object EvalSelectIf(ParseTree tree, params object[] paramlist)
        {
            CommandTree commandTree = tree as CommandTree;
            var ignore = GetIgnoreFlagFromParamList(paramlist);

            if (Nodes.Count != 2)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing select if, must have exactly two children"));
            }

            if (Nodes[1].Token.Type == TokenType.SelectIfAt)
            {
                var val = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                if (val.IsError)
                {
                    return val;
                }
                // The range is evaluated even in preview, so its errors still show, but the
                // controller is only called when the ignore flag is false.
                var selectIfRange = (FloatRange)val.Value;
                if (!ignore)
                {
                    commandTree.EvalData.Controller.SelectIf(selectIfRange);
                }
            }
            else
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing select if, must be followed by AT"));
            }
            return new ErrorReturnObject(null);
        }

        /// <summary>
        /// Copies the Min and Max of the second child's FloatRange into a fresh range. The first
        /// child is not inspected.
        /// </summary>
        protected override object EvalSelectIfAt(ParseTree tree, params object[] paramlist)
        {
            var selectIfRange = new FloatRange();
            if (Nodes.Count != 2)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Select If At should contain exactly two children"));
            }
            // This type check runs before the switch, so the switch's default case is never
            // reached.
            if (Nodes[1].Token.Type != TokenType.ShortcutAllDimmersOverZero &&
                Nodes[1].Token.Type != TokenType.SelectIfNumber &&
                Nodes[1].Token.Type != TokenType.SelectIfFromZeroRange)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Select If At child unexpected token type"));
            }
            switch (Nodes[1].Token.Type)
            {
                // The shortcut's range is fixed by EvalShortcutAllDimmersOverZero at 0.01 to 1.0.
                case TokenType.ShortcutAllDimmersOverZero:
                    var retShortcutAllDimmers = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                    if (retShortcutAllDimmers.IsError)
                    {
                        return retShortcutAllDimmers;
                    }
                    var getDimmers = (FloatRange)retShortcutAllDimmers.Value;
                    selectIfRange.Max = getDimmers.Max;
                    selectIfRange.Min = getDimmers.Min;
                    break;
                case TokenType.SelectIfNumber:
                    var retSelectIfNumber = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                    if (retSelectIfNumber.IsError)
                    {
                        return retSelectIfNumber;
                    }
                    var SNumber = (FloatRange)retSelectIfNumber.Value;
                    selectIfRange.Max = SNumber.Max;
                    selectIfRange.Min = SNumber.Min;
                    break;
                case TokenType.SelectIfFromZeroRange:
                    var retSelectIfZeroRange = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                    if (retSelectIfZeroRange.IsError)
                    {
                        return retSelectIfZeroRange;
                    }
                    var SZero = (FloatRange)retSelectIfZeroRange.Value;
                    selectIfRange.Max = SZero.Max;
                    // Min is forced to 0 again here, matching what EvalSelectIfFromZeroRange
                    // already returns.
                    selectIfRange.Min = 0.0f;
                    break;
                default:
                    return new ErrorReturnObject(new ObvolinCommandParseException("Unknown child of level"));
            }
            return new ErrorReturnObject(selectIfRange);
        }

        /// <summary>
        /// Builds a range from 0 up to the evaluated level of the second child; e.g. a level of 0.5
        /// gives 0 to 0.5. The first child is not inspected.
        /// </summary>
        protected override object EvalSelectIfFromZeroRange(ParseTree tree, params object[] paramlist)
        {
            var selectIfRange = new FloatRange();
            if (Nodes.Count != 2)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Select If From Zero Range should contain exactly two children"));
            }
            if (Nodes[1].Token.Type != TokenType.SelectIfLevel)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Select If From Zero Range unknown child"));
            }

            var retSelectIfLevel = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
            if (retSelectIfLevel.IsError)
            {
                return retSelectIfLevel;
            }
            selectIfRange.Max = (float)retSelectIfLevel.Value;
            selectIfRange.Min = 0.0f;
            return new ErrorReturnObject(selectIfRange);

        }

        /// <summary>
        /// One SelectIfLevel child gives an exact match (Min equals Max); a level followed by an
        /// end range gives Min from the level and Max from the end.
        /// </summary>
        protected override object EvalSelectIfNumber(ParseTree tree, params object[] paramlist)
        {
            var selectIfRange = new FloatRange();
            var retSinum = 0.0f;
            if (Nodes.Count != 2 && Nodes.Count != 1)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Select If Number should contain one or two children"));
            }
            if (Nodes.Count == 1 && Nodes[0].Token.Type == TokenType.SelectIfLevel)
            {
                var retSelectIfNumberLevel = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
                if (retSelectIfNumberLevel.IsError)
                {
                    return retSelectIfNumberLevel;                
                }
                retSinum = (float)retSelectIfNumberLevel.Value;
                selectIfRange.Max = retSinum;
                selectIfRange.Min = retSinum;
            }
            else if (Nodes.Count == 2 && nodes[0].Token.Type == TokenType.SelectIfLevel && Nodes[1].Token.Type == TokenType.SelectIfEndRange)
            {
                // Example "20 THRU": Min comes from the level and Max is 1 from the lone THROUGH
                // in EvalSelectIfEndRange. Min is not checked against Max.
                var retSinum1 = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
                if (retSinum1.IsError)
                {
                    return retSinum1;
                }
                selectIfRange.Min = (float)retSinum1.Value;
                var retSinum2 = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                if (retSinum2.IsError)
                {
                    return retSinum2;
                }
                selectIfRange.Max = (float)retSinum2.Value;
            }
            else
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Select If Number could not parse, an invalid token or token order was provided"));
            }

            return new ErrorReturnObject(selectIfRange);
        }

        /// <summary>
        /// Mirrors EvalLevel without the AT case: FULL gives 1, OFF gives 0, and a Float is passed
        /// through ScaleLevelValue.
        /// </summary>
        protected override object EvalSelectIfLevel(ParseTree tree, params object[] paramlist)
        {
            var commandTree = tree as CommandTree;
            if (Nodes.Count != 1)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Select If Level should have exactly one child"));
            }

            // the child is a float, off or full

            float valueReturned = 0;
            switch (Nodes[0].Token.Type)
            {
                case TokenType.FULL:
                    valueReturned = 1f;
                    break;
                case TokenType.OFF:
                    valueReturned = 0f;
                    break;
                case TokenType.Float:
                    var val = (ErrorReturnObject)Nodes[0].Eval(tree);
                    if (val.IsError)
                    {
                        return val;
                    }
                    valueReturned = (float)val.Value;
                    valueReturned = commandTree.EvalData.Controller.ScaleLevelValue(valueReturned);
                    break;
                default:
                    return new ErrorReturnObject(new ObvolinCommandParseException("Unknown child of level"));
            }

            return new ErrorReturnObject(valueReturned);
        }

        /// <summary>
        /// Returns the upper bound of a select-if range as a float.
        /// </summary>
        protected override object EvalSelectIfEndRange(ParseTree tree, params object[] paramlist)
        {
            var selectIfEnd = 0.0f;
            
            if (Nodes.Count != 1 && Nodes.Count != 2)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Select If End Range should have one or two children"));
            }

            // the child is either 
            // through 
            // or
            // through followed by a level

            if (Nodes.Count == 1 && Nodes[0].Token.Type == TokenType.THROUGH)
            {
                // A THROUGH with no level after it leaves the top end open at 1, the same value
                // FULL gives.
                selectIfEnd = 1f;
            }
            else if (Nodes.Count == 2 && Nodes[1].Token.Type == TokenType.SelectIfLevel)
            {
                // In the two-child form only the second child is checked; the first is assumed to
                // be THROUGH.
                var retSIELevel = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                if (retSIELevel.IsError)
                {
                    return retSIELevel;
                }
                selectIfEnd = (float)retSIELevel.Value;
            }
            else
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Select If End Range did find a valid parse token type"));
            }

            return new ErrorReturnObject(selectIfEnd);
        }

        /// <summary>
        /// Ignores its children and returns a fixed range from 0.01 to 1.0.
        /// </summary>
        protected override object EvalShortcutAllDimmersOverZero(ParseTree tree, params object[] paramlist)
        {
            return new ErrorReturnObject(new FloatRange { Min = 0.01f, Max = 1.0f });
        }

        #endregion

        /// <summary>
        /// Copy and move share one evaluator; EvalMoveOrCopy tells them apart by the first child's
        /// token type.
        /// </summary>
        protected override object EvalCopy(ParseTree tree, params object[] paramlist)
        {
            return EvalMoveOrCopy(tree, paramlist);
        }

        protected override object EvalMove(ParseTree tree, params object[] paramlist)
        {
            return EvalMoveOrCopy(tree, paramlist);
        }

        /// <summary>
        /// Resolves a cue source and destination, then moves or copies the selected cues. The check
        /// uses the tree-wide PreviewExecute rather than the ignore flag, so in preview no move or
        /// copy in the line runs, including earlier sub-commands.
        /// </summary>
        protected object EvalMoveOrCopy(ParseTree tree, params object[] paramlist)
        {
            var controller = ((CommandTree)tree).EvalData.Controller;
            var preview = ((CommandTree)tree).EvalData.PreviewExecute;

            if (Nodes.Count != 2)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing copy or move, must have exactly two children"));
            }

            // Evaluating this child also selects the source cues and sets edit handles in the
            // controller, through EvalCueSourceAndDestination, even when preview later skips the
            // operation.
            if (Nodes[1].Token.Type == TokenType.PlaybackCueSourceAndDestination)
            {
                var retVal = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                if (retVal.IsError)
                {
                    return retVal;
                }

                var destination = (CopyCueDestination)retVal.Value;

                if (!preview)
                {
                    // Any first child other than MOVE is treated as a copy.
                    if (Nodes[0].Token.Type == TokenType.MOVE)
                    {
                        controller.MovePlaybackCues(destination.PlaybackId, destination.CueId, destination.CueNumber);
                    }
                    else
                    {
                        controller.CopyPlaybackCues(destination.PlaybackId, destination.CueId, destination.CueNumber);
                    }
                }
            }
            else 
            {
                return new ErrorReturnObject(new ObvolinCommandParseException(string.Format("Error parsing {0} command, must be followed by cue selection", Nodes[0].Token.Type)));
            }

            return new ErrorReturnObject(null);
        }

        /// <summary>
        /// Expects three children. Nodes[1] yields the playback id as an int, and Nodes[2], a
        /// CueSourceAndDestination, is evaluated with that id appended to the parameters.
        /// </summary>
        protected override object EvalPlaybackCueSourceAndDestination(ParseTree tree, params object[] paramlist)
        {
            var ignore = GetIgnoreFlagFromParamList(paramlist);
            if (Nodes.Count != 3)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing playback cue source and destination, must have at least three children"));
            }

            var retVal = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
            if (retVal.IsError)
            {
                return retVal;
            }

            if (!(retVal.Value is int))
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing playback cue source and destination, cannot parse playback number"));
            }
            var playbackId = (int)retVal.Value;

            if (Nodes[2].Token.Type != TokenType.CueSourceAndDestination)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing playback cue source and destination, cannot parse cue source or destination"));
            }

            // The id reaches paramlist[1], where GetPlaybackIdFromParamList reads it, only when
            // exactly one parameter (the ignore flag) came in; with none, it lands at index 0 and
            // the getter returns 0.
            return Nodes[2].Eval(tree, paramlist.Concat(Enumerable.Repeat((object)playbackId, 1)).ToArray());
        }

        /// <summary>
        /// Returns 0 when there are fewer than two parameters or the second is not an int;
        /// otherwise it returns that int as the playback id.
        /// </summary>
        private int GetPlaybackIdFromParamList(params object[] paramlist)
        {
            if (paramlist.Length < 2 || !(paramlist[1] is int))
            {
                return 0;
            }
            return (int)paramlist[1];
        }
        
        /// <summary>
        /// Value built by EvalCueDestination and read by EvalMoveOrCopy. It holds the target
        /// playback, the id the controller found for the cue number, and the cue number itself.
        /// </summary>
        private struct CopyCueDestination
        {
            public int PlaybackId;
            public int CueId;
            /// <summary>
            /// Stays -1 when the destination names no cue; see EvalCueDestination.
            /// </summary>
            public float CueNumber;

            public CopyCueDestination(int playbackId, int cueId, float cueNumber)
            {
                this.PlaybackId = playbackId;
                this.CueId = cueId;
                this.CueNumber = cueNumber;
            }
        }

        /// <summary>
        /// Evaluates the source cue selection, hands it to the controller, then evaluates the
        /// destination child and returns its CopyCueDestination.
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

            var retVal = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
            if (retVal.IsError)
            {
                return retVal;
            }

            if (!(retVal.Value is RecordCueDestination))
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing playback cue source, cannot get list of cues"));
            }
            // The selection's cues are split into existing cue ids and cue numbers with no cue
            // yet; only the ids are used here.
            var cueSelection = (RecordCueDestination)retVal.Value;
            var playbackId = GetPlaybackIdFromParamList(paramlist);
            var ignore = GetIgnoreFlagFromParamList(paramlist);
            var controller = ((CommandTree)tree).EvalData.Controller;
            // Source selection and edit handles are set before the destination child's type is
            // checked, so they are already in the controller when a malformed destination returns
            // an error.
            controller.SelectPlaybackCuesForCopy(playbackId, cueSelection.CueIds, ignore);
            controller.SetPlaybackEditHandles(playbackId, cueSelection.CueIds);

            if (Nodes[2].Token.Type != TokenType.CueDestination)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing cue source and destination, error parsing destination"));
            }

            return Nodes[2].Eval(tree, paramlist);
        }

        /// <summary>
        /// Children alternate: even indexes are CueSet ranges and odd indexes are AND or NOT.
        /// Results fold left to right into existing cue ids and cue numbers that have no cue yet.
        /// Example "1 THRU 5 NOT 3": the ids of cues 1 to 5 minus those of cue 3.
        /// </summary>
        protected override object EvalCueSelection(ParseTree tree, params object[] paramlist)
        {
            var controller = ((CommandTree)tree).EvalData.Controller;

            var playbackId = GetPlaybackIdFromParamList(paramlist);

            IEnumerable<int> cueIds = Enumerable.Empty<int>();
            IEnumerable<float> cueNumbers = Enumerable.Empty<float>();
            for (var i = 0; i < Nodes.Count; i += 2)
            {
                var retVal = (ErrorReturnObject)Nodes[i].Eval(tree, paramlist);
                if (retVal.IsError)
                {
                    // When a "cue THROUGH cue" set fails, LastCueSelection is adjusted. Text
                    // already holding "THRO" is cut just after the last "THRO ", so "1 THRO 5"
                    // becomes "1 THRO "; otherwise " THRO " is appended.
                    if (Nodes[i].Token.Type == TokenType.CueSet &&
                        Nodes[i].Nodes.Count == 3 &&
                        Nodes[i].Nodes[1].Token.Type == TokenType.THROUGH &&
                        Nodes[i].Nodes[2].Token.Type == TokenType.Cue)
                    {
                        if (controller.LastCueSelection.Contains("THRO"))
                        {
                            // Get rid of the Through operator after a syntax error.
                            controller.LastCueSelection = controller.LastCueSelection.Remove(controller.LastCueSelection.LastIndexOf("THRO") + "THRO ".Length);
                        }
                        else
                        {
                            controller.LastCueSelection += " THRO ";
                        }
                    }
                    if (Nodes[i].Token.Type == TokenType.CueSet &&
                        Nodes[i].Nodes.Count == 1)
                    {
                        // A failing single-cue set clears LastCueSelection.
                        controller.LastCueSelection = string.Empty;
                    }
                    return retVal;
                }

                // Each CueSet evaluates to a FloatRange (see EvalCueSet); any other value is an
                // error.
                var range = retVal.Value as FloatRange;
                if (range == null)
                {
                    return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing cue selection, cannot parse cue range"));
                }

                if (i == 0)  // first element in the chain
                {
                    // The controller is queried for both lists on each range; Union and Except
                    // below are deferred, so the combined sequences are only computed when a
                    // consumer enumerates them.
                    cueIds = controller.GetCueIdsFromRange(playbackId, range.Min, range.Max);
                    cueNumbers = controller.GetNotExistingCueNumbersFromRange(playbackId, range.Min, range.Max);
                    // LastCueSelection holds the text of only the most recent range, not the whole
                    // expression.
                    controller.LastCueSelection = range.ToString();
                }
                else
                {
                    switch (Nodes[i - 1].Token.Type)
                    {
                        case TokenType.AND:
                            cueIds = cueIds.Union(controller.GetCueIdsFromRange(playbackId, range.Min, range.Max));
                            cueNumbers = cueNumbers.Union(controller.GetNotExistingCueNumbersFromRange(playbackId, range.Min, range.Max));
                            controller.LastCueSelection = range.ToString();
                            break;
                        case TokenType.NOT:
                            cueIds = cueIds.Except(controller.GetCueIdsFromRange(playbackId, range.Min, range.Max));
                            cueNumbers = cueNumbers.Except(controller.GetNotExistingCueNumbersFromRange(playbackId, range.Min, range.Max));
                            controller.LastCueSelection = range.ToString();
                            break;
                        default:
                            return new ErrorReturnObject(new ObvolinCommandParseException(string.Format("Error parsing cue selection, unexpected range operator: {0}", Nodes[i - 1].Token.Type)));
                    }
                }
            }

            // The destination carries the playback id used for every range query together with
            // both combined sequences.
            return new ErrorReturnObject(new RecordCueDestination(playbackId, cueIds, cueNumbers));
        }

        /// <summary>
        /// Reads an optional playback and cue from the destination children. A Playback child
        /// replaces the inherited playback id, a Cue child sets the cue number, and the keyword
        /// tokens are skipped.
        /// </summary>
        protected override object EvalCueDestination(ParseTree tree, params object[] paramlist)
        {
            var controller = ((CommandTree)tree).EvalData.Controller;
            var playbackId = GetPlaybackIdFromParamList(paramlist);
            // Sentinel kept when no Cue child is present; it is still passed to GetCueIdFromNumber
            // below.
            float cueNumber = -1;

            foreach (var node in Nodes)
            {
                switch (node.Token.Type)
                {
                    case TokenType.Playback:
                    case TokenType.Cue:
                        var retVal = (ErrorReturnObject)node.Eval(tree, paramlist);
                        if (retVal.IsError)
                        {
                            return retVal;
                        }
                        if (node.Token.Type == TokenType.Playback)
                        {
                            if (!(retVal.Value is int))
                            {
                                return new ErrorReturnObject(new ObvolinCommandParseException(string.Format("Error parsing cue destination, could not read playback ID, received: {0}", retVal.Value)));
                            }
                            // A later Playback child overrides an earlier one and the id from
                            // paramlist.
                            playbackId = (int)retVal.Value;
                        }
                        else 
                        {
                            if (!(retVal.Value is float))
                            {
                                return new ErrorReturnObject(new ObvolinCommandParseException(string.Format("Error parsing cue destination, could not read cue number, received: {0}", retVal.Value)));
                            }
                            cueNumber = (float)retVal.Value;
                        }
                        break;
                    case TokenType.PLAYBACK:
                    case TokenType.CUE:
                    case TokenType.AT:
                        break;
                    default:
                        return new ErrorReturnObject(new ObvolinCommandParseException(string.Format("Error parsing optional cue selection, unexpected token: {0}", node.Token.Type)));
                }
            }

            // The cue id is looked up on the final playback id, after every child has been read.
            return new ErrorReturnObject(new CopyCueDestination(playbackId, controller.GetCueIdFromNumber(playbackId, cueNumber), cueNumber));
        }

        /// <summary>
        /// Builds a FloatRange from one cue or from "cue THROUGH cue". The middle child is not
        /// checked.
        /// </summary>
        protected override object EvalCueSet(ParseTree tree, params object[] paramlist)
        {
            var retVal = new FloatRange();

            switch (Nodes.Count)
            {
                case 3:
                {
                        var max = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
                        if (max.IsError)
                        {
                            return max;
                        }
                        retVal.Max = (float)max.Value;
                        // The three-child case sets Max from the third child and then jumps to
                        // case 1 to set Min from the first. Example "2 THRU 7" gives Min 2, Max 7;
                        // a single cue sets only Min.
                        goto case 1;
                    }
                case 1:
                    {
                        var min = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
                        if (min.IsError)
                        {
                            return min;
                        }
                        retVal.Min = (float)min.Value;
                        break;
                    }
                default:
                    return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing cue range, must have one or three children"));
            }

            return new ErrorReturnObject(retVal);
        }

        /// <summary>
        /// Returns the Float child's evaluation, fetched by token type, unchanged; a null result
        /// becomes an error result.
        /// </summary>
        protected override object EvalCue(ParseTree tree, params object[] paramlist)
        {
            var playbackCueNum = GetValue(tree, TokenType.Float, 0);

            if (playbackCueNum == null)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing cue number as a float value"));
            }

            return playbackCueNum;
        }

        /// <summary>
        /// Turns the playback number the user typed into the controller's internal playback id.
        /// </summary>
        protected override object EvalPlayback(ParseTree tree, params object[] paramlist)
        {
            var eval = (CommandTree)tree;

            var playbackId = (ErrorReturnObject)GetValue(tree, TokenType.Number, 0);

            if (playbackId.IsError)
            {
                return playbackId;
            }

            if (!(playbackId.Value is int))
            {
                new ErrorReturnObject(new ObvolinCommandParseException("Error parsing playback user number as an integer value"));
            }

            return new ErrorReturnObject(eval.EvalData.Controller.GetPlaybackIdFromUserNumber((int)playbackId.Value));
        }

        /// <summary>
        /// Three shapes are accepted: "TIME cue-times" sets programmer times, "cue TIME cue-times"
        /// sets times for one cue, and "TIME FIXTURE times" sets programmer fixture times.
        /// Parameters are always evaluated; the controller is only called when the ignore flag is
        /// false.
        /// </summary>
        protected override object EvalTimeCommand(ParseTree tree, params object[] paramlist)
        {
            if (Nodes.Count == 2)
            {
                if (Nodes[0].Token.Type == TokenType.TIME && Nodes[1].Token.Type == TokenType.CueTimeParams)
                {
                    var retVal = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                    if (retVal.IsError)
                    {
                        return retVal;
                    }

                    if (!GetIgnoreFlagFromParamList(paramlist))
                    {
                        ((CommandTree)tree).EvalData.Controller.SetProgrammerTimes((CueTimeParams)retVal.Value);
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
                // The cue form puts the CueId child first, before TIME.
                if (Nodes[0].Token.Type == TokenType.CueId && Nodes[1].Token.Type == TokenType.TIME && Nodes[2].Token.Type == TokenType.CueTimeParams)
                {
                    // The time parameters are evaluated before the cue id, so a bad time is
                    // reported ahead of a bad cue.
                    var retVal = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
                    if (retVal.IsError)
                    {
                        return retVal;
                    }

                    var retValCueId = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
                    if (retValCueId.IsError)
                    {
                        return retValCueId;
                    }

                    // The cue is identified by the float cue number that EvalCueId returns.
                    var cueId = (float)retValCueId.Value;

                    var cueTimeParams = (CueTimeParams)retVal.Value;

                    if (!GetIgnoreFlagFromParamList(paramlist))
                    {
                        ((CommandTree)tree).EvalData.Controller.SetCueTimes(cueTimeParams, cueId);
                        return new ErrorReturnObject(null);
                    }
                }
                else if (Nodes[0].Token.Type == TokenType.TIME && Nodes[1].Token.Type == TokenType.FIXTURE && Nodes[2].Token.Type == TokenType.TimeParams)
                {
                    var retVal = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
                    if (retVal.IsError)
                    {
                        return retVal;
                    }

                    var timeParams = (TimeParams)retVal.Value;

                    if (!GetIgnoreFlagFromParamList(paramlist))
                    {
                        ((CommandTree)tree).EvalData.Controller.SetProgrammerFixtureTimes(timeParams);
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
             
            // Reached when the ignore flag suppressed the controller call in one of the valid
            // shapes.
            return new ErrorReturnObject(null);
        }

        /// <summary>
        /// Builds TimeParams from a TimeValues child and an optional attribute selector. With no
        /// selector every channel is used; an Ipcgbes selector gives a mask, and a WheelAts
        /// selector gives a name string.
        /// </summary>
        protected override object EvalTimeParams(ParseTree tree, params object[] paramlist)
        {
            // TIME command, Includes TimeValues (and is parsed by it)
            
            if (Nodes.Count == 1)
            {
                // For now, we have to use all channels ...
                if (Nodes[0].Token.Type == TokenType.TimeValues)
                {
                    var retVal = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
                    if (retVal.IsError)
                    {
                        return retVal;
                    }
                    var attributeList = (TimeValues.TimeValues)retVal.Value;
                    // With no selector child the times apply to the AllChannels mask.
                    var channelMask = AcwRecordMask.AllChannels;

                    var timeParams = new TimeValues.TimeParams(channelMask, attributeList);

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
                        var retVal1 = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
                        if (retVal1.IsError)
                        {
                            return retVal1;
                        }

                        var retVal2 = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                        if (retVal2.IsError)
                        {
                            return retVal2;
                        }

                        var timeValuesList = (TimeValues.TimeValues)retVal2.Value;

                        if (Nodes[0].Token.Type == TokenType.Ipcgbes)
                        {
                            // Ipcgbes evaluates to an AcwRecordMask, which selects the mask-based
                            // TimeParams constructor.
                            var channelMask = (AcwRecordMask)retVal1.Value;
                            var timeParams = new TimeValues.TimeParams(channelMask, timeValuesList);

                            return new ErrorReturnObject(timeParams);
                        }
                        else if (Nodes[0].Token.Type == TokenType.WheelAts)
                        {
                            // WheelAts evaluates to a string name, which selects the string-based
                            // TimeParams constructor.
                            var channelRange = (String)retVal1.Value;
                            var timeParams = new TimeValues.TimeParams(channelRange, timeValuesList);

                            return new ErrorReturnObject(timeParams);
                        }
                        else
                        {
                            return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeParams had invalid nodes."));
                        }
                    }
                }
                // Reached when the second child is not TimeValues or the first is neither selector
                // type.
                return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeParams had invalid nodes."));
            }
            else
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeParams had wrong number of nodes."));
            }
        }

        protected override object EvalTimeValues(ParseTree tree, params object[] paramlist)
        {
            // Can contain either:
            // 1) 1 node: one TimeRange for fade time.
            // 2) 3 nodes: Fade and Delay Time Ranges, in natural fade then delay order.
            // 3) 2 nodes: DelayOnly Time Range (formated as /fadeTime).
            if (Nodes.Count == 1 || Nodes.Count == 3)
            {
                if (Nodes[0].Token.Type == TokenType.TimeRange)
                {
                    if (Nodes.Count == 1)
                    {
                        // One TimeRange child sets only FadeTime; DelayTime stays as new
                        // TimeValues() left it.
                        var retValTimeRange = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);

                        if (retValTimeRange.IsError)
                        {
                            return retValTimeRange;
                        }
                        var fadeTime = (TimeRange)retValTimeRange.Value;
                        var returnTimeRange = new TimeValues.TimeValues();
                        returnTimeRange.FadeTime = fadeTime;
                        return new ErrorReturnObject(returnTimeRange);
                    }
                    else if (Nodes.Count == 3)
                    {
                        var retValTimeRangeFade = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);

                        if (retValTimeRangeFade.IsError)
                        {
                            return retValTimeRangeFade;
                        }
                        // The middle child is evaluated only for its error check. EvalSlash
                        // returns a null value for a lone AT and throws otherwise.
                        var retValTimeDelay = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);

                        if (retValTimeDelay.IsError)
                        {
                            return retValTimeDelay;
                        }

                        var retValTimeRangeDelay = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);

                        if (retValTimeRangeDelay.IsError)
                        {
                            return retValTimeRangeDelay;
                        }

                        var returnTimeRange = new TimeValues.TimeValues();
                        
                        var fadeTime = (TimeRange)retValTimeRangeFade.Value;
                        var delayTime = (TimeRange)retValTimeRangeDelay.Value;

                        // Null ranges are skipped, so a missing fade or delay leaves that field at
                        // its initial value.
                        if (fadeTime != null)
                        {
                            returnTimeRange.FadeTime = fadeTime;
                        }
                        if (delayTime != null)
                        {
                            returnTimeRange.DelayTime = delayTime;
                        }

                        return new ErrorReturnObject(returnTimeRange);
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
            else if (Nodes.Count == 2)
            {
                // The only time we should be getting two nodes is if we have the DelayOnly case.
                if (Nodes[0].Token.Type == TokenType.Slash)
                {
                    if (Nodes[1].Token.Type == TokenType.TimeRange)
                    {
                        // Looks like we have a DelayOnly time range. So we should set this up as such.
                        var retVal = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
                        if (retVal.IsError)
                        {
                            return retVal;
                        }

                        var retValTimeRange = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
                        
                        if (retValTimeRange.IsError)
                        {
                            return retValTimeRange;
                        }

                        var returnTimeRange = new TimeValues.TimeValues();

                        var delayTime = (TimeRange)retValTimeRange.Value;
                        returnTimeRange.DelayTime = delayTime;
                        return new ErrorReturnObject(returnTimeRange);
                    }
                    else
                    {
                        return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeValues for 2 nodes should be in form Slash TimeRange."));
                    }
                }
                else
                {
                    return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeValues for 2 nodes should be in form Slash TimeRange."));
                }
            }
            else
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeValues had wrong number of nodes."));
            }
        }

        /// <summary>
        /// Cue-level twin of EvalTimeValues with the same one-, two- and three-child shapes. Every
        /// range must be a single time, meaning a zero TimeSpan, not a start-to-end span.
        /// </summary>
        protected override object EvalCueTimeValues(ParseTree tree, params object[] paramlist)
        {
            // Can contain either:
            // 1) 1 node: one CueTimeRange for fade time.
            // 2) 3 nodes: Fade and Delay CueTime Ranges, in natural fade then delay order.
            // 3) 2 nodes: DelayOnly CueTime Range (formated as /fadeTime).
            if (Nodes.Count == 1 || Nodes.Count == 3)
            {
                if (Nodes[0].Token.Type == TokenType.CueTimeRange)
                {
                    if (Nodes.Count == 1)
                    {
                        var retValTimeRange = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);

                        if (retValTimeRange.IsError)
                        {
                            return retValTimeRange;
                        }
                        var fadeTime = (TimeRange)retValTimeRange.Value;

                        // EvalCueTimeRange already rejects a non-zero TimeSpan, so this check
                        // repeats that rule for values that reach here.
                        if (fadeTime.TimeSpan != TimeSpan.Zero)
                        {
                            return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues had a time range value returned, which is not valid for a Global playback time."));
                        }

                        var returnTimeRange = new TimeValues.TimeValues();
                        returnTimeRange.FadeTime = fadeTime;
                        return new ErrorReturnObject(returnTimeRange);
                    }
                    else if (Nodes.Count == 3)
                    {
                        var retValTimeRangeFade = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);

                        if (retValTimeRangeFade.IsError)
                        {
                            return retValTimeRangeFade;
                        }
                        var retValTimeDelay = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);

                        if (retValTimeDelay.IsError)
                        {
                            return retValTimeDelay;
                        }

                        var retValTimeRangeDelay = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);

                        if (retValTimeRangeDelay.IsError)
                        {
                            return retValTimeRangeDelay;
                        }

                        var returnTimeRange = new TimeValues.TimeValues();

                        var fadeTime = (TimeRange)retValTimeRangeFade.Value;

                        // Fade and delay are both checked before either is stored, so a bad delay
                        // stops the whole value.
                        if (fadeTime.TimeSpan != TimeSpan.Zero)
                        {
                            return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues had a fade time range value returned, which is not valid for a Global playback time."));
                        }

                        var delayTime = (TimeRange)retValTimeRangeDelay.Value;

                        if (delayTime.TimeSpan != TimeSpan.Zero)
                        {
                            return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues had a delay time range value returned, which is not valid for a Global playback time."));
                        }

                        returnTimeRange.DelayTime = delayTime;
                        returnTimeRange.FadeTime = fadeTime;

                        return new ErrorReturnObject(returnTimeRange);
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
            else if (Nodes.Count == 2)
            {
                // The only time we should be getting two nodes is if we have the DelayOnly case.
                if (Nodes[0].Token.Type == TokenType.Slash)
                {
                    if (Nodes[1].Token.Type == TokenType.CueTimeRange)
                    {
                        // Looks like we have a DelayOnly time range. So we should set this up as such.
                        var retVal = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
                        if (retVal.IsError)
                        {
                            return retVal;
                        }

                        var retValTimeRange = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);

                        if (retValTimeRange.IsError)
                        {
                            return retValTimeRange;
                        }

                        var returnTimeRange = new TimeValues.TimeValues();

                        var delayTime = (TimeRange)retValTimeRange.Value;

                        // The delay-only form keeps the same zero-TimeSpan rule as the other
                        // shapes.
                        if (delayTime.TimeSpan != TimeSpan.Zero)
                        {
                            return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues had a single delay time range value returned, which is not valid for a Global playback time."));
                        }

                        returnTimeRange.DelayTime = delayTime;
                        return new ErrorReturnObject(returnTimeRange);
                    }
                    else
                    {
                        return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeValues for 2 nodes should be in form Slash CueTimeRange."));
                    }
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

        protected override object EvalTimeRange(ParseTree tree, params object[] paramlist)
        {
            // Can contain either:
            // 1) 1 child: OFF - This should return a TimeRange.OFF.
            // 2) 1 child: Float - Which Sets TimeRange Range Var as Max and Min
            // 3) 3 children: Float THROUGH Float - Which Sets TimeRange vars as Min and Max
            if (Nodes.Count == 1)
            {
                // OFF yields a TimeRange built with no arguments.
                if (Nodes[0].Token.Type == TokenType.OFF)
                {
                    var returnTimeRange = new Weltezo.Titan.Controllers.CommandParser.TimeValues.TimeRange();
                    return new ErrorReturnObject(returnTimeRange);
                }
                else if (Nodes[0].Token.Type == TokenType.Float)
                {
                    var retVal = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
                    
                    if (retVal.IsError)
                    {
                        return retVal;
                    }

                    // A single float gives a one-value range through the single-argument
                    // constructor.
                    Weltezo.Titan.Controllers.CommandParser.TimeValues.TimeRange returnTimeRange = new Weltezo.Titan.Controllers.CommandParser.TimeValues.TimeRange((float)retVal.Value);
                    return new ErrorReturnObject(returnTimeRange);
                }
                else
                {
                    return new ErrorReturnObject(new ObvolinCommandParseException("EvalTimeRange had invalid first node type."));
                }
            }
            else if (Nodes.Count == 3)
            {
                // Example "2 THRU 5": the first and third children are evaluated as floats and
                // passed as start 2 and end 5.
                if (Nodes[0].Token.Type == TokenType.Float && Nodes[1].Token.Type == TokenType.THROUGH && Nodes[2].Token.Type == TokenType.Float)
                {
                    var retValTimeStart = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);
                    if (retValTimeStart.IsError)
                    {
                        return retValTimeStart;
                    }

                    var retValTimeEnd = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);
                    if (retValTimeEnd.IsError)
                    {
                        return retValTimeEnd;
                    }

                    Weltezo.Titan.Controllers.CommandParser.TimeValues.TimeRange returnTimeRange = new Weltezo.Titan.Controllers.CommandParser.TimeValues.TimeRange((float)retValTimeStart.Value, (float)retValTimeEnd.Value);

                    return new ErrorReturnObject(returnTimeRange);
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
        /// Like EvalTimeRange but without the THROUGH form; a float that yields a non-zero TimeSpan
        /// is refused.
        /// </summary>
        protected override object EvalCueTimeRange(ParseTree tree, params object[] paramlist)
        {
            // Can contain either:
            // 1) 1 child: OFF - This should return a TimeRange.OFF.
            // 2) 1 child: Float - Which Sets TimeRange Range Var as Max and Min
            if (Nodes.Count == 1)
            {
                if (Nodes[0].Token.Type == TokenType.OFF)
                {
                    var returnTimeRange = new Weltezo.Titan.Controllers.CommandParser.TimeValues.TimeRange();
                    return new ErrorReturnObject(returnTimeRange);
                }
                else if (Nodes[0].Token.Type == TokenType.Float)
                {
                    var retVal = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);

                    if (retVal.IsError)
                    {
                        return retVal;
                    }

                    Weltezo.Titan.Controllers.CommandParser.TimeValues.TimeRange returnTimeRange = new Weltezo.Titan.Controllers.CommandParser.TimeValues.TimeRange((float)retVal.Value);
                    if (returnTimeRange.TimeSpan != TimeSpan.Zero)
                    {
                        return new ErrorReturnObject(new ObvolinCommandParseException("EvalCueTimeRange returned a range of time rather than a single value - this is not valid for Playback selections."));
                    }
                    return new ErrorReturnObject(returnTimeRange);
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
        /// Accepts exactly CUE followed by a Float and returns that float as the cue number.
        /// </summary>
        protected override object EvalCueId(ParseTree tree, params object[] paramlist)
        {
            if (Nodes.Count == 2)
            {
                if (Nodes[0].Token.Type == TokenType.CUE && Nodes[1].Token.Type == TokenType.Float)
                {
                    var cueNumber = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);

                    if (cueNumber.IsError)
                    {
                        return cueNumber;
                    }
                    
                    return new ErrorReturnObject((float)cueNumber.Value);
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
        /// Wraps one CueTimeValues, or two joined by AND, in a CueTimeParams built with one or two
        /// value sets.
        /// </summary>
        protected override object EvalCueTimeParams(ParseTree tree, params object[] paramlist)
        {
            // Set it up
            if (Nodes.Count == 1)
            {
                if (Nodes[0].Token.Type == TokenType.CueTimeValues)
                {
                    var retValListA = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);

                    if (retValListA.IsError)
                    {
                        return retValListA;
                    }

                    var cueTimeParams = new CueTimeParams((TimeValues.TimeValues)retValListA.Value);

                    return new ErrorReturnObject(cueTimeParams);
                }
                else
                {
                    return new ErrorReturnObject(new ObvolinCommandParseException("Invalid token passed into EvalCueTimeParams."));
                }
            }
            else if (Nodes.Count == 3)
            {
                if (Nodes[0].Token.Type == TokenType.CueTimeValues && Nodes[1].Token.Type == TokenType.AND && Nodes[2].Token.Type == TokenType.CueTimeValues)
                {
                    var retValListA = (ErrorReturnObject)Nodes[0].Eval(tree, paramlist);

                    if (retValListA.IsError)
                    {
                        return retValListA;
                    }

                    var retValListB = (ErrorReturnObject)Nodes[2].Eval(tree, paramlist);

                    if (retValListB.IsError)
                    {
                        return retValListB;
                    }

                    var cueTimeParams = new CueTimeParams((TimeValues.TimeValues)retValListA.Value, (TimeValues.TimeValues)retValListB.Value);

                    return new ErrorReturnObject(cueTimeParams);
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
        /// Maps its single attribute token to one AcwRecordMask value for EvalTimeParams; an
        /// unknown token or any other child count gives an error.
        /// </summary>
        protected override object EvalIpcgbes(ParseTree tree, params object[] paramlist)
        {
            // Return a channelMask of the attributes we need.
            if (Nodes.Count == 1)
            {
                switch (Nodes[0].Token.Type)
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
        /// Returns the wheel token's name as a string, which EvalTimeParams passes to the
        /// string-based TimeParams constructor.
        /// </summary>
        protected override object EvalWheelAts(ParseTree tree, params object[] paramlist)
        {
            // Return the name of the wheel we need.
            if (Nodes.Count == 1)
            {
                switch (Nodes[0].Token.Type)
                {
                    case TokenType.ATA:
                        return new ErrorReturnObject("ATA");
                    case TokenType.ATB:
                        return new ErrorReturnObject("ATB");
                    case TokenType.ATC:
                        return new ErrorReturnObject("ATC");
                    default:
                        return new ErrorReturnObject(new ObvolinCommandParseException("Unknown wheel type passed into EvalWheelAts."));
                }
            }
            return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of tokens passed into EvalWheelAts."));
        }

        /// <summary>
        /// Valid only as a single AT child, which yields a null value. Anything else throws rather
        /// than returning an error; unless an enclosing evaluator catches it, it reaches the catch
        /// in EvalStart.
        /// </summary>
        protected override object EvalSlash(ParseTree tree, params object[] paramlist)
        {
            if (Nodes.Count == 1 && Nodes[0].Token.Type == TokenType.AT)
            {
                return new ErrorReturnObject(null);
            }
            throw new ObvolinCommandParseException("Slash contained more than the terminal AT command");
        }

        /// <summary>
        /// Records into cues. The cue selection child is at index 1, or at 2 when Nodes[1] is AT,
        /// and a trailing REPLACE sets the replace flag. Example "RECORD AT selection REPLACE":
        /// four children, index 2, replace true.
        /// </summary>
        protected override object EvalRecord(ParseTree tree, params object[] paramlist)
        {
            if (Nodes.Count != 2 && Nodes.Count != 3 && Nodes.Count != 4)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of tokens passed into EvalRecord."));
            }

            // index of the record cue object
            int playbackSelectionIndex = 1;

            // The index moves past AT when there are three or more children.
            if (Nodes.Count >= 3 && Nodes[1].Token.Type == TokenType.AT)
            {
                // With AT in second place the selection shifts one position to the right.
                playbackSelectionIndex = 2;
            }

            var retVal = (ErrorReturnObject)Nodes[playbackSelectionIndex].Eval(tree, paramlist);
            if (retVal.IsError)
            {
                return retVal;
            }

            if (!(retVal.Value is RecordCueDestination))
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing EvalRecord, cannot parse destination"));
            }

            var replaceFlag = false;
            if (Nodes.Count > 1 && Nodes[Nodes.Count - 1].Token.Type == TokenType.REPLACE)
            {
                replaceFlag = true;
            }

            var recordCueDestination = (RecordCueDestination)retVal.Value;
            var ignore = GetIgnoreFlagFromParamList(paramlist);
            
            var controller = ((CommandTree)tree).EvalData.Controller;
            
            // Edit handles are set even during preview, so the cues to be recorded can be shown
            // before the command runs.
            controller.SetPlaybackEditHandles(recordCueDestination.PlaybackId, recordCueDestination.CueIds);

            // Only perform the actual operation if we are not previewing as this could fail
            if(!ignore)
            {
                // The record uses CueNumbers, the selected numbers that have no cue yet, rather
                // than the existing CueIds.
                controller.PerformRecordOperation(recordCueDestination.PlaybackId, recordCueDestination.CueNumbers, replaceFlag);
            }
            
            return new ErrorReturnObject(null);
        }

        /// <summary>
        /// Same selection indexing as EvalRecord without the REPLACE child. When not ignoring, the
        /// selection must contain at least one existing cue.
        /// </summary>
        protected override object EvalUpdate(ParseTree tree, params object[] paramlist)
        {
            if (Nodes.Count != 2 && Nodes.Count != 3)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of tokens passed into EvalRecord."));
            }

            // index of the cue object
            int playbackSelectionIndex = 1;

            // Only the three-child form can have AT in second place.
            if (Nodes.Count == 3 && Nodes[1].Token.Type == TokenType.AT)
            {
                playbackSelectionIndex = 2;
            }

            var retVal = (ErrorReturnObject)Nodes[playbackSelectionIndex].Eval(tree, paramlist);
            if (retVal.IsError)
            {
                return retVal;
            }

            if (!(retVal.Value is RecordCueDestination))
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing EvalRecord, cannot parse destination"));
            }

            var recordCueDestination = (RecordCueDestination)retVal.Value;
            var ignore = GetIgnoreFlagFromParamList(paramlist);
            var controller = ((CommandTree)tree).EvalData.Controller;
            // PerformUpdateOperation below takes no destination, so these edit handles must be set
            // first.
            controller.SetPlaybackEditHandles(recordCueDestination.PlaybackId, recordCueDestination.CueIds);

            // Only perform the actual operation if we are not previewing as this could fail
            if (!ignore)
            {
                // We should throw an Update Exception
                if (recordCueDestination.CueIds == null || recordCueDestination.CueIds.Any() == false)
                {
                    // A null or empty cue list is thrown as ObvolinMenuErrorUpdateException rather
                    // than returned as an error result. A destination built with no cue selection
                    // has null CueIds and takes this path.
                    throw new ObvolinMenuErrorUpdateException();
                }
                controller.PerformUpdateOperation(false);
            }

            return new ErrorReturnObject(null);
        }

        /// <summary>
        /// Record-update shares EvalUpdate's rules and child layout.
        /// </summary>
        protected override object EvalRecordUpdate(ParseTree tree, params object[] paramlist)
        {
            return EvalUpdate(tree, paramlist);
        }

        /// <summary>
        /// Passed between cue-selection evaluators: the playback id, the existing cue ids, and the
        /// selected cue numbers that have no cue yet.
        /// </summary>
        private struct RecordCueDestination
        {
            public int PlaybackId;
            public IEnumerable<int> CueIds;
            public IEnumerable<float> CueNumbers;

            /// <summary>
            /// Used when no cue selection was given; both sequences stay null, which EvalUpdate
            /// turns into its update exception.
            /// </summary>
            public RecordCueDestination(int playbackId)
            {
                this.PlaybackId = playbackId;
                this.CueIds = null;
                this.CueNumbers = null;
            }

            public RecordCueDestination(int playbackId, IEnumerable<int> cueIds, IEnumerable<float> cueNumbers)
            {
                this.PlaybackId = playbackId;
                this.CueIds = cueIds;
                this.CueNumbers = cueNumbers;
            }
        }

        /// <summary>
        /// Evaluates the cue selection and hands its ids, with the ignore flag, to
        /// SetSourceCueHandles; no delete operation is called here.
        /// </summary>
        protected override object EvalDelete(ParseTree tree, params object[] paramlist)
        {
            if (Nodes.Count != 2)
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Wrong number of tokens passed into EvalDelete."));
            }

            var retVal = (ErrorReturnObject)Nodes[1].Eval(tree, paramlist);
            if (retVal.IsError)
            {
                return retVal;
            }

            if (!(retVal.Value is RecordCueDestination))
            {
                return new ErrorReturnObject(new ObvolinCommandParseException("Error parsing EvalDelete, cannot parse destination"));
            }

            var recordCueDestination = (RecordCueDestination)retVal.Value;
            var ignore = GetIgnoreFlagFromParamList(paramlist);

            var controller = ((CommandTree)tree).EvalData.Controller;
             
            controller.SetSourceCueHandles(recordCueDestination.PlaybackId, recordCueDestination.CueIds, ignore);

            return new ErrorReturnObject(null);
        }

        /// <summary>
        /// The child count sets the playback: 1 or 2 children use the connected playback, while 3
        /// or 4 take the id from the last child. An even count means Nodes[1] is a cue selection to
        /// evaluate.
        /// </summary>
        protected override object EvalCueSelectionPlayback(ParseTree tree, params object[] paramlist)
        {
            var controller = ((CommandTree)tree).EvalData.Controller;
            var playbackId = 0;
            switch (Nodes.Count)
            {
                case 1:
                case 2: // we have just either: "playback" or "playback cue_x1" node, nothing else left to parse, or only an integer
                    // A playback not named in the command defaults to the one the controller
                    // reports as connected.
                    playbackId = controller.GetConnectedPlaybackId();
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

            // Example with four children: the id comes from the last child and the cue selection
            // at index 1 is evaluated with it. An odd count returns a destination with null cue
            // lists.
            if (Nodes.Count % 2 == 0)
            {
                // Append adds the id after the existing parameters; it reaches index 1, where the
                // cue evaluators read it, only when exactly one parameter came in.
                return Nodes[1].Eval(tree, paramlist.Append(playbackId).ToArray());    
            }
            return new ErrorReturnObject(new RecordCueDestination(playbackId));
        }
    }
}
