/*
 * Holds one node of a tree shown with three-state check boxes and keeps those states in step.
 * Setting IsChecked goes through SetIsChecked, which stores the value, pushes true or false down
 * to every descendant, asks the parent to recompute itself from its children (which climbs on to
 * the root), and then raises PropertyChanged for the binding. Parent must be set by whoever builds
 * the tree, since nothing in this class sets it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GridVisExplorer.ViewModel.Data
{
    /// <summary>
    /// A node of the project, device and value trees, with a check box of three states: checking a node checks
    /// all below it, and a parent is true or false when all its children agree and null where they differ.
    /// </summary>
    public abstract class TreeviewElement : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Starts unchecked; null is the mixed state of a parent whose children disagree.
        /// </summary>
        private bool? mIsChecked__ = false;

        #endregion

        #region Properties

        public abstract string ViewName { get; }

        public abstract string Key { get; }

        public abstract string Meta { get; }

        public ObservableCollection<TreeviewElement> Children { get; } = new ObservableCollection<TreeviewElement>();

        public TreeviewElement Parent { get; set; }

        public bool? IsChecked
        {
            get => mIsChecked__;
            set => SetIsChecked(value, true, true);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        public abstract object Clone();

        public abstract void Update(object other);

        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Ending here on an unchanged value is what stops the climb: once a recomputed parent
            // keeps its state, no ancestor is visited and nothing is raised.
            if (value == mIsChecked__)
            {
                return;
            }

            mIsChecked__ = value;

            // A null is never pushed down, since the mixed state only describes a parent's
            // children.
            if (updateChildren && value.HasValue)
            {
                foreach (var child in Children)
                {
                    // Children are told not to verify this node, which would otherwise be
                    // recomputed once per child while it is still being set.
                    child.SetIsChecked(value, true, false);
                }
            }

            if (updateParent)
            {
                Parent?.VerifyCheckState();
            }

            OnPropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// Example: children true, true, false give true at the first child and null at the third,
        /// where the loop stops.
        /// </summary>
        private void VerifyCheckState()
        {
            bool? state = null;
            for (var i = 0; i < Children.Count; i++)
            {
                if (i == 0)
                {
                    state = Children[i].IsChecked;
                }
                else if (state != Children[i].IsChecked)
                {
                    state = null;
                    break;
                }
            }

            // Passing false for updateChildren keeps the recomputed state from overwriting the
            // children it came from.
            SetIsChecked(state, false, true);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
