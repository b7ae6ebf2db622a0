/*
 * Speaker categories numbered 0 to 9, used by the speaker-type get and set calls.
 */
namespace Sellevan.Garsalin.ViewModels.Rest
{
    public enum SpeakerType
    {
        LineArray = 0,
        SingleSub = 1,
        DoubleSub = 2,
        PointSource = 3,
        Wedge = 4,
        MediumSub = 5,
        CardioStack = 6,
        Column = 7,
        Ceiling = 8,
        Mover = 9
    }
}
