/*
 * Declares the EmailType and ClaimType enums inside UserEmailData's nested Email and ForClaim
 * classes.
 */
namespace Norvenex.Entity
{
    public partial class UserEmailData
    {
        public partial class Email
        {
            public enum EmailType { Normal }
        }

        public partial class ForClaim
        {
            public enum ClaimType { Gem }
        }
    }
}
