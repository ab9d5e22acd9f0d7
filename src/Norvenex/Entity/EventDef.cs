/*
 * Event records for user-data changes: client and server ids, data version range, plus coin values
 * before and after.
 */
namespace Norvenex.Entity
{
    public class UserDataChangeEvent
    {
        public int clientId;
        public int serverId;
        public int fromDataVersion;
        public int toDataVersion;
    }
    public class CoinChangeEvent
    : UserDataChangeEvent
    {
        public int fromCoin;
        public int toCoin;
    }

}
