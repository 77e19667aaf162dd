/*
 * Two enums: the kinds of size specification, and Row or Column panel orientation.
 */
namespace Weltezo.Screens.Layout
{
    public enum SizeType
    {
        Default,
        Absolute,
        Percent,
        AutoSize
    }

    public enum PanelOrientation
    {
        Row, Column
    }

}
