using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml;
using System.Runtime.Serialization;
using Weltezo.Personality.Converters;
using Weltezo.Personality.Validation;
using Weltezo.Menus.ActionScriptParser;

namespace Weltezo.Personality.Conditions
{
	/// <summary>
	/// Represents a conditional (If-then-else) relationship between functions and a fixture's control.
	/// </summary>
	[Serializable(), TypeConverter(typeof(ConditionPropertyFilter))]
	public class Condition : FixtureElement, IList<Function>
	{
		/// <summary>
		/// The parser is shared by every Condition, so ParseCondition only calls it while holding
		/// parserLock.
		/// </summary>
		private static Parser conditionParser = new Parser(new Scanner());
		private static object parserLock = new object();
		
		/// <summary>
		/// A parse tree for conditions.
		/// </summary>
		[NonSerialized]
		private Expression conditionIf;
		
		/// <summary>
		/// Only a serialization carrier: the parse tree is not serialized, so its text is stored
		/// here and parsed again after deserializing.
		/// </summary>
		private string ifString;
		
		private string name = string.Empty;
		
		/// <summary>
		/// Not serialized, so after deserializing this field is not assigned by the initializer.
		/// </summary>
		[NonSerialized]
		private ExecutionContext executionContext = new ExecutionContext();
		
		private BindingList<Function> items = new BindingList<Function>();
		
		
		/// <summary>
		/// Constructs a Condition with parent as its parent.
		/// </summary>
		public Condition(FixtureElement parent) : base(parent) {
			// Relays list edits as FunctionIDs and FunctionNames change notifications and re-sorts
			// when a function's Id changes.
			items.ListChanged += items_ListChanged;
		}
		
		/// <summary>
		/// Constructs a copy of the source Condition and links it to the parent.
		/// </summary>
		public Condition(FixtureElement parent, Condition source) : this(parent) {
			this.Name = source.Name;
			if (source.ConditionIf != null) this.ConditionIf = source.ConditionIf.Clone();
			// Under an Attribute the copy shares the source's Function objects, looked up again by
			// id; under any other parent each function is copied with no parent.
			if (parent as Attribute != null) {
				FunctionIDs = source.FunctionIDs;
			} else {
				UpdateList(source.Select(f => new Function(null, f)));
			}
		}

		/// <summary>
		/// Get a human readable name for the Condition
		/// </summary>
		[Category("Condition"), Description("Name of condition. e.g. 'Gobo On Indexed'"), Browsable(true)]
		public override string Name {
			// An else branch always reports "Else", whatever name is stored.
			get { return this.IsElseCondition ? "Else" : this.name; }
			set {
				if (this.name != value) {
					name = value;
					RaisePropertyChanged("Name");
				}
			}
		}
		
		[Browsable(false)]
		public Expression ConditionIf {
			get {
				return conditionIf;
			}
			set {
				if (value != conditionIf) {
					conditionIf = value;
					RaisePropertyChanged("ConditionIf");
					RaisePropertyChanged("If");
				}
			}
		}
		
		/// <summary>
		/// Sets the string value of If.
		/// </summary>
		[OnSerializing]
		internal void OnSerializingMethod(StreamingContext context)
		{
			this.ifString = If;
		}
		
		/// <summary>
		/// Sets the value of If using a string parameter.
		/// </summary>
		[OnDeserialized()]
		internal void OnDeserializedMethod(StreamingContext context)
		{
			// Parses the saved text again and validates it against the fixture, so a stale
			// attribute reference throws here.
			executionContext = new ExecutionContext();
			If = ifString;
		}
		
		/// <summary>
		/// A string containing an IF statement that is tested to see of the Condition's functions should be executed or not
		/// </summary>
		[DisplayName("Condition"), Category("Condition"), Description("Condition string in the form of an If statement. E.g. \"('Gobo1' > 2 &&&& 'Gobo1' < 5) || ('Gobo2' == 3)\". Double ampersand represents logical And, double bar for logical Or and attribute IDs must be enclosed in single quotes.")]
		public string If
		{
			get {
				// Printed without lifted operations or periods so the text can be parsed back by
				// ParseCondition.
				if (conditionIf != null) return conditionIf.PrintTree(Expression.FormatOptions.NoLiftedOperations | Expression.FormatOptions.NoPeriods);
				return string.Empty;
			}
			set {
				// Comparing against the printed tree means unchanged text is neither parsed nor
				// validated again.
				if (value != this.If) {
					var oldIf = conditionIf;
					conditionIf = ParseCondition(value);
					// Validation reads the stored tree, so the old one is put back when it fails.
					try { ValidateCondition(); } catch { conditionIf = oldIf; throw; }
				}
			}
		}
		
