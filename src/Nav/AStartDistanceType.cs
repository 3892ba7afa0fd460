/*
 * Names the distance measures a node can report through DistanceType.
 */
namespace DranoBex.Runtime.Nav
{
    public enum AStartDistanceType
    {
        Custom,
        Manhattan,
        OppositeAngle,
        Euclidean,
    }
}
