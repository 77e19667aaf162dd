/*
 * Defines the root node the parser returns and the default evaluation hooks every node inherits.
 * The root is built around a Start token with the text "Root" and a new error list. Each hook in
 * the partial ParseNode takes the tree and any extra arguments, ignores both, and returns one
 * shared message as an object. An unoverridden rule therefore evaluates to that text instead of
 * throwing or returning null. A subclass gives a rule meaning by overriding its hook, and any hook
 * it leaves alone keeps the message.
 */
using System;
using System.Collections.Generic;
using Weltezo.Menus.ActionScriptParser;

namespace Weltezo.Titan.Controllers.CommandParser
{
    /// <summary>
    /// Root of a parsed command line: a Start node with the parsed rules beneath it, the errors
    /// found and the whitespace skipped at the end of the line.
    /// </summary>
    [Serializable]
    public class ParseTree : ParseNode
    {
        /// <summary>
        /// Created by the constructor, so a new tree's Errors is never null.
        /// </summary>
        public ParseErrors Errors;

        /// <summary>
        /// Not set by the constructor, so it is null until something assigns it; check it before
        /// reading.
        /// </summary>
        public List<Token> Skipped;

        /// <summary>
        /// The root token comes from Token(), so it spans 0 to 0. UpdateRange keeps the smaller
        /// start, so widening the root with child tokens can only move its EndPos: children at 0..5
        /// and 6..9 give 0..9.
        /// </summary>
        public ParseTree()
            : base(new Token { Type = TokenType.Start, Text = "Root" }, "ParseTree")
        {
            Errors = new ParseErrors();
        }
    }

    public partial class ParseNode
    {
        /// <summary>
        /// One shared text for every unimplemented rule. It is returned as the result rather than
        /// thrown, so it cannot tell one rule from another.
        /// </summary>
        private const string NoSemantics = "Could not interpret input; no semantics implemented.";

        // One evaluation per rule, called by Eval. CommandNode gives each its meaning; like
        // EvalStart, the base ones only say there is none.
        protected virtual object EvalChannelOrGroupSet(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        /// <summary>
        /// Each base hook ignores tree and paramlist. Because paramlist is a params array, a call
        /// with no extra arguments passes an empty array, not null.
        /// </summary>
        protected virtual object EvalChannelSet(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCommandStream(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCopy(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCue(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCueDestination(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCueId(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCueSelection(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCueSelectionPlayback(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCueSet(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCueSourceAndDestination(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        /// <summary>
        /// These cue time hooks are separate methods from EvalTimeParams, EvalTimeRange and
        /// EvalTimeValues further down; overriding one set leaves the other returning the message.
        /// </summary>
        protected virtual object EvalCueTimeParams(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCueTimeRange(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCueTimeValues(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalCurrentSelection(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalDelete(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalDotSeperatedInts(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalFixtureSelection(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalFloat(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalGroup(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalGroupSet(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalIpcgbes(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalLevel(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalMove(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalNumber(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalPattern(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalPatternDescription(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalPatternGroup(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalPlayback(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalPlaybackCueSourceAndDestination(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalPlusMinus(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalRecord(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalRecordUpdate(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        /// <summary>
        /// Each SelectIf hook is its own override point, so giving meaning to EvalSelectIf does not
        /// cover EvalSelectIfAt or the other variants.
        /// </summary>
        protected virtual object EvalSelectIf(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalSelectIfAt(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalSelectIfEndRange(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalSelectIfFromZeroRange(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalSelectIfLevel(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalSelectIfNumber(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalSelection(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalSetLevel(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalShortcutAllDimmersOverZero(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalSlash(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalTimeCommand(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalTimeParams(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalTimeRange(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalTimeValues(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        protected virtual object EvalUpdate(ParseTree tree, params object[] paramlist) { return NoSemantics; }
        /// <summary>
        /// Being protected, these hooks can be called directly only from ParseNode and its
        /// subclasses.
        /// </summary>
        protected virtual object EvalWheelAts(ParseTree tree, params object[] paramlist) { return NoSemantics; }
    }
}
