using System;
using System.Configuration;
using System.Globalization;

namespace Brarebex.Configuration
{
    /// <summary>
    /// Checks a nullable time span property of a configuration element with a <see cref="NullableTimeSpanValidator"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NullableTimeSpanValidatorAttribute : ConfigurationValidatorAttribute
    {
        /// <summary>
        /// Gets or sets the smallest valid value. The default is <see cref="TimeSpan.MinValue"/>.
        /// </summary>
        public TimeSpan MinValue { get; set; } = TimeSpan.MinValue;

        /// <summary>
        /// Gets or sets the largest valid value. The default is <see cref="TimeSpan.MaxValue"/>.
        /// </summary>
        public TimeSpan MaxValue { get; set; } = TimeSpan.MaxValue;

        /// <summary>
        /// Gets or sets the smallest valid value as text, for example "00:00:00".
        /// </summary>
        public string MinValueString
        {
            get => MinValue.ToString();
            set => MinValue = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets or sets the largest valid value as text, for example "23:59:59".
        /// </summary>
        public string MaxValueString
        {
            get => MaxValue.ToString();
            set => MaxValue = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <inheritdoc />
        public override ConfigurationValidatorBase ValidatorInstance => new NullableTimeSpanValidator(MinValue, MaxValue);
    }
}
