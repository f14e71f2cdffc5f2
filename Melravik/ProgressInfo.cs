namespace Melravik
{
    /// <summary>
    /// Progress of a long-running operation, reported from worker threads and bound by views.
    /// </summary>
    public class ProgressInfo : NotifierObject
    {
        private int _maximum;
        private int _progress;
        private UiString _text;

        public int Maximum
        {
            get { return _maximum; }
            set { _maximum = value; OnPropertyChanged(); }
        }

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged(); }
        }

        public UiString Text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged(); }
        }
    }
}
