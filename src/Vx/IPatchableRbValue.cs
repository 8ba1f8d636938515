namespace RpgMakerSaveEdit.Vx
{
	/// <summary>
	/// A value that RbWriter.Patch writes in place of the bytes from StartPosition up to
	/// EndPosition, end exclusive.
	/// </summary>
	public interface IPatchableRbValue
	{
		long StartPosition { get; }

		long EndPosition { get; }
	}
}
