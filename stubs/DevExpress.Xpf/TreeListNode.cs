// Stand-in for DevExpress tree list nodes: written from this project's callers; plain classes, free of WPF.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// One row of a tree list: its data item (Content) and its child nodes.
    /// </summary>
    public class TreeListNode : INotifyPropertyChanged
    {
        private bool isExpanded;
        private bool isVisible = true;

        public TreeListNode(object content = null)
        {
            Content = content;
            Nodes = new TreeListNodeCollection(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Content { get; set; }

        public TreeListNodeCollection Nodes { get; }

        public TreeListNode ParentNode { get; internal set; }

        public bool HasChildren => Nodes.Count > 0;

        public object Tag { get; set; }

        public bool IsExpanded
        {
            get => isExpanded;
            set { isExpanded = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// False when the view's filter hides the node.
        /// </summary>
        public bool IsVisible
        {
            get => isVisible;
            internal set { isVisible = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The check box: the content's property named by the view's CheckBoxFieldName.
        /// </summary>
        public bool? IsChecked
        {
            get => (bool?)Content.GetType().GetProperty(CheckBoxFieldName).GetValue(Content);
            set { Content.GetType().GetProperty(CheckBoxFieldName).SetValue(Content, value); OnPropertyChanged(); }
        }

        internal string CheckBoxFieldName { get; set; }

        public bool IsDescendantOf(TreeListNode node)
        {
            for (var parent = ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent == node) return true;
            }
            return false;
        }

        private void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// The child nodes of a node (or the top nodes of a view): adding a node makes the owner its parent.
    /// </summary>
    public class TreeListNodeCollection : Collection<TreeListNode>
    {
        private readonly TreeListNode owner;

        public TreeListNodeCollection(TreeListNode owner = null)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, TreeListNode item)
        {
            item.ParentNode = owner;
            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// Every node at every depth, each parent before its children.
    /// </summary>
    public class TreeListNodeIterator : IEnumerable<TreeListNode>
    {
        private readonly TreeListNodeCollection nodes;

        public TreeListNodeIterator(TreeListNodeCollection nodes)
        {
            this.nodes = nodes;
        }

        public IEnumerator<TreeListNode> GetEnumerator() => nodes.SelectMany(n => new[] { n }.Concat(new TreeListNodeIterator(n.Nodes))).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
