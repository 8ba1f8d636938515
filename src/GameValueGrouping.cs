namespace RpgMakerSaveEdit
{
    /// <summary>
    /// Grids group by this object's reference, so items that share a header must share one
    /// instance.
    /// </summary>
    public class GameValueGrouping
    {
        public GameValueGrouping(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
