// Stand-in for the bootstrapper application base of the WiX Burn bootstrapper (BootstrapperCore): the engine stand-in
// raises these events while it detects, plans and applies the bundle.
using System;
using System.Collections.Generic;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
	/// <summary>
	/// Handlers are kept in one dictionary keyed by argument type and are reached only through
	/// Raise. Unlike WiX's class, this stub has no protected virtual OnXxx methods to override, so
	/// a subclass sees these events only by subscribing to them.
	/// </summary>
	public abstract class BootstrapperApplication : MarshalByRefObject
	{
		private readonly Dictionary<Type, Delegate> _Handlers = new Dictionary<Type, Delegate>();

		public Engine Engine { get; internal set; }

		public Command Command { get; internal set; }

		/// <summary>Runs the application; the engine calls it on a thread of its own.</summary>
		protected abstract void Run();

		internal void RunApplication() => Run();

		/// <summary>Raises the event whose arguments have the type <typeparamref name="T"/> and returns the arguments.</summary>
		internal T Raise<T>(T args) where T : EventArgs
		{
			Delegate handler;
			lock (_Handlers)
			{
				_Handlers.TryGetValue(typeof(T), out handler);
			}
			((EventHandler<T>)handler)?.Invoke(this, args);
			return args;
		}

		private void Add<T>(EventHandler<T> handler)
		{
			lock (_Handlers)
			{
				_Handlers.TryGetValue(typeof(T), out Delegate existing);
				_Handlers[typeof(T)] = Delegate.Combine(existing, handler);
			}
		}

		private void Remove<T>(EventHandler<T> handler)
		{
			lock (_Handlers)
			{
				_Handlers.TryGetValue(typeof(T), out Delegate existing);
				_Handlers[typeof(T)] = Delegate.Remove(existing, handler);
			}
		}

		public event EventHandler<DetectBeginEventArgs> DetectBegin { add => Add(value); remove => Remove(value); }
		public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle { add => Add(value); remove => Remove(value); }
		public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete { add => Add(value); remove => Remove(value); }
		public event EventHandler<DetectCompleteEventArgs> DetectComplete { add => Add(value); remove => Remove(value); }
		public event EventHandler<PlanBeginEventArgs> PlanBegin { add => Add(value); remove => Remove(value); }
		public event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin { add => Add(value); remove => Remove(value); }
		public event EventHandler<PlanPackageCompleteEventArgs> PlanPackageComplete { add => Add(value); remove => Remove(value); }
		public event EventHandler<PlanCompleteEventArgs> PlanComplete { add => Add(value); remove => Remove(value); }
		public event EventHandler<ApplyBeginEventArgs> ApplyBegin { add => Add(value); remove => Remove(value); }
		public event EventHandler<ApplyCompleteEventArgs> ApplyComplete { add => Add(value); remove => Remove(value); }
		public event EventHandler<CachePackageBeginEventArgs> CachePackageBegin { add => Add(value); remove => Remove(value); }
		public event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress { add => Add(value); remove => Remove(value); }
		public event EventHandler<CacheCompleteEventArgs> CacheComplete { add => Add(value); remove => Remove(value); }
		public event EventHandler<ResolveSourceEventArgs> ResolveSource { add => Add(value); remove => Remove(value); }
		public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin { add => Add(value); remove => Remove(value); }
		public event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage { add => Add(value); remove => Remove(value); }
		public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress { add => Add(value); remove => Remove(value); }
		public event EventHandler<ProgressEventArgs> Progress { add => Add(value); remove => Remove(value); }
		public event EventHandler<ErrorEventArgs> Error { add => Add(value); remove => Remove(value); }
		public event EventHandler<RestartRequiredEventArgs> RestartRequired { add => Add(value); remove => Remove(value); }
		public event EventHandler<ShutdownEventArgs> Shutdown { add => Add(value); remove => Remove(value); }
	}
}
