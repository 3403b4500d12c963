/*
 * A lazily created singleton that owns the one Pipe and turns Command objects into pipe traffic
 * and back. SendCommand serializes an outgoing command, writes it, and reads the reply according
 * to the command number before the first ';'. GetNotificationCommand blocks for the next incoming
 * message and builds a ShowNotificationCommand or ChangeNotificationIconCommand from its
 * ';'-separated fields. The finalizer closes both pipe ends.
 */
using System;
using System.Text;

namespace SynoTec
{
    public class Service
    {
        private static Service instance;
        protected Pipe mPipe = null;

        public Service()
        {
            mPipe = new Pipe();
        }
        public String before(String input, String pos)
        {
            int posValue = input.IndexOf(pos);
            if (posValue == -1)
                return "";
            else
                return input.Substring(0, posValue);
        }
        public String after(String input, String pos)
        {
            int posValue = input.IndexOf(pos);
            if (posValue == -1)
                return "";
            else
                return input.Substring(posValue + pos.Length);
        }
        /// <summary>
        /// Created on first use, which also creates the pipes. If that fails, the exception reaches
        /// the caller and instance stays null, so the next access tries again.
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
        /// cmd is the number text, e.g. "768". Only the enable command expects a reply, read from
        /// the client pipe. A failed read or zero bytes gives null.
        /// </summary>
        public String GetResponse(String cmd)
        {
            long iTotal = 0;
            
    	
            int iCmd = Convert.ToInt32(cmd);
            String message = "";
            switch (iCmd)
            {	
                
                case (int)ValtedorReadCommand.NOTIFIER_ENABLE_CMD:
                        if (mPipe.readFromClient(ref iTotal, ref message))
                        {
                            if (iTotal == 0)
                            {
                                return null;
                            }
                        }
                        else
                            return null;
                        return message;
                
            }
            return null;
        }
		
		/// <summary>
		/// Example: the buffer "768;user1;user1_pipe;" is written, cmdType becomes "768", and the
		/// reply is read. An empty buffer or a failed write gives null.
		/// </summary>
		public String SendCommand(Command cmd)
        {
            StringBuilder buffer = new StringBuilder();
            int size = 0;
            size = cmd.getCommandBuffer(ref buffer);
            String sbuff = buffer.ToString();
            if (buffer.Length != 0 && mPipe.write(size, ref sbuff))
            {
                int pos = sbuff.IndexOf(';');
                String cmdType = sbuff.Substring(0, pos);
                return GetResponse(cmdType);
            }
            return null;
        }
		
		/// <summary>
		/// Blocks in waitForConnection until the service connects. "1024;Update;Details;" gives a
		/// ShowNotificationCommand with Title Update and Notification Details.
		/// "1025;FilterDisabled;" gives a ChangeNotificationIconCommand with that Status.
		/// </summary>
		public Command GetNotificationCommand()
        {
            ShowNotificationCommand showNotificationCmd=null;
            ChangeNotificationIconCommand changeNotificationIconCmd=null;
            long iTotal = 0;
            String message = "";
            
            int iCmd = 0;
            
             if (mPipe.waitForConnection())
             {
                 if (mPipe.readFromServer(ref iTotal, ref message))
                 {
                     // An empty message leaves iCmd at 0, which matches no case and returns null,
                     // as any unknown number does.
                     if (iTotal > 0)
                     {
                         iCmd = Convert.ToInt32(before(message, ";"));
                     }
                 }
                 else
                     return null;
                 switch (iCmd)
                 {
                     case (int)ValtedorReadCommand.NOTIFIER_SHOW_NOTIFICATION_CMD:
                         showNotificationCmd = new ShowNotificationCommand();
                         message = after(message, ";");
                         showNotificationCmd.setArgument("Title", before(message, ";"));
                         message = after(message, ";");
                         showNotificationCmd.setArgument("Notification", before(message, ";"));
                         return showNotificationCmd;
                     case (int)ValtedorReadCommand.NOTIFIER_CHANGE_ICON_CMD:
                         changeNotificationIconCmd = new ChangeNotificationIconCommand(); 
                         message = after(message, ";");
                         changeNotificationIconCmd.setArgument("Status", before(message, ";"));
                         return changeNotificationIconCmd;
                 }
             }
      
            return null;
        }
       /// <summary>
       /// Closes both pipe ends when the singleton is collected.
       /// </summary>
       ~Service()
       {
           if (mPipe != null)
               mPipe.close();
	       
	   }
    }
}
