/*
 * Member names are lowercase, which matters for case-sensitive Enum.Parse lookups.
 */
namespace Spine
{
	public enum AttachmentType
	{
		region,
		boundingbox,
		mesh,
		skinnedmesh
	}
}
