/*
 * Money value held as a string, with Currency set to IDR unless assigned.
 */
namespace TELVILIO.Common.Models
{
    public class Amount
    {
        public string Value { get; set; }
        public string Currency { get; set; } = "IDR";
    }
}
