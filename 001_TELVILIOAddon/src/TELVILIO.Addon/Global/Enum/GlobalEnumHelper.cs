/*
 * Turns GlobalDataStatusEnum values into display text, looked up by their integer value.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELVILIO.Addon.Global.Enum
{
    public class GlobalEnumHelper
    {
        /// <summary>
        /// Holds six entries, one for each listed status, and any status missing here has no text.
        /// </summary>
        static Dictionary<GlobalDataStatusEnum, string> GlobalDataStatusNameDict = new()
        {
            { GlobalDataStatusEnum.None, ""},
            { GlobalDataStatusEnum.WaitingPayment, "Belum Bayar"},
            { GlobalDataStatusEnum.OnChecking, "Sedang Diperiksa"},
            { GlobalDataStatusEnum.Ready, "Sedang Berjalan"},
            { GlobalDataStatusEnum.Canceled, "Dibatalkan"},
            { GlobalDataStatusEnum.Expired, "Kadaluarsa"},
        };
        
        /// <summary>
        /// Scans the entries for a key whose int value equals status. When none matches,
        /// FirstOrDefault yields the default KeyValuePair, so the method returns null instead of
        /// throwing.
        /// </summary>
        public static string GetNameTranslation(int status)
        {
            return GlobalDataStatusNameDict.Where(q => (int)q.Key == status).FirstOrDefault().Value;
        }
    }
}
