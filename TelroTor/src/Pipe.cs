using System;
using System.IO.Pipes;

namespace TelroTor
{
    /// <summary>
    /// Client end of the service's pipe "telrotor_pipe". A request is the text's length (4 bytes),
    /// the sequence number handed out at the last sign-in (4 bytes), then the text one byte a
    /// character; a reply is its size as decimal text, then the text.
    /// </summary>
    public class Pipe
    {
        protected NamedPipeClientStream pClient = null;
        private int sequenceNo = 0;

        /// <summary>
        /// Kept for every later write; 0 until a sign-in hands one out.
        /// </summary>
        public void setSequenceNo(int seqNo)
        {
            sequenceNo = seqNo;
        }

        /// <summary>
        /// Opens a new connection, waiting up to 5 seconds, when there is none or it broke.
        /// </summary>
        public bool connect()
        {
            try
            {
                if (pClient == null || !pClient.IsConnected)
                {
                    pClient = new NamedPipeClientStream(".", "telrotor_pipe", PipeDirection.InOut, PipeOptions.None);
                    pClient.Connect(5000);
                }
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// size is not used: the length sent is the text's own.
        /// </summary>
        public bool write(int size, ref String buff)
        {
            if (!connect())
            {
                return false;
            }
            try
            {
                byte[] bText = new byte[buff.Length];
                for (int i = 0; i < buff.Length; i++)
                    bText[i] = (byte)buff[i];
                pClient.Write(BitConverter.GetBytes(buff.Length), 0, 4);
                pClient.Write(BitConverter.GetBytes(sequenceNo), 0, 4);
                pClient.Write(bText, 0, bText.Length);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// The first read is the reply's size as decimal text; the text follows until that many
        /// bytes came.
        /// </summary>
        public bool read(ref long length, ref String inputBuffer)
        {
            try
            {
                Byte[] bRead = new Byte[1024];
                String input = "";
                int cbRead = pClient.Read(bRead, 0, bRead.Length);
                for (int i = 0; i < cbRead; i++)
                    input = input + (char)bRead[i];
                long size = (long)Convert.ToDouble(input);
                while (length < size)
                {
                    cbRead = pClient.Read(bRead, 0, bRead.Length);
                    if (cbRead == 0)
                        return false;
                    input = "";
                    for (int i = 0; i < cbRead; i++)
                        input = input + (char)bRead[i];
                    length = length + cbRead;
                    inputBuffer = inputBuffer + input;
                }
            }
            catch (Exception) { return false; }
            return true;
        }

        public bool close()
        {
            try
            {
                if (pClient != null)
                    pClient.Close();
            }
            catch (Exception) { }
            return true;
        }
    }
}
