/*
 * A node in a tree of selectable list items that notifies bindings when its label, item, children
 * or selection change. Nodes nest through Children, and both cloning and collecting the selection
 * walk that nesting recursively, down to every level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LanraVel.Common.Model.FormDefinition.List;

namespace LanraVel.Client.Common.Models.TreeView
{
    public class TreeViewListItem : INotifyPropertyChanged, ICloneable
    {
        private bool isSelected;
        private string label;
        private ListItemModel item;
        private List<TreeViewListItem> _children;

        /// <summary>
        /// False when Children is null or empty, because the lifted comparison on a null count
        /// yields false.
        /// </summary>
        public bool HasChildren { get { return _children?.Count > 0; } }

        #region Properties
        /// <summary>
        /// MemberwiseClone copies every field shallowly, including Item and the attached
        /// PropertyChanged handlers. Only a non-empty Children list is replaced by recursively
        /// cloned nodes, so a null or empty list is shared with the original.
        /// </summary>
        public object Clone()
        {
            var copy = (TreeViewListItem)MemberwiseClone();

            if (HasChildren)
            {
                var newChildren = new List<TreeViewListItem>();

                foreach (var child in _children)
                {
                    newChildren.Add((TreeViewListItem)child.Clone());
                }

                copy._children = newChildren;
            }

            return copy;
        }

        public List<TreeViewListItem> Children
        {
            get => _children;
            // Setters raise PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _children = value;
                RaisedOnPropertyChanged("Children");
            }
        }

        public string Label
        {
            get => label;
            set
            {
                label = value;
                RaisedOnPropertyChanged("Label");
            }
        }

        public ListItemModel Item
        {
            get => item;
            set
            {
                item = value;
                RaisedOnPropertyChanged("Item");
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                RaisedOnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Returns this node first if it is selected, then its selected descendants in depth-first
        /// pre-order. Example: a selected root with unselected child A holding selected B, plus
        /// selected child C, yields root, B, C.
        /// </summary>
        public IList<TreeViewListItem> GetAllSelectedTreeViewItems()
        {
            List<TreeViewListItem> allSelectedItems = new List<TreeViewListItem>();

            if (isSelected)
            {
                allSelectedItems.Add(this);
            }

            allSelectedItems.AddRange(GetChildsSelectedRecurcively(this));

            return allSelectedItems;
        }

        /// <summary>
        /// Leaves listItem itself out; each child is checked before its own descendants are added.
        /// </summary>
        public static IList<TreeViewListItem> GetChildsSelectedRecurcively(TreeViewListItem listItem)
        {
            List<TreeViewListItem> allSelectedItems = new List<TreeViewListItem>();

            if (listItem.HasChildren)
            {
                foreach (var listItemChild in listItem.Children)
                {
                    if (listItemChild.IsSelected)
                    {
                        allSelectedItems.Add(listItemChild);
                    }

                    if (listItemChild.HasChildren)
                    {
                        allSelectedItems.AddRange(GetChildsSelectedRecurcively(listItemChild));
                    }
                }
            }

            return allSelectedItems;
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        public void RaisedOnPropertyChanged(string _PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(_PropertyName));
            }
        }

        #endregion

    }
}
