using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;

using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.ServiceModel.Server;

namespace Brarebex.EvdaDor.ServiceHost.Server
{
	/// <summary>
	/// Base of the web service implementations: runs an operation, traces its failure and returns
	/// it to the caller as a <see cref="FaultException{WebServiceInvocationFault}"/>.
	/// </summary>
	public abstract class WebserviceController
	{
		protected WebserviceController([NotNull] Trace trace)
		{
			Trace = trace ?? throw new ArgumentNullException(nameof(trace));
		}

		protected Trace Trace { get; }

		/// <summary>
		/// Gets or sets whether failed operations are traced as errors instead of warnings.
		/// </summary>
		protected bool LogExceptionsAsError { get; set; }

		protected T Execute<T>([NotNull] Func<T> operation, [CallerMemberName] string operationName = null)
		{
			try
			{
				return operation();
			}
			catch (FaultException)
			{
				throw;
			}
			catch (Exception ex)
			{
				if (LogExceptionsAsError)
				{
					Trace.ExceptionAsError(ex, "The operation {0} failed.", operationName);
				}
				else
				{
					Trace.ExceptionAsWarning(ex, "The operation {0} failed.", operationName);
				}

				throw new FaultException<WebServiceInvocationFault>(
					new WebServiceInvocationFault { Message = ex.Message, ExceptionType = ex.GetType().FullName },
					new FaultReason(ex.Message));
			}
		}

		protected void Execute([NotNull] Action operation, [CallerMemberName] string operationName = null)
		{
			Execute<object>(() =>
			{
				operation();
				return null;
			}, operationName);
		}
	}
}
