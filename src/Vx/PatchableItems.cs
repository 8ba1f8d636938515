/*
 * Pairs an RpgItems list with the byte span of the hash it was read from. RbWriter overwrites that
 * span with the list's current contents.
 */
namespace RpgMakerSaveEdit.Vx
{
	public class PatchableItems : IPatchableRbValue
	{
		public PatchableItems(Offset originalOffset, RpgItems items)
		{
			this.OriginalOffset = originalOffset;
			this.Items = items;
		}

		public Offset OriginalOffset { get; }

		public RpgItems Items { get; }

		public long StartPosition { get => OriginalOffset.StartPosition; }

		public long EndPosition { get => OriginalOffset.EndPosition; }
	}
}
