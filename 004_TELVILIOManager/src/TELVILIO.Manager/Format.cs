/*
 * Shortens nullable counts into display strings with k or m suffixes, which PublicInfoDTO uses for
 * its follower figures.
 */
namespace TELVILIO.Manager
{
    public static class Format
    {

        public static string NumberToK(int? param)
        {
            if(!param.HasValue)
            {
                return string.Empty;
            }

            var number = param.Value;
            if (number >= 1_000_000)
            {
                double val = number / 1_000_000.0;
                // Whole values print with no decimals and others keep one digit: 2,000,000 gives
                // "2m", 1,240 gives "1.2k" and 999 gives "999". The decimal separator follows the
                // current culture, and negative numbers fall through to plain ToString.
                if (val == (int)val)
                {
                    return $"{(int)val}m";
                }
                else
                {
                    return $"{val:0.#}m";
                }
            }
            else if (number >= 1_000)
            {
                double val = number / 1_000.0;
                if (val == (int)val)
                {
                    return $"{(int)val}k";
                }
                else
                {
                    return $"{val:0.#}k";
                }
            }
            else
            {
                return number.ToString();
            }
        }
    }
}
