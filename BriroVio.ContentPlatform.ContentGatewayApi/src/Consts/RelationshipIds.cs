/*
 * Integer relationship ids, all public constants with no behaviour. Named ids start at 101 and
 * rise to 128 but skip 103 and 112, so the set is not contiguous, and a loop from 101 to 128 meets
 * two numbers with no name.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts {
	 public class RelationshipIds {
		 /// <summary>
		 /// Zero lies far below the named range, which starts at 101, so no named id can equal
		 /// None.
		 /// </summary>
		 public const int RelationshipIdNone = 0;
		 public const int RELATIONSHIP_ID_SECTOR = 101;
		 public const int RELATIONSHIP_ID_INDEX = 102;
		 public const int RELATIONSHIP_ID_LISTING = 104;
		 public const int RELATIONSHIP_ID_SECURITY = 105;
		 public const int RELATIONSHIP_ID_COMPANY = 106;
		 public const int RELATIONSHIP_ID_OPTION_DELIVERABLE = 107;
		 public const int RELATIONSHIP_ID_OPTION_ROOT = 108;
		 public const int RELATIONSHIP_ID_FUTURE_ROOT = 109;
		 public const int RELATIONSHIP_ID_FUTURE_OPTION_ROOT = 110;
		 public const int RELATIONSHIP_ID_SPREAD = 111;
		 public const int RELATIONSHIP_ID_OPTION = 113;
		 public const int RELATIONSHIP_ID_PRIMARY_LISTING = 114;
		 public const int RELATIONSHIP_ID_ANALYTICS = 115;
		 public const int RELATIONSHIP_ID_FUTURE_OPTION_EXPIRATION_ROOT = 116;
		 public const int RELATIONSHIP_ID_FUTURE = 117;
		 public const int RELATIONSHIP_ID_FOREX = 118;
		 public const int RELATIONSHIP_ID_FUNDAMENTAL = 119;
		 public const int RELATIONSHIP_ID_FUTURE_OPTION = 120;
		 public const int RELATIONSHIP_ID_UNDERLYING = 121;
		 public const int RELATIONSHIP_ID_BBO_DEPTH = 122;
		 public const int RELATIONSHIP_ID_STRATEGY = 123;
		 public const int RELATIONSHIP_ID_STRATEGY_LEG = 124;
		 public const int RELATIONSHIP_ID_NON_STANDARD_OPTION = 125;
		 public const int RELATIONSHIP_ID_NON_STANDARD_OPTION_ROOT = 126;
		 public const int RELATIONSHIP_ID_INSTRUMENT = 127;
		 public const int RELATIONSHIP_ID_EXCHANGE = 128;
	}
}
