/*
 * Base type for tasks that can be saved and rebuilt. Subclasses extend onDump, which records the
 * concrete class name under "className", and override onRestor and run. One lazily created
 * serializer with automatic type-name handling is shared through getInstance.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Norvenex.GameLogic
{
    public class AbstractTask
    {
        private static JsonSerializer typedSerializer;

        public int onRoomTime;
        public string name;

        public static JsonSerializer getInstance()
        {
            if (typedSerializer == null)
            {
                typedSerializer = JsonSerializer.CreateDefault();
                typedSerializer.TypeNameHandling = TypeNameHandling.Auto;
            }

            return typedSerializer;
        }

        public virtual Dictionary<string, object> onDump()
        {
            // Every dump sets the shared serializer back to Auto, even if a caller changed its
            // mode in between.
            getInstance().TypeNameHandling = TypeNameHandling.Auto;
            return new Dictionary<string, object>
            {
                ["className"] = GetType().FullName
            };
        }

        public virtual void onRestor(Dictionary<string, object> data)
        {
        }

        public virtual void run()
        {
        }
    }
}
