/*
 * Graphic scale factors whose values equal the multiplier; Undefined is zero.
 */
namespace TorroLor.Resolutor
{
    public enum Scale
    {
        Undefined = 0,

        x2 = 2,
        x3 = 3,
        x4 = 4,
        x5 = 5
    }
}
