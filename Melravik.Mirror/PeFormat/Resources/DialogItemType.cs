/*
 * Predefined dialog control class codes, 0x80 to 0x85; Custom is zero.
 */
namespace Melravik.Mirror.PeFormat.Resources
{
    public enum DialogItemType
    {
        Custom = 0x0000,
        Button = 0x0080,
        Edit = 0x0081,
        Static = 0x0082,
        ListBox = 0x0083,
        ScrollBar = 0x0084,
        ComboBox = 0x0085,
    }
}
