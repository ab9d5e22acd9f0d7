/*
 * Message payload types, each derived from RoomMsg. They cover dice requests and results, turn
 * passing, move requests and results carrying section state from before and after the action,
 * leaving, kicks, config requests and results, game end, time sync and chat.
 */
using System;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.GameLogic;

namespace Norvenex.GameMessage
{
    public class GameDiceRequest : RoomMsg
    {
        /// <summary>
        /// Stays -1 unless the sender sets a time.
        /// </summary>
        public long time = -1;

    }

    public class GameDiceResult : RoomMsg
    {
        public GameLogic.GameLogic.DiceResult data;
    }

    public class GamePassTurn : RoomMsg
    {
        public int turn_id;
    }

    public class GameMoveRequest : RoomMsg
    {
        public int role_id;
        public int die_indx;
    }

    public class GameMoveResult : RoomMsg
    {
        public int turnId;
        public int role_id;
        public int die_indx;
        public GameLogic.GameLogic.RoomSectionState befor_action_state;
        public GameLogic.GameLogic.RoomSectionState after_action_state;
    }

    public class GameLeaveRequest : RoomMsg
    {
        public GameLeaveRequest()
        {
        }
    }

    public class GameKickResult : RoomMsg
    {
        public int role_id;
        public string text;
    }

    public class GameConfigRequest : RoomMsg
    {
        /// <summary>
        /// Tells the receiver which section the requester last had.
        /// </summary>
        public int last_section_id;
    }

    public class GameConfigResult : RoomMsg
    {
        public GameLogic.GameLogic.RoomSectionState data;
    }


    public class GameEndResult : RoomMsg
    {
        public GameLogic.GameLogic.RoomSectionState state;
    }

    public class TimeSyncRequest : RoomMsg
    {
        public long client_time;
    }

    public class TimeSyncResult : RoomMsg
    {
        /// <summary>
        /// Client and server times travel together, so one reply lets both clocks be compared.
        /// </summary>
        public long client_time;
        public long server_time;
    }

    public class ReserveChatMsg : RoomMsg
    {
        public enum Type
        {
            /// <summary>
            /// Numbering starts at 1, so a default Type value of 0 matches no named member.
            /// </summary>
            ReserveChat = 1,
            Emoji = 2,
            TextChat = 3
        }

        public Type type;
        public int role;
        public string userId;
        public int roomTime;
        public string msgCodeOrText;
    }

}
