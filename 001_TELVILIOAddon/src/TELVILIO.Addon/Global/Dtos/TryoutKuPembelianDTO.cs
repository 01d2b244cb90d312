/*
 * Adds the payer name and a list of image URLs to the student package view.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using Enum;
    using TELVILIO.Manager.Models;

    public class TryoutKuPembelianDTO : TryoutKuDTO
    {
        public string AtasNama { get; set; }

        public System.Collections.Generic.List<string> UrlImages { get; set; }
    }
}
