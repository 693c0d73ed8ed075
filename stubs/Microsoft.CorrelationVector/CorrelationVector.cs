/*
 * Stand-in for the Microsoft.CorrelationVector package, which the package registry does not serve.
 * It holds only what XboxServicesClient calls: a new vector, its Value and Increment.
 */
using System.Security.Cryptography;

namespace Microsoft.CorrelationVector
{
    /// <summary>
    /// A correlation vector: a random base of letters and digits, then a dot and a number that
    /// Increment raises, for example "Zq3VfB0kT8mYcR1a.0", then "Zq3VfB0kT8mYcR1a.1".
    /// </summary>
    public class CorrelationVector
    {
        private const string BaseCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        private readonly string baseVector = RandomNumberGenerator.GetString(BaseCharacters, 16);

        private int extension;

        public string Value => this.baseVector + "." + this.extension;

        public string Increment()
        {
            this.extension++;
            return this.Value;
        }
    }
}
