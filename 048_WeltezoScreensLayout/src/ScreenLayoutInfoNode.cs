/*
 * Forms a tree of view-side nodes, each tying a layout section to the control that represents it
 * and to its child nodes. When the source section is an area, the node subscribes the owning
 * view's CurrentLayoutChanged handler to the area's LayoutChanged event. Dispose removes that
 * handler and then disposes every child recursively. The removal methods dispose a child before
 * dropping it from the set, so a removed subtree no longer relays layout changes.
 */
using System;
using System.Collections.Generic;
using Wintellect.PowerCollections;

namespace Weltezo.Screens.Layout
{
    public class ScreenLayoutInfoNode : IDisposable
    {
        private IScreenLayoutView parent;
        private ScreenLayoutSection sourceNode;
        private object representativeControl;
        private Set<ScreenLayoutInfoNode> children = new Set<ScreenLayoutInfoNode>();

        public ScreenLayoutInfoNode(IScreenLayoutView parent)
        {
            this.parent = parent;
        }

        public ScreenLayoutSection SourceSection
        {
            set
            {
                sourceNode = value;
                // Only areas raise LayoutChanged, so other section types are stored without a
                // subscription.
                if (sourceNode is ScreenLayoutArea)
                {
                    ((ScreenLayoutArea)sourceNode).LayoutChanged += new EventHandler(parent.CurrentLayoutChanged);

                }
            }
            get { return sourceNode; }
        }

        public object RepresentativeControl
        {
            get { return representativeControl; }
            set { representativeControl = value; }
        }

        public Set<ScreenLayoutInfoNode> Children
        {
            get { return children; }
            protected set { children = value; }
        }

        public ICollection<ScreenLayoutInfoNode> GetChildren()
        {
            // A copy is returned so that callers can add or remove children while they iterate the
            // result.
            return new Set<ScreenLayoutInfoNode>(Children);
        }

        public void AddChild(ScreenLayoutInfoNode child)
        {
            Children.Add(child);
        }

        public void Clear()
        {
            // Unlike Dispose, Clear keeps this node's own event subscription and tears down only
            // the children.
            foreach (ScreenLayoutInfoNode child in Children)
            {
                child.Dispose();
            }

            Children.Clear();                        
        }

        public ScreenLayoutInfoNode FirstChild()
        {
            // The predicate accepts any node, so this returns whichever child the set enumerates
            // first, or null when there are no children.
            return Algorithms.FindFirstWhere(Children, delegate(ScreenLayoutInfoNode node) { return true; });
        }

        public void Dispose()
        {
            if (sourceNode is ScreenLayoutArea)
            {
                ((ScreenLayoutArea)sourceNode).LayoutChanged -= new EventHandler(parent.CurrentLayoutChanged);
            }

            foreach (ScreenLayoutInfoNode child in Children)
            {
                child.Dispose();
            }

            Children.Clear();    
        }

        public void Remove(ScreenLayoutSection section)
        {
            // Matches are collected first because removing from the set while enumerating it would
            // invalidate the enumeration.
            List<ScreenLayoutInfoNode> nodesToRemove = new List<ScreenLayoutInfoNode>();
            foreach (ScreenLayoutInfoNode childNode in children)
            {
                // This is a reference comparison, and every child holding that same section is
                // removed.
                if (childNode.SourceSection == section)
                {
                    nodesToRemove.Add(childNode);
                }
            }

            foreach (ScreenLayoutInfoNode nodeToRemove in nodesToRemove)
            {
                nodeToRemove.Dispose();
                children.Remove(nodeToRemove);
            }
        }

        public void Remove(ScreenLayoutInfoNode node)
        {
            node.Dispose();
            children.Remove(node);
        }

        public ScreenLayoutInfoNode FindChild(ScreenLayoutSection section)
        {
            return Algorithms.FindFirstWhere(Children, delegate(ScreenLayoutInfoNode node) { return node.SourceSection == section; });
        }
    }
}
