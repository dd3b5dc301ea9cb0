/*
 * Defines the ushort type codes for database table requests, 27 consecutive values from 0x0801 to
 * 0x081B. TableClient sends ReqmtDatabaseGetEqual, ReqmtDatabaseStepMultipleFirst and
 * ReqmtDatabaseStepMultipleNext as the request type through ServiceApi.SendRequest.
 */
namespace BriroVio.Middleware.Service
{
	/// <summary>
	/// Marks the class as not CLS-compliant because its public constants are ushort, a type
	/// CLS-only languages need not support.
	/// </summary>
	[global::System.CLSCompliant(false)]
	public class TableMessages
	{
		public const ushort ReqmtDatabaseAdd = 0x0801;
		public const ushort ReqmtDatabaseDelete = 0x0802;
		/// <summary>
		/// From 0x0803 through 0x0814, and again from 0x0817 to 0x081A, each Multiple code is one
		/// above its single-record counterpart.
		/// </summary>
		public const ushort ReqmtDatabaseGetEqual = 0x0803;
		public const ushort ReqmtDatabaseGetMultipleEqual = 0x0804;
		public const ushort ReqmtDatabaseGetFirst = 0x0805;
		public const ushort ReqmtDatabaseGetMultipleFirst = 0x0806;
		public const ushort ReqmtDatabaseGetLast = 0x0807;
		public const ushort ReqmtDatabaseGetMultipleLast = 0x0808;
		public const ushort ReqmtDatabaseGetNext = 0x0809;
		public const ushort ReqmtDatabaseGetMultipleNext = 0x080A;
		public const ushort ReqmtDatabaseGetPrevious = 0x080B;
		public const ushort ReqmtDatabaseGetMultiplePrevious = 0x080C;
		public const ushort ReqmtDatabaseGetFirstPartial = 0x080D;
		public const ushort ReqmtDatabaseGetMultipleFirstPartial = 0x080E;
		public const ushort ReqmtDatabaseGetLastPartial = 0x080F;
		public const ushort ReqmtDatabaseGetMultipleLastPartial = 0x0810;
		public const ushort ReqmtDatabaseGetNextPartial = 0x0811;
		public const ushort ReqmtDatabaseGetMultipleNextPartial = 0x0812;
		public const ushort ReqmtDatabaseGetPreviousPartial = 0x0813;
		public const ushort ReqmtDatabaseGetMultiplePreviousPartial = 0x0814;
		public const ushort ReqmtDatabaseGetNumberOfRecords = 0x0815;
		public const ushort ReqmtDatabaseGetMaxRecords = 0x0816;
		public const ushort ReqmtDatabaseStepFirst = 0x0817;
		public const ushort ReqmtDatabaseStepMultipleFirst = 0x0818;
		public const ushort ReqmtDatabaseStepNext = 0x0819;
		public const ushort ReqmtDatabaseStepMultipleNext = 0x081A;
		public const ushort ReqmtDatabaseAddModified = 0x081B;
	}
}
