/*
 * Wraps two named pipes for one process. The server end is named after the current user and
 * receives notifications from the service. The client end goes to the service's fixed pipe and is
 * used to send commands and read their replies. Reads on either end use the same framing: the
 * first read holds a decimal byte count as text, and later reads are appended until that many
 * bytes have arrived. Writes use a 4-byte binary length prefix, a one-second pause, then one byte
 * per character. Service owns the single instance and closes it in its finalizer.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO.Pipes;
using System.IO;

namespace SynoTec
{
    public class Pipe
    {
        public String after(String input, String pos)
        {
            int posValue = input.IndexOf(pos);
            if (posValue == -1)
                return "";
            else
                return input.Substring(posValue + pos.Length);
        }
        protected NamedPipeServerStream pServer = null;
        protected NamedPipeClientStream pClient = null;
        /// <summary>
        /// Creating the server end fails if another instance already holds this user's pipe name.
        /// The rethrow passes that failure to Service, whose constructor then fails as well. The
        /// client end is only created here, and connect opens it later.
        /// </summary>
        public Pipe()
        {
            try
            {
                String pUsername = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                if (pUsername.Contains("\\"))
                    pUsername = after(pUsername, "\\");

                String pPipename = pUsername + "_pipe";
                pServer = new NamedPipeServerStream(pPipename, PipeDirection.InOut);
                pClient = new NamedPipeClientStream(".", "synotec_pipe", PipeDirection.InOut, PipeOptions.None);

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Blocks until the service connects. An earlier session that is still connected is dropped
        /// first, because a server stream must be disconnected before it can wait again.
        /// </summary>
        public bool waitForConnection()
        {
            try
            {
                if (pServer.IsConnected)
                    pServer.Disconnect();
                pServer.WaitForConnection();
            }
            catch (TimeoutException e) { return false; }
            catch (Exception e) { return false; }
            return true;
        }
        /// <summary>
        /// length is added to rather than set, so callers pass 0. Each byte becomes one char.
        /// </summary>
        public bool readFromServer(ref long length, ref String inputBuffer)
        {
             try
                {  
                   Byte[] bRead = new Byte[1024];
                   int numBytes = bRead.Length;
                   int cbRead;
                   String input= "";
                   cbRead = pServer.Read(bRead, 0, numBytes);
                   for(int i = 0; i < cbRead; i ++)
                   {
                    input = input + (char) bRead[i];
                  }
                 // The first read must be just the byte count as digits, e.g. "16". Anything else
                 // makes Convert throw, and the method returns false.
                 long size = (long)Convert.ToDouble(input);
                 bool finished = false;
                 input = "";
                 while (!finished) {
                    input = "";
                    cbRead = pServer.Read(bRead, 0, numBytes);
                    // A read of 0 bytes means the writer closed the pipe before the full count
                    // arrived.
                    if (cbRead == 0)
                        return false;
                    for(int i = 0; i < cbRead; i ++)
                   {
                    input = input + (char) bRead[i];
                  }
                    length = length + cbRead;
                    inputBuffer = inputBuffer + input;
                    // With a count of 16, reads of 10 and then 6 bytes end the loop after the
                    // second read, with length at 16.
                    if (length >= size) 
                       break;
                  }
                  pServer.Flush();
           }
           catch (IOException e) { return false; } 
           catch (Exception e) { return false; }
             return true;
        }

          /// <summary>
          /// Uses the same framing as readFromServer, on the client end, to read the service's
          /// reply to a sent command.
          /// </summary>
          public bool readFromClient(ref long length, ref String inputBuffer)
        {
                
             try
             {  
                Byte[] bRead = new Byte[1024];
                int numBytes = bRead.Length;
                int cbRead;
                String input= "";
                cbRead = pClient.Read(bRead, 0, numBytes);
                for(int i = 0; i < cbRead; i ++)
                {
                    input = input + (char) bRead[i];
                }
                long size = (long)Convert.ToDouble(input);
                bool finished = false;
                input = "";
                while (!finished) {
                    input = "";
                    cbRead = pClient.Read(bRead, 0, numBytes);
                    if (cbRead == 0)
                        return false;
                    for(int i = 0; i < cbRead; i ++)
                   {
                    input = input + (char) bRead[i];
                  }
                    length = length + cbRead;
                    inputBuffer = inputBuffer + input;
                    if (length >= size) 
                       break;
                  }
                  pClient.Flush();
          }
            catch (IOException e) { return false; }
            catch (Exception e) { return false; }
            return true;
        }

        /// <summary>
        /// Waits up to 5000 ms for the service's pipe, and reuses a connection that is already
        /// open.
        /// </summary>
        public bool connect()
        {
            try
            {
                if(!pClient.IsConnected)
                pClient.Connect(5000);
            }
            catch (TimeoutException e) { return false; }
            catch (Exception e) { return false; }
            return true;
        }
        public bool write(int size, ref String buff)
        {
            if (!connect())
            {
                return false;
            }
            try
            {
                pClient.ReadMode = PipeTransmissionMode.Byte;
                // The prefix is buff.Length as a 4-byte int in machine byte order, e.g. 21 for
                // "768;user1;user1_pipe;".
                Byte[] bInput = BitConverter.GetBytes(buff.Length);
                byte[] bBytes = Encoding.Unicode.GetBytes(buff);
                int unicodeByteCount = bBytes.Length;
                int writeNumOfBytes = bInput.Length;
                //This is done to convert 2byte characters to proper ansii characters.
                byte[] ansiBytes = new byte[unicodeByteCount/2];
                 int p = 0;
                int k = 0;
                // Keeps the low byte of each UTF-16 code unit, so characters up to U+00FF arrive
                // as single bytes.
                while (p < unicodeByteCount) { 
		            ansiBytes[k] = bBytes[p];
                    p = p + 2;
			        k = k + 1;
	                }        

                pClient.Write(bInput, 0, writeNumOfBytes);
                // Every write waits one second between the prefix and the body.
                Thread.Sleep(1000);
                pClient.Write(ansiBytes, 0, unicodeByteCount/2);

            }
            catch (IOException e) { return false; }
            catch (Exception e) { return false; }
            return true;
        }
        /// <summary>
        /// Close errors are swallowed, and the method always reports true.
        /// </summary>
        public bool close()
        {
            try
            {
                pServer.Close();
                pClient.Close();
            }
            catch (IOException e) { }
            catch (Exception e) { }
            return true;
        }
    }
}
