using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Melravik.Environment.Services;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A node of a tree: icon, heading and the object it stands for (the navigation target).
    /// Its children are either given (<see cref="ItemsSource"/>) or computed by
    /// <see cref="ItemsSourceDelegate"/> when the node is first expanded, off the UI thread; until
    /// then the node shows the progress of that work as its only child.
    /// </summary>
    internal class TreeNodeViewModel : NotifierObject
    {
        private readonly ProgressInfo _progress = new ProgressInfo();
        private object _target;
        private IEnumerable<object> _itemsSource;
        private Func<ProgressInfo, IEnumerable<TreeNodeViewModel>> _itemsSourceDelegate;
        private TreeNodeViewModel[] _childNodes;
        private bool _isLoading;
        private bool _isExpanded;
        private bool _isSelected;

        public TreeNodeViewModel(ImageSource icon, UiString heading, object target)
        {
            Icon = icon;
            Heading = heading;
            _target = target;
        }

        public ImageSource Icon { get; private set; }

        public UiString Heading { get; private set; }

        public object Target
        {
            get { return _target; }
            set { _target = value; OnPropertyChanged(); }
        }

        public IEnumerable<object> ItemsSource
        {
            get { return _itemsSource; }
            set { _itemsSource = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Computes the children; it is called once, on a worker thread, with the progress shown
        /// meanwhile.
        /// </summary>
        public Func<ProgressInfo, IEnumerable<TreeNodeViewModel>> ItemsSourceDelegate
        {
            get { return _itemsSourceDelegate; }
            set
            {
                _itemsSourceDelegate = value;
                if (value != null && ItemsSource == null)
                    ItemsSource = new object[] { _progress };
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged();
                if (value)
                    LoadChildNodes();
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The children, computed now on the calling thread if they are not yet; they are shown
        /// once the node is expanded. Null when the delegate has no children to give yet (such as
        /// symbols still loading): it is asked again next time.
        /// </summary>
        public IEnumerable<TreeNodeViewModel> GetChildNodes()
        {
            if (ItemsSourceDelegate == null)
                return ItemsSource == null ? Enumerable.Empty<TreeNodeViewModel>() : ItemsSource.OfType<TreeNodeViewModel>();

            lock (_progress)
            {
                if (_childNodes == null)
                    _childNodes = ItemsSourceDelegate(_progress)?.ToArray();
                return _childNodes;
            }
        }

        /// <summary>
        /// Shows the computed children, computing them first on a worker thread if needed.
        /// </summary>
        private void LoadChildNodes()
        {
            if (ItemsSourceDelegate == null || _isLoading)
                return;
            if (_childNodes != null)
            {
                if (ItemsSource != _childNodes)
                    ItemsSource = _childNodes;
                return;
            }

            _isLoading = true;
            var dispatcher = Application.Current.Dispatcher;
            EnvironmentServices.TaskScheduler.StartNewTask(() =>
            {
                var childNodes = GetChildNodes();
                dispatcher.BeginInvoke((Action)(() =>
                {
                    _isLoading = false;
                    // No children yet: the node keeps its placeholder and closes, so that the
                    // next expansion asks again.
                    if (childNodes == null)
                        IsExpanded = false;
                    else
                        ItemsSource = childNodes;
                }));
            }, Heading);
        }
    }
}
