/*
 * Numeric permission ids, three reserved values and one check on them. Named ids run upward from 1
 * to 234, and PermissionIdCount marks the top of that range. The reserved values None (0), List
 * (65534) and Unknown (65535) lie outside the named range, and IsActualPermissionId rejects only
 * the two high markers. A few named ids share a number, so mapping a number back to a name is not
 * one-to-one.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts {
    public class PermissionIds {
        /// <summary>
        /// Zero lies below every named id, which starts at 1; IsActualPermissionId still returns
        /// true for it, because that check rejects only Unknown and List.
        /// </summary>
        public const int PermissionIdNone = 0;
        /// <summary>
        /// 65535 is 0xFFFF, the largest unsigned 16-bit value, so this marker and List fit in 16
        /// bits while staying far above the named ids; IsActualPermissionId returns false for it.
        /// </summary>
        public const int PermissionIdUnknown = 65535;
        /// <summary>
        /// 65534 (0xFFFE) sits one below Unknown and is the only other value IsActualPermissionId
        /// rejects.
        /// </summary>
        public const int PermissionIdList = 65534;

        /// <summary>
        /// Named ids are assigned in ascending order from 1, mostly one per line, with LEVEL1 and
        /// LEVEL2 variants of a venue usually on adjacent numbers, as with 1 and 2 here.
        /// </summary>
        public const int PERMISSION_ID_NASDAQ_LEVEL1 = 1;
        public const int PERMISSION_ID_NASDAQ_LEVEL2 = 2;
        public const int PERMISSION_ID_NASDAQ_INDEX = 3;
        public const int PERMISSION_ID_NASDAQ_ADF = 4;
        public const int PERMISSION_ID_NYSE = 5;
        public const int PERMISSION_ID_NYSE_INDEX = 6;
        public const int PERMISSION_ID_AMEX = 7;
        public const int PERMISSION_ID_AMEX_INDEX = 8;
        public const int PERMISSION_ID_OPRA_COMPOSITE = 9;
        public const int PERMISSION_ID_OPRA_FCO = 10;
        public const int PERMISSION_ID_OPRA_INDEX = 11;
        public const int PERMISSION_ID_OPRA_FOREX = 12;
        public const int PERMISSION_ID_CBOT = 13;
        public const int PERMISSION_ID_CBOT_MINI = 14;
        public const int PERMISSION_ID_CBOT_DJ_INDEX = 15;
        public const int PERMISSION_ID_KCBOT = 16;
        public const int PERMISSION_ID_NYMEX = 17;
        public const int PERMISSION_ID_COMEX = 18;
        public const int PERMISSION_ID_ICE_FUTURES_US = 19;
        public const int PERMISSION_ID_CORPORATE_ACTION = 20;
        public const int PERMISSION_ID_SECURITY = 21;
        public const int PERMISSION_ID_COMPANY = 22;
        public const int PERMISSION_ID_TSX_LEVEL1 = 23;
        public const int PERMISSION_ID_TSX_LEVEL2 = 24;
        public const int PERMISSION_ID_TSX_INDEX = 25;
        public const int PERMISSION_ID_TSX_VENTURE_LEVEL1 = 26;
        public const int PERMISSION_ID_TSX_VENTURE_LEVEL2 = 27;
        public const int PERMISSION_ID_TSX_VENTURE_INDEX = 28;
        public const int PERMISSION_ID_NASDAQ_MFDS = 29;
        public const int PERMISSION_ID_DJN = 30;
        public const int PERMISSION_ID_COMTEX = 31;
        public const int PERMISSION_ID_CME = 32;
        public const int PERMISSION_ID_CME_E_MINI_LEVEL1 = 33;
        public const int PERMISSION_ID_CME_E_MINI_LEVEL2 = 34;
        public const int PERMISSION_ID_CME_GLOBEX_LEVEL1 = 35;
        public const int PERMISSION_ID_CME_GLOBEX_LEVEL2 = 36;
        public const int PERMISSION_ID_CME_SP_INDEX = 37;
        public const int PERMISSION_ID_INTERNAL = 38;
        public const int PERMISSION_ID_NYSE_ARCA = 39;
        public const int PERMISSION_ID_BRUT = 40;
        public const int PERMISSION_ID_INET = 41;
        public const int PERMISSION_ID_OPRA_REGIONAL = 42;
        public const int PERMISSION_ID_MONTREAL_LEVEL1 = 43;
        public const int PERMISSION_ID_ONE_CHICAGO = 44;
        public const int PERMISSION_ID_TENFORE = 45;
        public const int PERMISSION_ID_CFE = 46;
        public const int PERMISSION_ID_TSX_FOREX = 47;
        public const int PERMISSION_ID_ASX = 48;
        public const int PERMISSION_ID_HEMSCOTT = 49;
        public const int PERMISSION_ID_CNQ = 50;
        public const int PERMISSION_ID_COMTEX_PUBCO_CANADA = 51;
        public const int PERMISSION_ID_COMTEX_PUBLIC_COMPANIES = 52;
        public const int PERMISSION_ID_WORKSTATION_FULL = 53;
        public const int PERMISSION_ID_NEWSTEX = 54;
        public const int PERMISSION_ID_AMX = 55;
        public const int PERMISSION_ID_PBOT = 56;
        public const int PERMISSION_ID_TSX_NEWS = 57;
        public const int PERMISSION_ID_NASDAQ_TOTAL_VIEW = 58;
        public const int PERMISSION_ID_NYSE_OPEN_BOOK = 59;
        public const int PERMISSION_ID_MONTREAL_LEVEL2 = 60;
        public const int PERMISSION_ID_MIDNIGHT_TRADER_EXTENDED = 61;
        public const int PERMISSION_ID_NASDAQ_OPEN_VIEW = 62;
        public const int PERMISSION_ID_MIDNIGHT_TRADER_EARNINGS = 63;
        public const int PERMISSION_ID_PINK_SHEETS_LEVEL2 = 64;
        public const int PERMISSION_ID_MGEX = 65;
        public const int PERMISSION_ID_EUREX_LEVEL1 = 66;
        public const int PERMISSION_ID_SYDNEY_FUTURES = 67;
        public const int PERMISSION_ID_CBOE_INDEX = 68;
        public const int PERMISSION_ID_ICE_FUTURES_EUROPE = 69;
        public const int PERMISSION_ID_DIRECT_EDGE = 70;
        public const int PERMISSION_ID_AMEX_DEPTH_OF_BOOK = 71;
        public const int PERMISSION_ID_TSE = 72;
        public const int PERMISSION_ID_SGX = 73;
        public const int PERMISSION_ID_BOX_LEVEL1 = 74;
        public const int PERMISSION_ID_BOX_LEVEL2 = 75;
        public const int PERMISSION_ID_NSX = 76;
        public const int PERMISSION_ID_ICE_FUTURES_CANADA = 77;
        public const int PERMISSION_ID_LME = 78;
        public const int PERMISSION_ID_PURE_TRADING_LEVEL1 = 79;
        public const int PERMISSION_ID_PURE_TRADING_LEVEL2 = 80;
        public const int PERMISSION_ID_PINK_SHEETS_LEVEL1 = 81;
        public const int PERMISSION_ID_NAGOYA = 82;
        public const int PERMISSION_ID_FUKUOKA = 83;
        public const int PERMISSION_ID_SAPPORO = 84;
        public const int PERMISSION_ID_HKSE = 85;
        public const int PERMISSION_ID_OSE = 86;
        public const int PERMISSION_ID_BATS = 87;
        public const int PERMISSION_ID_DUBAI_MERCANTILE_EXCHANGE = 88;
        public const int PERMISSION_ID_ICE_LEVEL2 = 89;
        public const int PERMISSION_ID_ITA_LEVEL1 = 90;
        public const int PERMISSION_ID_ITA_LEVEL2 = 91;
        public const int PERMISSION_ID_JASDAQ_AUCTION_TRADING = 92;
        public const int PERMISSION_ID_JASDAQ_INDEX = 93;
        /// <summary>
        /// This constant and the next reuse 92 and 93, which the two constants just above already
        /// hold. A switch over permission ids therefore cannot list both names of a pair as
        /// separate cases, because the compiler rejects duplicate case labels, and turning 92 or 93
        /// back into a name cannot tell the two names apart.
        /// </summary>
        public const int PERMISSION_ID_JASDAQ_LEVEL1 = 92;
        public const int PERMISSION_ID_JASDAQ_LEVEL2 = 93;
        /// <summary>
        /// Numbering resumes at 94 after the shared 92–93 pair, so no later id collides with them.
        /// </summary>
        public const int PERMISSION_ID_NYSE_LIFFE_COMMODITIES_LEVEL1 = 94;
        public const int PERMISSION_ID_NYSE_LIFFE_PARIS_COMMODITIES_LEVEL1 = 95;
        public const int PERMISSION_ID_NYSE_LIFFE_COMMODITIES_LEVEL2 = 96;
        public const int PERMISSION_ID_NYSE_LIFFE_PARIS_COMMODITIES_LEVEL2 = 97;
        public const int PERMISSION_ID_HKFE = 98;
        public const int PERMISSION_ID_LSE_UK_LEVEL1 = 99;
        public const int PERMISSION_ID_LSE_UK_LEVEL2 = 100;
        public const int PERMISSION_ID_LSE_INTERNATIONAL_LEVEL1 = 101;
        public const int PERMISSION_ID_LSE_INTERNATIONAL_LEVEL2 = 102;
        public const int PERMISSION_ID_LSE_EUROPEAN_LEVEL1 = 103;
        public const int PERMISSION_ID_LSE_EUROPEAN_LEVEL2 = 104;
        public const int PERMISSION_ID_BOVESPA_LEVEL1 = 105;
        public const int PERMISSION_ID_BOVESPA_LEVEL2 = 106;
        public const int PERMISSION_ID_SGX_DERIVATIVES = 107;
        public const int PERMISSION_ID_CHX = 108;
        public const int PERMISSION_ID_ISE = 109;
        public const int PERMISSION_ID_TOCOM = 110;
        public const int PERMISSION_ID_MCEX = 111;
        public const int PERMISSION_ID_INSTINET_CBX = 112;
        public const int PERMISSION_ID_TAIFEX_LEVEL1 = 113;
        public const int PERMISSION_ID_TAIFEX_LEVEL2 = 114;
        public const int PERMISSION_ID_CHI_X_CANADA = 115;
        public const int PERMISSION_ID_CHI_X_EUROPE = 116;
        public const int PERMISSION_ID_NASDAQ_INDEX_CONSTITUENTS = 117;
        public const int PERMISSION_ID_NYSE_CORPORATE_ACTION = 118;
        public const int PERMISSION_ID_NYSE_ARCA_OPTIONS = 119;
        public const int PERMISSION_ID_LME_STEEL = 120;
        public const int PERMISSION_ID_LME_PLASTICS = 121;
        public const int PERMISSION_ID_BMF_LEVEL1 = 122;
        public const int PERMISSION_ID_BMF_LEVEL2 = 123;
        public const int PERMISSION_ID_BME = 124;
        public const int PERMISSION_ID_TSEC = 125;
        /// <summary>
        /// 126 is skipped between the previous constant (125) and this one, so the named ids do not
        /// fill 1..PermissionIdCount; a loop over that range meets one number with no name.
        /// </summary>
        public const int PERMISSION_ID_ALPHA_TRADING = 127;
        public const int PERMISSION_ID_OSE_SPOT = 128;
        public const int PERMISSION_ID_OSE_FUTURES = 129;
        public const int PERMISSION_ID_OSE_INDEX = 130;
        public const int PERMISSION_ID_OSE_OPTIONS = 131;
        public const int PERMISSION_ID_US_VIRTUAL_BOOK = 132;
        public const int PERMISSION_ID_NYSE_LIFFE = 133;
        public const int PERMISSION_ID_OMX_DERIVATIVES_NORDIC_LEVEL1 = 134;
        public const int PERMISSION_ID_OMX_DERIVATIVES_NORDIC_LEVEL2 = 135;
        public const int PERMISSION_ID_OMX_EQUITY_BALTIC_LEVEL1 = 136;
        public const int PERMISSION_ID_OMX_EQUITY_BALTIC_LEVEL2 = 137;
        public const int PERMISSION_ID_OMX_EQUITY_NORDIC_LEVEL1 = 138;
        public const int PERMISSION_ID_OMX_EQUITY_NORDIC_LEVEL2 = 139;
        public const int PERMISSION_ID_OMX_FIXED_INCOME_BALTIC_LEVEL1 = 140;
        public const int PERMISSION_ID_OMX_FIXED_INCOME_BALTIC_LEVEL2 = 141;
        public const int PERMISSION_ID_OMX_FIXED_INCOME_NORDIC_LEVEL1 = 142;
        public const int PERMISSION_ID_OMX_FIXED_INCOME_NORDIC_LEVEL2 = 143;
        public const int PERMISSION_ID_KOSPI = 144;
        public const int PERMISSION_ID_KOSPI_FUTURES = 145;
        public const int PERMISSION_ID_EURONEXT_UTP = 146;
        public const int PERMISSION_ID_EURONEXT_UTP_NYSE_ARCA_EUROPE = 147;
        public const int PERMISSION_ID_EURONEXT_UTP_SMART_POOL = 148;
        public const int PERMISSION_ID_EUREX_LEVEL2 = 149;
        public const int PERMISSION_ID_BULGARIAN_INDEX = 150;
        public const int PERMISSION_ID_BULGARIAN_LEVEL1 = 151;
        public const int PERMISSION_ID_BULGARIAN_LEVEL2 = 152;
        public const int PERMISSION_ID_DBAG_CUSTOM_INDEX = 153;
        public const int PERMISSION_ID_DBAG_INDEX = 154;
        public const int PERMISSION_ID_DBAG_NEWS = 155;
        public const int PERMISSION_ID_DBAG_PRIME_SELECT_BONDS = 156;
        public const int PERMISSION_ID_DBAG_REGIONAL_EXCHANGE = 157;
        public const int PERMISSION_ID_DUBLIN_INDEX = 158;
        public const int PERMISSION_ID_DUBLIN_LEVEL1 = 159;
        public const int PERMISSION_ID_DUBLIN_LEVEL2 = 160;
        public const int PERMISSION_ID_FRANKFURT_FUNDS = 161;
        public const int PERMISSION_ID_IBOXX_EUR_BONDS = 162;
        public const int PERMISSION_ID_IBOXX_GBP_BONDS = 163;
        public const int PERMISSION_ID_IBOXX_INDEX = 164;
        public const int PERMISSION_ID_NEWEX_LEVEL1 = 165;
        public const int PERMISSION_ID_NEWEX_LEVEL2 = 166;
        public const int PERMISSION_ID_SCOACH_FRANKFURT = 167;
        public const int PERMISSION_ID_STOXX_INDEX = 168;
        public const int PERMISSION_ID_VOLA_INDEX = 169;
        public const int PERMISSION_ID_XETRA_LEVEL1 = 170;
        public const int PERMISSION_ID_XETRA_LEVEL2 = 171;
        public const int PERMISSION_ID_XETRA_EUSTARS_LEVEL1 = 172;
        public const int PERMISSION_ID_XETRA_EUSTARS_LEVEL2 = 173;
        public const int PERMISSION_ID_XETRA_USSTARS_LEVEL1 = 174;
        public const int PERMISSION_ID_XETRA_USSTARS_LEVEL2 = 175;
        public const int PERMISSION_ID_DJEN = 176;
        public const int PERMISSION_ID_KOSDAQ = 177;
        public const int PERMISSION_ID_OSE_INDEX_NIKKEI = 178;
        public const int PERMISSION_ID_OSE_INDEX_RUSSELL_NOMURA = 179;
        public const int PERMISSION_ID_CFE_LEVEL2 = 180;
        public const int PERMISSION_ID_ONE_CHICAGO_LEVEL2 = 181;
        public const int PERMISSION_ID_TSE_FULL = 182;
        public const int PERMISSION_ID_NAGOYA_FULL = 183;
        public const int PERMISSION_ID_FUKUOKA_FULL = 184;
        public const int PERMISSION_ID_SAPPORO_FULL = 185;
        public const int PERMISSION_ID_NYSE_LIFFE_FIXED_INCOME_LEVEL1 = 186;
        public const int PERMISSION_ID_NYSE_LIFFE_FIXED_INCOME_LEVEL2 = 187;
        public const int PERMISSION_ID_NYSE_LIFFE_EQUITY_LEVEL1 = 188;
        public const int PERMISSION_ID_NYSE_LIFFE_EQUITY_LEVEL2 = 189;
        public const int PERMISSION_ID_TOKYO_AIM = 190;
        public const int PERMISSION_ID_TSE_TOPIX = 191;
        public const int PERMISSION_ID_TOKYO_AIM_FULL = 192;
        public const int PERMISSION_ID_UK_VIRTUAL_BOOK = 193;
        public const int PERMISSION_ID_BORSA_ITALIANA_AFF_LEVEL1 = 194;
        public const int PERMISSION_ID_BORSA_ITALIANA_AFF_LEVEL2 = 195;
        public const int PERMISSION_ID_BORSA_ITALIANA_DER_LEVEL1 = 196;
        public const int PERMISSION_ID_BORSA_ITALIANA_DER_LEVEL2 = 197;
        public const int PERMISSION_ID_BORSA_ITALIANA_MOT_LEVEL1 = 198;
        public const int PERMISSION_ID_BORSA_ITALIANA_MOT_LEVEL2 = 199;
        public const int PERMISSION_ID_BORSA_ITALIANA_INDEXES_LEVEL1 = 200;
        public const int PERMISSION_ID_BORSA_ITALIANA_INDEXES_LEVEL2 = 201;
        public const int PERMISSION_ID_KABU = 202;
        public const int PERMISSION_ID_EURONEXT_UTP_LEVEL2 = 203;
        public const int PERMISSION_ID_MEFF_DERIVATIVES_LEVEL1 = 204;
        public const int PERMISSION_ID_MEFF_DERIVATIVES_LEVEL2 = 205;
        public const int PERMISSION_ID_SIBE_EQUITY_LEVEL1 = 206;
        public const int PERMISSION_ID_SIBE_EQUITY_LEVEL2 = 207;
        public const int PERMISSION_ID_PHLX_ORDERS = 208;
        public const int PERMISSION_ID_PHLX = 209;
        public const int PERMISSION_ID_OPRA_FLEX = 210;
        public const int PERMISSION_ID_OSLO_EQUITIES_LEVEL1 = 211;
        public const int PERMISSION_ID_OSLO_EQUITIES_LEVEL2 = 212;
        public const int PERMISSION_ID_OSLO_FIXED_INCOME_LEVEL1 = 213;
        public const int PERMISSION_ID_OSLO_FIXED_INCOME_LEVEL2 = 214;
        public const int PERMISSION_ID_OSLO_WARRANTS_LEVEL1 = 215;
        public const int PERMISSION_ID_OSLO_WARRANTS_LEVEL2 = 216;
        public const int PERMISSION_ID_OSLO_INDEX = 217;
        public const int PERMISSION_ID_OSLO_NEWS = 218;
        public const int PERMISSION_ID_SIX_LEVEL1 = 219;
        public const int PERMISSION_ID_SIX_LEVEL2 = 220;
        public const int PERMISSION_ID_SCOACH_SWITZERLAND = 221;
        public const int PERMISSION_ID_HOTSPOT_FX = 222;
        public const int PERMISSION_ID_FX_ALL = 223;
        public const int PERMISSION_ID_FX_VIRTUAL_BOOK = 224;
        public const int PERMISSION_ID_SBI = 225;
        public const int PERMISSION_ID_CHI_X_JAPAN = 226;
        public const int PERMISSION_ID_EBS = 227;
        public const int PERMISSION_ID_NASDAQ_RUSSELL_INDEX = 228;
        public const int PERMISSION_ID_ICE_FUTURES_US_INDEX = 229;
        public const int PERMISSION_ID_CITI = 230;
        public const int PERMISSION_ID_CURRENEX = 231;
        public const int PERMISSION_ID_BARCLAYS = 232;
        public const int PERMISSION_ID_JP_MORGAN = 233;
        public const int PERMISSION_ID_GOLDMAN_SACHS = 234;
        /// <summary>
        /// Equals the highest named id, 234, and is not a count of distinct ids. With 126 unused
        /// and 92 and 93 each named twice, the 235 named constants hold 233 distinct values. An
        /// array indexed directly by id needs PermissionIdCount + 1 slots so that index 234 fits.
        /// </summary>
        public const int PermissionIdCount = 234;

        /// <summary>
        /// Returns true for any id except the two reserved markers, so PermissionIdNone (0),
        /// negative numbers and values above PermissionIdCount all pass.
        /// </summary>
        public static bool IsActualPermissionId(int permissionId) {
            // For example, 5 gives true and 0 gives true, while 65534 and 65535 each make one
            // comparison false and give false.
            return (PermissionIdUnknown != permissionId) && (PermissionIdList != permissionId);
        }
    }
}
