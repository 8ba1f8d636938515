/*
 * Holds the start and end byte positions of a value in a source stream.
 */
namespace RpgMakerSaveEdit.Vx
{
	public class Offset
	{
		public Offset(long startPosition, long endPosition)
		{
			this.StartPosition = startPosition;
			this.EndPosition = endPosition;
		}

		public long StartPosition { get; }

		public long EndPosition { get; }
	}
}
