namespace Portal.Code
{
    /// <summary>
    /// The body of a failed Web API request: the error message.
    /// </summary>
    public class ErrorResponse
    {
        public ErrorResponse(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
