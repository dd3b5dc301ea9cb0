/*
 * Describes a table index: its fields, key length, number and uniqueness, and resets keys.
 */
namespace BriroVio.Middleware.Database
{
    public interface IIndex
    {
        FieldList FieldList { get; }
        int KeyLength { get; }
        void ResetKey(Key key);
        int Number { get; }
        bool IsUnique { get; }
        bool IsPrimaryUnique { get; }
        bool IsDuplicate { get; }
    }
}
