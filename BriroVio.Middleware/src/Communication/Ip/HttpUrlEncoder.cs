using System;
using System.Collections.Generic;
using System.Text;

using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.Communication.Ip
{
	/// <summary>
	/// A helper class that encodes data into a batch of URIs to send across HTTP.
	/// </summary>
	internal class HttpUrlEncoder
	{
		// Protected internals so the same constants can be shared across the client and server.
		// HttpT3 knows about other params on the URI too, though these are handled 'in situ' and
		// if there were to be a change these should remain coherent between client and server.
		// This, however, is a near certainty (the params are @ deliniated so its derived from that)
		// so do not change this value. Retro-compatibility must be maintained.
		internal const string HttpParametersSeparator = "@";
		/// <summary>
		/// Upper bound on the length of every URL built here: prefix, sequence number, separator
		/// and encoded data together.
		/// </summary>
		private const int UriLengthLimit = 2047;
		// This member, like many other, not threadsafe during static life (is threadsafe as much as it is
		// needed to be - ie class is not designed for concurrent usage).
		private int sequenceNumber = 0;

		/// <summary>
		/// Builds request URLs.
		/// </summary>
		/// <param name="requestUrls">This is a container that gets filled in</param>
		/// <param name="urlPrefix">URL prefix</param>
		/// <param name="data">Some data to be encoded into a standard URI batch</param>
		/// <param name="offset">Start</param>
		/// <param name="length">Data Length</param>
		public void BuildRequestUrls(IList<string> requestUrls, string urlPrefix, byte[] data, int offset, int length)
		{
			// Earlier contents are discarded. With a length of zero or less the list stays empty
			// and no sequence number is used.
			requestUrls.Clear();
			while (length > 0)
			{
				// Each URL takes its own number, so one call can advance the counter several
				// times.
				int requestSequenceNumber = GetNextSequenceNumber();
				string requestSequenceNumberString = requestSequenceNumber.ToString();
				// base64 data must be multiple of 3
				// any uri generated must be less than 2047 characters or IE falls over and dies. 
				// Hopefully other http systems don't have this restriction?
				int bytesToRead = Math.Min(length, Base64Converter.OriginalMaxLengthFromBase64Length(UriLengthLimit - urlPrefix.Length - requestSequenceNumberString.Length - HttpUrlEncoder.HttpParametersSeparator.Length));
				// The chunk size is worked out from what is left after the prefix, number and
				// separator. For example, a 40-character prefix and number "123" leave 2047 - 40 -
				// 3 - 1 = 2003 characters for encoded data.
				string encodedData = Base64Converter.Encode(data, offset, bytesToRead);
				offset += bytesToRead;
				length -= bytesToRead;
				StringBuilder u = new StringBuilder();
				u.Append(urlPrefix);
				u.Append(requestSequenceNumberString);
				u.Append(HttpParametersSeparator);
				u.Append(encodedData);
				requestUrls.Add(u.ToString());
			}
		}

		private int GetNextSequenceNumber()
		{
			// Numbers run from 1 to 99999 and then restart at 1. Zero is never returned, and a
			// number is at most five digits long.
			if (this.sequenceNumber == 99999)
			{
				this.sequenceNumber = 0;
			}
			this.sequenceNumber++;
			return this.sequenceNumber;
		}
	}
}
