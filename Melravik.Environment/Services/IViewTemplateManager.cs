using System;
using System.Windows;

namespace Melravik.Environment.Services
{
    /// <summary>
    /// Maps view model types to the templates of their views.
    /// </summary>
    public interface IViewTemplateManager
    {
        void RegisterViewTemplate(DataTemplate viewTemplate, Type viewModelType);

        /// <summary>
        /// Returns the template of exactly this type, or null.
        /// </summary>
        DataTemplate GetTemplate(Type targetType);
    }
}
