/*
 * Request body that carries one raw HTML string in Html.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    public class SertifikatReqDto
    {
        public string Html { get; set; }
    }
}
