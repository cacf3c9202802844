/*
 * A WPF validation rule for a frequency entry: the text is parsed, multiplied by 100 and compared
 * with the FrequencyRange Min and Max bounds.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using IXSALIA.Journal.SUP3Communication.Protocol.frequency;
namespace IXSALIA.Journal.SUP3_Bediensoftware.Validator
{
    public class FrequencyValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double output = 0;


            try
            {
                // For example, an input of 98.3, once parsed, gives about 9830. Empty text is not
                // parsed and is checked as 0.
                if (((string)value).Length > 0)
                    output = Double.Parse((String)value) * 100;
            }
            catch (Exception)
            {
                // This result is also returned for a null or non-string value, because the cast
                // sits inside the try.
                return new ValidationResult(false, "Illegal characters or false fomat");
            }
            // Scaled by 100, 8750 to 10800 means 87,50 to 108,00 inclusive.
            if ((output < (int)FrequencyRange.Min) || (output > (int)FrequencyRange.Max))
            {
                return new ValidationResult(false, "Enter Range: " + 87 + ",50 - " + 108 + ",00");
            }
            else
            {
                return new ValidationResult(true, null);
            }
        }
    }
}
