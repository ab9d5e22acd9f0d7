/*
 * Database row holding a user's quests, their id counter and a creation time, plus a factory for
 * random number quests. GenerateNumberdRandom takes one of two branches. About a third of calls
 * build an in-one-play quest and the rest build an accumulated quest. Both kinds end two minutes
 * after creation and pay a prize of 50. The caller supplies the id.
 */
using RALVORIAStandalone.Core.ClientMessage;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

namespace Norvenex.Entity
{
    public class UserQuestData : BaseEntity
    {

        public static string table_name = "user_quests";


        [DbName()]
        public string userId;

        [DbName()]
        public int questIdGen = 0;

        [DbName()]
        public DateTime lastCreate = new DateTime();

        [DbName()]
        public MyList<Quest> quests = new MyList<Quest>();

        public static Quest GenerateNumberdRandom(int id) {
          
          Random rnd = new Random();
          TimeSpan  defaultTime = TimeSpan.FromMinutes(2);

            // Next(3) yields 0, 1 or 2, so this branch runs with a chance of one in three.
            if (rnd.Next(3) == 0) {
                List<NumberQuest.Type> types = new List<NumberQuest.Type>();
                types.Add(NumberQuest.Type.lader);
                types.Add(NumberQuest.Type.snake);
                types.Add(NumberQuest.Type.hited);
                types.Add(NumberQuest.Type.hit);
                types.Add(NumberQuest.Type.token);
                // This pool holds the five types including token; win and winWithotKill appear
                // only in the other branch.
                var type = types[rnd.Next(types.Count)];

                // Next(2, 4) excludes its upper bound, so richToNumber and richToNumberInOnePlay
                // are each 2 or 3, drawn independently of each other.
                return new NumberQuest() {
                    id = id,
                    type = type,
                    createAt = DateTime.UtcNow,
                    finishTime = DateTime.UtcNow.Add(defaultTime),
                    colloctedNumber = 0,
                    richToNumber = rnd.Next(2, 4),
                    sumType = NumberQuest.SumType.InOnePlay,
                    richToNumberInOnePlay = rnd.Next(2, 4), 
                    prize = 50,
                };

            }else{ 
                List<NumberQuest.Type> types = new List<NumberQuest.Type>();
                types.Add(NumberQuest.Type.lader);
                types.Add(NumberQuest.Type.snake);
                types.Add(NumberQuest.Type.hited);
                types.Add(NumberQuest.Type.hit);
                types.Add(NumberQuest.Type.win);
                types.Add(NumberQuest.Type.winWithotKill);
               
                var type = types[rnd.Next(types.Count)];
                // For winWithotKill, Next(1, 2) always gives 1; any other type asks for 7 to 9,
                // e.g. Next(7, 10) returning 8 sets the target to 8.
                return new NumberQuest() {
                    id = id,
                    type = type,
                    createAt = DateTime.UtcNow,
                    finishTime = DateTime.UtcNow.Add(defaultTime),
                    sumType = NumberQuest.SumType.AtAll,
                    colloctedNumber = 0,
                    richToNumber = type == NumberQuest.Type.winWithotKill ? rnd.Next(1, 2) : rnd.Next(7, 10),
                    prize = 50,
                };
            }
        }
    }
}
