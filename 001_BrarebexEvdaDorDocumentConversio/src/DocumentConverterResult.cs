/*
 * Conversion outcome; only Disarmed makes the caller send converted bytes back.
 */
namespace Brarebex.EvdaDor.DocumentConversion
{
    enum DocumentConverterResult
    {
        None,
        Disarmed,
        NotDisarmed
    }
}
