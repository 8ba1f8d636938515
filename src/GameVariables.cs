using System.Collections.Generic;

namespace RpgMakerSaveEdit
{
    /// <summary>
    /// Holds the two lists. Copying the struct shares them and does not clone them.
    /// </summary>
    public struct GameVariables
    {
        public IReadOnlyList<IGameValue<bool>> Switches;
        public IReadOnlyList<IGameValue<int>> Variables;

        public GameVariables(IReadOnlyList<IGameValue<bool>> switches, IReadOnlyList<IGameValue<int>> variables)
        {
            Switches = switches;
            Variables = variables;
        }
    }
}
