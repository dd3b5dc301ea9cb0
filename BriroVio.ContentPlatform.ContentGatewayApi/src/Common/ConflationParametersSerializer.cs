/*
 * Writes the conflation type as a byte and the dynamic-conflation flag, then the interval as a
 * uint unless the type is Tick.
 */
using System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	class ConflationParametersSerializer
	{
		/// <summary>
		/// A reader must check the type byte first, since a Tick entry ends right after the
		/// boolean.
		/// </summary>
		internal static void Serialize(MessageBuilder messageBuilder, ConflationParameters conflationParameters)
		{
			// Conflation type
			byte typeValue = (byte)conflationParameters.Type;
			messageBuilder.AppendByte(typeValue);

			// Dynamic conflation
			messageBuilder.AppendBoolean(conflationParameters.ShouldEnableDynamicConflation);

			// Conflation interval in ms
			if ((byte)conflationParameters.Type != (byte)ConflationType.Tick)
				messageBuilder.AppendUInt((uint)
						((conflationParameters.Interval != -1)
							? conflationParameters.Interval
							: -1));
		}
	}
}
