/*
 * Declares a view model class whose only member is an empty constructor.
 */
namespace Melravik.PeInspector.Reporting
{
    class ReportsViewModel : NotifierObject
    {
        public ReportsViewModel()
        {
        }
    }
}
