namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Decides whether exported keys are written to one file or to a file each.
    /// </summary>
    public enum KeyMergeOption
    {
        Separate,

        Merge
    }
}
