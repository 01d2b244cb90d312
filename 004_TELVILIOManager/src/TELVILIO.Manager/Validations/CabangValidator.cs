/*
 * Checks Cabang records with FluentValidation rule sets that the caller picks. Creating and
 * updating both cap Nama at 100 characters, require it, and require it to be unique among branches
 * of the same MemberID. Deleting refuses a CabangID that other data still references. Both custom
 * checks query the database through one context that the validator creates and keeps.
 */
using TELVILIO.Database;
using FluentValidation;
using System.Linq;

namespace TELVILIO.Manager.Validations
{
    public class CabangValidator : AbstractValidator<Cabang>
    {
        private readonly TELVILIOEntities context;

        public CabangValidator()
        {
            context = new TELVILIOEntities();
            RuleSet("creating", () =>
            {
                // WithMessage attaches only to the Must check, so length and null failures keep
                // FluentValidation's default messages.
                RuleFor(x => x.Nama).MaximumLength(100).NotNull().Must(BeUnique).WithMessage("Nama Already Exist");
            });
            RuleSet("updating", () =>
            {
                RuleFor(x => x.Nama).MaximumLength(100).NotNull().Must(BeUnique).WithMessage("Nama Already Exist");
            });
            RuleSet("deleting", () =>
            {
                RuleFor(x => x.CabangID).Must(BeFreeConstraint).WithMessage("Cabang Already use in another data.");
            });
        }

        /// <summary>
        /// A CabangID of 0 marks an unsaved record, so any same-name row for the member is a clash.
        /// Otherwise the record's own row is excluded: branch 5 keeping its name passes, and branch
        /// 5 taking branch 7's name fails.
        /// </summary>
        private bool BeUnique(Cabang cabang, string nama)
        {
            if (cabang.CabangID == 0)
            {
                if (context.Cabangs.Where(y => y.Nama == nama && y.MemberID == cabang.MemberID).FirstOrDefault() != null)
                {
                    return false;
                }
            }
            else
            {
                if (context.Cabangs.Where(y => y.Nama == nama && y.CabangID != cabang.CabangID && y.MemberID == cabang.MemberID).FirstOrDefault() != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false at the first reference found, checking Pengajars, Siswas, KelasSesis,
        /// JadwalKelas and JadwalUjians in that order. These queries ignore MemberID.
        /// </summary>
        private bool BeFreeConstraint(int CabangID)
        {
            if (context.Pengajars.Where(y => y.CabangID == CabangID).FirstOrDefault() != null)
            {
                return false;
            };
            if (context.Siswas.Where(y => y.CabangID == CabangID).FirstOrDefault() != null)
            {
                return false;
            };
            if (context.KelasSesis.Where(y => y.CabangID == CabangID).FirstOrDefault() != null)
            {
                return false;
            };
            if (context.JadwalKelas.Where(y => y.CabangID == CabangID).FirstOrDefault() != null)
            {
                return false;
            };
            if (context.JadwalUjians.Where(y => y.CabangID == CabangID).FirstOrDefault() != null)
            {
                return false;
            };
            return true;
        }
    }
}
