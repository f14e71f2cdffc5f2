/*
 * Keeps a stream that is set once, at construction, and cannot be replaced afterwards.
 */
using System;
using System.IO;

namespace Melravik.PeInspector
{
	internal class StructReaderBase
	{
		#region Stream property

		public Stream Stream { get; private set; }

		#endregion

		#region Constructors and initializers

		public StructReaderBase(Stream stream) {
			// A null stream throws here, so Stream is never null.
			if (stream == null) throw new ArgumentNullException("stream");
			Stream = stream;
		}

		#endregion
	}
}
