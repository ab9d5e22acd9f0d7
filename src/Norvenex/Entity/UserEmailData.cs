/*
 * Database row for a user's inbox: mail items and gem claims, an id counter, sets of read news and
 * inbox ids, and used gift codes. The two getters return the items created after a given time, so
 * a caller can take only the items newer than its last fetch.
 */
using RALVORIAStandalone.Core.ClientMessage;
using System;
using System.Collections.Generic;

namespace Norvenex.Entity
{
    public partial class UserEmailData : BaseEntity
    {
        public static string table_name = "user_emails";
        /// <summary>
        /// Shared inbox item. The explicit IHasIntId members expose id, active and isNew, and a new
        /// item starts active and new.
        /// </summary>
        public class UserInboxItem: IHasIntId
        {
            public int id;
            public DateTime ctime;
            public bool active = true;
            bool IHasIntId.getActive() => active;
            int IHasIntId.getInListId() => id;

            public bool isNew = true;
            bool IHasIntId.getIsNew() => isNew;

            public string language;
            public string title;
            public string body;
            public DateTime lastUpdate;
        }

        public partial class Email : UserInboxItem
        {
            public EmailType emailType;
            public List<News.Button> buttons;
        }

        public partial class ForClaim : UserInboxItem
        {
            public ClaimType claimType;
            public int gem;
            public bool collected;
            public AnnounceType announcetype;
            public string AnnounceData;
            public enum AnnounceType
            {
                None, ProPlayer
            }
        }

        /// <summary>
        /// Selects by ctime alone, strictly after lastFetch, so an item whose ctime equals
        /// lastFetch is left out; a null emails list gives an empty result.
        /// </summary>
        public List<Email> getAllActiveEmails(DateTime lastFetch)
        {
            List<Email> list = new List<Email>();
            if(emails != null)
            {
                foreach (Email email in this.emails)
                {
                    if (email.ctime > lastFetch)
                        list.Add(email);
                }
            }
            return list;
        }

        /// <summary>
        /// Applies the same strict ctime rule to claims and does not look at collected.
        /// </summary>
        internal List<ForClaim> getAllActiveForclaims(DateTime lastFetch)
        {
            List<ForClaim> list = new List<ForClaim>();
            if (claims != null)
            {
                foreach (ForClaim claim in this.claims)
                {
                    if (claim.ctime > lastFetch)
                        list.Add(claim);
                }
            }
            return list;
        }

        [DbName()]
        public string userId;

        [DbName()]
        public MyList<Email> emails = new MyList<Email>();

        [DbName()]
        public MyList<ForClaim> claims = new MyList<ForClaim>();

        [DbName()]
        public int idGenerator = 0;

        [DbName()]
        public HashSet<int> readedNews = new HashSet<int>();

        [DbName()]
        public HashSet<int> readedInboxItem = new HashSet<int>();

        [DbName()]
        public MySet<long> usedGiftCode = new MySet<long>();
    }
}
