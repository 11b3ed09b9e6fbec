/*
 * Checks that a string is a 24-hour clock time in H:M form, after dropping newlines and treating
 * null as empty.
 */
using System.Text.RegularExpressions;
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.App.Validator
{
    public class TimeStringValidator : AbstractValidator<string>
    {
        public TimeStringValidator()
        {
            RuleFor(timeString => timeString)
                .NotEmpty()
                .NotNull()
                .Must(BeValidTime);
        }

        private bool BeValidTime(string timeString)
        {
            // Hours 0–23 and minutes 0–59 with optional leading zeros: "9:5" and "23:59" pass,
            // while "24:00" and "12:60" fail.
            const string pattern = @"^([01]?[0-9]|2[0-3]):([0-5]?[0-9])$";
            return Regex.IsMatch(timeString, pattern);
        }
        
        /// <summary>
        /// This hides the base method rather than overriding it, so only calls made through a
        /// TimeStringValidator reference get this handling; null becomes empty and fails NotEmpty,
        /// and the regex never receives null.
        /// </summary>
        public new ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("\n", "");
            return base.Validate(context);
        }
    }
}
