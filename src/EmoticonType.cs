/*
 * Face states that the emoticon gene stores and the emoticon render node reads.
 */
namespace ForgingDragon
{
    public enum EmoticonType : byte
    {
        Normal,
        Closed,
        Happy,
    }
}
