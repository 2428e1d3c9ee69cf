// Stand-in for the Perforce .NET API and server (see the README): the server's depot is plain
// files in the folder that the environment variable P4ROOT names. The server address is not dialled.
using System;
using System.IO;

namespace Perforce.P4
{
    public class ServerAddress
    {
        public ServerAddress(string uri)
        {
        }
    }

    public class Server
    {
        public Server(ServerAddress address)
        {
        }
    }

    public class P4Exception : Exception
    {
        public P4Exception(string message) : base(message)
        {
        }
    }

    public class Connection
    {
        private Client client;

        /// <summary>
        /// The depot's folder while connected, else null.
        /// </summary>
        internal string Root { get; private set; }

        public string UserName { get; set; }
        public TimeSpan CommandTimeout { get; set; }

        public Client Client
        {
            get { return client; }
            set
            {
                client = value;
                if (client != null) client.Connection = this;
            }
        }

        public void Connect(Options options)
        {
            string root = Environment.GetEnvironmentVariable("P4ROOT");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                throw new P4Exception("Connect to server failed: P4ROOT names no folder.");
            Root = root;
        }

        /// <summary>
        /// Writes the user's ticket when .users/USER holds the password.
        /// </summary>
        public void Login(string password)
        {
            string users = RootPath(".users", UserName);
            if (!File.Exists(users) || File.ReadAllText(users).TrimEnd('\r', '\n') != password)
                throw new P4Exception("Password invalid.");
            Directory.CreateDirectory(RootPath(".tickets"));
            File.WriteAllText(RootPath(".tickets", UserName), DateTime.Now.ToString("o"));
        }

        public void Disconnect()
        {
            Root = null;
        }

        internal string RootPath(params string[] parts)
        {
            if (Root == null) throw new P4Exception("Not connected.");
            return Path.Combine(Root, Path.Combine(parts));
        }

        /// <summary>
        /// Where a depot path's files lie: "//a/b.c" gives $P4ROOT/a/b.c.
        /// </summary>
        internal string LocalPath(string depotPath)
        {
            return RootPath(depotPath.Substring(2).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// A branch spec's view, one "//src/main/... //dst/main/..." a line in .branches/NAME.
        /// </summary>
        internal ViewMap ReadView(string branch)
        {
            string file = RootPath(".branches", branch);
            if (!File.Exists(file)) throw new P4Exception("Branch " + branch + " doesn't exist.");
            ViewMap view = new ViewMap();
            foreach (string line in File.ReadAllLines(file))
            {
                string[] sides = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (sides.Length == 2)
                    view.Add(new MapEntry { Left = new DepotPath(sides[0]), Right = new DepotPath(sides[1]) });
            }
            return view;
        }
    }

    public class P4Command
    {
        private readonly Connection connection;
        private readonly string command;
        private readonly string[] arguments;

        public P4Command(Connection connection, string command, bool tagged, string[] arguments)
        {
            this.connection = connection;
            this.command = command;
            this.arguments = arguments;
        }

        /// <summary>
        /// Only "login -s" is served: it succeeds while the user's ticket exists.
        /// </summary>
        public P4CommandResult Run()
        {
            if (command != "login" || Array.IndexOf(arguments, "-s") < 0)
                throw new P4Exception("Unknown command: " + command);
            return new P4CommandResult { Success = File.Exists(connection.RootPath(".tickets", connection.UserName)) };
        }
    }

    public class P4CommandResult
    {
        public bool Success { get; set; }
    }
}
