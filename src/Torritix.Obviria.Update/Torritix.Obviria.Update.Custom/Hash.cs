using System;
using System.Text;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Represents the hash value of a given file.
    /// </summary>
    public sealed class Hash : MarshalByRefObject
    {

        /// <summary>
        /// Gets the name of the hash algorithm.
        /// </summary>
        /// <value>The name of the hash algorithm represented as a member of the <see cref="HashAlgorithmName"/> enumeration.</value>
        public HashAlgorithmName AlgorithmName { get; }

        /// <summary>
        /// Gets the byte array of the hash.
        /// </summary>
        /// <value>A non-null byte array that is the hash.</value>
        public byte[] Data { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Hash"/> class.
        /// </summary>
        /// <param name="algorithmName">Name of the algorithm represented as a member of the <see cref="HashAlgorithmName"/> enumeration.</param>
        /// <param name="data">A byte array that is the hash.</param>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="data"/> array is empty.</exception>
        public Hash(HashAlgorithmName algorithmName, byte[] data)
        {
            // Both null and empty arrays are rejected, so Data always holds at least one byte.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (data.Length == 0)
            {
                throw new ArgumentException("Hash data must not be empty");
            }
            // Any enum value is accepted, including Undefined.
            AlgorithmName = algorithmName;
            Data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Hash" /> class, as a copy of the specified
        /// instance.
        /// </summary>
        /// <param name="hash">The hash.</param>
        /// <exception cref="ArgumentNullException"><paramref name="hash"/> is <see langword="null" />.</exception>
        public Hash(Hash hash)
        {
            if (hash == null)
            {
                throw new ArgumentNullException(nameof(hash));
            }
            AlgorithmName = hash.AlgorithmName;
            // The copy shares the same byte array as the source rather than cloning it, so both
            // instances see the same bytes.
            Data = hash.Data;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // The enum is appended by name, then '#', then two uppercase hex digits per byte. For
            // example, SHA256 with bytes 0x0A and 0xFF gives "SHA256#0AFF".
            stringBuilder.Append(AlgorithmName);
            stringBuilder.Append('#');
            foreach (var b in Data)
            {
                stringBuilder.Append(b.ToString("X2"));
            }
            return stringBuilder.ToString();
        }
    }
}
