/*
 * Validates a WPF input as a send level. An empty entry passes. Text that does not parse as an
 * integer fails with a format message. A parsed number outside the SendLevel Min to Max range
 * fails with a range message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using IXSALIA.Journal.SUP3Communication.Protocol;

namespace IXSALIA.Journal.SUP3_Bediensoftware.Validator
{
    public class SendLevelValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int sendLevel = 0;
            // Any exception here turns into the format error, including a null value or a string
            // such as "12a".
            try
            {
                if (((string)value).Length > 0)
                    sendLevel = Int32.Parse(this.GetBoundValue(value));
            }
            catch (Exception)
            {
                return new ValidationResult(false, "Illegal characters or false fomat");
            }

            // Empty input passes before the range check, so the initial 0 is never tested against
            // the range.
            if (((string)value).Length == 0)
                return new ValidationResult(true, null);
            else if (sendLevel < (int)SendLevel.Min || sendLevel > (int)SendLevel.Max)
                return new ValidationResult(false, "Enter Range: " + 88 + " - " + 118);

            return new ValidationResult(true, null);
        }

        /// <summary>
        /// For a BindingExpression, reads the bound property from its data item by reflection and
        /// returns it as a string; otherwise returns the value itself cast to string.
        /// </summary>
        private string GetBoundValue(object value)
        {
            if (value is System.Windows.Data.BindingExpression)
            {
                System.Windows.Data.BindingExpression binding = (System.Windows.Data.BindingExpression)value;
                object dataItem = binding.DataItem;
                string propertyName = binding.ParentBinding.Path.Path;

                object property = dataItem.GetType().GetProperty(propertyName).GetValue(dataItem, null);

                return (string)property;
            }
            else
                return (string)value;
        }
    }
}
