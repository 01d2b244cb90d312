/*
 * Two result codes whose values equal the HTTP statuses 200 and 500.
 */
namespace TELVILIO.Common.Enums
{
    public enum StatusCode : int
    {
        Success = 200,
        Error = 500
    }
}
