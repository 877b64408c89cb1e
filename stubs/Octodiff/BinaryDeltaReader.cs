// Stand-in for Octodiff's BinaryDeltaReader (Octodiff delta library), own code written from the
// callers and the shape of the library's documented delta format:
//   header:   the bytes "OCTODELTA", version byte 0x01, hash algorithm name (length-prefixed UTF-8
//             string, e.g. "SHA1"), hash length (int32), hash of the expected new file, the bytes ">>>";
//   commands: 0x60 copy: start (int64) and length (int64) of a range of the basis file;
//             0x80 data: length (int64) followed by that many bytes of new data.
// Integers are little-endian.
using System;
using System.IO;
using System.Text;
using Octodiff.Diagnostics;

namespace Octodiff.Core
{
	public class BinaryDeltaReader
	{
		static readonly byte[] Magic = Encoding.ASCII.GetBytes("OCTODELTA");
		static readonly byte[] EndOfMetadata = Encoding.ASCII.GetBytes(">>>");
		const byte Version = 0x01;
		const byte CopyCommand = 0x60;
		const byte DataCommand = 0x80;

		readonly BinaryReader reader;
		readonly IProgressReporter progressReporter;
		string hashAlgorithm;
		byte[] expectedHash;

		public BinaryDeltaReader(Stream stream, IProgressReporter progressReporter)
		{
			reader = new BinaryReader(stream);
			this.progressReporter = progressReporter;
		}

		// The name of the hash algorithm of the expected new file, e.g. "SHA1".
		public string HashAlgorithm {
			get {
				ReadMetadata();
				return hashAlgorithm;
			}
		}

		public byte[] ExpectedHash {
			get {
				ReadMetadata();
				return expectedHash;
			}
		}

		void ReadMetadata()
		{
			if (expectedHash != null) {
				return;
			}
			reader.BaseStream.Seek(0, SeekOrigin.Begin);
			Expect(Magic, "not a delta file");
			if (reader.ReadByte() != Version) {
				throw new InvalidDataException("The delta file is of an unsupported version");
			}
			hashAlgorithm = reader.ReadString();
			int hashLength = reader.ReadInt32();
			expectedHash = reader.ReadBytes(hashLength);
			if (expectedHash.Length != hashLength) {
				throw new InvalidDataException("The delta file ends inside its header");
			}
			Expect(EndOfMetadata, "the delta file's header is corrupt");
		}

		void Expect(byte[] bytes, string message)
		{
			byte[] read = reader.ReadBytes(bytes.Length);
			if (read.Length != bytes.Length) {
				throw new InvalidDataException("The delta file ends early: " + message);
			}
			for (int i = 0; i < bytes.Length; i++) {
				if (read[i] != bytes[i]) {
					throw new InvalidDataException("The delta file is corrupt: " + message);
				}
			}
		}

		// Walks the commands in order: new data goes to writeData, basis ranges to copy(start, length).
		public void Apply(Action<byte[]> writeData, Action<long, long> copy)
		{
			ReadMetadata();
			Stream stream = reader.BaseStream;
			long total = stream.Length;
			while (stream.Position < total) {
				if (progressReporter != null) {
					progressReporter.ReportProgress("Applying delta", stream.Position, total);
				}
				byte command = reader.ReadByte();
				if (command == CopyCommand) {
					long start = reader.ReadInt64();
					long length = reader.ReadInt64();
					copy(start, length);
				} else if (command == DataCommand) {
					long length = reader.ReadInt64();
					if (length < 0 || length > total - stream.Position) {
						throw new InvalidDataException("The delta file's data command runs past its end");
					}
					writeData(reader.ReadBytes((int)length));
				} else {
					throw new InvalidDataException("The delta file holds an unknown command 0x" + command.ToString("X2"));
				}
			}
			if (progressReporter != null) {
				progressReporter.ReportProgress("Applying delta", total, total);
			}
		}
	}
}
