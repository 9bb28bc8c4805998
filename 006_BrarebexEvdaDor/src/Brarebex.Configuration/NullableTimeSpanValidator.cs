using System;
using System.Configuration;
using System.Globalization;

namespace Brarebex.Configuration
{
    /// <summary>
    /// Checks that a nullable time span lies within a range. <c>null</c> is always valid.
    /// </summary>
    public class NullableTimeSpanValidator : ConfigurationValidatorBase
    {
        private readonly TimeSpan _MinValue;
        private readonly TimeSpan _MaxValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableTimeSpanValidator"/> class.
        /// </summary>
        /// <param name="minValue">The smallest valid value.</param>
        /// <param name="maxValue">The largest valid value.</param>
        public NullableTimeSpanValidator(TimeSpan minValue, TimeSpan maxValue)
        {
            if (minValue > maxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(minValue), "The smallest value is larger than the largest value.");
            }

            _MinValue = minValue;
            _MaxValue = maxValue;
        }

        /// <inheritdoc />
        public override bool CanValidate(Type type)
        {
            return type == typeof(TimeSpan?) || type == typeof(TimeSpan);
        }

        /// <inheritdoc />
        public override void Validate(object value)
        {
            if (value == null)
            {
                return;
            }

            var timeSpan = (TimeSpan)value;
            if (timeSpan < _MinValue || timeSpan > _MaxValue)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "The time span {0} must lie between {1} and {2}.",
                    timeSpan, _MinValue, _MaxValue));
            }
        }
    }
}