		/// <summary>
		/// A string with function names that will be executed when the If statement for this Condition is true.
		/// </summary>
		[DisplayName("Names"), Category("Functions"), Description("List of functions inside this condition.")]
		public string FunctionNames {
			get {
				return String.Join(", ", this.Select(func => string.Format("'{0}'", func.Name)));
			}
		}

		/// <summary>
		/// A string with function Ids that will be executed when the If statement for this Condition is true.
		/// </summary>
		[DisplayName("IDs"), Category("Functions"), Description("List of function IDs inside this condition.")]
		public string FunctionIDs {
			get { return ToString(); }
			set {
				if (value != ToString()) {
					// Requires the parent to be an Attribute and every entry to be an integer,
					// otherwise the cast or int.Parse throws; unknown ids are passed on as null
					// lookups.
					UpdateList(value.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries)
					          .Select(id => ((Attribute)Parent).LookupFunction(int.Parse(id.Trim()))));
				}
			}
		}

		void items_ListChanged(object sender, ListChangedEventArgs e) {
			switch (e.ListChangedType) {
				case ListChangedType.Reset:
				case ListChangedType.ItemAdded:
				case ListChangedType.ItemDeleted:
				case ListChangedType.ItemMoved:
					RaisePropertyChanged("FunctionIDs");
					RaisePropertyChanged("FunctionNames");
					break;
				case ListChangedType.ItemChanged:
					// Keeps the list ordered by Id after an Id edit; Sort only resets the list
					// when the order actually changed.
					if (e.PropertyDescriptor != null && e.PropertyDescriptor.Name == "Id") Sort();
					break;
			}
		}

		public bool IsElseCondition { get; set; }

		internal override void ReadXml(System.Xml.XPath.XPathNavigator xml, ParseData data)
		{
			ConditionIf = null;
			IsElseCondition = xml.Name == "Else";
			Name = ReadAttributeString(xml, "Name");

			var functionIds = ReadAttributeString(xml, "ID");
			if (!string.IsNullOrEmpty(functionIds)) {
				var attribute = Parent as Attribute;
				var functions = new List<Function>();
				// Each id goes through int.Parse, so a non-numeric entry throws instead of being
				// reported.
				foreach (string id in functionIds.Split (',')) {
					var func = attribute.LookupFunction(int.Parse(id));
					if (func == null) {
						if (data != null && data.Errors != null) {
							data.Errors.Add(new Validation.ParseError {
								Message = "The Condition '" + Name + "' in '" + attribute.Name + "' references a Function ID '" + id + "' that does not exist.\nThis ID will be removed from the condition, this may cause other invalid references.",
								IsFixable = true,
								IsFixed = true,
								FaultedXml = xml.OuterXml
							});
						}
					} else if (functions.Contains(func)) {
						if (data != null && data.Errors != null) {
							data.Errors.Add(new Validation.ParseError {
								Message = "The Condition '" + Name + "' in '" + attribute.Name + "' contains duplicate function IDs '" + id + "'.\nThis ID will be removed from the condition, this may cause other invalid references.",
								IsFixable = true,
								IsFixed = data.FixErrors,
								FaultedXml = xml.OuterXml
							});
							// Duplicates are kept only when errors are not being fixed; with no
							// error list they are always dropped.
							if (!data.FixErrors) functions.Add(func);
						}
					} else {
						functions.Add(func);
					}
				}

				// Replaces the whole list in one step, so only one reset notification is raised.
				UpdateList(functions);
			}

			var ifStr = ReadAttributeString(xml, "If");
			if (!string.IsNullOrEmpty(ifStr)) {
				try {
					// Parsed without ValidateCondition, because the other attributes may not have
					// been read yet.
					ConditionIf = ParseCondition(ifStr);
				} catch (Exception ex) {
					ConditionIf = null;
					throw new PersonalityException(string.Format("Error loading condition. D4 file is corrupt or formatted incorrectly. ({0})", ifStr), ex);
				}
			}
		}

