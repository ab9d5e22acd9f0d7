// Stand-in for the account service (DravoliaAuthentication's REST calls under /v1/auth): accounts in memory,
// each sign-up gets a new userId, password and loginToken, and a login token is checked at login and logout.
// An email is linked by a code, Telegram by its sign-in page; a linked account is recovered by a temporary password
// sent there. What a mail or Telegram would carry goes to the outbox.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace StandInServer
{
    public class Account
    {
        public string userId;
        public string password;
        public string loginToken;
        public string email, pendingEmail, emailCode;
        public DateTime emailCodeExpiration;
        public string telegramUsername;
        public bool telegramLinked;
        public string tempPass;
        public DateTime tempPassExpiration;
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
        /// <summary>The codes and temporary passwords sent to each account's email or Telegram, by userId.</summary>
        public readonly Dictionary<string, List<string>> outbox = new Dictionary<string, List<string>>();
        /// <summary>Telegram sign-in pages by token: the userId a link-telegram page is for, null for an SSO page.</summary>
        readonly Dictionary<string, string> telegramPages = new Dictionary<string, string>();
        /// <summary>The Telegram user who signed in on each SSO page, by ssoToken.</summary>
        readonly Dictionary<string, string> ssoUsers = new Dictionary<string, string>();

        static string random(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        public Account SignUp()
        {
            lock (byId)
            {
                var a = new Account
                {
                    userId = random(8),
                    password = random(6),
                    loginToken = random(16),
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

        void send(Account a, string code)
        {
            if (!outbox.TryGetValue(a.userId, out var sent))
                outbox[a.userId] = sent = new List<string>();
            sent.Add(code);
        }

        /// <summary>
        /// Checks the password, or a temporary password once before it expires, and gives the account a new login
        /// token; the old one stops working.
        /// </summary>
        public string GetLoginToken(string userId, string password)
        {
            lock (byId)
            {
                var a = find(userId);
                var temp = a.tempPass != null && a.tempPass == password && a.tempPassExpiration > DateTime.UtcNow;
                if (a.password != password && !temp)
                    throw new AccountError(401, "wrong-password", "Wrong password");
                if (temp)
                    a.tempPass = null;
                a.loginToken = random(16);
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

        public bool Exists(string userId)
        {
            lock (byId)
                return userId != null && byId.ContainsKey(userId);
        }

        /// <summary>The DravoliaProfile fields the client reads.</summary>
        public object GetProfile(string userId)
        {
            lock (byId)
            {
                var a = find(userId);
                return new { a.email, a.pendingEmail, a.telegramLinked };
            }
        }

        /// <summary>The email waits for the code mailed to it; the code works for an hour.</summary>
        public object LinkEmail(string userId, string loginToken, string email)
        {
            lock (byId)
            {
                if (!CheckToken(userId, loginToken))
                    throw new AccountError(401, "invalid-token", "Invalid login token");
                var a = byId[userId];
                a.pendingEmail = email;
                a.emailCode = random(3);
                a.emailCodeExpiration = DateTime.UtcNow.AddHours(1);
                send(a, a.emailCode);
                return new { };
            }
        }

        public string VerifyEmail(string userId, string token)
        {
            lock (byId)
            {
                var a = find(userId);
                if (a.emailCode == null || a.emailCode != token || a.emailCodeExpiration < DateTime.UtcNow)
                    throw new AccountError(400, "invalid-token", "Invalid verification code");
                a.email = a.pendingEmail;
                a.pendingEmail = a.emailCode = null;
                return "OK";
            }
        }

        /// <summary>A Telegram sign-in page for the account (userId given) or for an SSO login (null); its token.</summary>
        public string TelegramPage(string userId, string loginToken)
        {
            lock (byId)
            {
                if (userId != null && !CheckToken(userId, loginToken))
                    throw new AccountError(401, "invalid-token", "Invalid login token");
                var token = random(16);
                telegramPages[token] = userId;
                return token;
            }
        }

        /// <summary>A Telegram user signs in on a page: linked to its account, or kept for its SSO login.</summary>
        public void TelegramSignIn(string token, string username)
        {
            lock (byId)
            {
                if (token == null || !telegramPages.Remove(token, out var userId))
                    throw new AccountError(404, "invalid-token", "Invalid token");
                if (userId == null)
                {
                    ssoUsers[token] = username;
                    return;
                }
                var a = byId[userId];
                a.telegramUsername = username;
                a.telegramLinked = true;
            }
        }

        /// <summary>The accounts with the given id, verified email or linked Telegram name, with their recovery options.</summary>
        public object CheckRecovery(string userId, string email, string telegramUsername)
        {
            lock (byId)
                return byId.Values.Where(a => a.userId == userId || email != null && a.email == email
                        || telegramUsername != null && a.telegramLinked && a.telegramUsername == telegramUsername)
                    .Select(a =>
                    {
                        var options = new List<(string method, bool matched)>();
                        if (a.email != null)
                            options.Add(("Email", a.email == email));
                        if (a.telegramLinked)
                            options.Add(("Telegram", a.telegramUsername == telegramUsername));
                        return new { a.userId, options = options.Select(o => new { o.method, o.matched }) };
                    })
                    .ToList();
        }

        /// <summary>A temporary password for the account, good once for 15 minutes.</summary>
        void issueTempPass(Account a)
        {
            a.tempPass = random(4);
            a.tempPassExpiration = DateTime.UtcNow.AddMinutes(15);
        }

        /// <summary>The temporary password goes to the account's verified email or linked Telegram, not in the answer.</summary>
        public object RequestRecovery(string userId, string method)
        {
            lock (byId)
            {
                var a = find(userId);
                if (!(method == "email" && a.email != null || method == "telegram" && a.telegramLinked))
                    throw new AccountError(400, "method-not-available", "Recovery method not available");
                issueTempPass(a);
                send(a, a.tempPass);
                return new { a.userId, a.tempPassExpiration };
            }
        }

        /// <summary>After its page was signed in, an SSO login answers the Telegram user's account with a temporary password.</summary>
        public object PrepareSsoLogin(string ssoToken)
        {
            lock (byId)
            {
                if (ssoToken == null || !ssoUsers.Remove(ssoToken, out var username))
                    throw new AccountError(401, "invalid-token", "Invalid SSO token");
                var a = byId.Values.FirstOrDefault(x => x.telegramLinked && x.telegramUsername == username)
                    ?? throw new AccountError(404, "user-not-found", "User not found");
                issueTempPass(a);
                return new { a.userId, a.tempPass, a.tempPassExpiration };
            }
        }
    }
}
