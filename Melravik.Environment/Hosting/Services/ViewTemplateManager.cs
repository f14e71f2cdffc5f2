/*
 * Maps view-model types to WPF DataTemplates. RegisterViewTypes scans an assembly and builds one
 * template per attributed type, and that template shows an instance of the attribute's view type.
 * Each template is stored in the table and also in the application resources under a
 * DataTemplateKey. GetTemplate then looks a template up by exact type, and later registrations for
 * a type replace earlier ones.
 */
namespace Melravik.Environment.Hosting.Services
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;

    using Melravik.Environment.Services;

    internal class ViewTemplateManager : ServiceObjectBase, IViewTemplateManager
    {
        public ViewTemplateManager(EditorApplication editorApplication) : base(editorApplication)
        {
            ViewTemplateTable = new Dictionary<Type, DataTemplate>();
        }

        protected Dictionary<Type, DataTemplate> ViewTemplateTable { get; private set; }

        public void RegisterViewTemplate(DataTemplate viewTemplate, Type viewModelType)
        {
            if (viewTemplate == null)
                throw new ArgumentNullException("viewTemplate");

            if (viewModelType == null)
                throw new ArgumentNullException("viewModelType");

            // The indexer overwrites any template already held for this type instead of throwing
            // on a duplicate.
            ViewTemplateTable[viewModelType] = viewTemplate;
        }

        /// <summary>
        /// Registers a template for every type of the assembly that carries a ViewTypeAttribute,
        /// its own or inherited. The template also goes into the application resources, so nested
        /// ContentPresenters find it.
        /// </summary>
        public void RegisterViewTypes(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            foreach (var type in assembly.GetTypes())
            {
                var attribute = (ViewTypeAttribute)Attribute.GetCustomAttribute(type, typeof(ViewTypeAttribute), true);
                // Types with unbound generic parameters are skipped, as are types without the
                // attribute on themselves or a base class.
                if (attribute == null || type.ContainsGenericParameters)
                    continue;

                var template = CreateTemplate(type, attribute.ViewType);
                RegisterViewTemplate(template, type);
                ((Application)EditorApplication).Resources[new DataTemplateKey(type)] = template;
            }
        }

        private DataTemplate CreateTemplate(Type dataType, Type viewType)
        {
            if (dataType == null)
                throw new ArgumentNullException("dataType");

            if (viewType == null)
                throw new ArgumentNullException("viewType");

            var template = new DataTemplate(dataType);

            // The visual tree is one element of viewType, and WPF gives it the templated item as
            // its DataContext.
            template.VisualTree = new FrameworkElementFactory(viewType);

            return template;
        }

        public DataTemplate GetTemplate(Type targetType)
        {
            if (targetType == null)
                throw new ArgumentNullException("targetType");

            DataTemplate viewTemplate;

            // The lookup has no base-type fallback, so a derived type with no entry of its own
            // returns null.
            ViewTemplateTable.TryGetValue(targetType, out viewTemplate);

            return viewTemplate;
        }
    }
}
