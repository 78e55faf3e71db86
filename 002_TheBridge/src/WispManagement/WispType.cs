/*
 * Declares seven named wisp values; their order sets each value's underlying integer.
 */
namespace TheBridge.WispManagement
{
    enum WispType
    {
        CourtyardSky,
        HubWorld13Left,
        MirroredHallwayChaper3,
        MirroredPrecipice,
        Konami,
        MirroredMenace,
        Intersection,
    }
}
