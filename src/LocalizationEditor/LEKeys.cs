/*
 * Declares an empty LEKeys class with no members in the localization editor namespace.
 */
namespace LocalizationEditor
{
    public class LEKeys
    {
    }
}
