/*
 * Response envelope in two forms, one with an untyped object Data and one with typed Data; both
 * carry a status code, a message and an inner message.
 */
namespace TELVILIO.Common.Models
{
    public class ApiResponse
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public string InnerMessage { get; set; }
        public object Data { get; set; }
    }

    public class ApiResponse<T>
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public string InnerMessage { get; set; }
        public T Data { get; set; }
    }
}
