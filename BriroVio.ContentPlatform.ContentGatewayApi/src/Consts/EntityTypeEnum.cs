namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts
{
    /// <summary>
    /// Entity types that a symbol directory search may be limited to.
    /// </summary>
    public enum EntityTypeEnum
    {
    }

    public enum PermissionLevelEnum : byte
    {
        PermissionLevelNone = PermissionLevels.PermissionLevelDefault
    }
}
