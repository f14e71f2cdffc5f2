using System;
using Melravik.Environment.Services;

namespace Melravik.PeInspector
{
    /// <summary>
    /// Content that is computed in the background the first time it is shown, such as the
    /// strings of a module; the progress of that work is shown meanwhile.
    /// </summary>
    internal class DelayLoadViewModel : NotifierObject
    {
        private readonly Func<ProgressInfo, object> _loader;
        private bool _started;
        private bool _isLoading;
        private object _content;
        private Exception _error;

        public DelayLoadViewModel(Func<ProgressInfo, object> loader)
        {
            if (loader == null)
                throw new ArgumentNullException(nameof(loader));

            _loader = loader;
            Progress = new ProgressInfo();
        }

        public ProgressInfo Progress { get; private set; }

        public bool IsLoading
        {
            get { return _isLoading; }
            private set { _isLoading = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The loaded content, null until the load has finished. The first read starts the load.
        /// </summary>
        public object Content
        {
            get
            {
                if (!_started)
                {
                    _started = true;
                    IsLoading = true;
                    EnvironmentServices.TaskScheduler.StartNewTask(Load);
                }
                return _content;
            }
        }

        /// <summary>
        /// What the load threw, if it failed.
        /// </summary>
        public Exception Error
        {
            get { return _error; }
            private set { _error = value; OnPropertyChanged(); }
        }

        private void Load()
        {
            try
            {
                _content = _loader(Progress);
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            IsLoading = false;
            OnPropertyChanged(nameof(Content));
        }
    }
}
