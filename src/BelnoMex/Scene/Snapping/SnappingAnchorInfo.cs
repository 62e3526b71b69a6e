/*
 * One registered anchor, with its owning product, option instance id and a moving flag.
 */
using IxvoNo.SceneControllers;

namespace BelnoMex.Scene.Snapping
{
	public class SnappingAnchorInfo 
	{
		public ProductController Owner;
		public string OptionInstanceId;
		public Anchor Anchor;
		public bool IsMovingObject;
	}
}
