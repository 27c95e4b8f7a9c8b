/*
 * Exception that records the DCLink involved and, optionally, an ISAPacket response.
 */
using System;
using DualConnector;

namespace Acquiring {
	class DCException : Exception {

		public ISAPacket Response { get; }

		public DCLink Link { get; }

		/// <summary>
		/// Response is null when the caller passes none.
		/// </summary>
		public DCException(string message, DCLink link, ISAPacket response = null)
			: base(message) {
			Link = link;
			Response = response;
		}

	}
}
