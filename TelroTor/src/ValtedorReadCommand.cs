/*
 * Numeric codes for UI requests in two blocks that count up from 0x100 (256) and 0x200 (512). Each
 * member takes the previous value plus one.
 */
using System.Net.Sockets;

namespace TelroTor
{
    enum ValtedorReadCommand
    {
        UI_READ_AUTHENTICATION_CMD = 0x100,
        UI_READ_GET_CHILD_LIST_CMD,
        UI_READ_GET_SYS_MOBI_USER_MAP_CMD,
        UI_READ_SET_SYS_MOBI_USER_MAP_CMD,
        UI_READ_GET_WINDOWS_USERS_CMD,
        UI_ENABLE_APP_BLOCKER_CMD = 0x200,
        UI_DISABLE_APP_BLOCKER_CMD,
        UI_ALLOW_EXE_CMD,
        UI_BLOCK_EXE_CMD,
        UI_ALLOW_INSTALL_CMD,
        UI_BLOCK_INSTALL_CMD,
        UI_GET_BLOCKED_EXELIST_CMD,
        /// <summary>
        /// 0x200 + 7, which is 519; GetDeviceListCommand sends this value.
        /// </summary>
        UI_GET_DEVICE_LIST_CMD,
        UI_GET_UNINSTALL_AUTH_STATUS_CMD,
        UI_GET_VERSION_CMD,
        UI_SET_VERSION_CMD,
        UI_GET_UPDATE_INFO_CMD
    }
}
