/*
 * Two enums: whether an action writes or reads, and the information kind.
 */
namespace Sellevan.Garsalin
{
    public enum ActionType
    {
        Write = 0,

        Read = 1
    }

    public enum InformationType
    {
        StatusUpdate = 0,

        ValueChanged = 1,

        None = 2
    }
}
