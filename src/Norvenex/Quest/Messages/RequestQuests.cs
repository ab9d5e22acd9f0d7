/*
 * Request message with no fields; its type alone identifies the call.
 */
using RALVORIAStandalone.Core.ClientMessage;

namespace Norvenex.Quest.Messages
{
    public class RequestQuests : RPCMsg
    {

    }
}
