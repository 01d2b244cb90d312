/*
 * Sets up AutoMapper maps from PaketProgram and PaketProgramBeli to PaketProgramView. Both maps
 * leave DataPaketProgramDetail unset, because DemoService fills it after mapping. The program map
 * also turns the numeric status, jenis and tipe codes into Indonesian display names, and a null or
 * unrecognised code gives an empty string.
 */
using AutoMapper;
using TELVILIO.Addon.Demo.Model;

namespace TELVILIO.Addon.Demo
{
    public class MappingProfileAddon : Profile
    {
        public MappingProfileAddon()
        {
            CreateMap<PaketProgram, PaketProgramView>()
            .ForMember(d => d.DataPaketProgramDetail
            , map => map.Ignore())
            .ForMember(d => d.NamaStatus, map => map.MapFrom(src => PaketProgramStatus_IDN(src.StatusID)))
            .ForMember(d => d.NamaJenis, map => map.MapFrom(src => PaketProgramJenis_IDN(src.Jenis)))
            .ForMember(d => d.NamaTipe, map => map.MapFrom(src => PaketProgramTipe_IDN(src.Tipe)));

            // Only the detail list is configured here; the other members map by matching names.
            CreateMap<PaketProgramBeli, PaketProgramView>()
            .ForMember(d => d.DataPaketProgramDetail
            , map => map.Ignore());
        }

        #region Method
        /// <summary>
        /// Codes 1 to 4 map to UTBK, CPNS, SKD and PPPK; any other value gives "".
        /// </summary>
        private static string PaketProgramTipe_IDN(int? id)
        {
            if (!id.HasValue)
                return "";
            if (id.GetValueOrDefault() == 1)
                return "UTBK";
            if (id.GetValueOrDefault() == 2)
                return "CPNS";
            if (id.GetValueOrDefault() == 3)
                return "SKD";
            if (id.GetValueOrDefault() == 4)
                return "PPPK";

            return "";
        }

        /// <summary>
        /// 1 is active and 2 is inactive; this matches the StatusID 1 filter that DemoService uses
        /// when it lists programs for a registrant.
        /// </summary>
        private static string PaketProgramStatus_IDN(int? id)
        {
            if (!id.HasValue)
                return "";
            if (id.GetValueOrDefault() == 1)
                return "Aktif";
            if (id.GetValueOrDefault() == 2)
                return "Non Aktif";
            return "";
        }

        /// <summary>
        /// 1 is Bimbel, the Jenis that DemoService.DeleteBuktiBeli targets; 2 is Try Out.
        /// </summary>
        private static string PaketProgramJenis_IDN(int? id)
        {
            if (!id.HasValue)
                return "";
            if (id.GetValueOrDefault() == 1)
                return "Bimbel";
            if (id.GetValueOrDefault() == 2)
                return "Try Out";
            return "";
        }
        #endregion
    }
}
