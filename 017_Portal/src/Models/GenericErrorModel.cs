/*
 * Wraps one error message string that is set once through the constructor.
 */
namespace Portal.Models
{
    public class GenericErrorModel
    {
        public GenericErrorModel(string error)
        {
            Error = error;
        }

        public string Error { get; }
    }
}
