/*
 * WPF validation rule for a parameter entry that rejects null or empty text and, when isNumber is
 * set, text that does not parse as a number in the current culture, giving a Portuguese message
 * for each failure.
 */
using System.Globalization;
using System.Windows.Controls;

namespace elletor.core
{
    public class ParameterValidationRule : ValidationRule
    {
        public bool isNumber { get; set; } = false;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string parameter = value as string;
            if (value == null)
            {
                return new ValidationResult(false, "Parametro não pode ser nulo.");
            }
            if (parameter.Length == 0)
            {
                return new ValidationResult(false, "Parametro não pode ser vazio.");
            }

            if (isNumber)
            {
                // NumberStyles.Number accepts a sign, group separators and a decimal separator, so
                // under a culture with comma decimals "1.234,5" passes.
                if (!double.TryParse(value.ToString(), NumberStyles.Number, CultureInfo.CurrentCulture, out _))
                {
                    return new ValidationResult(false, "Parametro precisa ser um número.");
                }
            }


            return new ValidationResult(true, null);
        }

    }
}
