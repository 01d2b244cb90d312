/*
 * Validates Pelajaran records with creating, updating and deleting rule sets. Creating and
 * updating require a Kode of up to 10 characters that is unique within the subject's MemberID.
 * Deleting refuses a PelajaranID that is still in use. All queries go through a context that the
 * validator creates and holds.
 */
using TELVILIO.Database;
using FluentValidation;
using FluentValidation.Results;
using System.Linq;

namespace TELVILIO.Manager.Validations
{
    public class PelajaranValidator : AbstractValidator<Pelajaran>
    {
        private readonly TELVILIOEntities context;

        public PelajaranValidator()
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
                RuleFor(x => x.PelajaranID).Must(BeFreeConstraint).WithMessage("Pelajaran Already use in another data.");
            });
        }

        /// <summary>
        /// A PelajaranID of 0 is treated as a new subject, which fails on any same-Kode row for its
        /// member. Otherwise the subject's own row is left out of the search, so saving it
        /// unchanged passes.
        /// </summary>
        private bool BeUnique(Pelajaran value, string kode)
        {
            if (value.PelajaranID == 0)
            {
                if (context.Pelajarans.Where(y => y.Kode == kode && y.MemberID == value.MemberID).FirstOrDefault() != null)
                {
                    return false;
                }
            }
            else
            {
                if (context.Pelajarans.Where(y => y.Kode == kode && y.MemberID == value.MemberID && y.PelajaranID != value.PelajaranID).FirstOrDefault() != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Videos, Ebooks and Silabus match only rows with the subject's MemberID. JadwalKelas and
        /// PaketPelajarans match on PelajaranID alone, so a reference there blocks deletion
        /// whatever member owns the row. The first hit returns false.
        /// </summary>
        private bool BeFreeConstraint(Pelajaran value, int PelajaranID)
        {
            if (context.Videos.Where(y => y.PelajaranID == PelajaranID && y.MemberID == value.MemberID).FirstOrDefault() != null)
            {
                return false;
            };
            if (context.Ebooks.Where(y => y.PelajaranID == PelajaranID && y.MemberID == value.MemberID).FirstOrDefault() != null)
            {
                return false;
            };
            if (context.Silabus.Where(y => y.PelajaranID == PelajaranID && y.MemberID == value.MemberID).FirstOrDefault() != null)
            {
                return false;
            };
            if (context.JadwalKelas.Where(y => y.PelajaranID == PelajaranID).FirstOrDefault() != null)
            {
                return false;
            };
            if (context.PaketPelajarans.Where(y => y.PelajaranID == PelajaranID).FirstOrDefault() != null)
            {
                return false;
            };
            return true;
        }
    }
}
