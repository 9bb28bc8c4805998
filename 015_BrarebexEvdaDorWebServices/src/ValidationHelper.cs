using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Helper for commonly used validation operations.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Validates the property of an instance.
        /// </summary>
        /// <param name="propertyName"> The name of the property on the instance. </param>
        /// <param name="instance"> The instance the property belongs to. </param>
        /// <param name="message"> The message to use for errors. </param>
        /// <returns> Empty string if the validation succeeds, the error message otherwise. </returns>
        public static string ValidateProperty(string propertyName, object instance, string message)
        {
            // Runs the full validation twice, once to test and once to build the text, so any side
            // effects or cost happen twice.
            if(!string.IsNullOrEmpty(ValidateProperty(propertyName, instance)))
            {
                var builder = new StringBuilder();
                builder.Append(message);
                builder.Append(": ");
                builder.Append(ValidateProperty(propertyName, instance));

                return builder.ToString();
            }

            // An empty string, never null, means the property is valid.
            return string.Empty;
        }

        /// <summary>
        /// Validates the property of an instance.
        /// </summary>
        /// <param name="propertyName">The name of the property on the instance.</param>
        /// <param name="instance">The instance the property belongs to.</param>
        /// <returns>Empty string if the validation succeeds, the error message otherwise.</returns>
        /// <exception cref="ArgumentException">The <paramref name="propertyName"/> is not valid on the <paramref name="instance"/>.</exception>
        /// <exception cref="ArgumentNullException">One of the parameters is null.</exception>
        public static string ValidateProperty(string propertyName, object instance)
        {
            if(instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if(string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            // retrieve property instance
            var type = instance.GetType();
            // Only public properties are found; an ambiguous name throws AmbiguousMatchException
            // instead of returning an error text.
            var propertyInfo = type.GetProperty(propertyName);

            if(propertyInfo == null)
            {
                throw new ArgumentException("No property named " + propertyName + " could be found on the type " + type.FullName + ".", "propertyName");
            }

            // resolve non nullable type and if value may be null
            var nonNullableType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;

            // retrieve validator instance
            var validatorInstance = GetValidator(propertyInfo);

            // A property without a validator attribute always counts as valid.
            if(validatorInstance == null)
            {
                // No validator to check
                return string.Empty;
            }

            // Validator failures are returned as text instead of being thrown to the caller.
            try
            {
                // Validate
                if(!validatorInstance.CanValidate(nonNullableType))
                {
                    // Validators are checked against the underlying type, so an int? property can
                    // still be validated by an int validator.
                    return string.Empty;
                }

                var value = propertyInfo.GetValue(instance, null);

                // A null value on a Nullable<T> property counts as valid and is not passed to the
                // validator; null reference-type values still go through.
                if((Nullable.GetUnderlyingType(propertyInfo.PropertyType) != null) && (value == null))
                {
                    return string.Empty;
                }

                validatorInstance.Validate(value);

                return string.Empty;
            }
            catch(Exception e)
            {
                // Catches every exception, so a fault in the getter also shows up as a validation
                // message.
                return e.Message;
            }
        }

        private static ConfigurationValidatorBase GetValidator(PropertyInfo info)
        {
            // Only the first validator attribute is used; any further ones are ignored.
            return info.GetCustomAttributes(true).OfType<ConfigurationValidatorAttribute>().Select(validatorAttribute => validatorAttribute.ValidatorInstance).FirstOrDefault();
        }
    }
}
