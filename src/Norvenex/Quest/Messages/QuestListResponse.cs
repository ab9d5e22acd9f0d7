/*
 * Response message whose quests field holds a list of quest entities.
 */
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;

namespace Norvenex.Quest.Messages
{
    public class QuestListResponse:RPCMsg
    {
        public MyList<Entity.Quest> quests;
    }
}
