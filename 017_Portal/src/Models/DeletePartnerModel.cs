/*
 * Carries the identifiers of the items selected for deletion.
 */
namespace Portal.Models
{
    public sealed class DeletePartnerModel
    {
        public string[] ItemIds { get; set; }
    }
}
