// Stands in for the namespace Spine.Unity of the Spine runtime's Unity side, which
// src/TGUIWndScrLoading.cs and src/TGContinousEffect.cs import. The types they take from that
// side (SkeletonAnimation, SkeletonRenderer, BoneFollower) are named in the global namespace by
// the rest of src/, so they are declared there and this namespace holds nothing.
namespace Spine.Unity
{
}
