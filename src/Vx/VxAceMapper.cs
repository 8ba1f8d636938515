/*
 * Drops the first of two dumps when the second is a hash, returning a one-item array with only
 * that hash. Any other shape is returned unchanged.
 */
namespace RpgMakerSaveEdit.Vx
{
	public static class VxAceMapper
	{
		public static object[] SkipHeader(object[] graph)
		{
			// Trailer is a kvp array, non-zero.
			if (graph.Length == 2 && graph[1] is System.Collections.Generic.KeyValuePair<object, object>[])
			{
				return new object[] { graph[1] };
			}

			return graph;
		}
	}
}
