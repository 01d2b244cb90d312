/*
 * Validates Kela records through named rule sets. Creating and updating require a Kode of at most
 * 10 characters that no other class of the same MemberID holds. Deleting rejects a KelasID that
 * member-scoped rows still reference. All checks share one database context made in the
 * constructor.
 */
using TELVILIO.Database;
using FluentValidation;
using System.Linq;

namespace TELVILIO.Manager.Validations
{
    public class KelasValidator : AbstractValidator<Kela>
    {
        private readonly TELVILIOEntities context;

        public KelasValidator()
        {
            context = new TELVILIOEntities();
            RuleSet("creating", () =>
            {
                RuleFor(x => x.Kode).MaximumLength(10).NotNull().Must(BeUnique).WithMessage("Kode Already Exist");
            });
            RuleSet("updating", () =>
            {
                RuleFor(x => x.Kode).MaximumLength(10).NotNull().Must(BeUnique).WithMessage("Kode Already Exist");
            });
            RuleSet("deleting", () =>
            {
                RuleFor(x => x.KelasID).Must(BeFreeConstraint).WithMessage("Kelas Already use in another data.");
            });
        }

        /// <summary>
        /// A KelasID of 0 means the class is unsaved, so any row matching Kode and MemberID fails.
        /// A saved class skips its own row, so keeping its current Kode passes.
        /// </summary>
        private bool BeUnique(Kela value, string kode)
        {
            if (value.KelasID == 0)
            {
                if (context.Kelas.Where(y => y.Kode == kode && y.MemberID == value.MemberID).FirstOrDefault() != null)
                {
                    return false;
                }
            }
            else
            {
                if (context.Kelas.Where(y => y.Kode == kode && y.MemberID == value.MemberID && y.KelasID != value.KelasID).FirstOrDefault() != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This Must overload receives the whole Kela as well as the KelasID. The lookups in
        /// Videos, Ebooks and KelasSesis count only rows that share the class's MemberID, and the
        /// first hit returns false.
        /// </summary>
        private bool BeFreeConstraint(Kela value, int KelasID)
        {
            if (context.Videos.Where(y => y.KelasID == KelasID && y.MemberID == value.MemberID).FirstOrDefault() != null)
            {
                return false;
            };
            if (context.Ebooks.Where(y => y.KelasID == KelasID && y.MemberID == value.MemberID).FirstOrDefault() != null)
            {
                return false;
            };
            if (context.KelasSesis.Where(y => y.KelasID == KelasID && y.MemberID == value.MemberID).FirstOrDefault() != null)
            {
                return false;
            };
            return true;
        }
    }
}
