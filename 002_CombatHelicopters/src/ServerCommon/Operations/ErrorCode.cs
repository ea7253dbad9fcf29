namespace ServerCommon.Operations
{
    /// <summary>
    /// Return codes of operation responses; only Ok means success.
    /// </summary>
    public enum ErrorCode : short
    {
        Ok = 0,
        InvalidAuthentication = -1,
        CustomAuthenticationFailed = -2,
        AuthenticationTicketExpired = -3
    }
}
