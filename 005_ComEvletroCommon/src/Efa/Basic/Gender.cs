/*
 * Lists three gender options; by declaration order their underlying values are MALE 0, FEMALE 1,
 * OTHER 2.
 */
namespace Com.Evletro.Common.Efa.Basic
{
    public enum Gender
    {
        MALE,
        FEMALE,
        OTHER
    }
}
