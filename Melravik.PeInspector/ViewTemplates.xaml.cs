/*
 * Code for a WPF resource dictionary whose constructor adds no setup of its own.
 */
using System.Windows;

namespace Melravik.PeInspector
{
    public partial class ViewTemplates : ResourceDictionary
    {
        public ViewTemplates()
        {
        }
    }
}
