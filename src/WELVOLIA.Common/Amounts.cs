/*
 * Wraps decimal in three value types. Currency converts to and from decimal implicitly and formats
 * in the current culture. Points needs an explicit cast from decimal but converts back implicitly.
 * Percentage compares by its decimal value.
 */
using System.Globalization;

namespace WELVOLIA.Common
{
    /// <summary>
    /// An amount of money.
    /// </summary>
    public struct Currency
    {
        private readonly decimal _value;

        private Currency(decimal value)
        {
            _value = value;
        }

        public static implicit operator Currency(decimal value)
        {
            return new Currency(value);
        }

        public static implicit operator decimal(Currency currency)
        {
            return currency._value;
        }

        /// <summary>
        /// The bare number, in the current culture.
        /// </summary>
        public string ToStringDecimal()
        {
            return _value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Currency text with two decimals.
        /// </summary>
        public override string ToString()
        {
            // C2 rounds to two places and adds the culture's currency symbol; for example, 1234.5
            // under en-US gives $1,234.50.
            return _value.ToString("C2", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// An amount of points.
    /// </summary>
    public struct Points
    {
        private readonly decimal _value;

        private Points(decimal value)
        {
            _value = value;
        }

        /// <summary>
        /// Because this conversion is explicit, a decimal passes where Points is wanted only with a
        /// cast such as (Points)250m.
        /// </summary>
        public static explicit operator Points(decimal value)
        {
            return new Points(value);
        }

        public static implicit operator decimal(Points points)
        {
            return points._value;
        }
    }

    public struct Percentage
    {
        /// <summary>
        /// Zero is the default instance, so any new Percentage() equals it.
        /// </summary>
        public static readonly Percentage Zero = new Percentage();

        private readonly decimal _value;

        public static bool operator ==(Percentage left, Percentage right)
        {
            return left._value == right._value;
        }

        public static bool operator !=(Percentage left, Percentage right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Percentage other && this == other;
        }

        public override int GetHashCode()
        {
            // Equal decimals such as 1.0 and 1.00 hash alike, which keeps the hash in step with
            // operator ==.
            return _value.GetHashCode();
        }
    }
}
