/*
 * Numbers symbol location kinds from 0; TypeMax, 11, counts the kinds before it.
 */
namespace Melravik.Mirror.PeFormat.Symbols
{
    public enum LocationType
    {
        IsNull,
        IsStatic,
        IsTLS,
        IsRegRel,
        IsThisRel,
        IsEnregistered,
        IsBitField,
        IsSlot,
        IsIlRel,
        InMetaData,
        IsConstant,
        TypeMax
    }
}
