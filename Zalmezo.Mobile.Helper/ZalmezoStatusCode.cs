namespace Zalmezo.Mobile.Helper
{
    /// <summary>
    /// Local conditions carried in an HTTP status field, above the HTTP range.
    /// </summary>
    public enum ZalmezoStatusCode
    {
        InvalidCredential = ZalmezoConsts.ZalmezoStatusCode_InvalidCredentials,
        InternetOff = ZalmezoConsts.ZalmezoStatusCode_NetworkMissing
    }
}
