/*
 * Contract for types exposing a read-only list of untranslatable element names.
 */
namespace NORREMEX.ExtraBackup.Common
{
    public interface IHaveNonTransList
    {
        System.Collections.Generic.List<string> NotTranslatableElements { get; }
    }
}
