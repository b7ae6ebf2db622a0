/*
 * Six warning colours; with no explicit values, Red is 0 and Grey is 5.
 */
namespace Module.Garsalin
{
    public enum WarningEnum
    {
        Red,
        Yellow,
        Green,
        Blue,
        Peach,
        Grey
    }

}
