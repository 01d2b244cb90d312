using System;

namespace TELVILIO.Manager.Enum
{
    public enum MidtransEnum : int
    {
        /// <summary>
        /// None is 0, so it is also default(MidtransEnum). The others use 200 to 202.
        /// </summary>
        None = 0 , // user belum melakukan pembayaran
        Success = 200,
        Pending = 201,
        Expire = 202, //penguna tidak membayar sampai batas waktunya
    }
}
