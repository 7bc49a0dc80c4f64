/*
 * An exception carrying an error message and a numeric code, which defaults to zero.
 */
namespace TalveRo.Services;

public sealed class ApiException : Exception
{
    public int Code { get; }
    public ApiException(string message, int code = 0) : base(message) => Code = code;
}
