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
        ACTIVATE_CHILD = 2,
        GET_CHILD_LIST = (int)ValtedorReadCommand.UI_READ_GET_CHILD_LIST_CMD,
        GET_USER_MAP = (int)ValtedorReadCommand.UI_READ_GET_SYS_MOBI_USER_MAP_CMD,
        DEACTIVATE_CHILD = (int)ValtedorReadCommand.UI_READ_SET_SYS_MOBI_USER_MAP_CMD,
        GET_WINDOWS_USERS = (int)ValtedorReadCommand.UI_READ_GET_WINDOWS_USERS_CMD,
        DEACTIVATE_USER = (int)ValtedorReadCommand.UI_ALLOW_EXE_CMD,
        ACTIVATE_USER = (int)ValtedorReadCommand.UI_BLOCK_EXE_CMD,
        GET_BLOCKED_EXE = (int)ValtedorReadCommand.UI_GET_BLOCKED_EXELIST_CMD,
        BLOCK_DEVICE = (int)ValtedorReadCommand.UI_GET_DEVICE_LIST_CMD,
        SAVE_CONFIG = (int)ValtedorReadCommand.UI_GET_UNINSTALL_AUTH_STATUS_CMD,
        GET_VERSION_INFO = (int)ValtedorReadCommand.UI_GET_VERSION_CMD,
        UPDATE_SERVICE = (int)ValtedorReadCommand.UI_SET_VERSION_CMD,
        GET_UPDATE_DET = (int)ValtedorReadCommand.UI_GET_UPDATE_INFO_CMD
    }
}
