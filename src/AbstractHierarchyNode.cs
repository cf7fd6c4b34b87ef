/*
 * A tree node that fills in its children lazily, for a view that binds to the hierarchy. A command
 * toggles expansion, and the first expand calls the subclass's PopulateChildren once. Children
 * returns the real list only while the node is expanded, and a separate empty list otherwise, so
 * each toggle raises a change notice that makes views read it again. CloseExpandedNodes finds the
 * deepest expanded node under the parent and walks back up, clearing and collapsing each node on
 * the way.
 */
using Turbine.ComponentModel;
using Turbine.Collections;
using UnityEngine;
using NLog;

public abstract class AbstractHierarchyNode : NotificationObject
{
    protected bool canExpand = true;

    public AbstractHierarchyNode(AbstractHierarchyNode parent)
    {
        this.Parent = parent;
    }

    private AbstractHierarchyNode parent;
    public AbstractHierarchyNode Parent
    {
        get { return parent; }
        set { SetProperty(ref parent, value); }
    }

    private NotifyList<AbstractHierarchyNode> children = new NotifyList<AbstractHierarchyNode>();
    /// <summary>
    /// Children returns this list while the node is collapsed, so a collapsed node shows no
    /// children even after it has been populated.
    /// </summary>
    private NotifyList<AbstractHierarchyNode> empty = new NotifyList<AbstractHierarchyNode>();

    public NotifyList<AbstractHierarchyNode> Children
    {
        get
        {
            if (IsExpanded)
                return this.children;
            return empty;
        }
        // The setter replaces the real list whether or not the node is expanded, but views see the
        // new list only while it is expanded.
        set { SetProperty(ref children, value); }
    }

    private ICommand expandCommand;
    public ICommand ExpandCommand
    {
        get
        {
            if (expandCommand == null)
            {
                expandCommand = new RelayCommand(delegate(object arg)
                {
                    Toggle();
                }, (object arg) =>
                {
                    // The command's executability comes from canExpand, which subclasses can
                    // switch off to make a node a leaf.
                    return canExpand;
                });
            }
            return expandCommand;
        }
    }

    private bool isExpanded;
    public bool IsExpanded
    {
        get { return isExpanded; }
        set { SetProperty(ref isExpanded, value); }
    }

    private bool hasPopulatedChildren = false;
    public virtual void Toggle()
    {
        if (IsExpanded)
            Unexpand();
        else
            Expand();
    }

    protected void Expand()
    {
        // The populated flag makes PopulateChildren run only on the first expand; later expands
        // show the list that is already built.
        if (!hasPopulatedChildren)
        {
            PopulateChildren();
            hasPopulatedChildren = true;
        }
        IsExpanded = true;

        // Children's value depends on IsExpanded, so its change has to be announced separately
        // from the IsExpanded notice.
        RaisePropertyChanged("Children");
    }

    protected void Unexpand()
    {
        IsExpanded = false;
        RaisePropertyChanged("Children");
    }

    protected void CloseExpandedNodes()
    {
        // The search starts at Parent rather than this node, so it covers this node, its siblings
        // and their expanded subtrees; it finds nothing when there is no parent.
        AbstractHierarchyNode currentNode = FindDeepestToggledNode();
        if (currentNode != null)
        {
            // Stops at Parent, so the parent itself stays expanded. Each node is cleared while still
            // expanded, as ClearChildren reaches the real list only then. Clearing children does not
            // reset the populated flag, so a cleared node shows an empty list when expanded again.
            while (currentNode != null && currentNode != Parent)
            {
                currentNode.ClearChildren();
                currentNode.IsExpanded = false;
                currentNode = currentNode.parent;
            }
        }
    }

    protected AbstractHierarchyNode FindDeepestToggledNode()
    {
        if (Parent == null)
            return null;

        return FindExpandedNodeRecursively(Parent);
    }

    //returns deepest childnode that is expanded
    protected AbstractHierarchyNode FindExpandedNodeRecursively(AbstractHierarchyNode currentNode)
    {
        // Children yields nothing for collapsed nodes, so the recursion only goes down expanded
        // branches. Example: Parent expanded with child A expanded and A's child B expanded gives
        // B, because B is checked before A and A before Parent.
        foreach (AbstractHierarchyNode node in currentNode.Children)
        {
            AbstractHierarchyNode expandedNode = FindExpandedNodeRecursively(node);
            if (expandedNode != null)
                return expandedNode;
        }

        if (currentNode.IsExpanded)
            return currentNode;

        return null;
    }

    protected virtual void ClearChildren()
    {
        Children.Clear();
    }

    protected abstract void PopulateChildren();
}
