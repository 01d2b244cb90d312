/*
 * Holds one MemberTelegram record, the item type of Member.MemberTelegrams, linked back through
 * the required MemberID and the virtual Member property.
 */
using System;

namespace TELVILIO.Database
{
    public partial class MemberTelegram
    {
        public int MemberTelegramID { get; set; }
        public int MemberID { get; set; }
        public string KodeUnik { get; set; }
        /// <summary>
        /// ChatID and TelegramID are Nullable&lt;long&gt;, so they hold 64-bit values or null.
        /// </summary>
        public Nullable<long> ChatID { get; set; }
        public Nullable<long> TelegramID { get; set; }
        public string Nama { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public virtual Member Member { get; set; }
    }
}
