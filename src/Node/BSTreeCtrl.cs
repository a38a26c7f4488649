/*
 * The root keeps its children in a StackPanel that is its entire content, so adding or removing a
 * child updates the parent–child list and the visual stack together. It never has a parent: AddTo,
 * Remove and the Root setter throw, and Root returns the root itself. Its leaf-only view members
 * are fixed (no unread count, no red cross, always expanded), and their setters ignore the value,
 * so generic code such as VRefresh can set them on the root without effect.
 */
using System;
using System.Windows.Controls;

using Belnolia.Interface.Bloodsuger;

namespace Belnolia.UI.Bloodsuger.Node
{
    /// <summary>
    /// The root of a course tree: stacks its children and holds the backend (BS) and the
    /// tool (Util) that the caller sets.
    /// </summary>
    public class BSTreeCtrl : ABSCtrl
    {
        private StackPanel m_panel;
        private string m_header;

        public BSTreeCtrl()
        {
            m_panel = new StackPanel();
            this.Content = m_panel;
        }

        internal override void AddChildNode(ABSCtrl child)
        {
            this.Adopt(child);
            m_panel.Children.Add(child);
        }

        internal override void RemoveChildNode(ABSCtrl child)
        {
            this.Disown(child);
            m_panel.Children.Remove(child);
        }

        public override void AddTo(ABSCtrl parent)
        {
            throw new InvalidOperationException("The root node can't have a parent.");
        }

        public override void Remove()
        {
            throw new InvalidOperationException("The root node can't have a parent.");
        }

        public override BSNodeType Type
        {
            get
            {
                return BSNodeType.kRoot;
            }
        }

        public override BSTreeCtrl Root
        {
            get
            {
                return this;
            }
            set
            {
                // InitBSCtrl sets Root, so calling it on the root ends here.
                throw new InvalidOperationException("The root node is its own root.");
            }
        }

        public override string VHeader
        {
            get
            {
                return m_header;
            }
            set
            {
                m_header = value;
            }
        }

        public override int VUnreadCount
        {
            get
            {
                // The root always reports zero unread, whatever its children hold.
                return 0;
            }
            set
            {
            }
        }

        public override bool VIsRedCross
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        protected override bool IsExpanded
        {
            get
            {
                // The root always counts as expanded, and folding does nothing to it.
                return true;
            }
            set
            {
            }
        }

        protected override void OnSelected()
        {
            // Selecting the root clears every node's highlight through the recursive walk; the
            // root's own OnNormalize is empty.
            this.NormalizeAllChildren();
        }

        protected override void OnHighLight()
        {
        }

        protected override void OnNormalize()
        {
        }

        protected override void OnFold()
        {
        }
    }
}
