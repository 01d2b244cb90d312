namespace TELVILIO.Manager
{
    // tipe pemakaian token absensi (AbsensiToken.TypeID)
    public enum AbsensiType : int
    {
        CheckIn = 1,
        CheckOut = 2,
    }
}
