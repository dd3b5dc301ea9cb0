/*
 * Exposes a subject whose Length is always 0 and whose bytes are an empty array.
 */
namespace BriroVio.Middleware.System
{
	public class Subject
	{
		public const byte MaxLength = 48;

		public int Length
		{
			get
			{
				return 0;
			}
		}

		public byte[] Bs
		{
			get
			{
				return bs;
			}
		}

		private byte []bs = new byte[0];
	}
}
