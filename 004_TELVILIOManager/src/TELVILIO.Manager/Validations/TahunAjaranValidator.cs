/*
 * Holds FluentValidation rules for TahunAjaran in three named rule sets that callers pick by name.
 * Creating and updating both require Tahun to be non-null, at most 10 characters, and unique per
 * Semester and member. The deleting set checks the ID through BeFreeConstraint, which passes every
 * value.
 */
using TELVILIO.Database;
using FluentValidation;
using System.Data.Entity;
using System.Linq;

namespace TELVILIO.Manager.Validations
{

    public class TahunAjaranValidator : AbstractValidator<TahunAjaran>
    {
        private readonly TELVILIOEntities context;
        public TahunAjaranValidator()
        {
            context = new TELVILIOEntities();
            RuleSet("creating", Creating);
            RuleSet("updating", Updating);
            RuleSet("deleting", Deleting);
        }

        private void Creating()
        {
            // WithMessage applies to the uniqueness check only; the length and null checks keep
            // their default messages.
            RuleFor(x => x.Tahun)
                .MaximumLength(10)
                .NotNull()
                .Must(BeUnique)
                .WithMessage("Tahun & Semeseter Already Exist");
        }

        private void Updating()
        {
            RuleFor(x => x.Tahun)
                .MaximumLength(10)
                .NotNull()
                .Must(BeUnique)
                .WithMessage("Tahun & Semeseter Already Exist");

        }

        private void Deleting()
        {
            RuleFor(x => x.TahunAjaranID)
                .Must(BeFreeConstraint)
                .WithMessage("Tahun Ajaran Already use in another data.");
        }

        /// <summary>
        /// An ID of 0 means a new record, so any match conflicts; otherwise the record itself is
        /// excluded, so re-saving unchanged year and semester values passes.
        /// </summary>
        private bool BeUnique(TahunAjaran value, string tahun)
        {
            if(value.TahunAjaranID == 0)
            { 
                var find = context.TahunAjarans.Where(y => y.Tahun == tahun && y.Semester == value.Semester && y.MemberID == value.MemberID).FirstOrDefault();
                if (find != null)
                {
                    return false;
                }
            }
            else
            {
                var find = context.TahunAjarans.Where(y => y.Tahun == tahun && y.Semester == value.Semester && y.TahunAjaranID !=  value.TahunAjaranID && y.MemberID == value.MemberID).FirstOrDefault();
                if (find != null)
                {
                    return false;
                }
            }
             
            return true;
        }

        /// <summary>
        /// Returns true for every ID, so the deleting rule set never reports an error.
        /// </summary>
        private bool BeFreeConstraint(int TahunAjaranID)
        {
            return true;
        }
    }
}
