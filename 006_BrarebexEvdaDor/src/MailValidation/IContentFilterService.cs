using System.Threading;
using System.Threading.Tasks;

using Brarebex.Net;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// Gives the content filter set that applies to a mail between two addresses.
	/// </summary>
	public interface IContentFilterService
	{
		/// <summary>
		/// Gets the set for a mail from <paramref name="sender"/> to <paramref name="recipient"/> (null: any recipient).
		/// </summary>
		Task<IContentFilterSet> GetConfigurationForAsync(EmailAddress sender, EmailAddress recipient = null, CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Gets the set for a mail from <paramref name="sender"/> to <paramref name="recipient"/> (null: any recipient).
		/// </summary>
		IContentFilterSet GetConfigurationFor(EmailAddress sender, EmailAddress recipient = null);

		/// <summary>
		/// Gets the subject prefix marking a filtered mail of the direction.
		/// </summary>
		string GetPrefixFor(MailDirection mailDirection);
	}
}
