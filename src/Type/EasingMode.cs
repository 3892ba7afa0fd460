/*
 * Names easing curves: Linear, plus In, Out and InOut forms of the quadratic to quintic,
 * sinusoidal, exponential, circular, elastic, back and bounce families. BackIn sits before the
 * bounce members and BackOut and BackInOut after them.
 */
namespace DranoBex.Runtime.Type
{
    public enum EasingMode
    {
        Linear,
        QuadraticIn,
        QuadraticOut,
        QuadraticInOut,
        CubicIn,
        CubicOut,
        CubicInOut,
        QuarticIn,
        QuarticOut,
        QuarticInOut,
        QuinticIn,
        QuinticOut,
        QuinticInOut,
        SinusoidalIn,
        SinusoidalOut,
        SinusoidalInOut,
        ExponentialIn,
        ExponentialOut,
        ExponentialInOut,
        CircularIn,
        CircularOut,
        CircularInOut,
        ElasticIn,
        ElasticOut,
        ElasticInOut,
        BackIn,
        BounceIn,
        BounceOut,
        BounceInOut,
        BackOut,
        BackInOut,
    }
}
