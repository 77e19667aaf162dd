using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace	Weltezo.Titan.Controllers.CommandParser
{
	/// <summary>
	/// Simple class to represent the channel or sets set in the system
	/// </summary>
	internal class ChannelOrGroupSet
	{
		public enum Types
		{
			Unassinged,
			Group,
			Channel,
			SubFixtureChannel
		};
		/// <summary>
		/// A new set keeps the enum's default, the first member, until a type is assigned, and Ids
		/// stays null until a list is set.
		/// </summary>
		Types	type;
		List<int> ids;

		public Types Type
		{
			get { return type; }
			set { type = value; }
		}

		public List<int> Ids
		{
			get { return ids; }
			set { ids = value; }
		}

		public SelectionPattern Pattern
		{
			get { return pattern; }
			set { pattern = value; }
		}
		/// <summary>
		/// Every set starts with its own SelectionPattern instance, so Pattern is not null unless a
		/// caller assigns null to it.
		/// </summary>
		SelectionPattern pattern = new SelectionPattern();	
		public ChannelOrGroupSet()
		{
		}
	}
}
/**
 * @class ErrorReturnObject
 * this class is used to return the error state OR valid values from a parse tree node.
 * This means code all over the system can call a nodes "GetValue" function and just have
 * rules like: If (GetValue() is ErrorReturnObject).
 */
namespace Weltezo.Titan.Controllers.CommandParser {
	/// <summary>
	/// Carries either a parse error or a node's value, never both: each constructor sets only one
	/// of the two fields.
	/// </summary>
	internal class ErrorReturnObject
	{
		readonly ObvolinCommandParseException error;
		readonly object data;
		/// <summary>
		/// Init with an error.
		/// </summary>
		/// <param name="exception">Exception.</param>
		public ErrorReturnObject (ObvolinCommandParseException exception)
		{
			// A null exception leaves error unset, so IsError reads false and the object looks
			// like a successful result with a null Value.
			if (null == exception) {
				// This must not be null!
				return;
			}
			this.error = exception;
		}
		/// <summary>
		/// Init with a good value
		/// </summary>
		/// <param name="value">Value.</param>
		public ErrorReturnObject(object value)
		{
			data = value;
		}
		/// <summary>
		/// The exception itself, null if none set, so don't use this to check for exception existance
		/// </summary>
		/// <value>The error.</value>
		public ObvolinCommandParseException Error {
			get {
				return error;
			}
		}
		/// <summary>
		/// The check to see if the return value indicates an error.
		/// </summary>
		/// <value><c>true</c> if is error; otherwise, <c>false</c>.</value>
		public bool IsError
		{
			get {
				// IsError depends only on whether an exception was stored, so a successful result
				// whose value is null still reads as not an error.
				return (null != Error);
			}
		}
		/// <summary>
		/// The value, can be null if the node has no return value.
		/// </summary>
		/// <value>The value.</value>
		public object Value {
			get {
				return data;
			}
		}
	}
}
namespace	Weltezo.Titan.Controllers.CommandParser
{
	/// <summary>
	/// Both parts start at -1 with their flags false, so an unset part can be told apart from an
	/// explicit zero.
	/// </summary>
	public class	MajorMinorValue
	{
		public int		MinorPart
		{ 
			get { return minorPart; } 
			set
			{
				// Assigning a part always raises its flag, even when the assigned value is -1. The
				// flag can only be cleared again through HasMinor or HasMajor.
				minorPart = value;
				HasMinor = true;
			}
		}
		public int		MajorPart
		{ 
			get { return majorPart; } 
			set
			{
				majorPart = value;
				HasMajor = true;
			}
		}

		public	bool	HasMinor
		{ 
			get { return hasMinor; } 
			set
			{ 
				hasMinor = value;
			}
		}
		public	bool	HasMajor 
		{ 
			get { return hasMajor; } 
			set
			{ 
				hasMajor = value;
			}
		}

		int		minorPart=-1;
		int		majorPart=-1;
		bool	hasMinor=false;
		bool	hasMajor=false;
	}
}
namespace Weltezo.Titan.Controllers.CommandParser {
	/// <summary>
	/// Per-command settings passed along during evaluation. PreviewExecute is false unless a caller
	/// sets it.
	/// </summary>
	public class CommandEvalData
	{
		public bool PreviewExecute {
			get {
				return previewExecute;
			}
			set {
				previewExecute = value;
			}
		}
		public Weltezo.Titan.Controllers.CommandController Controller {
			get { return commandController; }
			set { commandController = value; }
		}

