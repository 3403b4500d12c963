/*
 * P/Invoke declarations for enumerating local accounts with NetUserEnum and freeing the buffer it
 * allocates.
 */
using System.Runtime.InteropServices;
namespace TelroTor
{
    public class NetworkAPI
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO_0
        {
            public string Username;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO_1
        {
            /// <summary>
            /// Field order and types must match the native USER_INFO_1 layout, because
            /// Marshal.PtrToStructure reads the fields in sequence. Strings are marshalled as
            /// Unicode to match the API's wide-character output.
            /// </summary>
            public string usri1_name;
            public string usri1_password;
            public int usri1_password_age;
            public int usri1_priv;
            public string usri1_home_dir;
            public string comment;
            public int usri1_flags;
            public string usri1_script_path;
        }
        /// <summary>
        /// Returns a buffer allocated by the system, which the caller must release with
        /// NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll")]
        extern public static int NetUserEnum(
           [MarshalAs(UnmanagedType.LPWStr)] string servername,
            int level,
            int filter,
            out System.IntPtr bufptr,
            int prefmaxlen,
            out int entriesread,
            out int totalentries,
            out int resume_handle);

        [DllImport("Netapi32.dll")]
        extern public static int NetApiBufferFree(
            System.IntPtr Buffer);

    }

}
