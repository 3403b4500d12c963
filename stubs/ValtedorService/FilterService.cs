// Stand-in for the product's filter service, a Windows service that is not part of this code.
// It keeps its state from a plain data file in memory and answers TelroTor's requests on the
// pipe "telrotor_pipe" and the notifier's on "synotec_pipe", computing each reply from that
// state; a saved profile is pushed to the notifier's own pipe.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;

namespace ValtedorService
{
    public class FilterService
    {
        /// <summary>
        /// A reply's size goes out alone, then this pause, then its text: the client's first read
        /// must get only the size.
        /// </summary>
        private const int ReplyPause = 200;

        private string email, password, uninstall, version, update;
        private int deviceLimit;
        private List<string[]> devices, children, windowsUsers;
        private Dictionary<string, string> userMap;
        private Dictionary<string, List<string>> blocked;
        private Dictionary<string, string> notifierPipes;
        private int lastSequenceNo = 0;
        private int signedInSequenceNo = 0;
        private volatile bool running;
        private readonly Dictionary<string, NamedPipeServerStream> servers = new Dictionary<string, NamedPipeServerStream>();
        private readonly List<Thread> threads = new List<Thread>();

        /// <summary>
        /// Replaces the whole state with the data file's; no one is signed in afterwards.
        /// </summary>
        public void Load(string path)
        {
            lock (this)
            {
                devices = new List<string[]>();
                children = new List<string[]>();
                windowsUsers = new List<string[]>();
                userMap = new Dictionary<string, string>();
                blocked = new Dictionary<string, List<string>>();
                notifierPipes = new Dictionary<string, string>();
                signedInSequenceNo = 0;
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    int pos = line.IndexOf('=');
                    if (line.StartsWith("#") || pos < 0)
                        continue;
                    string value = line.Substring(pos + 1);
                    switch (line.Substring(0, pos))
                    {
                        case "account":
                            string[] account = value.Split(';');
                            email = account[0];
                            password = account[1];
                            deviceLimit = Convert.ToInt32(account[2]);
                            break;
                        case "device": devices.Add(value.Split(',')); break;
                        case "child": children.Add(value.Split(',')); break;
                        case "windowsuser": windowsUsers.Add(value.Split(',')); break;
                        case "usermap": userMap[value.Split(',')[0]] = value.Split(',')[1]; break;
                        case "blocked":
                            blocked[value.Split(';')[0]] = value.Split(';')[1].Split(',').ToList();
                            break;
                        case "uninstall": uninstall = value; break;
                        case "version": version = value; break;
                        case "update": update = value; break;
                    }
                }
            }
        }

        /// <summary>
        /// Answers one request "code;fields;" sent with the sequence number seqNo.
        /// </summary>
        public string Handle(int seqNo, string request)
        {
            string[] f = request.Split(';');
            int code = Convert.ToInt32(f[0]);
            lock (this)
            {
                bool changesSettings = code == 0x103 || code == 0x202 || code == 0x203 || code == 0x20A;
                if (changesSettings && (seqNo == 0 || seqNo != signedInSequenceNo))
                    return "Not signed in: sign in again to change settings";
                switch (code)
                {
                    case 2:
                        return signIn(f[1], f[2], f[3], f[4]);
                    case 0x101:
                        return records(children, "EMPTY");
                    case 0x102:
                        return userMap.Count == 0 ? "Disabled" : string.Concat(userMap.Select(p => p.Key + "," + p.Value + ";"));
                    case 0x103:
                        // "sid, childId;" records; child id 0 removes the user's profile.
                        List<string> sids = new List<string>();
                        for (int i = 1; i < f.Length; i++)
                        {
                            string[] pair = f[i].Split(',');
                            if (pair.Length < 2)
                                continue;
                            sids.Add(pair[0].Trim());
                            if (pair[1].Trim() == "0")
                                userMap.Remove(pair[0].Trim());
                            else
                                userMap[pair[0].Trim()] = pair[1].Trim();
                        }
                        new Thread(() => notify(sids)) { IsBackground = true }.Start();
                        return "Success";
                    case 0x104:
                        return records(windowsUsers, "EMPTY");
                    case 0x202:
                        if (f[3] == "Clear")
                            blocked.Remove(f[1]);
                        else if (blocked.ContainsKey(f[1]))
                            blocked[f[1]].RemoveAll(p => f[3].Split(',').Contains(p));
                        return "Success";
                    case 0x203:
                        blocked[f[1]] = f[3].Split(',').ToList();
                        return "Success";
                    case 0x206:
                        return blocked.ContainsKey(f[1]) && blocked[f[1]].Count > 0 ? string.Join(",", blocked[f[1]]) : "NIL";
                    case 0x207:
                        return isRegistered() || devices.Count < deviceLimit ? "NIL" : records(devices, "NIL");
                    case 0x208:
                        return uninstall;
                    case 0x209:
                        return version;
                    case 0x20A:
                        // V1;V2 become the version (number;text), V3 the update details.
                        version = f[1] + ";" + f[2];
                        update = f[3];
                        return "Success";
                    case 0x20B:
                        return update;
                    case 0x300:
                        // The notifier of Windows user f[1] waits on pipe f[2].
                        notifierPipes[f[1]] = f[2];
                        return profileOf(f[1]);
                }
            }
            return "Unknown command " + code;
        }

