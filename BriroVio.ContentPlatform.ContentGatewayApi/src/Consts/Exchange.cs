using System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts
{
    /// <summary>
    /// Defines separator characters and symbol prefix names for exchanges.
    /// </summary>
    public class Exchange
    {
        /// <summary>
        /// @deprecated This separator is not used by Content Platform.
        /// </summary>
        public const char MarketSeparator = '/';

        /// <summary>
        /// Identifies index symbols.
        /// </summary>
        public const char IndexIdentifier = '=';

        /// <summary>
        /// @deprecated This separator is not used in Content Platform.
        /// </summary>
        public const char SymbolSeparator = ' ';

        /// <summary>
        /// Separates the underlying symbol name from the corporate action code in symbols, e.g. IBM.PN%ADJ, etc.
        /// </summary>
        public const char CorporateActionSeparator = '%';

        /// <summary>
        /// Separates the base symbol from the dead instrument collection key in the symbol name.
        /// </summary>
        public const char DeadInstrumentSeparator = '#';

        /// <summary>
        /// Separates the underlying symbol name from the exchange code in symbols.
        /// </summary>
        public const char ExchangeSeparator = '.';

        /// <summary>
        /// Separates the underlying symbol name from the expiration date in symbols.
        /// </summary>
        public const char ExpirationDateSeparator = '/';

        /// <summary>
        /// Separates the forward code from the symbol name in symbols.
        /// </summary>
        public const char ForwardCodeSeparator = '/';
        /// <summary>
        /// Separates the exchange code from the level 2 part of a symbol.
        /// </summary>
        public const char Level2Separator = '-';

        /// <summary>
        /// Separates the symbol name from the news source in symbols.
        /// </summary>
        public const char NewsSourceSeparator = '%';

        /// <summary>
        /// Separates the exchange code from the order book key.
        /// </summary>
        public const char OrderSeparator = ';';

        /// <summary>
        /// Separates the exchange code from the quote key.
        /// </summary>
        public const char QuoteSeparator = ':';

        /// <summary>
        /// Separates the underlying symbol name from the ranking list key in symbols.
        /// </summary>
        public const char RankingsSeparator = '+';

        /// <summary>
        /// Separates the leg symbols from each other in spread futures symbols.
        /// </summary>
        public const char SpreadFuturesSeparator = '-';

        /// <summary>
        /// Separates the underlying symbol name from the statistics code in the symbols, e.g. MSFT+EMCR, etc.
        /// </summary>
        public const char StatisticsSeparator = '+';

        /// <summary>
        /// Separates the underlying symbol name from the strike price in option and index option symbols.
        /// </summary>
        public const char StrikePriceSeparator = '/';

        /// <summary>
        /// Various string literals used to name exchanges in Content Platform are defined in constant
        /// members of Exchange class.
        /// <para/>
        /// Standard exchanges:
        /// </summary>
        public const string ExchangeAktieTorget = "XSAT";
        /// <summary>
        /// These codes are plain strings compared by callers as they stand, and they range from one
        /// to five characters. Short codes such as "N", "P" or "T" can occur inside longer ones, so
        /// matching must be on the whole code, not on a prefix or substring.
        /// </summary>
        public const string ExchangeAlphaTrading = "ATS";
        public const string ExchangeASX = "ASX";
        public const string ExchangeBarclays = "BARX";
        public const string ExchangeBATS = "BT";
        public const string ExchangeBATSDirect = "EB";
        public const string ExchangeBATS_Y = "BY";
        public const string ExchangeBATS_Y_Direct = "EBY";
        public const string ExchangeBerlin = "BE";
        public const string ExchangeBMF = "BMF";
        public const string ExchangeBOA = "BAML";
        public const string ExchangeBorsaItaliana = "BIT";
        public const string ExchangeBostonOptions = "BO";
        public const string ExchangeBovespa = "BS";
        public const string ExchangeBulgarian = "BL";
        public const string ExchangeCBOE = "W";
        public const string ExchangeCBOE_C2 = "C2";
        public const string ExchangeCBOT = "CB";
        public const string ExchangeCBOTGlobex = "CBE";
        public const string ExchangeCFE = "CF";
        public const string ExchangeCHI_X_Canada = "CHIC";
        public const string ExchangeCHI_X_Europe = "CHIX";
        public const string ExchangeCHI_X_Japan = "CHIJ";
        public const string ExchangeCHX = "MW";
        public const string ExchangeCHXDirect = "CH";
        public const string ExchangeCiti = "CITX";
        public const string ExchangeCME = "CM";
        public const string ExchangeCMEGlobex = "CMG";
        public const string ExchangeCNQ = "CQ";
        public const string ExchangeCOMEX = "CX";
        public const string ExchangeCOMEXAccess = "CXA";
        public const string ExchangeCopenhagen = "CO";
        public const string ExchangeCurrenex = "XCUR";
        public const string ExchangeDubaiMercantileExchange = "DME";
        public const string ExchangeDublin = "DU";
        public const string ExchangeDusseldorf = "D";
        public const string ExchangeEBS = "EBS";
        public const string ExchangeEdga = "DA";
        public const string ExchangeEdgaDirect = "EDA";
        public const string ExchangeEdgx = "DX";
        public const string ExchangeEdgxDirect = "EDX";
        public const string ExchangeEDXLondon = "EL";
        public const string ExchangeEurex = "EX";
        public const string ExchangeEuronextAmsterdam = "AM";
        public const string ExchangeEuronextBrussels = "BR";
        public const string ExchangeEuronextLiffe = "LI";
        public const string ExchangeEuronextLisbon = "LS";
        public const string ExchangeEuronextParis = "P";
        public const string ExchangeEuronextSmartPool = "SPO";
        public const string Exchange_E_Nymex = "NXF";
        public const string Exchange_E_NymexEurope = "NXE";
        public const string ExchangeFinraADF = "QD";
        public const string ExchangeFirstNorthDenmark = "XFND";
        public const string ExchangeFirstNorthEstonia = "FNEE";
        public const string ExchangeFirstNorthIceland = "ISEC";
        public const string ExchangeFirstNorthLatvia = "FNLV";
        public const string ExchangeFirstNorthLithuania = "FNLT";
        public const string ExchangeFirstNorthSweden = "FNSE";
        public const string ExchangeFrankfurt = "F";
        public const string ExchangeFukuoka = "FU";
        public const string ExchangeFukuokaFull = "EFU";
        public const string ExchangeFXAll = "FXAL";
        /// <summary>
        /// This code contains '-', the same character as Level2Separator, which GetExchange treats
        /// as the end of an exchange code.
        /// </summary>
        public const string ExchangeFXVirtualBook = "FX-VB";
        public const string ExchangeGoldmanSachs = "GSFX";
        public const string ExchangeGreenExchange = "GX";
        public const string ExchangeHamburg = "H";
        public const string ExchangeHanover = "HA";
        public const string ExchangeHelsinki = "HE";
        public const string ExchangeHkfe = "HF";
        public const string ExchangeHkse = "HK";
        public const string ExchangeICE = "ICE";
        public const string ExchangeIceland = "IC";
        public const string ExchangeInstinetCBX = "CBX";
        public const string ExchangeHotspotFX = "HSFX";
        /// <summary>
        /// ExchangeISE and ExchangeISEDirect use different letters, "Y" and "I". Unlike the Edga
        /// and Edgx pairs, the direct form does not add an "E" prefix to the base code.
        /// </summary>
        public const string ExchangeISE = "Y";
        public const string ExchangeISEDirect = "I";
        public const string ExchangeITA = "ITA";
        public const string ExchangeJASDAQ = "JQ";
        public const string ExchangeJPMorgan = "JPMX";
        public const string ExchangeKABU = "EK";
        public const string ExchangeKCBOT = "KC";
        public const string ExchangeKCBOTElectronic = "KCE";
        public const string ExchangeKorea = "KS";
        public const string ExchangeKOSDAQ = "KQ";
        public const string ExchangeLME = "LM";
        public const string ExchangeLSE = "L";
        public const string ExchangeMEFF = "MEF";
        public const string ExchangeMGEX = "MG";
        public const string ExchangeMGEXElectronic = "MGE";
        public const string ExchangeMontreal = "M";
        public const string ExchangeMunich = "MU";
        public const string ExchangeNagoya = "NG";
        public const string ExchangeNagoyaFull = "ENG";
        public const string ExchangeNasdaq = "Q";
        public const string ExchangeNasdaqBulletinBoard = "QB";
        public const string ExchangeNasdaqDirect = "EI";
        public const string ExchangeNasdaqOmxBx = "B";
        public const string ExchangeNasdaqOmxPhlxOptions = "XO";
        public const string ExchangeNasdaqOmxPhlxOptionsDirect = "EXO";
        public const string ExchangeNasdaqOmxPhlxOptionsOrdersDirect = "EXOO";
        public const string ExchangeNasdaqOmxPsx = "X";
        public const string ExchangeNasdaqOtherOtc = "QO";
        public const string ExchangeNasdaqRussellIndex = "RT";
        public const string ExchangeNSX = "C";
        public const string ExchangeNYBOT = "NB";
        public const string ExchangeNYBOTElectronic = "NBE";
        public const string ExchangeNymex = "NX";
        public const string ExchangeNymexAccess = "NXA";
        public const string ExchangeNymexClearPort = "NXC";
        public const string ExchangeNymexEurope = "NXL";
        public const string ExchangeNymexGlobex = "NXG";
        /// <summary>
        /// Several obsolete constants below reuse this and other current codes, for example "A",
        /// "B", "C" and "X". A code read from a symbol therefore maps back to the current name
        /// only, and the retired aliases cannot be told apart by value.
        /// </summary>
        public const string ExchangeNyse = "N";
        public const string ExchangeNyseAmex = "A";
        public const string ExchangeNyseAmexOptions = "AO";
        public const string ExchangeNyseArca = "PA";
        public const string ExchangeNyseArcaDirect = "EA";
        public const string ExchangeNyseArcaEurope = "NAE";
        public const string ExchangeNyseArcaOptions = "PO";
        public const string ExchangeNyseBestQuotes = "NQ";
        public const string ExchangeNyseLiffeUS = "NL";
        public const string ExchangeNyseOpenBook = "OB";
        public const string ExchangeOmxNordic = "ON";
        public const string ExchangeOneChicago = "OC";
        public const string ExchangeOse = "OS";
        public const string ExchangeOslo = "OL";
        public const string ExchangeOTCQX = "QX";
        public const string ExchangePbot = "XB";
        public const string ExchangePinkSheets = "PS";
        public const string ExchangePureTrading = "PT";
        public const string ExchangeRBS = "RBS";
        public const string ExchangeRiga = "RI";
        public const string ExchangeSapporo = "SP";
        public const string ExchangeSapporoFull = "ESP";
        public const string ExchangeSBI = "SB";
        public const string ExchangeScoach = "SC";
        public const string ExchangeScoachSwitzerland = "SCS";
        public const string ExchangeSGX = "SG";
        public const string ExchangeSibeMercadoContinuo = "MC";
        public const string ExchangeSIX = "SIX";
        public const string ExchangeSocieteGenerale = "SCG";
        public const string ExchangeStockholm = "ST";
        public const string ExchangeSTOXX = "SX";
        public const string ExchangeSwissBlueChipSegment = "SBC";
        public const string ExchangeSydneyFutures = "SF";
        public const string ExchangeTaifex = "TX";
        public const string ExchangeTallinn = "TL";
        public const string ExchangeTenfore = "TF";
        public const string ExchangeTOCOM = "TC";
        public const string ExchangeTokyoAim = "TM";
        public const string ExchangeTokyoAimFull = "ETM";
        public const string ExchangeTSE = "T";
        public const string ExchangeTSEFull = "ET";
        public const string ExchangeTSX = "TO";
        public const string ExchangeTSXVenture = "TV";
        public const string ExchangeUSOptionsComposite = "O";
        /// <summary>
        /// Like FX-VB, this virtual book code contains '-', which is also the level 2 and spread
        /// futures separator.
        /// </summary>
        public const string ExchangeUSVirtualBook = "US-VB";
        public const string ExchangeVilnius = "VN";
        public const string ExchangeWCE = "WC";
        public const string ExchangeXETRA = "XE";
        public const string ExchangeXOMF = "XOMF";
        /// <summary>
        /// The constants that follow are kept only for compatibility. Each one has the same value
        /// as its replacement, so switching a caller to the replacement name does not change any
        /// string sent or compared.
        /// </summary>
        public const string ExchangeXOPV = "XOPV";

        /// <summary>
        /// @deprecated Deprecated exchanges:
        /// Exchange.ExchangeNasdaqOmxPhlx was replaced by ExchangeNasdaqOmxPsx ("X").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNasdaqOmxPsx")]
        public const string ExchangeNasdaqOmxPhlx = "X";

        /// <summary>
        /// Exchange.ExchangeAmex was replaced by ExchangeNyseAmex ("A").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNyseAmex")]
        public const string ExchangeAmex = "A";

        /// <summary>
        /// Exchange.ExchangeAmexOptions was replaced by ExchangeNyseAmexOptions ("AO").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNyseAmexOptions")]
        public const string ExchangeAmexOptions = "AO";

        /// <summary>
        /// Exchange.ExchangeARCA was replaced by ExchangeNyseArcaDirect ("EA").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNyseArcaDirect")]
        public const string ExchangeARCA = "EA";

        /// <summary>
        /// Exchange.ExchangeBoston was replaced by ExchangeNasdaqOmxBx ("B").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNasdaqOmxBx")]
        public const string ExchangeBoston = "B";

        /// <summary>
        /// Exchange.ExchangeChicago was replaced by ExchangeCHX ("MW").
        /// </summary>
        [Obsolete("use Exchange.ExchangeCHX")]
        public const string ExchangeChicago = "MW";

        /// <summary>
        /// Exchange.ExchangeCincinnati was replaced by ExchangeNSX ("C").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNSX")]
        public const string ExchangeCincinnati = "C";

        /// <summary>
        /// Exchange.ExchangeDirectEdgeEdga was replaced by ExchangeEdgaDirect ("EDA").
        /// </summary>
        [Obsolete("use Exchange.ExchangeEdgaDirect")]
        public const string ExchangeDirectEdgeEdga = "EDA";

        /// <summary>
        /// Exchange.ExchangeDirectEdgeEdgx was replaced by ExchangeEdgxDirect ("EDX").
        /// </summary>
        [Obsolete("use Exchange.ExchangeEdgxDirect")]
        public const string ExchangeDirectEdgeEdgx = "EDX";

        /// <summary>
        /// Exchange.Exchange_E_CBOT was replaced by ExchangeCBOTGlobex ("CBE").
        /// </summary>
        [Obsolete("use Exchange.ExchangeCBOTGlobex")]
        public const string Exchange_E_CBOT = "CBE";

        /// <summary>
        /// Exchange.ExchangeINET was replaced by ExchangeNasdaqDirect ("EI").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNasdaqDirect")]
        public const string ExchangeINET = "EI";

        /// <summary>
        /// Exchange.ExchangeInternationalSecurities was replaced by ExchangeISE ("Y").
        /// </summary>
        [Obsolete("use Exchange.ExchangeISE")]
        public const string ExchangeInternationalSecurities = "Y";

        /// <summary>
        /// Exchange.ExchangeNasdaqADF was replaced by ExchangeFinraADF ("QD").
        /// </summary>
        [Obsolete("use Exchange.ExchangeFinraADF")]
        public const string ExchangeNasdaqADF = "QD";

        /// <summary>
        /// Exchange.ExchangeNasdADF was replaced by ExchangeFinraADF ("QD").
        /// </summary>
        [Obsolete("use Exchange.ExchangeFinraADF")]
        public const string ExchangeNasdADF = "QD";

        /// <summary>
        /// Exchange.ExchangeNational was replaced by ExchangeNSX ("C").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNSX")]
        public const string ExchangeNational = "C";

        /// <summary>
        /// Exchange.ExchangeNyseAlternextUS was replaced by ExchangeNyseAmex ("A").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNyseAmex")]
        public const string ExchangeNyseAlternextUS = "A";

        /// <summary>
        /// Exchange.ExchangeNyseAlternextUSOptions was replaced by ExchangeNyseAmexOptions ("AO").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNyseAmexOptions")]
        public const string ExchangeNyseAlternextUSOptions = "AO";

        /// <summary>
        /// Exchange.ExchangePacific was replaced by ExchangeNyseArca ("PA")
        /// </summary>
        [Obsolete("use Exchange.ExchangePacific")]
        public const string ExchangePacific = "PA";

        /// <summary>
        /// Exchange.ExchangePacificOptions was replaced by ExchangeNyseArcaOptions ("PO")
        /// </summary>
        [Obsolete("use Exchange.ExchangeNyseArcaOptions")]
        public const string ExchangePacificOptions = "PO";

        /// <summary>
        /// Exchange.ExchangePhiladelphia was replaced by ExchangeNasdaqOmxPsx ("X").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNasdaqOmxPsx")]
        public const string ExchangePhiladelphia = "X";

        /// <summary>
        /// Exchange.ExchangePhiladelphiaOptions was replaced by ExchangeNasdaqOmxPhlxOptions ("XO").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNasdaqOmxPhlxOptions")]
        public const string ExchangePhiladelphiaOptions = "XO";

        /// <summary>
        /// Exchange.ExchangePhlx was replaced by ExchangeNasdaqOmxPsx ("X").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNasdaqOmxPsx")]
        public const string ExchangePhlx = "X";

        /// <summary>
        /// Exchange.ExchangePhlxOptions was replaced by ExchangeNasdaqOmxPhlxOptions ("XO").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNasdaqOmxPhlxOptions")]
        public const string ExchangePhlxOptions = "XO";

        /// <summary>
        /// Exchange.ExchangeNasdaq_OMX_BX was replaced by ExchangeNasdaqOmxBx ("B").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNasdaqOmxBx")]
        public const string ExchangeNasdaq_OMX_BX = "B";

        /// <summary>
        /// Exchange.ExchangeNasdaq_OMX_PHLX was replaced by ExchangeNasdaqOmxPsx ("X").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNasdaqOmxPsx")]
        public const string ExchangeNasdaq_OMX_PHLX = "X";

        /// <summary>
        /// Exchange.ExchangeNASDAQ_OMX_PHLX_OPTIONS was replaced by ExchangeNasdaqOmxPhlxOptions ("XO").
        /// </summary>
        [Obsolete("use Exchange.ExchangeNasdaqOmxPhlxOptions")]
        public const string ExchangeNASDAQ_OMX_PHLX_OPTIONS = "XO";

        /// <summary>
        /// Separators used to split an exchange symbol into underlying symbol name and exchange code.
        /// </summary>
        public static readonly char[] g_exchangeSeparatorList = new char[]
        {
            ExchangeSeparator, CorporateActionSeparator, DeadInstrumentSeparator, NewsSourceSeparator, '\0'
        };

        /// <summary>
        /// Separators used to extract Content Plaform exchange code from an exchange symbol.
        /// </summary>
        public static readonly char[] g_level2SeparatorList = new char[]
        {
            QuoteSeparator, OrderSeparator, Level2Separator, '\0'
        };

        /// <summary>
        /// Gets an exchange code from an exchange symbol.
        /// </summary>
        /// 
        /// <param name="symbol">An exchange symbol to extract an exchange code from.</param>
        /// <returns>An exchange code if a valid exchange code could be extracted from the exchange symbol, otherwise an empty string.</returns>
        public static String GetExchange(String symbol)
        {
            // Searching for the first of any exchange separator means the exchange code starts
            // after the earliest '.', '%' or '#', whichever comes first. IndexOfAny returns -1
            // when none is found, so adding one turns "not found" into zero and a match at index n
            // into the start of the code at n + 1. For "IBM.PN%ADJ" the '.' is at index 3, so the
            // offset is 4. A null symbol throws here, before any check. The '\0' entry only
            // matches a literal U+0000 character inside the string, because .NET strings carry
            // their length and are not terminated by it.
            int exchangeOffset = symbol.IndexOfAny(Exchange.g_exchangeSeparatorList) + 1;

            // Zero here can only mean no separator was found, because a separator at index 0 gives
            // an offset of 1. A symbol without a separator, including an empty string, yields an
            // empty code rather than an exception.
            if ( 0 == exchangeOffset )
            {
                return "";
            }

            // The search starts at the exchange offset, so a ':', ';' or '-' in the underlying
            // symbol name before the separator is ignored. When the separator is the last
            // character, the offset equals the length. IndexOfAny accepts that start index and
            // returns -1, so the final Substring returns an empty string.
            int levelTwoOffset = symbol.IndexOfAny(Exchange.g_level2SeparatorList, exchangeOffset);

            if ( -1 != levelTwoOffset )
            {
                // The length is the distance to the level 2 separator, so the separator itself is
                // excluded. For example, in "ABC.Q:xyz" the offset is 4 and ':' is at 5, so the
                // result is "Q".
                return symbol.Substring(exchangeOffset, levelTwoOffset - exchangeOffset);
            }

            // Without a level 2 separator, everything after the exchange separator is returned,
            // including any later corporate action or news part. For "IBM.PN%ADJ" this gives
            // "PN%ADJ", because '%' is in the first list only and is not searched for a second
            // time.
            return symbol.Substring(exchangeOffset);
        }
    };
}
