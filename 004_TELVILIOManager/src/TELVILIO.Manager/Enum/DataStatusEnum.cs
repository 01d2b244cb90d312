/*
 * Defines record status codes and three display-paket enums, each display enum paired with a
 * GetLabel extension that turns a value into text. Each label switch returns a fixed string for
 * its known members and falls back to ToString for any other cast integer. For example,
 * (DisplayPaketJenisEnum)7 has no case and no member, so GetLabel returns "7".
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum DataStatusEnum
    {
        /// <summary>
        /// None is the zero default; the StatusName getters in the DTOs use the same 1 to 3 numbers
        /// and show "None" for anything else.
        /// </summary>
        None = 0,
        Active = 1,
        NotActive = 2,
        Deleted = 3,
    }

    public enum DisplayPaketStatusEnum
    {
        Draft = 1,
        Publish = 2,
        Cancel = 3


    }

    public static class DisplayPaketStatusExtensions
    {
        public static string GetLabel(this DisplayPaketStatusEnum value)
        {
            switch (value)
            {
                case DisplayPaketStatusEnum.Draft: return "Draft";
                case DisplayPaketStatusEnum.Publish: return "Publish";
                case DisplayPaketStatusEnum.Cancel: return "Cancel";

                default: return value.ToString();
            }
        }
    }


    public enum DisplayPaketJenisEnum
    {
        Tryout = 1,
        KelasOnline = 2,
        Video = 3
    }

    public static class DisplayPaketJenisEnumExtensions
    {
        public static string GetLabel(this DisplayPaketJenisEnum value)
        {
            switch (value)
            {
                case DisplayPaketJenisEnum.Tryout: return "Tryout";
                // The only label that differs from its member name, adding a space between the
                // words.
                case DisplayPaketJenisEnum.KelasOnline: return "Kelas Online";
                case DisplayPaketJenisEnum.Video: return "Video";

                default: return value.ToString();
            }
        }
    }


    public enum DisplayPaketProgramEnum
    {
        UTBK = 1,
        CASN = 2,
        BUMN = 3,
        PPPK = 4
    }

    public static class DisplayPaketProgramExtensions
    {
        public static string GetLabel(this DisplayPaketProgramEnum value)
        {
            switch (value)
            {
                case DisplayPaketProgramEnum.UTBK: return "UTBK";
                case DisplayPaketProgramEnum.CASN: return "CASN";
                case DisplayPaketProgramEnum.BUMN: return "BUMN";
                case DisplayPaketProgramEnum.PPPK: return "PPPK";

                default: return value.ToString();
            }
        }
    }
}
