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
        private readonly bool _ExcludeRange;

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableTimeSpanValidator"/> class.
        /// </summary>
        /// <param name="minValue">The smallest valid value.</param>
        /// <param name="maxValue">The largest valid value.</param>
        /// <param name="excludeRange"><c>true</c> if the values of the range are the invalid ones.</param>
        public NullableTimeSpanValidator(TimeSpan minValue, TimeSpan maxValue, bool excludeRange = false)
        {
            if (minValue > maxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(minValue), "The smallest value is larger than the largest value.");
            }

            _MinValue = minValue;
            _MaxValue = maxValue;
            _ExcludeRange = excludeRange;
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
            bool isInRange = timeSpan >= _MinValue && timeSpan <= _MaxValue;
            if (isInRange == _ExcludeRange)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    _ExcludeRange ? "The time span {0} must not lie between {1} and {2}." : "The time span {0} must lie between {1} and {2}.",
                    timeSpan, _MinValue, _MaxValue));
            }
        }
    }
}
