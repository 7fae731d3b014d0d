// Stand-in for the Opencoding console's command handler system: it keeps the [CommandHandler] methods
// of the objects registered with it, by name, and runs one for a line typed into the console (the
// command's name, then its arguments separated by spaces).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Opencoding.CommandHandlerSystem
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandHandlerAttribute : Attribute
    {
    }

    public static class CommandHandlers
    {
        static readonly Dictionary<string, KeyValuePair<object, MethodInfo>> handlers = new Dictionary<string, KeyValuePair<object, MethodInfo>>(StringComparer.OrdinalIgnoreCase);

        public static void RegisterCommandHandlers(object target)
        {
            foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.IsDefined(typeof(CommandHandlerAttribute))))
                handlers[method.Name] = new KeyValuePair<object, MethodInfo>(target, method);
        }

        /// <summary>Runs the console line; returns what the console prints for it (empty when the command ran).</summary>
        public static string Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !handlers.TryGetValue(words[0], out var handler))
                return "Unknown command: " + line;
            ParameterInfo[] parameters = handler.Value.GetParameters();
            try
            {
                if (parameters.Length != words.Length - 1)
                    throw new FormatException();
                handler.Value.Invoke(handler.Key, parameters.Select((p, i) => Convert.ChangeType(words[i + 1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
                return "";
            }
            catch (FormatException)
            {
                return "Usage: " + words[0] + string.Concat(parameters.Select(p => " <" + p.ParameterType.Name + " " + p.Name + ">"));
            }
        }
    }
}
