/*
 * WPF validation rule that fails when a value is null or its text form is empty, reporting a
 * message that names FieldName.
 */
using System.Globalization;
using System.Windows.Controls;

namespace PluginUtil.ValidationRules
{
    public class RequiredValidationRule : ValidationRule
    {
        public string FieldName { get; set; }
        public static string GetErrorMessage(string fieldName, object fieldValue, object nullValue = null)
        {
            string errorMsg = string.Empty;
            // An optional sentinel, such as 0 for an unset number, also counts as empty when it
            // equals the value.
            if (nullValue != null && nullValue.Equals(fieldValue))
            {
                errorMsg = string.Format("You cannot leave the {0} field empty.", fieldName);
            }

            // Checked whatever the sentinel is; an empty returned string means the value passed.
            if (fieldValue == null || string.IsNullOrEmpty(fieldValue.ToString()))
            {
                errorMsg = string.Format("You cannot leave the {0} field empty.", fieldName);
            }

            return errorMsg;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // No sentinel is passed here, so only null or empty text fails.
            string errMessage = RequiredValidationRule.GetErrorMessage(FieldName, value);

            if (!string.IsNullOrEmpty(errMessage))
                return new ValidationResult(false, errMessage);

            return ValidationResult.ValidResult;
        }
    }
}
