/*
 * Registers pipeline steps in a Unity container as named IPipelineElement instances, with the
 * priority as the name. Pipeline later receives and runs these steps.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;
using Unity;
using Unity.Lifetime;

namespace Brarebex.EvdaDor
{
    public static class UnityContainerExtension
    {
        public static IUnityContainer RegisterPipelineElement<T>(
            [NotNull] this IUnityContainer instance,
            [NotNull] Func<T, PipelineStatus> expression,
            int priority,
            Func<T, bool> predicate = null)
            where T : class
        {
            // The name is the priority in invariant culture, so priority 10 is stored as "10".
            // Registering again with the same type and priority overrides the earlier step.
            instance.RegisterInstance(
                priority.ToString(CultureInfo.InvariantCulture),
                (IPipelineElement<T>)new LambdaPipelineElement<T>(expression, priority, predicate),
                new ContainerControlledLifetimeManager());
            return instance;
        }

        public static IUnityContainer UnregisterPipelineElement<T>(
            [NotNull] this IUnityContainer instance,
            int priority) where T : class
        {
            // The step is overwritten with a no-op under the same name rather than removed, so the
            // pipeline keeps an entry that always continues.
            instance.RegisterInstance(
                priority.ToString(CultureInfo.InvariantCulture),
                (IPipelineElement<T>)new NullPipelineElement<T>(priority));
            return instance;
        }
    }
}
