using System.Collections.Generic;

namespace TelroTor
{
    /// <summary>
    /// A reply read by Service: its fields by name and its status. A response whose status was
    /// never set reads 0, COMMAND_FAILED.
    /// </summary>
    public class CommandResponse
    {
        public Dictionary<string, string> mArgList = new Dictionary<string, string>();
        public ResponseStatus responseStatus;

        /// <summary>
        /// Adds the key, or overwrites its value, so a later call wins.
        /// </summary>
        public void setArgument(string index, string data)
        {
            mArgList[index] = data;
        }

        /// <summary>
        /// Throws KeyNotFoundException if the argument was never set.
        /// </summary>
        public string getArgumentForIndex(string index)
        {
            return mArgList[index];
        }

        public void setStatus(int status)
        {
            responseStatus = (ResponseStatus)status;
        }

        public int getStatus()
        {
            return (int)responseStatus;
        }
    }
}
