/*
 * Lists a neutral value plus the eight compass directions a scroll can take.
 */
namespace Melravik
{
    enum ScrollDirection
    {
        None,
        UpLeft,
        Up,
        UpRight,
        Left,
        Right,
        DownLeft,
        Down,
        DownRight
    }
}
