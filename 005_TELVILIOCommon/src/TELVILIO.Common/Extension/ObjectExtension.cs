/*
 * IsNumber is true only for boxed integer types, signed or unsigned, from 8 to 64 bits; float,
 * double, decimal, char and null give false.
 */
namespace TELVILIO.Common.Extension
{
    public static class ObjectExtension
    {
        public static bool IsNumber(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort
                || value is int || value is uint || value is long || value is ulong;
        }
    }
}
