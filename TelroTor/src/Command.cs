/*
 * Base for service commands: subclasses store named string arguments in mArgList and turn them
 * into a ';'-separated buffer that execute hands to the service.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TelroTor
{
    public abstract class Command
    {
        public Dictionary<string, string> mArgList = new Dictionary<string, string>();

        public abstract int getCommandBuffer(ref StringBuilder buffer);

        public abstract CommandResponse execute();

        /// <summary>
        /// Works as an upsert: the first call for a key adds it, and a repeated key makes Add
        /// throw, so the catch overwrites the value instead.
        /// </summary>
        public void setArgument(string index, string data)
        {
            try
            {
                mArgList.Add(index, data);
            }
            catch (Exception)
            {
                mArgList[index] = data;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when the key was never set.
        /// </summary>
        public string getArgumentForIndex(string index)
        {
            return mArgList[index];
        }
    }
}