		public override void WriteXml(XmlWriter xml)
		{
			string functionIDs = "";
			// A condition with no functions writes nothing at all, so it is lost when saved and
			// loaded again.
			if (Count > 0) {
				// Sorting first makes the ID list come out in ascending order every time.
				Sort();
				functionIDs = ToString();

				xml.WriteStartElement(IsElseCondition ? "Else" : "Condition");
				xml.WriteAttributeString("Name", Name);
				xml.WriteAttributeString("ID", functionIDs);
				xml.WriteAttributeString("If", If);
				xml.WriteEndElement();
			}
		}

		/// <summary>
		/// Parses a String to create the specified Condition.
		/// </summary>
		private Expression ParseCondition(string condition)
		{
			ControlConditionParseTree tree = new ControlConditionParseTree();
			lock (parserLock) {
				conditionParser.Parse(condition, tree);
			}
	
			if (tree.Errors.Count > 0) {
				throw new PersonalityException(string.Format("Condition syntax is not correct:\r\n{0}\r\n\r\nErrors:\r\n", condition)
				                                 + string.Join("\r\n", tree.Errors.Select(e => string.Format("{0}: {1}", e.Position, e.Message))));
			}
	
			// Throws on any syntax error, so a null tree is never returned.
			return (Expression)tree.Eval();
		}

		public HashSet<string> GetConditionAttributes() {
			var attrIds = new HashSet<string>();
			// Runs the expression only to collect each control id it asks for; every lookup
			// answers 0.
			Execute(attrId => { attrIds.Add(attrId); return 0; });
			return attrIds;
		}

		void ValidateCondition() {
			// Only conditions that sit on an attribute of a fixture can be checked.
			if (! (Parent is Attribute) || ! (Parent.Parent is Fixture)) return;

			var fixture = (Fixture)Parent.Parent;
			var attrId = ((Attribute)Parent).Id;
			var attrIds = GetConditionAttributes();
			
			foreach (var attr in fixture.Attributes) {
				// Each referenced attribute is told to update this condition's attribute when it
				// changes; anything left in the set is not on the fixture.
				if (attrIds.Remove(attr.Id)) attr.Functions.AddAttributeToUpdate(attrId);
			}

			if (attrIds.Count > 0) throw new PersonalityException("Attribute ID in condition statement not found: " + string.Join(", ", attrIds));
		}
		
		/// <summary>
		/// Evaluates the If string.
		/// </summary>
		/// <returns>True if there is no condition to evaluate or the condition evaluates as true.</returns>
		public bool Execute(Func<string, int> getControlCurrentFunction)
		{
			if (ConditionIf == null) return true;

			// The shared context is locked and its source cleared afterwards, so concurrent calls
			// cannot see each other's callback.
			lock (executionContext) {
				try {
					executionContext.ContextSource = new ControlFunctionValueSource(getControlCurrentFunction);
					// Assumes the expression yields a bool; a control that cannot be read
					// evaluates to null and makes this cast throw.
					return (bool)ConditionIf.Execute(executionContext);
				} finally {
					executionContext.ContextSource = null;
				}
			}
		}
		
		/// <summary>
		/// Deletes the Condition.
		/// </summary>
		public override IFixtureElement Remove()
		{
			Attribute attr = this.Parent as Attribute;
			if (attr != null) attr.Conditions.Remove(this);
			return this;
		}

		/// <summary>
		/// Prints the function ids.
		/// </summary>
		public override string ToString()
		{
			// Distinct keeps repeated functions, or functions with the same Id, from being listed
			// twice.
			return String.Join(",", (from f in this select f.Id).Distinct());
		}

		#region ListChanged Proxy

		public System.ComponentModel.IBindingList ToBindingList () { return items; }

		#endregion

		#region IList<Function> members

		public int IndexOf(Function item) { return items.IndexOf(item); }

		public void Insert(int index, Function item) { items.Insert(index, item); }

		public void RemoveAt(int index) { items.RemoveAt(index); }

		public Function this[int index] { get { return items[index]; } set { items[index] = value; } }

		#endregion

		#region ICollection<Function> members

		public void Add(Function item) {
			if (item == null) throw new NullReferenceException();
			// Adding a function that is already present does nothing; Insert and the indexer do
			// not check this.
			if (! items.Contains(item)) items.Add(item);
		}
		
		public void Clear() { items.Clear(); }

