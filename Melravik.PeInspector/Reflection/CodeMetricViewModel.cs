namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// One row of a method's code metrics tab: the metric's name and its value.
    /// </summary>
    internal class CodeMetricViewModel
    {
        public CodeMetricViewModel(string key, object value)
        {
            this.Key = key;
            this.Value = value;
        }

        public string Key { get; private set; }

        public object Value { get; private set; }
    }
}
