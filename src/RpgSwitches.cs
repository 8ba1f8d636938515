using System.Collections.Generic;

namespace RpgMakerSaveEdit
{
    public static class RpgSwitches
    {
        /// <summary>
        /// The array is passed by ref because it may be replaced by a longer copy. Existing proxies
        /// point at the new array.
        /// </summary>
        public static IReadOnlyList<IGameValue<bool>> Create(ref object[] switches, int idOffset, params string[] switchNames)
        {
            var switchList = new List<IGameValue<bool>>();

            if (switches.Length < switchNames.Length)
            {
                // Copy array to one with exactly the correct number of elements.
                var newSwitches = new object[switchNames.Length];
                System.Array.Copy(switches, newSwitches, switches.Length);
                switches = newSwitches;
            }

            for (var i = 0; i < switches.Length; i++)
            {
                var switchName = i < switchNames.Length ? switchNames[i] : null;
                // Unnamed switches get no proxy, and a null slot in them stays null.
                if (string.IsNullOrEmpty(switchName))
                    continue;

                // Setting null slots to false lets the bool type check pass.
                if (switches[i] == null)
                    switches[i] = false;

                if (ArrayValueProxy<bool>.TryCreate($"{i + idOffset}: {switchName}", i, switches, out ArrayValueProxy<bool> proxy))
                    switchList.Add(proxy);
            }
            return switchList;
        }
    }
}
