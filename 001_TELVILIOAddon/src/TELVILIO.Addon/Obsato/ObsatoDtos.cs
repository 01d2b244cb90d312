// The try-out, video and online-class DTOs of the Obsato add-on under its own namespace, as ObsatoController and
// ObsatoService use them: the Global add-on's DTOs (same add-on shape), with the labels of the Obsato enums.
using TELVILIO.Addon.Obsato.Enum;

namespace TELVILIO.Addon.Obsato.Dtos
{
    public class TryoutKuDTO : Global.Dtos.TryoutKuDTO
    {
        public new string JenisName => ((ObsatoJenisPaketProgramEnum)Jenis).ToString();
        public new string TipeName => ((ObsatoTipePaketProgramEnum)Tipe).ToString();
    }

    public class TryoutKuPaketDTO : Global.Dtos.TryoutKuPaketDTO
    {
    }

    public class TryoutKuHasilPaketDTO : Global.Dtos.TryoutKuHasilPaketDTO
    {
        public new string TipeName => ((ObsatoTipePaketProgramEnum)Tipe).ToString();
    }

    public class TryoutKuPassingDTO : Global.Dtos.TryoutKuPassingDTO
    {
    }

    public class VideoKuDto : Global.Dtos.VideoKuDto
    {
    }

    public class KelasOnlineDto : Global.Dtos.KelasOnlineDto
    {
    }
}
