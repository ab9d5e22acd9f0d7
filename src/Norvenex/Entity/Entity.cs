/*
 * Interfaces for entities with an int id and flags, and for object sets.
 */
namespace Norvenex.Entity {
    public interface IHasIntId {
        int getInListId();
        bool getActive();

        bool getIsNew();
    }

    public interface IMySet {
        bool AddObject(object item);
    }
}
