// Stand-in for the account service (DravoliaAuthentication's REST calls under /v1/auth): accounts in memory,
// each sign-up gets a new userId, password and loginToken, and a login token is checked at login and logout.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace StandInServer
{
    public class Account
    {
        public string userId;
        public string password;
        public string loginToken;
        public string uuid;
        public string game;
        public DateTime createdAt;
        public DateTime updatedAt;
    }

    /// <summary>An error the account service answers with a non-200 status and {code, detail, message}.</summary>
    public class AccountError : Exception
    {
        public int status;
        public string detail;

        public AccountError(int status, string detail, string message) : base(message)
        {
            this.status = status;
            this.detail = detail;
        }
    }

    public class Accounts
    {
        readonly Dictionary<string, Account> byId = new Dictionary<string, Account>();

        static string random(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        public Account SignUp(string uuid, string game)
        {
            lock (byId)
            {
                var a = new Account
                {
                    userId = random(8),
                    password = random(6),
                    loginToken = random(16),
                    uuid = uuid,
                    game = game,
                    createdAt = DateTime.UtcNow,
                    updatedAt = DateTime.UtcNow,
                };
                byId[a.userId] = a;
                return a;
            }
        }

        Account find(string userId)
        {
            if (userId == null || !byId.TryGetValue(userId, out var a))
                throw new AccountError(404, "user-not-found", "User not found");
            return a;
        }

        /// <summary>Checks the password and gives the account a new login token; the old one stops working.</summary>
        public string GetLoginToken(string userId, string password)
        {
            lock (byId)
            {
                var a = find(userId);
                if (a.password != password)
                    throw new AccountError(401, "wrong-password", "Wrong password");
                a.loginToken = random(16);
                a.updatedAt = DateTime.UtcNow;
                return a.loginToken;
            }
        }

        public bool CheckToken(string userId, string loginToken)
        {
            lock (byId)
                return userId != null && byId.TryGetValue(userId, out var a) && a.loginToken != null && a.loginToken == loginToken;
        }

        public void Logout(string userId, string loginToken)
        {
            lock (byId)
            {
                if (!CheckToken(userId, loginToken))
                    throw new AccountError(401, "invalid-token", "Invalid login token");
                byId[userId].loginToken = null;
            }
        }

        /// <summary>The DravoliaProfile fields; the device id only goes to the owner (token given and right).</summary>
        public object GetProfile(string userId, string loginToken)
        {
            lock (byId)
            {
                var a = find(userId);
                var own = loginToken != null && loginToken == a.loginToken;
                return new
                {
                    a.createdAt,
                    a.updatedAt,
                    a.userId,
                    email = (string)null,
                    pendingEmail = (string)null,
                    uuid = own ? a.uuid : null,
                    telegramUsername = (string)null,
                    telegramLinked = false,
                    guest = true,
                    games = new Dictionary<string, object> { [a.game ?? ""] = new { verified = false } },
                };
            }
        }
    }
}
