namespace Brarebex.EvdaDor
{
    /// <summary>
    /// One step of an <see cref="IPipeline{T}"/>.
    /// </summary>
    public interface IPipelineElement<T> where T : class
    {
        /// <summary>
        /// Gets the priority; steps run in ascending order.
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// Runs the step and returns whether the next steps run.
        /// </summary>
        PipelineStatus Execute(T instance);
    }
}
