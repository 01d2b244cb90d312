/*
 * Validates Wilayah records that form a four-level hierarchy keyed by Jenis, from 1 for Provinsi
 * down to 4 for Desa/Kelurahan. Creating and updating apply identical rules. Kode must be present,
 * at most 20 characters and unique across all rows. Nama must be present, and Jenis must lie
 * between 1 and 4. Each parent-code field must be empty for levels without that parent; for deeper
 * levels it must name an existing row of the parent level. The parent checks read other fields of
 * the same record and query the database through a context held for the validator's life.
 */
using TELVILIO.Database;
using FluentValidation;
using System.Linq;

namespace TELVILIO.Manager.Validations
{
    public class WilayahValidator : AbstractValidator<Wilayah>
    {
        private readonly TELVILIOEntities context;

        public WilayahValidator()
        {
            context = new TELVILIOEntities();
            
            RuleSet("creating", () =>
            {
                // NotEmpty also rejects strings made only of whitespace. The custom message
                // attaches only to BeUniqueKode.
                RuleFor(x => x.Kode).MaximumLength(20).NotNull().NotEmpty().Must(BeUniqueKode).WithMessage("Kode Already Exist");
                RuleFor(x => x.Nama).MaximumLength(200).NotNull().NotEmpty();
                RuleFor(x => x.Jenis).InclusiveBetween((byte)1, (byte)4).WithMessage("Jenis must be between 1-4 (1=Provinsi, 2=Kabupaten/Kota, 3=Kecamatan, 4=Desa/Kelurahan)");
                RuleFor(x => x.KodeProvinsi).Must((wilayah, kodeProvinsi) => ValidateKodeProvinsi(wilayah, kodeProvinsi)).WithMessage("KodeProvinsi is required for Kabupaten/Kota, Kecamatan, and Desa/Kelurahan");
                RuleFor(x => x.KodeKabupaten).Must((wilayah, kodeKabupaten) => ValidateKodeKabupaten(wilayah, kodeKabupaten)).WithMessage("KodeKabupaten is required for Kecamatan and Desa/Kelurahan");
                RuleFor(x => x.KodeKecamatan).Must((wilayah, kodeKecamatan) => ValidateKodeKecamatan(wilayah, kodeKecamatan)).WithMessage("KodeKecamatan is required for Desa/Kelurahan");
            });

            RuleSet("updating", () =>
            {
                RuleFor(x => x.Kode).MaximumLength(20).NotNull().NotEmpty().Must(BeUniqueKode).WithMessage("Kode Already Exist");
                RuleFor(x => x.Nama).MaximumLength(200).NotNull().NotEmpty();
                RuleFor(x => x.Jenis).InclusiveBetween((byte)1, (byte)4).WithMessage("Jenis must be between 1-4 (1=Provinsi, 2=Kabupaten/Kota, 3=Kecamatan, 4=Desa/Kelurahan)");
                RuleFor(x => x.KodeProvinsi).Must((wilayah, kodeProvinsi) => ValidateKodeProvinsi(wilayah, kodeProvinsi)).WithMessage("KodeProvinsi is required for Kabupaten/Kota, Kecamatan, and Desa/Kelurahan");
                RuleFor(x => x.KodeKabupaten).Must((wilayah, kodeKabupaten) => ValidateKodeKabupaten(wilayah, kodeKabupaten)).WithMessage("KodeKabupaten is required for Kecamatan and Desa/Kelurahan");
                RuleFor(x => x.KodeKecamatan).Must((wilayah, kodeKecamatan) => ValidateKodeKecamatan(wilayah, kodeKecamatan)).WithMessage("KodeKecamatan is required for Desa/Kelurahan");
            });

            RuleSet("deleting", () =>
            {
            });
        }

        /// <summary>
        /// Uniqueness here spans every Wilayah row, with no MemberID scope. A WilayahID of 0 marks
        /// a new record, and a saved record is excluded from its own search.
        /// </summary>
        private bool BeUniqueKode(Wilayah wilayah, string kode)
        {
            if (wilayah.WilayahID == 0)
            {
                if (context.Wilayahs.Where(y => y.Kode == kode).FirstOrDefault() != null)
                {
                    return false;
                }
            }
            else
            {
                if (context.Wilayahs.Where(y => y.Kode == kode && y.WilayahID != wilayah.WilayahID).FirstOrDefault() != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A Provinsi with any KodeProvinsi fails. A Kecamatan with KodeProvinsi "P" passes only if
        /// some row has Kode "P" and Jenis 1. Any Jenis other than 1, including out-of-range values
        /// that the Jenis rule also rejects, is treated as needing a province.
        /// </summary>
        private bool ValidateKodeProvinsi(Wilayah wilayah, string kodeProvinsi)
        {
            // KodeProvinsi required for Jenis 2,3,4
            if (wilayah.Jenis == 1)
            {
                return string.IsNullOrEmpty(kodeProvinsi); // Provinsi should not have KodeProvinsi
            }
            
            if (string.IsNullOrEmpty(kodeProvinsi))
            {
                return false; // Required for other jenis
            }
            
            // Check if KodeProvinsi exists
            return context.Wilayahs.Any(w => w.Kode == kodeProvinsi && w.Jenis == 1);
        }

        /// <summary>
        /// The parent must be a Jenis 2 row inside the province that the record names. A Kecamatan
        /// with KodeProvinsi "P" and KodeKabupaten "K" passes only if a row has Kode "K", Jenis 2
        /// and KodeProvinsi "P", so a mismatched province also fails this rule.
        /// </summary>
        private bool ValidateKodeKabupaten(Wilayah wilayah, string kodeKabupaten)
        {
            // KodeKabupaten required for Jenis 3,4
            if (wilayah.Jenis <= 2)
            {
                return string.IsNullOrEmpty(kodeKabupaten); // Provinsi and Kabupaten should not have KodeKabupaten
            }
            
            if (string.IsNullOrEmpty(kodeKabupaten))
            {
                return false; // Required for Kecamatan and Desa
            }
            
            // Check if KodeKabupaten exists
            return context.Wilayahs.Any(w => w.Kode == kodeKabupaten && w.Jenis == 2 && w.KodeProvinsi == wilayah.KodeProvinsi);
        }

        /// <summary>
        /// As in the Kabupaten check, the parent must be a Jenis 3 row whose KodeKabupaten equals
        /// the record's own. This ties a Desa/Kelurahan to a consistent chain of parent codes.
        /// </summary>
        private bool ValidateKodeKecamatan(Wilayah wilayah, string kodeKecamatan)
        {
            // KodeKecamatan required for Jenis 4 (Desa/Kelurahan)
            if (wilayah.Jenis <= 3)
            {
                return string.IsNullOrEmpty(kodeKecamatan); // Provinsi, Kabupaten, and Kecamatan should not have KodeKecamatan
            }
            
            if (string.IsNullOrEmpty(kodeKecamatan))
            {
                return false; // Required for Desa
            }
            
            // Check if KodeKecamatan exists
            return context.Wilayahs.Any(w => w.Kode == kodeKecamatan && w.Jenis == 3 && w.KodeKabupaten == wilayah.KodeKabupaten);
        }
    }
}
