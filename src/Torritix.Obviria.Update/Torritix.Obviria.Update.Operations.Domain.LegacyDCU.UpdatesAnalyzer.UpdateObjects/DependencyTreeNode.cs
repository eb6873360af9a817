/*
 * Builds a dependency tree of ComponentInfo objects in which each node keeps a component, an
 * identifier string, a list of parents, a list of children and a root list. AddChild grows the
 * tree: it creates the child with this node as its only parent and appends it to this node's
 * children. The two constructors differ in their defaults: the short one starts with no parent and
 * an empty child list, while the long one stores whatever lists it is given, including null.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public class DependencyTreeNode
    {
        private string _componentID;
        private List<DependencyTreeNode> _rootComponentNode;
        private List<DependencyTreeNode> _parentDependencyComponent;
        private List<DependencyTreeNode> _childDependencyComponents;
        private ComponentInfo _component;

        /// <summary>
        /// RootComponentNode is left null as well, so a node built this way reports null for both
        /// parent and root.
        /// </summary>
        public DependencyTreeNode(ComponentInfo component, string identifier)
        {
            Component = component;
            ComponentID = identifier;
            ParentDependencyComponent = null;
            ChildDependencyComponents = new List<DependencyTreeNode>();
        }
        public DependencyTreeNode(ComponentInfo component, string identifier,
        List<DependencyTreeNode> parent, List<DependencyTreeNode> root = null,
        List<DependencyTreeNode> childDependencies = null)
        {
            Component = component;
            ComponentID = identifier;
            ParentDependencyComponent = parent;
            RootComponentNode = root;
            ChildDependencyComponents = childDependencies;
        }
        #region Properities
        public string ComponentID
        {
            get { return _componentID; }
            set { _componentID = value; }
        }
        
        public List<DependencyTreeNode> RootComponentNode
        {
            get { return _rootComponentNode; }
            set { _rootComponentNode = value; }
        }

        public List<DependencyTreeNode> ParentDependencyComponent
        {
            get { return _parentDependencyComponent; }
            set { _parentDependencyComponent = value; }
        }

        public List<DependencyTreeNode> ChildDependencyComponents
        {
            get { return _childDependencyComponents; }
            set { _childDependencyComponents = value; }
        }

        public ComponentInfo Component
        {
            get { return _component; }
            set { _component = value; }
        }
        #endregion
        #region AddChildNode
        // Method to add a new child component to the the node
        public DependencyTreeNode AddChild(ComponentInfo childComponent, string identifier, List<DependencyTreeNode> childComponentDependencies, List<DependencyTreeNode> rootcomponent)
        {
            DependencyTreeNode node = null;
            var parentDependencyComponents = new List<DependencyTreeNode>();
            parentDependencyComponents.Add(this);
            node = new DependencyTreeNode(childComponent, identifier, parentDependencyComponents, rootcomponent, childComponentDependencies);
            // Needs this node's child list to be non-null. A node made by AddChild with null
            // childComponentDependencies has no child list, so it can't take children of its own
            // until that list is set.
            ChildDependencyComponents.Add(node);
            return node;
        }
        #endregion
    }
}
