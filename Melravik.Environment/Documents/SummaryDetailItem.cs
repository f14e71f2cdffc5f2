namespace Melravik.Environment.Documents
{
    /// <summary>
    /// One row of a summary: a heading and its text.
    /// </summary>
    public class SummaryDetailItem : NotifierObject
    {
        private string _iconKey;

        public SummaryDetailItem(UiString heading, UiString text)
        {
            Heading = heading;
            Text = text;
        }

        public UiString Heading { get; private set; }

        public UiString Text { get; private set; }

        public string IconKey
        {
            get { return _iconKey; }
            set { _iconKey = value; OnPropertyChanged(); }
        }
    }
}
