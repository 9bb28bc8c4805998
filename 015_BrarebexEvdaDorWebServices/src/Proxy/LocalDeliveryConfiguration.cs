/*
 * Pairs the tenant flag with the chosen delivery mode, whose concrete type decides how delivery
 * works.
 */
namespace Brarebex.EvdaDor.WebServices.Proxy
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public sealed class LocalDeliveryConfiguration
	{
		public bool IsOffice365TenantConfigured { get; set; }

		public LocalDelivery Delivery { get; set; }
	}
}
