// Stand-in for the Dynamic Shadow Projector plug-in's DrawTargetObject (renders shadow casters into the projector's texture).
using UnityEngine;

namespace DynamicShadowProjector
{
    public class DrawTargetObject : MonoBehaviour
    {
        /// <summary>How many times the command buffer was rebuilt (nothing is rendered here).</summary>
        public int commandBufferUpdates;

        public void UpdateCommandBuffer() { commandBufferUpdates++; }
    }
}
