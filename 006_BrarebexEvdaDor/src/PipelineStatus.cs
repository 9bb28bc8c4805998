namespace Brarebex.EvdaDor
{
    /// <summary>
    /// The result of a pipeline step: whether the steps after it run.
    /// </summary>
    public enum PipelineStatus
    {
        /// <summary>
        /// The next step runs.
        /// </summary>
        Continue,

        /// <summary>
        /// No further step runs.
        /// </summary>
        Stop
    }
}
