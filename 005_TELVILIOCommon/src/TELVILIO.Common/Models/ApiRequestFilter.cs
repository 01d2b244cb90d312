/*
 * One filter condition: a field name, an operator string and a value of any type.
 */
namespace TELVILIO.Common.Models
{
    public class ApiRequestFilter
    {
        public string Field { get; set; }
        public string Operator { get; set; }
        public object Value { get; set; }
    }
}
