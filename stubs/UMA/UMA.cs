// Stand-in for UMA (Unity Multipurpose Avatar): keeps the recipe, slots, overlays, colours and DNA that the code sets
// and gives them back; its generator "builds" a dirty avatar on its next Update (no race asset lists DNA converters, so
// that only clears its dirty flags). The skeleton is plain bone objects. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace UMA
{
    public class UMAResourceNotFoundException : Exception
    {
        public UMAResourceNotFoundException(string message) : base(message) { }
    }

    /// <summary>Base of every DNA set (the project's own UMADnaStandard derives from it).</summary>
    [Serializable]
    public abstract class UMADna
    {
    }

    public class OverlayData : ScriptableObject
    {
        public string overlayName;
        public Color color = Color.white;

        public OverlayData Duplicate()
        {
            var copy = CreateInstance<OverlayData>();
            copy.name = name;
            copy.overlayName = overlayName;
            copy.color = color;
            return copy;
        }
    }

    public class SlotData : ScriptableObject
    {
        public string slotName;
        /// <summary>While a slot with this set is worn, hair slots get no overlays.</summary>
        public bool canHideHairs;
        public BoneWeight[] boneWeights;
        public List<OverlayData> overlayList = new List<OverlayData>();
        public SkinnedMeshRenderer meshRenderer { get; set; }

        public SlotData Duplicate()
        {
            var copy = CreateInstance<SlotData>();
            copy.name = name;
            copy.slotName = slotName;
            copy.canHideHairs = canHideHairs;
            copy.boneWeights = boneWeights;
            copy.meshRenderer = meshRenderer;
            copy.overlayList = new List<OverlayData>(overlayList ?? new List<OverlayData>());
            return copy;
        }

        public void AddOverlay(OverlayData overlay)
        {
            overlayList.Add(overlay);
        }

        public void SetOverlayList(List<OverlayData> overlays)
        {
            overlayList = overlays;
        }

        public void SetOverlayColor(Color32 color, string overlayName)
        {
            foreach (var overlay in overlayList)
                if (overlay != null && overlay.overlayName == overlayName)
                    overlay.color = color;
        }
    }

    public class RaceData : ScriptableObject
    {
    }

    public class DnaConverterBehaviour : MonoBehaviour
    {
        public delegate void DNAConvertDelegate(UMAData data, UMASkeleton skeleton);

        public Type DNAType;
        public DNAConvertDelegate ApplyDnaAction;
    }

    /// <summary>Bones by name hash: plain GameObjects under the avatar's root, made when first asked for.</summary>
    public class UMASkeleton
    {
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>();
        private readonly Transform _root;
        private readonly Dictionary<int, Transform> _bones = new Dictionary<int, Transform>();

        public UMASkeleton(Transform root)
        {
            _root = root;
        }

        /// <summary>The name's CRC-32, as Unity's Animator.StringToHash.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            int hash = (int)~crc;
            lock (Names)
                Names[hash] = name;
            return hash;
        }

        public GameObject GetBoneGameObject(int nameHash)
        {
            // A hash not seen before creates a new bone under the root here. UMA's skeleton knows
            // only the bones of the built avatar and gives null for any other hash.
            if (!_bones.TryGetValue(nameHash, out Transform bone))
            {
                string name;
                lock (Names)
                    Names.TryGetValue(nameHash, out name);
                bone = new GameObject(name ?? nameHash.ToString()).transform;
                bone.SetParent(_root, false);
                _bones[nameHash] = bone;
            }
            return bone.gameObject;
        }

        public Vector3 GetPosition(int nameHash) => GetBoneGameObject(nameHash).transform.localPosition;

        public void SetPosition(int nameHash, Vector3 position) => GetBoneGameObject(nameHash).transform.localPosition = position;

        public void SetScale(int nameHash, Vector3 scale) => GetBoneGameObject(nameHash).transform.localScale = scale;
    }

    public class UMAData : MonoBehaviour
    {
        public class UMARecipe
        {
            private readonly Dictionary<Type, UMADna> _dna = new Dictionary<Type, UMADna>();

            public SlotData[] slotDataList = new SlotData[0];

            /// <summary>
            /// Unlike UMA's recipe, which keeps the race it is given, this stub ignores the race.
            /// </summary>
            public void SetRace(RaceData race) { }

            public void AddDna(UMADna dna)
            {
                _dna[dna.GetType()] = dna;
            }

            public T GetDna<T>() where T : UMADna
            {
                return _dna.TryGetValue(typeof(T), out UMADna dna) ? (T)dna : null;
            }
        }

        public UMARecipe umaRecipe = new UMARecipe();
        /// <summary>Set until the generator has built the new shape (or textures).</summary>
        public bool isShapeDirty;
        public bool isTextureDirty;
        public UMAGeneratorBase umaGenerator { get; set; }
        public GameObject umaRoot { get; private set; }
        public UMASkeleton skeleton { get; private set; }
        public Animator animator { get; private set; }
        public SkinnedMeshRenderer myRenderer { get; private set; }

        public T GetDna<T>() where T : UMADna
        {
            return umaRecipe.GetDna<T>();
        }

        public GameObject GetBoneGameObject(string boneName)
        {
            return skeleton?.GetBoneGameObject(UMASkeleton.StringToHash(boneName));
        }

        /// <summary>Asks the generator to build this avatar on its next Update.</summary>
        public void Dirty()
        {
            if (umaGenerator != null)
                umaGenerator.AddDirty(this);
        }

        /// <summary>Makes the root, skeleton, renderer and animator a new avatar needs.</summary>
        internal void Setup()
        {
            if (umaRoot != null)
                return;
            umaRoot = new GameObject("Root");
            umaRoot.transform.SetParent(transform, false);
            skeleton = new UMASkeleton(umaRoot.transform);
            var rendererObject = new GameObject("UMARenderer");
            rendererObject.transform.SetParent(transform, false);
            myRenderer = rendererObject.AddComponent<SkinnedMeshRenderer>();
            animator = GetComponent<Animator>();
            if (animator == null)
                animator = gameObject.AddComponent<Animator>();
        }

        /// <summary>
        /// Only the dirty flags are cleared here. No mesh, texture or DNA converter is built or
        /// run, unlike UMA's generator, which builds the avatar.
        /// </summary>
        internal void Build()
        {
            isShapeDirty = false;
            isTextureDirty = false;
        }
    }

    public class UMADynamicAvatar : MonoBehaviour
    {
        public UMAGeneratorBase umaGenerator { get; set; }
        public UMAData umaData { get; set; }

        public void Initialize()
        {
            if (umaData == null)
                umaData = GetComponent<UMAData>();
            if (umaData == null)
                umaData = gameObject.AddComponent<UMAData>();
            umaData.umaGenerator = umaGenerator;
        }

        /// <summary>Builds the avatar for its (new) race: everything is dirty and the generator builds it next.</summary>
        public void UpdateNewRace()
        {
            umaData.Setup();
            umaData.isShapeDirty = true;
            umaData.isTextureDirty = true;
            umaData.Dirty();
        }
    }

    /// <summary>Builds each dirtied avatar on its next Update.</summary>
    public class UMAGeneratorBase : MonoBehaviour
    {
        private readonly List<UMAData> _dirty = new List<UMAData>();

        internal void AddDirty(UMAData data)
        {
            if (!_dirty.Contains(data))
                _dirty.Add(data);
        }

        protected void Update()
        {
            var dirty = _dirty.ToArray();
            _dirty.Clear();
            foreach (var data in dirty)
                if (data != null)
                    data.Build();
        }
    }

    public abstract class SlotLibraryBase : MonoBehaviour
    {
        public abstract void UpdateDictionary();
        public abstract void ValidateDictionary();
        public abstract void AddSlot(SlotData slot);
        public abstract SlotData InstantiateSlot(string name);
        public abstract SlotData InstantiateSlot(int nameHash);
        public abstract SlotData InstantiateSlot(string name, List<OverlayData> overlayList);
        public abstract SlotData InstantiateSlot(int nameHash, List<OverlayData> overlayList);
    }

    public abstract class OverlayLibraryBase : MonoBehaviour
    {
        public abstract void UpdateDictionary();
        public abstract void ValidateDictionary();
        public abstract void AddOverlay(OverlayData overlay);
        public abstract OverlayData InstantiateOverlay(string name);
        public abstract OverlayData InstantiateOverlay(int nameHash);
        public abstract OverlayData InstantiateOverlay(string name, Color color);
        public abstract OverlayData InstantiateOverlay(int nameHash, Color color);
    }
}

namespace UMA.Common
{
    public static class ListExtensions
    {
        /// <summary>A random element of the list.</summary>
        public static T GetRandom<T>(this System.Collections.Generic.IList<T> list)
        {
            return list[UnityEngine.Random.Range(0, list.Count)];
        }
    }
}
