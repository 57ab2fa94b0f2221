/*
 * Codes for bank and site events (create, rename, delete), with UNKNOWN as 0 for an unset value.
 */
namespace Pelbenix.Bms.Remote
{
    public enum LogMsgOfBank
    {
        UNKNOWN             =  0,
        NEW_BANK            =  1,
        CHANGE_BANK_NAME    =  2,
        DELETE_BANK         =  3,
        NEW_SITE            =  4,
        CHANGE_SITE_NAME    =  5,
        DELETE_SITE         =  6
    }
}
