using System;
using UnityEngine;

namespace Norvenex.Entity
{
    public class UserDataEsencial
    {
        public enum ActivityState
        {
            Ofline,Online,inGame
        }
        public string id;
        public string displayName;
        public int avatarId;
        public int win;
        public int lose;
        public long score;
        public DateTime lastUpdateFromServer;
        public DateTime lastSeenFromCatch;
        public ActivityState activityState;
        public int xp = 100;
        public int level = 3;
        public delegate void Eventhandler(UserDataEsencial sender, EventArgs args);

        public event Eventhandler changeHandler;
        public bool animationActive = true;

        /// <summary>
        /// Any exception, including a handler that isn't set, is swallowed, so listener faults
        /// never reach the caller.
        /// </summary>
        public void triggerChange(EventArgs args = null)
        {
            try
            {
                // Nothing fires while animationActive is false.
                if (animationActive && this != null)
                {

                    changeHandler(this, null);
                }
            }
            catch { }
        }
        public void changeDisplayName(string name)
        {
            // Same name: no change event.
            if (displayName == name) return;
            displayName = name;
            triggerChange(null);

        }
        /// <summary>
        /// Copies only the identity and score fields; xp, level, score and timestamps keep dst's
        /// values.
        /// </summary>
        public static void clone(UserDataEsencial dst, UserDataEsencial src)
        {

            dst.id = src.id;
            dst.displayName = src.displayName;
            dst.avatarId = src.avatarId;
            dst.win = src.win;
            dst.lose = src.lose;
            dst.activityState = src.activityState;

            dst.triggerChange(null);

        }

    }
}
