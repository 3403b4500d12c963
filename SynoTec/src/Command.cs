/*
 * Base class for messages exchanged with the background service. Each message carries named string
 * arguments, a getCommandBuffer that serializes it, and an execute that acts on the shared tray
 * icon.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace SynoTec
{
    public abstract class Command
    {
        public Dictionary<String, String> mArgList = new Dictionary<String, String>();
        public Command() { }
        /// <summary>
        /// A duplicate key makes Add throw, and the catch then overwrites the entry, so setting an
        /// argument twice keeps the last value.
        /// </summary>
        public void setArgument(String index, String data)
        {
            try
            {
                mArgList.Add(index, data);
            }
            catch (Exception e)
            {
                mArgList[index] = data;
            }
        }
        /// <summary>
        /// Throws KeyNotFoundException for an unknown name.
        /// </summary>
        public String getArgumentForIndex(String index)
        {
            return mArgList[index];
        }
        abstract public int getCommandBuffer(ref StringBuilder buffer);
        abstract public bool execute(ref NotifyIcon notifyIcon);
    }
}
