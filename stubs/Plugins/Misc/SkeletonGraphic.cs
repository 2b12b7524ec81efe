// Stand-in for Spine's SkeletonGraphic (a Spine skeleton drawn as a UI graphic; here only its Graphic side: color).
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonGraphic : MaskableGraphic { }
}
