/*
 * Horizontal and vertical cell alignment choices, each with three values.
 */
namespace GARVAVAN.Controls
{
    public enum GridHAlign
    {
        左对齐 = 0,
        居中 = 1,
        右对齐 = 2,
    }

    public enum GridVAlign
    {
        上对齐 = 0,
        居中 = 1,
        下对齐 = 2,
    }
}