		public bool Contains(Function item) { return items.Contains(item); }

		public void CopyTo(Function[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }

		public int Count { get { return items.Count; } }

		public bool IsReadOnly { get { return false; } }

		public bool Remove(Function item) { return items.Remove(item); }

		#endregion

		#region IEnumerable<Function> members

		public IEnumerator<Function> GetEnumerator() { return items.GetEnumerator(); }

		#endregion
		
		#region IEnumerable members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
		
		#endregion

		#region Implementation members

		public void Sort() {
			var sortedList = items.OrderBy(item => item.Id).ToList();
			if (! sortedList.SequenceEqual(items)) UpdateList(sortedList);
		}

		void UpdateList(IEnumerable<Function> newList) {
			// Notifications are held back while rebuilding and replaced by one reset, which always
			// fires even if an exception occurs.
			bool raiseListChanged = items.RaiseListChangedEvents;
			items.RaiseListChangedEvents = false;
			try {
				items.Clear();
				foreach (var func in newList) items.Add(func);
			}
			finally {
				items.RaiseListChangedEvents = raiseListChanged;
				items.ResetBindings();
			}
		}

		#endregion
	}

	/// <summary>
	/// Allows the differentiation of value bound controls from positionally bound controls
	/// </summary>
	class ControlConditionParseTree : ActionScriptParseTree
	{
		public override ParseNode CreateNode(Token token, string text)
		{
			return new ControlConditionParseNode(token, text) { Parent = this };
		}
	}

	/// <summary>
	/// Represents a reference directly to a control's state attributes
	///
	/// This is done instead of parsing the control state into functions to prevent unnecessary
	/// function instantiation being propogated into the fixture, as they come as a result of the
	/// fixture's current state not it's configured state.
	/// </summary>
	class ControlReferenceExpression : Expression
	{
		public string ControlName { get; set; }
		
		public override object Execute(IExecutionContext context, bool debug)
		{
			object value;
			// Returns the raw int from the callback; the debug flag turns a missing value into an
			// exception instead of null.
			if (context.ContextSource.TryGetContextParameter(this.ControlName, out value)) return value;
			
			if (debug) throw new InvalidOperationException(string.Format("Attempt to evaluate a condition for the control {0} where no value could be fetched", this.ControlName));
			
			// This shouldn't occur unless the main element cannot retrieve a value for this control name, e.g. it may have been removed since the condition was written
			return null;
		}

		public override bool IsVirtual(Weltezo.Menus.ActionScriptParser.IExecutionContext context) { return false; }
		
		public override Expression Clone() { return new ControlReferenceExpression {ControlName = this.ControlName}; }

		public override string PrintTree(FormatOptions options) { return string.Format("'{0}'", this.ControlName); }
		
		public override int Count { get { return 1; } }
	}
	
	/// <summary>
	/// Retrieves current value for the desired function by Id only, this does result in yet other situations where the Id is not a direct mapping of the desired function
	/// and is part of shared functions across a mode (which many fixtures have)
	/// </summary>
	class ControlFunctionValueSource : IContextParameterSource
	{
		/// <summary>
		/// Callback that returns the current function of a control from its id.
		/// </summary>
		/// <value>
		/// The get control current function.
		/// </value>
		public Func<string, int> GetControlCurrentFunction { get; private set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Weltezo.Personality.Conditions.ControlFunctionValueSource"/> class.
		/// </summary>
		/// <param name='getControlCurrentFunction'>
		/// </param>
		public ControlFunctionValueSource(Func<string, int> getControlCurrentFunction)
		{
			GetControlCurrentFunction = getControlCurrentFunction;
		}
		
		/// <summary>
		/// Attempts to retrieve a value for the specified state attribute
		/// </summary>
		/// <returns>
		/// if set to <c>true</c> value was fetched, otherwise returns <c>false</c>.
		/// </returns>
		/// <param name='id'>
		/// id of the control that we are retrieving
		/// </param>
		/// <param name='value'>
		/// The current value for state attribute. Value will be null if it could not be fetched
		/// </param>
		public bool TryGetContextParameter(string id, out object value)
		{
			try {
				// Any exception from the callback counts as "no value" rather than propagating.
				value = GetControlCurrentFunction(id);
				return true;
			} catch (Exception) {
				value = null;
				return false;
			}
		}
		
	}
}
