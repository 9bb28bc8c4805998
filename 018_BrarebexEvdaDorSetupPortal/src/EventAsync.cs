/*
 * Turns the next raising of a named event on an object into a Task. A private helper subscribes
 * its own handler to the event by reflection; the first raise unsubscribes that handler and
 * completes the task with the event arguments.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Setup.Portal
{
	public static class EventAsync
	{
		public static Task<TEventArgs> FromEvent<TEventArgs>(object target, string eventName) where TEventArgs : EventArgs
		{
			return new EventHandlerTask<TEventArgs>(target, eventName).Task;
		}

		private sealed class EventHandlerTask<TEventArgs> where TEventArgs : EventArgs
		{
			private readonly EventInfo _EventInfo;
			private readonly Delegate _Subscription;
			private readonly object _Target;
			private readonly TaskCompletionSource<TEventArgs> _TaskCompletionSource;

			public EventHandlerTask(object target, string eventName)
			{
				_TaskCompletionSource = new TaskCompletionSource<TEventArgs>();

				_Target = target;
				_EventInfo = target.GetType().GetEvent(eventName);
				// The event's handler type must match EventCompleted's (object, TEventArgs)
				// signature for this binding to succeed.
				_Subscription = Delegate.CreateDelegate(_EventInfo.EventHandlerType, this, nameof(EventCompleted));
				_EventInfo.AddEventHandler(target, _Subscription);
			}

			public Task<TEventArgs> Task => _TaskCompletionSource.Task;

			[JetBrains.Annotations.UsedImplicitly]
			private void EventCompleted(object sender, TEventArgs args)
			{
				// Removing the handler before completing means a later raise no longer reaches
				// SetResult.
				_EventInfo.RemoveEventHandler(_Target, _Subscription);
				_TaskCompletionSource.SetResult(args);
			}
		}
	}
}
