// Stand-in for the Spine runtime (Spine) and its Unity component SkeletonAnimator (Spine.Unity): the members src/
// calls. Nothing is drawn. A skeleton's slots are those named in the animator's slotNames (the skeleton data it
// shows); each animator builds its own skeleton on Awake, and keeps the material overrides it is given.
using System.Collections.Generic;
using System.Linq;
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
        public readonly List<Slot> Slots;
        public string Skin { get; private set; }
        public Skeleton(IEnumerable<string> slotNames) { Slots = slotNames.Select(n => new Slot(n)).ToList(); }
        public Slot FindSlot(string slotName) => Slots.Find(s => s.name == slotName);
        public void SetSkin(string skinName) => Skin = skinName;
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimator : MonoBehaviour
    {
        /// <summary>The slot names of the skeleton data this animator shows.</summary>
        public string[] slotNames = new string[0];
        [System.NonSerialized] public Skeleton skeleton;
        public Skeleton Skeleton => skeleton ?? (skeleton = new Skeleton(slotNames));
        public Dictionary<Material, Material> CustomMaterialOverride { get; } = new Dictionary<Material, Material>();
        public Dictionary<Slot, Material> CustomSlotMaterials { get; } = new Dictionary<Slot, Material>();

        void Awake() => skeleton = new Skeleton(slotNames);
    }
}
