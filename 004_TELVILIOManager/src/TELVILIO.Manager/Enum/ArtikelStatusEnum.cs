/*
 * Artikel status runs 1 to 3 and Artikel kinds run 1 to 5, with Lainnya fixed apart at 99.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum ArtikelStatusEnum
    {
        Draft = 1,
        Publish,
        Cancel
    }

    public enum ArtikelJenisEnum
    {
        Berita = 1,
        InfoKampus,
        InfoUnik,
        TipsTrik,
        KisahInspiratif,
        Lainnya = 99,
    }
}
