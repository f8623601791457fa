/*
 * Holds a float range as a Min and Max pair.
 */
namespace GTFOGlobalOffensive.GameModes
{
    public struct MinMax
    {
        public float Min;
        public float Max;
    }
}
