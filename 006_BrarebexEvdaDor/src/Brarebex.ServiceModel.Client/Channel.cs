using System;
using System.ServiceModel;
using System.Threading.Tasks;

using JetBrains.Annotations;

using Brarebex.ServiceModel.Server;

namespace Brarebex.ServiceModel.Client
{
	/// <summary>
	/// Calls a service of another process on the same machine.
	/// </summary>
	public sealed class Channel
	{
		private Channel()
		{
		}

		/// <summary>
		/// Creates a channel over named pipes ("shared memory") of the local machine. A contract is served at
		/// net.pipe://localhost/ followed by the contract's name.
		/// </summary>
		public static Channel CreateSharedMemoryChannel()
		{
			return new Channel();
		}

		/// <summary>
		/// Opens a channel to the service of the contract, makes the call and closes the channel.
		/// </summary>
		public Task<TResult> ExecuteAsync<TContract, TArgument, TResult>([NotNull] Func<TContract, TArgument, TResult> call, TArgument argument)
		{
			if (call == null)
			{
				throw new ArgumentNullException(nameof(call));
			}

			return Task.Run(() =>
			{
				using (var factory = new ChannelFactory<TContract>(CommonBindings.NamedPipeBinding, new EndpointAddress("net.pipe://localhost/" + typeof(TContract).Name)))
				{
					TContract proxy = factory.CreateChannel();
					try
					{
						TResult result = call(proxy, argument);
						((IClientChannel)proxy).Close();
						return result;
					}
					catch
					{
						((IClientChannel)proxy).Abort();
						throw;
					}
				}
			});
		}
	}
}
