/*
 * Builds the login request as the AUTHENTICATE code followed by the UserName, Password, S3 and
 * Command arguments, each ending in ';', and sends it through the Service singleton.
 */
using System.Linq;
using System.Text;

namespace TelroTor
{
    class AuthenticationCommand : Command
    {
        /// <summary>
        /// All four keys must be set first, since a missing one makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public override int getCommandBuffer(ref StringBuilder buffer)
        {  
            buffer.Append((int)COMMAND.AUTHENTICATE);
            buffer.Append(';');
            buffer.Append(mArgList["UserName"]);
            buffer.Append(';');
            buffer.Append(mArgList["Password"]);
            buffer.Append(';');
            buffer.Append(mArgList["S3"]);
            buffer.Append(';');
            buffer.Append(mArgList["Command"]);
            buffer.Append(';');
            return 1;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
        
    }

}
