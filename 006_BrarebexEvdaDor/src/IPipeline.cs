namespace Brarebex.EvdaDor
{
    /// <summary>
    /// Runs the registered steps for <typeparamref name="T"/> on an instance.
    /// </summary>
    public interface IPipeline<T> where T : class
    {
        /// <summary>
        /// Runs the steps on <paramref name="instance"/>, which they change in place, and returns it.
        /// </summary>
        T Execute(T instance);
    }
}
