/*
 * Builds a tree of menu inputs from XML. LoadXml reads an input element's attributes, derives an
 * id that is dotted and suffixed with the type, then loads nested input elements as children keyed
 * by their final id. Each child holds its parent input, so page lookups and the id prefix walk up
 * that chain, while GetInputAndAllChildren flattens the tree downward. JoinCompositeId and
 * SplitCompositeId convert between a plain input id and the "id/type" form. Children read the
 * parent's finished Id and Type, so LoadXml sets both before it loads any children.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Weltezo.Menus.Language;

#pragma warning disable 1591

namespace Weltezo.Menus
{
    public class MenuInput : PagedActionMenuItem
    {
        private ActionMenuBase parent;

        public ActionMenuBase Parent    {
            get {
                return parent;
            }
            private set { parent = value; }
        }

        /// <summary>
        /// Empty when the parent is null or is not a MenuInput, so only nested inputs get a dotted
        /// prefix.
        /// </summary>
        public string ParentInputId {
            get {
                if (parent is MenuInput)
                    return parent.Id;
                return String.Empty;
            }
        }
        
        public MenuInput(MenuLibrary library) : this(library,null)
        {
        }
        
        Dictionary<string,MenuInput> childInputs = new Dictionary<string, MenuInput>();

        public MenuInput(MenuLibrary library, ActionMenuBase parent) : base(library)
        {
            this.parent = parent;
        }

        public string Name
        {
            get
            {
                throw new ObvolinMenuException("The method or operation is not implemented.");
            }
            set
            {
                throw new ObvolinMenuException("The method or operation is not implemented.");
            }
        }

        public string Caption
        {
            get
            {
                throw new ObvolinMenuException("The method or operation is not implemented.");
            }
            set
            {
                throw new ObvolinMenuException("The method or operation is not implemented.");
            }
        }

        public string Description
        {
            get
            {
                throw new ObvolinMenuException("The method or operation is not implemented.");
            }
            set
            {
                throw new ObvolinMenuException("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Null when the current page is not a MenuInputPage.
        /// </summary>
        protected MenuInputPage CurrentInputPage {
            get {
                return CurrentPage as MenuInputPage;
            }
        }

        bool rangeSelectEnabled;

        /// <summary>
        /// Whether this input hides the same input of inherited menus (the <c>override</c> attribute).
        /// </summary>
        public OverrideInput Overrides { get; set; }

        /// <summary>
        /// The getter ignores any parameters, and the stored flag only acts as a fallback, so a
        /// current page with range select enabled wins even after the property is set to false.
        /// </summary>
        public bool RangeSelectEnabled {
            get { return GetDynamicRangeSelectEnabled(); }
            set { rangeSelectEnabled = value; }
        }

        /// <summary>
        /// Returns true if the page resolved for these parameters enables range select; otherwise
        /// returns the value set from the rangeSelect attribute or the setter.
        /// </summary>
        public bool GetDynamicRangeSelectEnabled(params ActionParameter[] parameters) {
            var currentInputPage = DynamicGetCurrentPage( parameters ) as MenuInputPage;
            if( currentInputPage != null && currentInputPage.RangeSelectEnabled )
                return true;
            return rangeSelectEnabled;
        }
        
        protected virtual string XmlNodeName {
            get { return "input"; }
        }
        
        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            // An element with any other name is skipped without changes or errors.
            if (node.Name == this.XmlNodeName)
            {
                // Base Load
                base.LoadXml(node, language);

                // Get Id
                if (node.Attributes.GetNamedItem("id") != null)
                {
                    Id = node.Attributes.GetNamedItem("id").Value;
                    // Because the parent's Id is already composite, a parent "size" of type "text"
                    // gives the child "min" the id "size/text.min".
                    if (!String.IsNullOrEmpty(ParentInputId))
                        Id = ParentInputId + "." + Id;
                    // The event parameter gets the dotted id before the type suffix is added
                    // below.
                    SetStaticEventParameter("id", Id);
                }
                
                // Enum.Parse throws on a value that is not an OverrideInput name, and bool.Parse
                // below throws on anything other than true or false.
                if (node.Attributes.GetNamedItem("override") != null)
                    Overrides = (OverrideInput)Enum.Parse(typeof(OverrideInput), node.Attributes.GetNamedItem("override").Value);

                if (node.Attributes.GetNamedItem("rangeSelect") != null)
                    RangeSelectEnabled = bool.Parse( node.Attributes.GetNamedItem("rangeSelect").Value );

                // The parent's type is copied first so that an own type attribute can replace it;
                // without either, Type stays null.
                if (this.Parent is MenuInput)
                    this.Type = ((MenuInput)this.Parent).Type;

                if (node.Attributes.GetNamedItem("type") != null)
                    this.Type = node.Attributes.GetNamedItem("type").Value;

                // Continuing the example, the child becomes "size/text.min/text" when it inherits
                // type "text".
                if (this.Type != null && !String.IsNullOrEmpty(this.Id))
                    this.Id = JoinCompositeId(this.Id, this.Type);

                // Get the Child Inputs
                    string queryString = "input";
                    
                    // Only direct child elements named input are selected, even in subclasses
                    // whose XmlNodeName differs, and each becomes a plain MenuInput.
                    if (node.SelectNodes(queryString) != null)
                    {
                        XmlNodeList nodes = node.SelectNodes(queryString);
                        if (nodes.Count > 0)
                        {
                            foreach (XmlNode inputNode in nodes)
                            {
                                if (inputNode.NodeType == XmlNodeType.Element)
                                {
                                    MenuInput childInput = new MenuInput(this.Library, this);
                                    childInput.LoadXml(inputNode, language);
                                    // A child without an id attribute keeps whatever Id the base
                                    // load gave it, so this check rejects it when that is null or
                                    // empty.
                                    if (childInput.Id == null || childInput.Id == "")
                                        throw new ObvolinMenuException("Error reading menu XML, child of input "+Id+" has no valid id");
                                    // Keys are the final composite ids, so two children are
                                    // duplicates only if their id and type both match.
                                    if (this.ChildInputs.ContainsKey(childInput.Id))
                                        throw new ObvolinMenuException("Error reading menu XML, child of input "+Id+" has a duplicate id "+childInput.Id);
                                    this.ChildInputs.Add(childInput.Id , childInput);
                                }
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Input pages are stored as MenuInputPage so that CurrentInputPage and range select can
        /// read them.
        /// </summary>
        protected override void LoadPage(string pageName, XmlNode node, MenuLanguage language) {
            SetPage(pageName, new MenuInputPage(node, this.Library));
        }
        
        public Dictionary<string, MenuInput> ChildInputs {
            get { return childInputs; }
            set { childInputs = value; }
        }
        
        public ICollection<MenuInput> GetInputAndAllChildren() {
            var result = new List<MenuInput>();
            AddInputAndChildren( result );
            return result;
        }
        
        /// <summary>
        /// Pre-order depth-first: the input comes before its children, each subtree in dictionary
        /// order.
        /// </summary>
        protected void AddInputAndChildren(List<MenuInput> list) {
            list.Add(this);
            foreach (var child in ChildInputs.Values)
                child.AddInputAndChildren(list);
        }

        /// <summary>
        /// Falls back up the chain of parent inputs until a page is found or a non-input parent is
        /// reached, so nested inputs share their ancestors' pages.
        /// </summary>
        public override ActionMenuItemPage GetPage(string pageName){
            var result = base.GetPage(pageName);
            if( result != null )
                return result;
            if (parent is MenuInput)
                return (parent as MenuInput).GetPage(pageName);
            return null;
        }
        
        public override bool PageExists(string pageName, bool exact=false) {
            if (base.PageExists(pageName, exact))
                return true;
            if (parent is MenuInput)
                return (parent as MenuInput).PageExists(pageName,exact);
            return false;
        }
        
        string type;
        public string Type {
            get { return type; }
            set { type = value; }
        }
        
        /// <summary>
        /// A null or empty type leaves the id unchanged; "min" with "text" gives "min/text".
        /// </summary>
        public static string JoinCompositeId(string inputId, string typeName) {
            if (typeName!=null && typeName != String.Empty)
                return String.Format("{0}/{1}", inputId, typeName);
            return inputId;
        }
        
        /// <summary>
        /// The lazy first group leaves the last slash segment to the optional group, so "a/b/c"
        /// splits into "a/b" and "c".
        /// </summary>
        static Regex splitCompositeIdRegex = new Regex(@"^(.*?)(/([^/]+))?$");

        /// <summary>
        /// With no usable suffix, typeName is an empty string, not null: "min" and "min/" give the
        /// types "" and "", with ids "min" and "min/". Null is only produced when the match fails,
        /// such as for a newline inside the string.
        /// </summary>
        public static void SplitCompositeId(string compositeId, out string inputId, out string typeName) {
            var match = splitCompositeIdRegex.Match(compositeId);
            if (match.Success) {
                inputId = match.Groups[1].Value;
                typeName = match.Groups[3].Value;
            }
            else {
                inputId = compositeId;
                typeName = null;
            }
        }
    }
}
#pragma warning restore 1591
