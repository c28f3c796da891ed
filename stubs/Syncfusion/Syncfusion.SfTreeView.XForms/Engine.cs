// Stands in for Syncfusion.TreeView.Engine: the nodes that SfTreeView builds from its items
// (content, child nodes, expanded state) and the descriptors that name each item type's children.
using System;
using System.Collections.ObjectModel;

namespace Syncfusion.TreeView.Engine
{
    public class TreeViewNode
    {
        private readonly Action<TreeViewNode> _expandedChanged;
        private bool _isExpanded;

        internal TreeViewNode(object content, int level, bool isExpanded, Action<TreeViewNode> expandedChanged)
        {
            Content = content;
            Level = level;
            _isExpanded = isExpanded;
            _expandedChanged = expandedChanged;
        }

        public object Content { get; }

        public TreeViewNodeCollection ChildNodes { get; } = new TreeViewNodeCollection();

        internal int Level { get; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                _expandedChanged?.Invoke(this);
            }
        }
    }

    public class TreeViewNodeCollection : Collection<TreeViewNode>
    {
    }

    public class HierarchyPropertyDescriptor
    {
        public Type TargetType { get; set; }

        public string ChildPropertyName { get; set; }
    }

    public class HierarchyPropertyDescriptors : ObservableCollection<HierarchyPropertyDescriptor>
    {
    }
}
