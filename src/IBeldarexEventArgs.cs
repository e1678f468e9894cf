/*
 * Declares the success flag, error category and message carried by Beldarex event arguments, plus
 * the error codes.
 */
namespace Beldarex
{
    public interface IBeldarexEventArgs
    {
        bool Succeeded { get; set; }
        BeldarexResponseError ErrorType { get; set; }
        string ErrorMessage { get; set; }
    }

    public enum BeldarexResponseError
    {
        NoError = 0,
        InternetFailure = 1,
        StatusNotOK = 2,
        RequestTimeOut = 3
    }
}
