// Settings of the stand-in server, read from the environment (see README.md).
using System;
using System.IO;

namespace StandInServer
{
    public class Settings
    {
        /// <summary>SERVER_PORT: the port on 127.0.0.1 (0 picks a free one).</summary>
        public int port = 5080;
        /// <summary>SERVER_MIN_VERSION: api-info's minVersion; a client whose Application.version is below it is old.</summary>
        public string minVersion = "1.0.0";
        /// <summary>SERVER_CATALOG: the catalog and buyable items file.</summary>
        public string catalogPath = Path.Combine(AppContext.BaseDirectory, "catalog.json");
        /// <summary>SERVER_NEW_TUTORIAL_STATE: tutorialState of a new player (0 sends the client to the tutorial match).</summary>
        public int newPlayerTutorialState = 0;
        /// <summary>SERVER_TURN_TIME: an online match's turn time in ms.</summary>
        public int turnTime = 15000;
        /// <summary>SERVER_BOT_WAIT: ms a table waits for players before the server's bots take the empty seats.</summary>
        public int botWait = 3000;

        public static Settings FromEnvironment()
        {
            var s = new Settings();
            string v;
            if ((v = Environment.GetEnvironmentVariable("SERVER_PORT")) != null) s.port = int.Parse(v);
            if ((v = Environment.GetEnvironmentVariable("SERVER_MIN_VERSION")) != null) s.minVersion = v;
            if ((v = Environment.GetEnvironmentVariable("SERVER_CATALOG")) != null) s.catalogPath = v;
            if ((v = Environment.GetEnvironmentVariable("SERVER_NEW_TUTORIAL_STATE")) != null) s.newPlayerTutorialState = int.Parse(v);
            if ((v = Environment.GetEnvironmentVariable("SERVER_TURN_TIME")) != null) s.turnTime = int.Parse(v);
            if ((v = Environment.GetEnvironmentVariable("SERVER_BOT_WAIT")) != null) s.botWait = int.Parse(v);
            return s;
        }
    }
}
