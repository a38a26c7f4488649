/*
 * Base of every course-tree node. It links a control to the TBSNode it shows and keeps the parent
 * and child lists through Adopt and Disown. VRefresh copies the item's fields into abstract view
 * properties that each subclass renders, and the base walks the tree to fire the subclass's visual
 * hooks. InitBSCtrl must come first: VRefresh reads the bound item, and a backend reaches this
 * control through actor.Node.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Belnolia.Interface.Bloodsuger;

namespace Belnolia.UI.Bloodsuger.Node
{
    /// <summary>
    /// Base of the nodes of a course tree: the view of one item (Actor) under a root.
    /// </summary>
    public abstract class ABSCtrl : UserControl, IBSNode
    {
        private TBSNode m_actor = null;
        /// <summary>
        /// The base setter only stores the state; subclasses override VNodeState to show it.
        /// </summary>
        private BSNodeState me_state;
        private List<ABSCtrl> m_children = new List<ABSCtrl>();
        /// <summary>
        /// Set by the parent's Adopt when it adds this node.
        /// </summary>
        protected ABSCtrl m_parent = null;

        /// <summary>
        /// Raised by StartSynchronize; a leaf answers it with its download.
        /// </summary>
        public event RoutedEventHandler SynchronizeRequested;

        /// <summary>
        /// Binds the node to the item it shows and to the root of its tree.
        /// </summary>
        public void InitBSCtrl(TBSNode actor, BSTreeCtrl root)
        {
            m_actor = actor;
            // The Root setter of BSTreeCtrl throws, so InitBSCtrl is meant for nodes below the
            // root, not for the root itself.
            this.Root = root;
            if (actor != null)
            {
                // A null actor is accepted, but VRefresh reads m_actor, so a node bound to null
                // must not be refreshed.
                actor.Node = this;
            }
        }

        public TBSNode Actor
        {
            get
            {
                return m_actor;
            }
        }

        public virtual BSNodeState VNodeState
        {
            get
            {
                return me_state;
            }
            set
            {
                me_state = value;
            }
        }

        public virtual void VRefresh()
        {
            this.VHeader = m_actor.Name;
            this.VUnreadCount = m_actor.UnreadCount;
            this.VIsRedCross = m_actor.IsImportant;
            // The state is set through the virtual property, so an override shows it as well as
            // storing it.
            this.VNodeState = m_actor.State;
        }

        public void StartSynchronize()
        {
            // With no subscriber, the call does nothing.
            if (SynchronizeRequested != null)
            {
                SynchronizeRequested(this, new RoutedEventArgs());
            }
        }

        protected void FoldSiblings()
        {
            // This needs m_parent, which only Adopt sets, so it fails on the root and on a node
            // that has not been added to a parent.
            foreach (ABSCtrl sibling in m_parent.m_children)
            {
                if (sibling != this)
                {
                    sibling.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Walks depth-first, running each child's OnNormalize before its descendants'; the node it
        /// is called on is not normalized itself.
        /// </summary>
        public void NormalizeAllChildren()
        {
            foreach (ABSCtrl child in m_children)
            {
                child.OnNormalize();
                child.NormalizeAllChildren();
            }
        }

        internal void Adopt(ABSCtrl child)
        {
            // Callers keep each child under one parent: Adopt neither detaches the child from an
            // earlier parent nor checks for duplicates.
            child.m_parent = this;
            m_children.Add(child);
        }

        internal void Disown(ABSCtrl child)
        {
            child.m_parent = null;
            m_children.Remove(child);
        }

        /// <summary>
        /// The backend and the tool are virtual, so a subclass can store them itself or take them
        /// from elsewhere.
        /// </summary>
        public virtual IBloodsuger BS { get; set; }
        public virtual BSNodeUtil Util { get; set; }

        public abstract BSNodeType Type { get; }
        public abstract string VHeader { get; set; }
        public abstract int VUnreadCount { get; set; }
        public abstract bool VIsRedCross { get; set; }
        public abstract BSTreeCtrl Root { get; set; }
        protected abstract bool IsExpanded { get; set; }

        public abstract void AddTo(ABSCtrl parent);
        public abstract void Remove();
        internal abstract void AddChildNode(ABSCtrl child);
        internal abstract void RemoveChildNode(ABSCtrl child);

        protected abstract void OnSelected();
        protected abstract void OnHighLight();
        protected abstract void OnNormalize();
        protected abstract void OnFold();
    }
}
