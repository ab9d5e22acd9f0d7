/*
 * Declares messages for a private match with invited users, tied together by a matching process
 * id. PwfState is the shared room snapshot: owner, room name, create and finish times, and each
 * participant's seat and invitation status in a string-keyed dictionary. Most messages derive from
 * PwfProccessMsg and so carry that process id. Every derived class keeps a parameterless
 * constructor, and the overloads that take an id pass it to the base. Create, answer, update,
 * finalize, cancel and close messages cover the room from its invitations to a game start or an
 * admin cancel.
 */
using System.Collections.Generic;
using RALVORIAStandalone.Core.ClientMessage;
using Newtonsoft.Json;

namespace Norvenex.PWF.Messages
{
    public class PwfState
    {
        public string id;
        public string ownerId;
        /// <summary>
        /// A new state defaults to room name "pwf-r1" with exist set to true.
        /// </summary>
        public string roomName = "pwf-r1";
        public bool exist = true;
        public System.DateTime create_time;
        public System.DateTime finish_time;
        public Dictionary<string,UserState> usersState;
        public class UserState
        {
            public enum InvitationStatus
            {
                Pending,
                Accept,
                Reject
            }
            public int role; // the player's seat, 0 to 3, which also picks the team colour
            public InvitationStatus state;
        }
    }
    public class GetInvitesListRequst:RPCMsg
    {
        
    }

    public class GetInvitesListResult : RPCMsg
    {
        public List<PwfState> rooms;
    }

    public class PwfProccessMsg : RPCMsg
    {
        public string matchingProccessId;

        /// <summary>
        /// Stores the id that ties this message to one matching process.
        /// </summary>
        public PwfProccessMsg(string id)
        {
            matchingProccessId = id;
        }
        /// <summary>
        /// Leaves matchingProccessId null until it is set afterwards.
        /// </summary>
        public PwfProccessMsg()
        {
        }
    }
    
    public class PwfCreateMatchRequest : RPCMsg
    {
        public List<string> invitedUsers;
    }

    public class PwfCreateMatchResponse : PwfProccessMsg
    {
        public bool res;
        public PwfState data;
        public PwfCreateMatchResponse(string id) : base(id)
        {
        }

        public PwfCreateMatchResponse()
        {
        }
    }

    public class PwfUpdateEvent : PwfProccessMsg
    {
        public PwfState data;
        public PwfUpdateEvent()
        {
        }

        /// <summary>
        /// Copies the state's own id into matchingProccessId, so _data must not be null.
        /// </summary>
        public PwfUpdateEvent(PwfState _data) : base(_data.id)
        {
            data = _data;
        }
    }

    public class PwfCloseServerEvent : PwfProccessMsg
    {
        /// <summary>
        /// Like the other enums here, values start at 1, so an unset field of 0 matches none of the
        /// named members.
        /// </summary>
        public enum CloseType
        {
            GameStarted = 1,
            AdminCancel = 2
        }

        public CloseType closeType;
        public PwfCloseServerEvent(string id) : base(id)
        {
        }

        public PwfCloseServerEvent()
        {
        }
        
    }

    public class PwfClientAnswer : PwfProccessMsg
    {
        public enum Type
        {
            accept = 1,
            reject = 2
        }

        /// <summary>
        /// Chooses whether the invited user accepts or rejects; the process id comes from the base
        /// class.
        /// </summary>
        public Type type;
        public PwfClientAnswer()
        {
        }

        public PwfClientAnswer(string id) : base(id)
        {
        }
    }

    public class PwfClientAnswerResponse : PwfProccessMsg
    {
        public enum JoinResponseType
        {
            NotExist = 1,
            Success = 2,
            unknownTryAgain = 3,
        }

        public bool res;
        public JoinResponseType msg;
        public PwfState data;
        public PwfClientAnswerResponse(string id) : base(id)
        {
        }

        public PwfClientAnswerResponse()
        {
        }
    }

    public class PwfCancelRequest : PwfProccessMsg
    {
        public PwfCancelRequest(string id) : base(id)
        {
        }

        public PwfCancelRequest()
        {
        }
    }

    public class PwfFinalizeRequest : PwfProccessMsg
    {
        public PwfFinalizeRequest(string id) : base(id)
        {
        }

        public PwfFinalizeRequest()
        {
        }
    }

    public class PwfFinalizeResponse : PwfProccessMsg
    {
        public enum FinalizeType
        {
            Success = 1,
            NotExist = 2,
            PendingToMorePlayer = 3,
            UnknownTryAgain = 4
        }

        /// <summary>
        /// Unlike the other responses here, this one has no res flag; the outcome is read only from
        /// finalizeType.
        /// </summary>
        public FinalizeType finalizeType;
        public PwfState data;
        public PwfFinalizeResponse(string id) : base(id)
        {
        }

        public PwfFinalizeResponse()
        {
        }
    }
}
