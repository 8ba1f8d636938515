namespace RpgMakerSaveEdit
{
    /// <summary>
    /// One editable value of a saved game, as a grid row shows it.
    /// </summary>
    public interface IGameValue<T>
    {
        string Name { get; }

        T Value { get; set; }

        GameValueGrouping Group { get; }
    }
}
