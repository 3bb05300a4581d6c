// Stands in for the Spine runtime's Spine.SkinnedMeshAttachment, of which src/ sets only the
// static SkinnedBoneCount (how many bones may weigh on a vertex, a quality setting). Nothing is
// drawn here, so the count is only kept.
namespace Spine
{
	public class SkinnedMeshAttachment
	{
		public static int SkinnedBoneCount;
	}
}
