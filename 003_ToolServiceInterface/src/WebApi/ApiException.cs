using System;

namespace ToolServiceInterface
{
    /// <summary>
    /// Thrown by ZallenixPdClient for every answer outside 2xx. StatusCode carries the HTTP status,
    /// which the callers check: 401 unknown user, 404 nothing found, 400 invalid serial number, 500
    /// unknown material number.
    /// </summary>
    public class ApiException : Exception
    {
        public int StatusCode { get; }

        public ApiException(string message, int statusCode) : base(message)
        {
            StatusCode = statusCode;
        }
    }
}
