namespace TelroTor
{
    /// <summary>
    /// Codes that Service.GetResponse matches against the numeric start of each request; each
    /// member equals the code of the command whose reply it reads.
    /// </summary>
    enum COMMAND
    {
        APP_EVENT_START = 0,
        APP_EVENT_STOP = 1,
        AUTHENTICATE = 2,
        GET_CHILD_LIST = (int)ValtedorReadCommand.UI_READ_GET_CHILD_LIST_CMD,
        GET_USER_MAP = (int)ValtedorReadCommand.UI_READ_GET_SYS_MOBI_USER_MAP_CMD,
        SET_USER_MAP = (int)ValtedorReadCommand.UI_READ_SET_SYS_MOBI_USER_MAP_CMD,
        GET_WINDOWS_USERS = (int)ValtedorReadCommand.UI_READ_GET_WINDOWS_USERS_CMD,
        ALLOW_EXE = (int)ValtedorReadCommand.UI_ALLOW_EXE_CMD,
        BLOCK_EXE = (int)ValtedorReadCommand.UI_BLOCK_EXE_CMD,
        GET_BLOCKED_EXE = (int)ValtedorReadCommand.UI_GET_BLOCKED_EXELIST_CMD,
        GET_DEVICE_LIST = (int)ValtedorReadCommand.UI_GET_DEVICE_LIST_CMD,
        GET_UNINSTALL_AUTH_STATUS = (int)ValtedorReadCommand.UI_GET_UNINSTALL_AUTH_STATUS_CMD,
        GET_VERSION_INFO = (int)ValtedorReadCommand.UI_GET_VERSION_CMD,
        SET_VERSION = (int)ValtedorReadCommand.UI_SET_VERSION_CMD,
        GET_UPDATE_INFO = (int)ValtedorReadCommand.UI_GET_UPDATE_INFO_CMD
    }
}
