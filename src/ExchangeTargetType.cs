/// <summary>
/// Four Exchange target kinds, including mailbox, public folder and server targets.
/// </summary>
internal enum ExchangeTargetType
{
    Exchange_DSAccessDC,
    Exchange_Mailbox,
    Exchange_PublicFolder,
    Exchange_Server
}
