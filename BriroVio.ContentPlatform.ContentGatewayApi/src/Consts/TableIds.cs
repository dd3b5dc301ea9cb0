/*
 * Packs a table number and version into one char.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts {
    public class TableIds {
        public static char MelvilixFeedGetTableId(int number, int version) {
            // The version goes above bit 13: number 5 with version 2 gives 5 | 16384 = 16389. A
            // number of 8192 or more would overlap the version bits.
            return ((char)((number) | ((version) << 13)));
        }
    }
}
