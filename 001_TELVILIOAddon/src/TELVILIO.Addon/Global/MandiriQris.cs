// Request and response types of the Mandiri QRIS calls of ClientService, and the body of the
// program's own completion webhook (POST api/global/payment/mandiri-qris/completed).
using System;
using TELVILIO.Common.Models;

namespace TELVILIO.Addon.Global
{
    /// <summary>
    /// Body of qris/generate. Amount and FeeAmount use the shared Amount model, and Expired may be
    /// left null.
    /// </summary>
    public class MandiriQrisRequest
    {
        public int PaketProgramBeliID { get; set; }
        public int MemberID { get; set; }
        public int UserID { get; set; }
        public Amount Amount { get; set; }
        public Amount FeeAmount { get; set; }
        public DateTime? Expired { get; set; }
        public string PartnerReferenceNo { get; set; }
        public int SiswaID { get; set; }
        public string SiswaName { get; set; }
    }

    /// <summary>
    /// Body of qris/inquiry; it carries only OriginalReferenceNo.
    /// </summary>
    public class MandiriQrisInquiry
    {
        public string OriginalReferenceNo { get; set; }
    }

    /// <summary>
    /// Body of qris/cancel. It carries both original reference numbers and a RefundAmount.
    /// </summary>
    public class MandiriQrisCancel
    {
        public string OriginalReferenceNo { get; set; }
        public string OriginalPartnerReferenceNo { get; set; }
        public Amount RefundAmount { get; set; }
    }

    /// <summary>
    /// One reply shape shared by the generate, inquiry and cancel calls. Properties missing from
    /// the JSON stay null.
    /// </summary>
    public class MandiriQrisResponse
    {
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string ReferenceNo { get; set; }
        public string PartnerReferenceNo { get; set; }
        public string OriginalReferenceNo { get; set; }
        public string LatestTransactionStatus { get; set; }
        public string TransactionStatusDesc { get; set; }
    }

    /// <summary>
    /// Identifies the purchase by PaketProgramBeliID and MemberID, and carries its resulting
    /// StatusID.
    /// </summary>
    public class MandiriQrisCompleted
    {
        public int PaketProgramBeliID { get; set; }
        public int MemberID { get; set; }
        public int StatusID { get; set; }
    }
}
