// Stand-in for Octodiff's DeltaApplier (Octodiff delta library), own code: builds the new file from
// the basis file and a delta (see BinaryDeltaReader for the format), then, unless told to skip it,
// checks the new file against the hash the delta expects.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Octodiff.Core
{
	public class DeltaApplier
	{
		const int BufferSize = 64 * 1024;

		public bool SkipHashCheck { get; set; }

		public void Apply(Stream basisFileStream, BinaryDeltaReader delta, Stream outputStream)
		{
			byte[] buffer = new byte[BufferSize];
			delta.Apply(data => outputStream.Write(data, 0, data.Length), (start, length) => {
				if (start < 0 || length < 0 || start + length > basisFileStream.Length) {
					throw new InvalidDataException("The delta copies a range outside the basis file");
				}
				basisFileStream.Seek(start, SeekOrigin.Begin);
				while (length > 0) {
					int read = basisFileStream.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
					if (read <= 0) {
						throw new EndOfStreamException("The basis file ended inside a copied range");
					}
					outputStream.Write(buffer, 0, read);
					length -= read;
				}
			});
			outputStream.Flush();
			if (!SkipHashCheck) {
				CheckHash(delta, outputStream);
			}
		}

		static void CheckHash(BinaryDeltaReader delta, Stream outputStream)
		{
			if (delta.HashAlgorithm != "SHA1") {
				throw new InvalidDataException("The delta names an unknown hash algorithm: " + delta.HashAlgorithm);
			}
			using (SHA1 algorithm = SHA1.Create()) {
				outputStream.Seek(0, SeekOrigin.Begin);
				byte[] actual = algorithm.ComputeHash(outputStream);
				if (!CryptographicOperations.FixedTimeEquals(actual, delta.ExpectedHash)) {
					throw new InvalidDataException("The patched file does not match the hash the delta expects");
				}
			}
		}
	}
}
