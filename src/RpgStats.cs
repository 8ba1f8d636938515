namespace RpgMakerSaveEdit
{
    public static class RpgStats
    {
        /// <summary>
        /// Labels for the eight stats, in this order.
        /// </summary>
        public static string[] Names = new string[]
        {
            "HP", "MP", "ATK", "DEF", "MAT", "MDF", "AGI", "LUK"
        };
    }
}
