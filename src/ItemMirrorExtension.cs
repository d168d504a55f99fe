/*
 * Clones nearby Marrow entities into a mirror's reflection and keeps those clones mirrored every
 * frame. ExtendMirror adds a child trigger with a Zone, ZoneEvents and this component, and Harmony
 * postfixes on ZoneEvents forward entries and exits to OnEnter and OnExit. OnEnter clones an
 * entity once, strips its physics and interaction components, pairs its bodies by index and builds
 * syncers for it; later entries just reactivate that clone. Update reflects each clone's root
 * across the mirror plane, copies child body poses and runs the syncers. The three dictionaries
 * are the shared state, and they are rebuilt empty whenever the component is enabled or disabled.
 */
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Combat;
using Il2CppSLZ.Marrow.Interaction;
using Il2CppSLZ.Marrow.Utilities;
using Il2CppSLZ.Marrow.Zones;
using LabFusion.MonoBehaviours;
using MelonLoader;
using System;
using System.Collections.Generic;
using UnityEngine;
using Il2CppInterop.Runtime;
namespace BetterMirrors
{
	[RegisterTypeInIl2Cpp]
	public class ItemMirrorExtension : MonoBehaviour
	{
		public static ComponentCache<ItemMirrorExtension> Cache
		{
			get
			{
				_cache ??= new ComponentCache<ItemMirrorExtension>();

				return _cache;
			}
		}

		private static ComponentCache<ItemMirrorExtension> _cache = null;

		public Mirror mirror;

		/// <summary>
		/// Maps each source entity to its cloned root; clones stay here while inactive so a
		/// re-entry reuses them.
		/// </summary>
		public Dictionary<MarrowEntity, GameObject> EntityMirroredPairs = new();
		/// <summary>
		/// Maps a source body's GameObject to the clone's body GameObject at the same index in
		/// Bodies.
		/// </summary>
		public Dictionary<GameObject, GameObject> BodyMirroredPairs = new();
		/// <summary>
		/// An entity has an entry here only when at least one syncer pair was built for it.
		/// </summary>
		public Dictionary<MarrowEntity, List<IMirrorSyncable>> EntityMirrorSyncs = new();

		public ItemMirrorExtension(IntPtr ptr) : base(ptr) { }

		private void OnEnable()
		{
			// Under LabFusion, an extension whose parents hold DestroyOnDisconnect removes its own
			// object.
			ClearReflections();
			if (BetterMirrors.FusionLoaded)
				if (IsFusionMirror(this))
					Destroy(gameObject);
		}

		private void OnDisable()
		{
			ClearReflections();
		}

		public void ClearReflections()
		{
			foreach (var mirrored in EntityMirroredPairs.Values)
			{
				Destroy(mirrored);
			}
			// Body and sync entries point into the clones just destroyed, so they are dropped
			// along with them.
			EntityMirroredPairs = new();
			BodyMirroredPairs = new();
			EntityMirrorSyncs = new();
		}

		public static void ExtendMirror(Mirror m) {
			// A mirror that already has an extension anywhere below it is skipped, so repeated
			// level loads and trigger postfixes add at most one.
			if (m.GetComponentInChildren<ItemMirrorExtension>() != null)
				return;
			if (BetterMirrors.FusionLoaded)
				if (IsFusionMirror(m))
					return;

			GameObject mirrorExtension = new GameObject("Mirror Extension");

			mirrorExtension.transform.parent = m.transform;
			mirrorExtension.transform.localPosition = Vector3.zero;
			mirrorExtension.transform.localRotation = Quaternion.identity;
			mirrorExtension.transform.localScale = Vector3.one;
			mirrorExtension.layer = 29;

			// The trigger copies the mirror's own BoxCollider bounds, so the mirror must have one,
			// and the zone then covers the same box.
			var collider = mirrorExtension.AddComponent<BoxCollider>();
			collider.isTrigger = true;
			collider.center = m.GetComponent<BoxCollider>().center;
			collider.extents = m.GetComponent<BoxCollider>().extents;

			var zone = mirrorExtension.AddComponent<Zone>();
			var zoneTrigger = mirrorExtension.AddComponent<ZoneEvents>();
			zoneTrigger._zone = zone;
			// Called after _zone is set, since AddComponent may already have run OnEnable while no
			// zone was assigned.
			zoneTrigger.OnEnable();

			// Added to the same object as ZoneEvents because the patches look it up with
			// TryGetComponent on that object.
			var extension = mirrorExtension.AddComponent<ItemMirrorExtension>();
			extension.mirror = m;
		}

		public static bool IsFusionMirror(Component m)
		{
			return m.GetComponentInParent<DestroyOnDisconnect>() != null;
		}

		private void Update()
		{
			foreach (var mirroredEntity in EntityMirroredPairs.Keys)
			{
				UpdateEntityReflection(mirroredEntity);
			}
		}

