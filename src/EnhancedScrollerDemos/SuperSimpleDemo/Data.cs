/*
 * Parallel arrays describe one row of up to two avatars, index j matching across arrays;
 * AvatarData holds one.
 */
namespace EnhancedScrollerDemos.SuperSimpleDemo
{
    public class Data
    {
        public int[] id;
        public int[] pid;
        public int[] price;
        public ShopManager.AvaterState[] avaterState;
    }

    public class AvatarData
    {
        public int id;
        public int price;
        public ShopManager.AvaterState avaterState;
    }
}