        private static string records(List<string[]> list, string none)
        {
            return list.Count == 0 ? none : string.Concat(list.Select(r => string.Join(",", r) + ";"));
        }

        /// <summary>
        /// The name of the profile that filters a Windows user, or "FilterDisabled".
        /// </summary>
        private string profileOf(string user)
        {
            string[] windowsUser = windowsUsers.FirstOrDefault(u => u[0] == user);
            string childId;
            if (windowsUser == null || !userMap.TryGetValue(windowsUser[2], out childId))
                return "FilterDisabled";
            string[] child = children.FirstOrDefault(c => c[0] == childId);
            return child == null ? "FilterDisabled" : child[2];
        }

        /// <summary>
        /// Tells the notifier of each user whose profile was saved: its icon, then a balloon.
        /// </summary>
        private void notify(List<string> sids)
        {
            foreach (string sid in sids)
            {
                string pipeName, profile;
                lock (this)
                {
                    string[] windowsUser = windowsUsers.FirstOrDefault(u => u[2] == sid);
                    if (windowsUser == null || !notifierPipes.TryGetValue(windowsUser[0], out pipeName))
                        continue;
                    profile = profileOf(windowsUser[0]);
                }
                push(pipeName, 0x401 + ";" + profile + ";");
                push(pipeName, 0x400 + ";Valtedor Web Filter;" + (profile == "FilterDisabled" ? "Web filtering is off" : "Web is filtered with " + profile) + ";");
            }
        }

        /// <summary>
        /// One connection a message; it is held until the notifier lets go, so the next one finds
        /// the notifier waiting again.
        /// </summary>
        private static void push(string pipeName, string text)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                {
                    client.Connect(5000);
                    writeReply(client, text);
                    client.Read(new byte[1], 0, 1);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(pipeName + ": " + e.Message);
            }
        }

        private bool isRegistered()
        {
            return devices.Any(d => d[1] == Environment.MachineName);
        }

        /// <summary>
        /// Command "1" also registers this machine, "2" puts it in the place of device s3.
        /// </summary>
        private string signIn(string user, string pw, string s3, string command)
        {
            if (!user.Equals(email, StringComparison.OrdinalIgnoreCase) || pw != password)
                return "0;Invalid UserName or Password";
            string[] thisDevice = { "pc-" + Environment.MachineName, Environment.MachineName, "Windows" };
            if (command == "1" && !isRegistered())
            {
                if (devices.Count >= deviceLimit)
                    return "0;Device limit reached: replace a device";
                devices.Add(thisDevice);
            }
            else if (command == "2")
            {
                int index = devices.FindIndex(d => d[0] == s3);
                if (index < 0)
                    return "0;No device " + s3 + " to replace";
                devices[index] = thisDevice;
            }
            signedInSequenceNo = ++lastSequenceNo;
            return signedInSequenceNo + ";Success";
        }

        public void Start()
        {
            running = true;
            foreach (string name in new[] { "telrotor_pipe", "synotec_pipe" })
            {
                Thread thread = new Thread(serve) { IsBackground = true };
                threads.Add(thread);
                thread.Start(name);
            }
        }

        /// <summary>
        /// A client connecting wakes a pipe that waits for one; disposing it ends a connection.
        /// </summary>
        public void Stop()
        {
            running = false;
            foreach (string name in new[] { "telrotor_pipe", "synotec_pipe" })
            {
                try
                {
                    using (NamedPipeClientStream wake = new NamedPipeClientStream(".", name))
                        wake.Connect(100);
                }
                catch (Exception) { }
            }
            lock (servers)
                foreach (NamedPipeServerStream server in servers.Values)
                    server.Dispose();
            threads.ForEach(thread => thread.Join());
            threads.Clear();
        }

        /// <summary>
        /// One client at a time, many requests per connection: the 4-byte text length, on
        /// telrotor_pipe the 4-byte sequence number, then the text.
        /// </summary>
        private void serve(object name)
        {
            int headSize = name.Equals("telrotor_pipe") ? 8 : 4;
            while (running)
            {
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream((string)name, PipeDirection.InOut, 1))
                    {
                        lock (servers)
                            servers[(string)name] = pipe;
                        pipe.WaitForConnection();
                        byte[] head;
                        while (running && (head = readExactly(pipe, headSize)) != null)
                        {
                            byte[] text = readExactly(pipe, BitConverter.ToInt32(head, 0));
                            if (text == null)
                                break;
                            writeReply(pipe, Handle(headSize == 8 ? BitConverter.ToInt32(head, 4) : 0, ascii(text)));
                        }
                    }
                }
                catch (Exception e)
                {
                    if (running)
                        Console.Error.WriteLine(name + ": " + e.Message);
                }
            }
        }

        private static string ascii(byte[] bytes)
        {
            return new string(bytes.Select(b => (char)b).ToArray());
        }

        /// <summary>
        /// Null when the client went away first.
        /// </summary>
        private static byte[] readExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0, n; done < count; done += n)
                if ((n = stream.Read(buffer, done, count - done)) == 0)
                    return null;
            return buffer;
        }

        private static void writeReply(Stream stream, string text)
        {
            byte[] size = Encoding.ASCII.GetBytes(text.Length.ToString());
            stream.Write(size, 0, size.Length);
            stream.Flush();
            Thread.Sleep(ReplyPause);
            byte[] bytes = text.Select(c => (byte)c).ToArray();
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
