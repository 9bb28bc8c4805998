/*
 * Runs an object through a priority-ordered chain of steps, where any step can end the chain.
 * LambdaPipelineElement wraps a delegate with an optional predicate, and NullPipelineElement is a
 * step that does nothing but continue. Pipeline resolves its elements lazily, runs them in
 * ascending priority, and returns the same instance it was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InfiniTec.Collection.Generic;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor
{
    internal sealed class LambdaPipelineElement<T> : IPipelineElement<T>
        where T : class
    {
        private readonly Func<T, PipelineStatus> _Action;
        private readonly Func<T, bool>           _Predicate;

        public LambdaPipelineElement([NotNull] Func<T, PipelineStatus> action, int priority,
            Func<T, bool> predicate)
        {
            _Action = action;
            // A null predicate means the action always runs.
            _Predicate = predicate ?? ((arg) => true);
            Priority = priority;
        }

        public PipelineStatus Execute(T instance)
        {
            // When the predicate rejects the instance, the step is skipped and the chain
            // continues.
            if (!_Predicate(instance))
            {
                return PipelineStatus.Continue;
            }

            return _Action(instance);
        }

        public int Priority { get; }
    }

    /// <summary>
    /// Continues without touching the instance. UnregisterPipelineElement uses it to replace a
    /// registered step.
    /// </summary>
    internal class NullPipelineElement<T> : IPipelineElement<T>
        where T : class
    {
        private readonly int _Priority;

        public NullPipelineElement(int priority)
        {
            _Priority = priority;
        }


        public PipelineStatus Execute(T instance)
        {
            return PipelineStatus.Continue;
        }

        public int Priority => _Priority;
    }

    public sealed class Pipeline<T> : IPipeline<T>
        where T : class
    {
        private readonly Lazy<IEnumerable<IPipelineElement<T>>> _PipelineElements;

        public Pipeline([NotNull] Lazy<IEnumerable<IPipelineElement<T>>> pipelineElements)
        {
            _PipelineElements = pipelineElements;
        }

        public T Execute(T instance)
        {
            // The element list is resolved on the first Execute. Elements run in ascending
            // priority. For priorities 30, 10 and 20, the order is 10, 20, 30. If 20 returns
            // anything other than Continue, 30 never runs. TakeWhile is deferred, so the steps
            // only run when the final call consumes the sequence.
            _PipelineElements.Value
                             .OrderBy(element => element.Priority)
                             .TakeWhile(pipelineElement => pipelineElement.Execute(instance) == PipelineStatus.Continue)
                             .Execute();

            // Steps work on the instance itself, so the same reference comes back.
            return instance;
        }
    }
}
