using System;

namespace Melravik.Environment
{
    /// <summary>
    /// Names the view that shows a view model; the ViewTemplateManager reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class ViewTypeAttribute : Attribute
    {
        public ViewTypeAttribute(Type viewType)
        {
            ViewType = viewType;
        }

        public Type ViewType { get; private set; }
    }
}
