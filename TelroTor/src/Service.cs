/*
 * Single shared channel between the UI pages and the background service, carried over one Pipe.
 * SendCommand has a Command write its text into a buffer, sends the buffer through the pipe, and
 * takes the numeric code before the first ';'. GetResponse then reads one reply for that code and
 * turns it into a CommandResponse. The pipe, and the sequence number it holds after sign-in, are
 * shared by all commands. Each SendCommand call reads its reply right after writing.
 */
namespace TelroTor
{
    using System;
    using System.Text;

    public class Service
    {
        /// <summary>
        /// Created on first use of Instance and never replaced afterwards.
        /// </summary>
        private static Service instance;

        /// <summary>
        /// Returns the text before the first pos, or "" when pos is absent. For "12;Success" and
        /// ";" it gives "12". A match at index 0 gives "" as an empty substring.
        /// </summary>
        public string before(string input, string pos)
        {
            int spos = input.IndexOf(pos);
            if (spos == -1)
                return "";
            else
                return input.Substring(0, spos);
        }

        /// <summary>
        /// Returns the text after the first pos, or "" when pos is absent. For "12;Success" and ";"
        /// it gives "Success".
        /// </summary>
        public string after(string input, string pos)
        {
            int spos = input.IndexOf(pos);
            if (spos == -1)
                return "";
            else
                return input.Substring(spos + pos.Length);
        }

        /// <summary>
        /// The one pipe used for every request and reply. Only the finalizer closes it.
        /// </summary>
        protected Pipe mPipe = new Pipe();

        private Service()
        {
        }

        /// <summary>
        /// Creates the singleton on first access and returns the same object afterwards.
        /// </summary>
        public static Service Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Service();
                }
                return instance;
            }
        }

        /// <summary>
        /// cmd is the decimal command code, and non-numeric text makes Convert.ToInt32 throw. A
        /// failed pipe read returns null. A zero-length reply breaks out early and returns the new
        /// response with nothing set. Data replies are stored whole under their own key with status
        /// 1. Status replies get status 1 only when the text is exactly Success, and 0 otherwise.
        /// </summary>
        public CommandResponse GetResponse(string cmd)
        {
            CommandResponse c_resp = new CommandResponse();
            long length = 0;
            int command = Convert.ToInt32(cmd);
            String buffstr = "";
            int seqNo = 0;
            switch(command)
            {
                case (int)COMMAND.GET_CHILD_LIST:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("ChildList", buffstr);
                    c_resp.setStatus(1);
                    break;
                case (int)COMMAND.GET_WINDOWS_USERS:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;

                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("UsersList", buffstr);
                    c_resp.setStatus(1);
                    break;
                case (int)COMMAND.GET_USER_MAP:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("UserMap", buffstr);
                    c_resp.setStatus(1);
                    break;
                case (int)COMMAND.AUTHENTICATE:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    // The sign-in reply carries a sequence number before the first ';'. A
                    // non-zero value is handed to the pipe; zero leaves the current one unchanged.
                    // A reply without ';' makes before return "" and Convert.ToInt32 throw.
                    seqNo = Convert.ToInt32(before(buffstr, ";"));
                    if(seqNo != 0)
                        mPipe.setSequenceNo(seqNo);
                    // For "42;Success" the pipe's sequence number becomes 42 and Status is Success
                    // with status 1. For "0;Failed" the old number is kept and the status is 0.
                    buffstr = after(buffstr, ";");
                    c_resp.setArgument("Status", buffstr);
                    if (c_resp.getArgumentForIndex("Status").Equals("Success"))
                    {
                        c_resp.setStatus(1);
                    }
                    else
                    {
                        c_resp.setStatus(0);
                    }
                    break;
                case (int)COMMAND.SET_USER_MAP:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("Status", buffstr);
                    if (c_resp.getArgumentForIndex("Status").Equals("Success"))
                    {
                        c_resp.setStatus(1);
                    }
                    else
                    {
                        c_resp.setStatus(0);
                    }
                    break;
                case (int)COMMAND.BLOCK_EXE:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("Status", buffstr);
                    if (c_resp.getArgumentForIndex("Status").Equals("Success"))
                    {
                        c_resp.setStatus(1);
                    }
                    else
                    {
                        c_resp.setStatus(0);
                    }
                    break;
                case (int)COMMAND.ALLOW_EXE:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("Status", buffstr);
                    if (c_resp.getArgumentForIndex("Status").Equals("Success"))
                    {
                        c_resp.setStatus(1);
                    }
                    else
                    {
                        c_resp.setStatus(0);
                    }
                    break;
                case (int)COMMAND.GET_BLOCKED_EXE:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("BlockedExeList", buffstr);
                    c_resp.setStatus(1);
                    break;
                case (int)COMMAND.GET_DEVICE_LIST:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("DeviceList", buffstr);
                    c_resp.setStatus(1);
                    break;
                case (int)COMMAND.GET_UNINSTALL_AUTH_STATUS:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("Status", buffstr);
                    // Unlike the other status replies, any non-empty uninstall status reply counts as
                    // success.
                    c_resp.setStatus(1);
                    break;
                case (int)COMMAND.GET_VERSION_INFO:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("VersionInfo", buffstr);
                    c_resp.setStatus(1);
                    break;
                case (int)COMMAND.GET_UPDATE_INFO:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("UpdateInfo", buffstr);
                    c_resp.setStatus(1);
                    break;
                case (int)COMMAND.SET_VERSION:
                    if (!mPipe.read(ref length, ref buffstr))
                    {
                        return null;
                    }
                    if (length == 0)
                        break;
                    c_resp.setArgument("cmd", command.ToString());
                    c_resp.setArgument("Status", buffstr);
                    if (c_resp.getArgumentForIndex("Status").Equals("Success"))
                    {
                        c_resp.setStatus(1);
                    }
                    else
                    {
                        c_resp.setStatus(0);
                    }
                    break;
                // Start and stop events read no reply, and neither do codes not listed. They
                // return the empty response straight away.
                case (int)COMMAND.APP_EVENT_START:
                    break;
                case (int)COMMAND.APP_EVENT_STOP:
                    break;
            }

            return c_resp;

        }

        /// <summary>
        /// Closes the shared pipe when the singleton is finalized.
        /// </summary>
        ~Service()
        {
            mPipe.close();
        }

        /// <summary>
        /// The length returned by getCommandBuffer goes to the pipe's write unchanged. An empty
        /// buffer or a failed write returns a COMMAND_FAILED response with a connection error text
        /// in Status, and nothing is read.
        /// </summary>
        public CommandResponse SendCommand(Command cmd)
        {
            StringBuilder buffer = new StringBuilder();
            int length = 0;
            CommandResponse resp = new CommandResponse();
            length = cmd.getCommandBuffer(ref buffer);
            String command = buffer.ToString();
            if (buffer.Length == 0 || !mPipe.write(length, ref command))
            {
                resp.responseStatus = ResponseStatus.COMMAND_FAILED;
                resp.setArgument("Status", "Connection Error.! Try Again.!");
            }
            else
            {
                // Every buffer must start with its code and ';'. With no ';', pos is -1 and
                // Substring throws. ChildListCommand's buffer, its code plus ';', yields just the
                // code.
                int pos = command.IndexOf(';');

                String cmdType = command.Substring(0, pos);
                resp = GetResponse(cmdType);
            }

            return resp;
        }
    }
}
