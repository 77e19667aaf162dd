/*
 * A menu item that holds an action script, parses it into an Expression, and carries the
 * parameters a script run reads. Script is the entry point: setting it trims the text and either
 * parses it at once or, when the static UseJitCompilation is on, defers the parse to the first
 * read of CompiledScript. LoadXml and SaveXml map the id, lock, trigger id, condition and
 * fire-on-load settings to and from XML attributes, with the script as the element text.
 * Parameters live in two dictionaries: static ones, which survive ClearParameters, and dynamic
 * ones, which are cleared between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus.Language;
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    public class MenuAction : PagedActionMenuItem, IMenuAction, IPersistMenu, IContextParameterSource
    {
        /// <summary>
        /// Process-wide switch read each time Script is set. Toggling it later does not change
        /// actions whose script was already assigned.
        /// </summary>
        public static bool UseJitCompilation = false;
        
        protected MenuEventTypes eventTrigger = MenuEventTypes.OnSelect;

        /// <summary>
        /// One parser shared by all instances; Compile serializes access to it through parserLock.
        /// </summary>
        private static Parser ActionScriptParser = new Parser(new Scanner());
        private static object parserLock = new object();

        private bool fireOnLoad;
        // Fired OnLoad of Menu an action is contained by.

        private bool needsJit = false;

        private string script = "";
        /// <summary>
        /// Result of the last successful parse; it is left unchanged when a parse fails.
        /// </summary>
        private Expression compiledScript;

        /// <summary>
        /// Holds either a property id or an event id, depending on eventTrigger; the accessors
        /// below refuse to read it under the wrong trigger.
        /// </summary>
        private string propertyOrEventId = "";

        private string name;
        /// <summary>
        /// Per-run values set through SetParameter and removed by ClearParameters.
        /// </summary>
        private Dictionary<string, object> dynamicParameters = new Dictionary<string, object>();
        /// <summary>
        /// Values that persist across runs; lookups check these before the dynamic ones.
        /// </summary>
        private Dictionary<string, object> staticParameters = new Dictionary<string, object>();
        private List<string> variableParameterIds = new List<string>();
        private string eventLock = string.Empty;
        private MenuEvent conditionScript;

        public MenuAction()
        {
            // Actions default to MenuMove.hold, which differs from a plain menu item.
            MoveAfter = MenuMove.hold;
        }

        public MenuAction(MenuLibrary library)
            : base(library)
        {
            MoveAfter = MenuMove.hold;
        }

        /// <summary>
        /// Copies the id, the script (parsed again through the Script setter), the child links and
        /// the condition script, but not the parameters, trigger, lock or fire-on-load flag.
        /// </summary>
        public MenuAction(MenuAction source)
            : this()
        {
            Id = source.Id;

            if (!string.IsNullOrEmpty(source.script))
            {
                Script = source.Script;
            }

            foreach (MenuLink _link in source.ChildMenuLinks)
            {
                ChildMenuLinks.Add(_link);
            }

            if (source.Conditional)
            {
                this.ConditionAction = new MenuEvent()
                {
                    Script = source.ConditionAction.Script
                };
            }
        }

        /// <summary>
        /// Attributes are written first because an XmlWriter accepts attributes only before element
        /// content; the script text and menuLink children follow after the base class output.
        /// </summary>
        public override void SaveXml(XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(Id))
            {
                writer.WriteAttributeString("id", Id);
            }

            if (!string.IsNullOrEmpty(EventLock))
            {
                writer.WriteAttributeString("lock", EventLock);
            }

            // The trigger id is written as propertyId or eventId according to eventTrigger, which
            // mirrors how LoadXml reads it back.
            if (eventTrigger == MenuEventTypes.OnPropertyChanged && !string.IsNullOrEmpty(PropertyOrEventId))
            {
                writer.WriteAttributeString("propertyId", PropertyOrEventId);
            }

            if (eventTrigger == MenuEventTypes.User && !string.IsNullOrEmpty(PropertyOrEventId))
            {
                writer.WriteAttributeString("eventId", PropertyOrEventId);
            }

            if (ConditionAction != null)
            {
                writer.WriteAttributeString("condition", ConditionAction.Script);
            }

            if (fireOnLoad)
            {
                writer.WriteAttributeString("fireOnLoad", "true");
            }

            base.SaveXml(writer);

            writer.WriteValue(Script);

            foreach (MenuLink link in ChildMenuLinks)
            {
                writer.WriteStartElement("menuLink");
                link.SaveXml(writer);
                writer.WriteEndElement();
            }
        }

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            base.LoadXml(node, language);
            
            XmlNode _name = node.SelectSingleNode("@id");
            if (_name != null)
            {
                Id = _name.Value;
            }

            XmlNode _lock = node.SelectSingleNode("@lock");
            if (_lock != null)
            {
                EventLock = _lock.Value;
            }
            
            if (eventTrigger == MenuEventTypes.OnPropertyChanged)
            {
                XmlNode propertyId = node.SelectSingleNode("@propertyId");
                if (propertyId != null)
                {
                    propertyOrEventId = propertyId.Value;
                }
            }

            if (eventTrigger == MenuEventTypes.User)
            {
                XmlNode eventId = node.SelectSingleNode("@eventId");
                if (eventId != null)
                {
                    propertyOrEventId = eventId.Value;
                }
            }

            XmlNode _fireOnLoad = node.SelectSingleNode("@fireOnLoad");
            if (_fireOnLoad != null)
            {
                // Text that is not a valid bool leaves fireOnLoad false, because TryParse writes
                // false on failure.
                bool.TryParse(_fireOnLoad.Value, out fireOnLoad);
            }

            XmlNode _script = node.SelectSingleNode("text()");
            if (_script != null)
            {
                // Setting Script here triggers parsing at once unless JIT compilation is on, so a
                // malformed script fails the whole load.
                Script = _script.Value.Trim();
            }

            XmlNode conditionScript = node.SelectSingleNode("@condition");
            if (conditionScript != null)
            {
                ConditionAction = new MenuEvent();
                ConditionAction.Script = conditionScript.Value;
            }
        }

        /// <summary>
        /// needsJit is cleared before parsing, so a failed parse throws once and later reads of
        /// CompiledScript return the previous compiled value without trying again.
        /// </summary>
        private void Compile()
        {
            needsJit = false;

            ActionScriptParseTree parseTree = new ActionScriptParseTree();
            
            lock (parserLock)
            {
                ActionScriptParser.Parse(script, parseTree);
            }

            // The exception lists every parse error as "position: message", one per line, below
            // the script text.
            if (parseTree.Errors.Count > 0)
            {
                throw new ObvolinActionScriptException($"Compliation of action script failed:\n{script}\nErrors:\n"+
                    string.Join("\n", parseTree.Errors.Select(e => $"{e.Position}: {e.Message}")));
            }

            CompiledScript = (Expression)(parseTree.Eval());
        }

        /// <summary>
        /// Reading this is what triggers a deferred parse when UseJitCompilation was on at
        /// assignment time.
        /// </summary>
        public Expression CompiledScript
        {
            get
            {
                if (needsJit)
                {
                    Compile();
                }

                return compiledScript;
            }

            set { compiledScript = value; }
        }

        public bool TryGetContextParameter(string id, out object value)
        {
            // Static values win: an id present in both dictionaries returns the static one.
            if (staticParameters.TryGetValue(id, out value))
            {
                return true;
            }

            if (dynamicParameters.TryGetValue(id, out value))
            {
                return true;
            }

            return false;
        }

        public void SetParameter(string id, object value)
        {
            // "CurrentMenu" is always stored as static, so ClearParameters does not drop it
            // between runs.
            if (id == "CurrentMenu")
            {
                SetStaticParameter(id, value);
            }
            else
            {
                dynamicParameters[id] = value;
            }
        }

        /// <summary>
        /// Writing a static value also removes any dynamic value with the same id, so the id lives
        /// in only one dictionary.
        /// </summary>
        internal void SetStaticParameter(string parameterName, object value)
        {
            staticParameters[parameterName] = value;

            // Ensure no duplicate dynamic parameter value.
            dynamicParameters.Remove(parameterName);
        }

       /// <summary>
       /// Only dynamic values are cleared; static ones such as CurrentMenu remain.
       /// </summary>
       public void ClearParameters()
        {
            dynamicParameters.Clear();
        }


        /// <summary>
        /// Returns the live dynamic dictionary itself, so changes made by the caller affect this
        /// action, and static parameters are not included.
        /// </summary>
        public Dictionary<string, Object> GetAllParameters()
        {
            return dynamicParameters;
        }

        public string Name { get { return name; } set { name = value; } }

        public string EventLock { get { return eventLock; } set { eventLock = value; } }

        public string Script
        {
            get { return script; }
            set
            {
                // For example, " doThing();; " becomes "doThing()": outer whitespace is trimmed
                // first, then every trailing semicolon.
                script = value.Trim().TrimEnd(';');

                if (UseJitCompilation)
                {
                    needsJit = true;
                }
                else
                {
                    Compile();
                }

            }
        }

        public bool Breakpoint { get; set; }

        public MenuEventTypes EventTrigger
        {
            get { return eventTrigger; }
            set { eventTrigger = value; }
        }

        /// <summary>
        /// Reading this may trigger a deferred parse; it returns null unless the whole script
        /// parsed to a single function call expression.
        /// </summary>
        public string FunctionId
        {
            get
            {
                if (CompiledScript is ActionScriptFunctionExpression)
                {
                    return ((ActionScriptFunctionExpression)CompiledScript).FunctionId;
                }
                return null;
            }
        }

        // pre-OnChanged syntax supported property/event triggers as xml attributes in a menu action.
        // this isn't anymore, but we're keeping the interfaces in here for now.
        public string PropertyId
        {
            get {
                if (eventTrigger == MenuEventTypes.OnPropertyChanged)
                {
                    return propertyOrEventId;
                }
                else
                {
                    throw new ObvolinMenuException("Can't get Property Id for a MenuAction which is of type " + eventTrigger.ToString());
                }
            }
            set { 
                if (eventTrigger == MenuEventTypes.OnPropertyChanged)
                {
                    propertyOrEventId = value;
                }
                else
                {
                    throw new ObvolinMenuException("Can't set Property Id for a MenuAction which is of type " + eventTrigger.ToString());
                }
            }

        }

        /// <summary>
        /// Readable only for actions triggered by a user event; any other trigger throws.
        /// </summary>
        public string EventId
        {
            get
            {
                if (eventTrigger == MenuEventTypes.User)
                {
                    return propertyOrEventId;
                }
                else
                {
                    throw new ObvolinMenuException("Can't get Event Id for a MenuAction which is of type " + eventTrigger.ToString());
                }
            }
        }

        /// <summary>
        /// Readable for property-changed and user-event actions; other triggers, including the
        /// default OnSelect, throw.
        /// </summary>
        public string PropertyOrEventId
        {
            get
            {
                if (eventTrigger == MenuEventTypes.User || eventTrigger == MenuEventTypes.OnPropertyChanged)
                {
                    return propertyOrEventId;
                }
                else
                {
                    throw new ObvolinMenuException("Can't get Event or Property Id for a MenuAction which is of type " + eventTrigger.ToString());
                }
            }
        }

        public bool FireOnLoad
        {
            get { return fireOnLoad; }
            set { fireOnLoad = value; }
        }

        /// <summary>
        /// Empty after trimming counts as no script, so a script of only semicolons and spaces
        /// reports false.
        /// </summary>
        public bool HasScript
        {
            get { return !string.IsNullOrEmpty(Script); }
        }

        /// <summary>
        /// True whenever a condition script was set, either from the copy constructor or from the
        /// `condition` attribute.
        /// </summary>
        public bool Conditional { get { return ConditionAction != null; } }

        public MenuEvent ConditionAction { get { return conditionScript;} set { conditionScript = value; } }
    }
}
