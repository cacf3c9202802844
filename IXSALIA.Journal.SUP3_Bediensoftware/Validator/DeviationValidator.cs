/*
 * A WPF validation rule that parses the entered deviation, scales it by 100 and accepts it only
 * within the DeviationValue Min and Max bounds.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using IXSALIA.Journal.SUP3Communication.Protocol;
namespace IXSALIA.Journal.SUP3_Bediensoftware.Validator
{
    class DeviationValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double output = 0;

            // A null or non-string value, or text that Double.Parse rejects, throws here and
            // becomes the format error. Empty text skips parsing and is checked as 0.
            try
            {
                if (((string)value).Length > 0)
                    output = Double.Parse((String)value) * 100;
            }
            catch (Exception)
            {
                return new ValidationResult(false, "Illegal characters or false fomat");
            }
            if ((output < (int)DeviationValue.Min) || (output > (int)DeviationValue.Max))
            {
                return new ValidationResult(false, "Enter Range: " + 0 + ",00 - " + 90 + ",00");
            }
            else
            {
                return new ValidationResult(true, null);
            }
        }
    }
}
