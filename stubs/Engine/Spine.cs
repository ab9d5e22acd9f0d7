// Stand-in for the Spine runtime (Spine) and its Unity component SkeletonAnimator (Spine.Unity): the members src/
// calls. Nothing is drawn and there is no skeleton data: a slot exists once it is asked for, and the animator keeps
// the material overrides it is given.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Slot
    {
        public readonly string name;
        public Slot(string name) { this.name = name; }
        public override string ToString() => name;
    }

    public class Skeleton
    {
        readonly Dictionary<string, Slot> slots = new Dictionary<string, Slot>();
        public Slot FindSlot(string slotName) => slots.TryGetValue(slotName, out var s) ? s : slots[slotName] = new Slot(slotName);
        public void SetSkin(string skinName) { }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimator : MonoBehaviour
    {
        public Skeleton skeleton = new Skeleton();
        public Skeleton Skeleton => skeleton;
        public Dictionary<Material, Material> CustomMaterialOverride { get; } = new Dictionary<Material, Material>();
        public Dictionary<Slot, Material> CustomSlotMaterials { get; } = new Dictionary<Slot, Material>();
    }
}