		private bool previewExecute = false;
		private Weltezo.Titan.Controllers.CommandController commandController;
	}
}
namespace Weltezo.Titan.Controllers.CommandParser {
	/// <summary>
	/// Parse node.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(ParseTree))]
	public partial class	ParseNode
	{
		/// <summary>	The text. </summary>
		protected string			text;
		/// <summary>	The nodes. </summary>
		protected List<ParseNode>	nodes;
		/// <summary>
		/// Gets the nodes.
		/// </summary>
		/// <value>The nodes.</value>
		public	List<ParseNode>	Nodes
		{
			get { return nodes; }
		}
		/// <summary>	The parent. </summary>
		[XmlIgnore]
		public ParseNode			Parent;
		/// <summary>	The token. </summary>
		public Token				Token;
		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		[XmlIgnore]
		public string Text {
			get { return text; }
			set { text = value; }
		}
		/// <summary>
		/// Creates the node.
		/// </summary>
		/// <returns>The node.</returns>
		/// <param name="token">Token.</param>
		/// <param name="text">Text.</param>
		public virtual ParseNode	 CreateNode(Token token, string text )
		{
			// A node made here gets this node as its Parent but is not added to Nodes; the caller
			// has to attach it.
			return new	ParseNode(token, text) { Parent = this  };
		}
		// Creates a new instance of the ParseNode class.
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="text">Text.</param>
		protected	ParseNode( Token token, string text )
		{
			Token	= token;
			this.text	= text;
			// Nodes is never null after construction, so the loop in GetValue can run without a
			// null check.
			this.nodes = new List<ParseNode>( );
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>The value.</returns>
		/// <param name="tree">Tree.</param>
		/// <param name="type">Type.</param>
		/// <param name="index">Index.</param>
		protected object	GetValue( ParseTree tree, TokenType type, int index )
		{
			// Look for value and cook it...
			return GetValue(tree, type, ref index);
		}
		/// <summary>
		/// Finds the node's children with the given token type and evaluates the index-th of them,
		/// counting from zero; for example index 1 skips the first match and evaluates the second.
		/// Returns null when index is negative or there are fewer matches than that.
		/// </summary>
		protected object	GetValue( ParseTree tree, TokenType type, ref int index )
		{
			object val=null;
			if (index < 0) {
				return val;
			}
			foreach(var node in nodes)
			{
				if (node.Token.Type == type)
				{
					// The index is passed by ref, so after the loop it tells the caller how many
					// matches were still missing: it ends at -1 when a node was found and stays at
					// or above zero when the search ran out.
					--index;
					if (index < 0) {
						val = node.Eval (tree);
						break;
					}
				}
			}
			return val;
		}
		/// <summary>
		/// Eval the specified tree and paramlist.
		/// </summary>
		/// <param name="tree">Tree.</param>
		/// <param name="paramlist">Paramlist.</param>
		internal object Eval(ParseTree tree, params object[] paramlist)
		{
			object result = null;
			// Evaluate the node...
			switch (this.Token.Type) {
			case	TokenType.Number:
				result = this.EvalNumber (tree, paramlist);
				break;
			case	TokenType.Float:
				result = this.EvalFloat (tree, paramlist);
				break;
			case TokenType.DotSeperatedInts:
				result = this.EvalDotSeperatedInts (tree, paramlist);
				break;
			case	TokenType.PlusMinus:
				result = this.EvalPlusMinus (tree, paramlist);
				break;
			case TokenType.Ipcgbes:
				result = this.EvalIpcgbes (tree, paramlist);
				break;
			case	TokenType.WheelAts:
				result = this.EvalWheelAts(tree, paramlist);
				break;
			case TokenType.Slash:
				result = this.EvalSlash (tree, paramlist);
				break;
			case	TokenType.Group:
				result = this.EvalGroup (tree, paramlist);
				break;
			case	TokenType.CurrentSelection:
				result = this.EvalCurrentSelection (tree, paramlist);
				break;
			case TokenType.FixtureSelection:
				result = this.EvalFixtureSelection (tree, paramlist);
				break;
			case	TokenType.ChannelSet:
				result = this.EvalChannelSet(tree, paramlist);
				break;
			case	TokenType.GroupSet:
				result = this.EvalGroupSet(tree, paramlist);
				break;
			case TokenType.ChannelOrGroupSet:
				result = this.EvalChannelOrGroupSet (tree, paramlist);
				break;
			case TokenType.Selection:
				result = this.EvalSelection(tree, paramlist);
				break;
			case TokenType.Level:
				result = this.EvalLevel(tree, paramlist);
				break;
			case TokenType.SelectIfLevel:
				result = this.EvalSelectIfLevel( tree, paramlist );
				break;
			case TokenType.SetLevel:
				result = this.EvalSetLevel(tree, paramlist);
				break;

			case TokenType.PatternGroup:
				result = this.EvalPatternGroup(tree, paramlist);
				break;
			case TokenType.PatternDescription:
				result = this.EvalPatternDescription(tree, paramlist);
				break;
			case TokenType.Pattern:
				result = this.EvalPattern(tree, paramlist);
				break;

			case	TokenType.SelectIfEndRange:
				result = this.EvalSelectIfEndRange( tree, paramlist );
				break;
			case	TokenType.SelectIfFromZeroRange:
				result = this.EvalSelectIfFromZeroRange(tree, paramlist);
				break;
			case	TokenType.SelectIfNumber:
				result = this.EvalSelectIfNumber(tree, paramlist);
				break;
			case	TokenType.ShortcutAllDimmersOverZero:
				result = this.EvalShortcutAllDimmersOverZero(tree, paramlist);
				break;
			case	TokenType.SelectIfAt:
				result = this.EvalSelectIfAt(tree, paramlist );
				break;
			case	TokenType.SelectIf:
				result = this.EvalSelectIf(tree, paramlist);
				break;
			case TokenType.Playback:
				result = this.EvalPlayback(tree, paramlist);
				break;
			case	TokenType.Cue:
				result = this.EvalCue(tree, paramlist);
				break;
			case	TokenType.CueId:
				result = this.EvalCueId(tree, paramlist);
				break;
			case	TokenType.CueSet:
				result = this.EvalCueSet(tree, paramlist);
				break;
			case	TokenType.CueSelection:
				result = this.EvalCueSelection(tree, paramlist);
				break;
			case	TokenType.CueDestination:
				result = this.EvalCueDestination(tree, paramlist);
				break;
			case	TokenType.CueSourceAndDestination:
				result = this.EvalCueSourceAndDestination(tree, paramlist);
				break;
			case	TokenType.PlaybackCueSourceAndDestination:
				result = this.EvalPlaybackCueSourceAndDestination(tree, paramlist);
				break;
			case TokenType.Copy:
				result = this.EvalCopy(tree, paramlist);
				break;
			case TokenType.Move:
				result = this.EvalMove(tree, paramlist);
				break;
			case TokenType.CueSelectionPlayback:
				result = this.EvalCueSelectionPlayback(tree, paramlist);
				break;
			case TokenType.Update:
				result = this.EvalUpdate(tree, paramlist);
				break;
			case TokenType.Record:
				result = this.EvalRecord(tree, paramlist);
				break;
			case TokenType.RecordUpdate:
				result = this.EvalRecordUpdate(tree, paramlist);
				break;
			case TokenType.Delete:
				result = this.EvalDelete(tree, paramlist);
				break;
			case TokenType.TimeRange:
				result = this.EvalTimeRange(tree, paramlist);
				break;
			case TokenType.TimeValues:
				result = this.EvalTimeValues(tree, paramlist);
				break;
			case TokenType.TimeParams:
				result = this.EvalTimeParams(tree, paramlist);
				break;
			case TokenType.CueTimeRange:
				result = this.EvalCueTimeRange(tree, paramlist);
				break;
			case TokenType.CueTimeValues:
				result = this.EvalCueTimeValues(tree, paramlist);
				break;
			case TokenType.CueTimeParams:
				result = this.EvalCueTimeParams(tree, paramlist);
				break;
			case TokenType.TimeCommand:
				result = this.EvalTimeCommand(tree, paramlist);
				break;
			case TokenType.CommandStream:
				result = this.EvalCommandStream(tree, paramlist);
				break;
			case TokenType.Start:
				result = this.EvalStart (tree, paramlist);
				break;
			default:
				// Token types without a case here, such as plain keywords and punctuation,
				// evaluate to their token text, so callers can get back a string where they might
				// expect a typed value.
				result = Token.Text;
				break;
			}
			return result;
		}

		/// <summary>
		/// Evals the start.
		/// </summary>
		/// <returns>The start.</returns>
		/// <param name="tree">Tree.</param>
		/// <param name="paramlist">Paramlist.</param>
		protected virtual object EvalStart( ParseTree tree, params object[] paramlist )
		{
			// The base Start evaluation only returns a message string. A subclass is expected to
			// override EvalStart to give the command meaning.
			return "Could not interpret input; no semantics implemented.";
		}
	}
}
