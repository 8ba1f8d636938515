namespace RpgMakerSaveEdit
{
    /// <summary>
    /// Reads and writes go straight into the shared array.
    /// </summary>
    public class ArrayValueProxy<TValue> : IGameValue<TValue>
    {
        public ArrayValueProxy(string name, int index, object[] array)
        {
            Name = name;
            Index = index;
            Array = array;
        }

        public string Name { get; }

        public GameValueGrouping Group { get; set; }

        public TValue Value
        {
            get { return (TValue)Array[Index]; }
            set { Array[Index] = value; }
        }

        private int Index { get; }

        private object[] Array { get; }

        /// <summary>
        /// Fails when the index is past the end or the element is not a TValue. A null element also
        /// fails.
        /// </summary>
        public static bool TryCreate(string name, int index, object[] array, out ArrayValueProxy<TValue> proxy)
        {
            if (index < array.Length && array[index] is TValue)
            {
                proxy = new ArrayValueProxy<TValue>(name, index, array);
                return true;
            }
            proxy = null;
            return false;
        }
    }
}