		public void UpdateEntityReflection(MarrowEntity entity) {
			if (entity == null)
				return;
			if (EntityMirroredPairs[entity] == null)
				return;
			if (!EntityMirroredPairs[entity].active)
				return;

			var reflection = EntityMirroredPairs[entity].transform;

			// The root is reflected in world space, and because the clone has no parent, the
			// localScale set by this call is its world scale.
			MirrorMath.ReflectOverTransformXYPlane(entity.transform, reflection, mirror._reflectTran);
			foreach (var body in entity.Bodies)
			{
				// The root body has already been placed by the reflection above.
				if (body.transform.gameObject == entity.transform.gameObject)
				{
					continue;
				}
				if (!BodyMirroredPairs.ContainsKey(body.gameObject))
				{
					continue;
				}
				var reflectionBody = BodyMirroredPairs[body.gameObject].transform;
				// Children copy only their local pose because they sit under the x-flipped root,
				// so the mirroring comes from the parent.
				reflectionBody.localRotation = body.transform.localRotation;
				reflectionBody.localPosition = body.transform.localPosition;
			}
			if (EntityMirrorSyncs.ContainsKey(entity))
			{
				foreach (var sync in EntityMirrorSyncs[entity])
				{
					if (sync == null)
						continue;

					sync.Sync();
				}
			}
		}

		public void OnEnter(MarrowEntity entity)
		{
            if (!ShouldInstantiate(entity))
				return;
			if (EntityMirroredPairs.ContainsKey(entity))
			{
				EntityMirroredPairs[entity].SetActive(true);
			}
			else
			{
				GameObject inst = Instantiate(entity.gameObject);
				EntityMirroredPairs.Add(entity, inst);
				// Bodies are paired by index, which relies on the copy listing them in the same
				// order; this runs before cleaning removes the clone's MarrowEntity and
				// MarrowBody.
				for (int i = 0; i < entity.Bodies.Count; i++)
				{
					MarrowBody body = entity.Bodies[i];
					MarrowBody cloneBody = inst.GetComponent<MarrowEntity>().Bodies[i];
					BodyMirroredPairs.Add(body.gameObject, cloneBody.gameObject);
				}
				CleanGameObjectOfUselessTypes(inst);

				List<IMirrorSyncable> myMirrorSyncables = new();

				foreach (var type in BetterMirrors.SyncTypes)
				{
					try
					{
						// This instance only finds components of its type; a new instance is set
						// up below for each source and clone pair, matched by index.
						var currentSync = Activator.CreateInstance(type) as IMirrorSyncable;

						var sourceComponents = currentSync.GetComponentsInChildrenOfMyType(entity.gameObject);
						entity.gameObject.GetComponentsInChildren<IMirrorSyncable>();
						var targetComponents = currentSync.GetComponentsInChildrenOfMyType(inst);

						for (int i = 0; i < sourceComponents.Length; i++)
						{
							var sComponent = sourceComponents[i];
							var tComponent = targetComponents[i];

							IMirrorSyncable newSync = Activator.CreateInstance(type) as IMirrorSyncable;
							newSync.Setup(sComponent, tComponent);

							myMirrorSyncables.Add(newSync);
						}
					}
					catch (Exception e)
					{
						MelonLogger.Error($"ERROR setting up {type.Name} syncs: {e.Message}");
					}
				}

				if (myMirrorSyncables.Count > 0)
					EntityMirrorSyncs.Add(entity, myMirrorSyncables);

				// The x scale of -1 is the flip that a rotation cannot express, and
				// UpdateEntityReflection later rewrites it from the source's lossyScale.
				inst.transform.localScale = new Vector3(-1, 1, 1);
			}
		}

		/// <summary>
		/// These are stripped so the clone is visual only, with no physics, joints, grips,
		/// tracking, pooling, colliders or cameras; Collider as a base type removes every collider
		/// subtype.
		/// </summary>
		static Type[] TypesToRemoveFromClones = new Type[] {
			typeof(Tracker),
			typeof(MarrowBody),
			typeof(MarrowEntity),
			typeof(MarrowJoint),
			typeof(ConfigurableJoint),
			typeof(Rigidbody),
			typeof(Il2CppSLZ.Marrow.Pool.Poolee),
			typeof(Il2CppSLZ.Marrow.Grip),
            typeof(ForcePullGrip),
			typeof(Collider),
			typeof(Il2CppSLZ.Interaction.InteractableIcon),
			typeof(Camera),
        };

		public void CleanGameObjectOfUselessTypes(GameObject reflection)
		{
			foreach (var typeToRemove in TypesToRemoveFromClones)
			{
				Component[] componentsOfType = (Component[])reflection.GetComponentsInChildren(Il2CppType.From(typeToRemove));
				foreach (var componentToRemove in componentsOfType)
				{
					Destroy(componentToRemove);
				}
			}
		}

		public void OnExit(MarrowEntity entity)
		{
			if (EntityMirroredPairs.ContainsKey(entity))
			{
				// The clone is only hidden, not destroyed, so OnEnter can reactivate the same one.
				EntityMirroredPairs[entity].SetActive(false);
			}
		}

		private void OnEntityDespawned(GameObject entity)
		{
		}

		public bool ShouldInstantiate(MarrowEntity entity)
		{
			// An entity that contains a Mirror is never cloned.
			if (entity.gameObject.GetComponentInChildren<Mirror>() != null)
				return false;

            // An entity is cloned only with no tags or with exactly the one Being tag; for
            // example, Being plus any second tag returns false.
            if (entity.Tags.Tags.Count == 0)
                return true;
            else if (entity.Tags.Tags.Count == 1 && entity.Tags.Tags[0].Barcode.ID == "SLZ.Marrow.BoneTag.Being")
                return true;
            else
                return false;
		}
	}
}
