/*
 * Lists the kinds of application a file can be associated with.
 */
namespace torbeRia.Helpers
{
    public enum AssociatedFileApp
    {
        /// <summary>
        /// Numbering starts at 1, so default(AssociatedFileApp) is 0 and matches no member.
        /// </summary>
        Acrobat = 1,
        MicrosoftWord=2,
        Other=3
    }
}
