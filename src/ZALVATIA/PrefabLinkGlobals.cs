/*
 * Builds, in a static constructor, a set of typed callbacks registered with DelegateSupport, each
 * of which unpacks an object target and an object[] argument list into a strongly typed Unity
 * call. Some callbacks are keyed by a pair of generic types and invoke a stored Action or Func.
 * Others are keyed by a component type plus a property-name string and assign that property
 * directly. The string arrays are ordinary static fields, so their initializers run before the
 * constructor body does.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ZALVATIA {

/// <summary>
/// Only used to force a link
/// </summary>
static class PrefabLinkGlobals
{
	/// <summary>
	/// Each entry is an assembly-qualified type name: the type, its assembly, then version, culture
	/// and public key token, separated by commas, in the form Type.GetType accepts.
	/// </summary>
	public static string[] PrefabLinkGlobalAssemblies = new string[] {
		"UnityEngine.Animator, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
		"UnityEngine.Camera, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
		"UnityEngine.Light, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
		"UnityEngine.Rigidbody, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
		"UnityEngine.Transform, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
		"UnityEngine.MeshRenderer, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
		"UnityEngine.MeshFilter, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
		"UnityEngine.MeshCollider, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
		"UnityEngine.BoxCollider, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
		"UnityEngine.CapsuleCollider, UnityEngine, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null",
	};
	
	/// <summary>
	/// Ten of these names (for example localPosition, castShadows, isTrigger, size) are also the
	/// keys passed to RegisterSetMethod below; the rest, such as radius or lightmapIndex, get no
	/// setter here.
	/// </summary>
	public static string[] PrefabLinkGlobalStrings = new string[] {
		"enabled",
		"EditorOnly",
		"localPosition",
		"localRotation",
		"localScale",
		"castShadows",
		"shadowCastingMode",
		"lightmapIndex",
		"lightmapTilingOffset",
		"receiveShadows",
		"useLightProbes",
		"m_ScaleInLightmap",
		"convex",
		"isTrigger",
		"material",
		"mesh",
		"smoothSphereCollisions",
		"size",
		"center",
		"radius",
		"height",
		"direction",
	};
	
	//Strings for deprecated handlers that use the event system versions.
	public static string[] PrefabLinkGlobalStrings_Legacy = new string[] {
		"Enabled",
		"LocalPosition",
		"LocalRotation",
		"LocalScale",
		"CastShadows",
		"LightmapIndex",
		"LightmapTilingOffset",
		"ReceiveShadows",
		"UseLightProbes",
		"Convex",
		"IsTrigger",
		"Material",
		"Mesh",
		"SmoothSphereCollisions",
	};
	
	//If for some reason the AOT linker needs more of a shove in the right direction,
	//Set this to 'true' so that it thinks it is possible to run these methods.
	//It will also, of course, generate some warnings around unreachable code 
	//which you can ignore.
	public static bool forceLinkMethods = false;
	
	/// <summary>
	/// A static constructor runs once, on first access to any static member, so every registration
	/// below happens exactly once per application domain.
	/// </summary>
	static PrefabLinkGlobals () {
		// Each action wrapper casts target to the first type argument and parms[0] to the second,
		// then invokes the stored delegate. Extra entries in parms are ignored, an empty array
		// throws IndexOutOfRangeException, and a mismatched type throws InvalidCastException.
		DelegateSupport.RegisterActionType<Transform, Vector3> ((target, parms, @delegate) => {
			((Action<Transform, Vector3>)@delegate)((Transform)target, (Vector3)parms[0]);
			// Actions produce no value, so the wrapper returns null to fit the object-returning
			// callback shape.
			return null;
		});
		DelegateSupport.RegisterActionType<Transform, Quaternion> ((target, parms, @delegate) => {
			((Action<Transform, Quaternion>)@delegate)((Transform)target, (Quaternion)parms[0]);
			return null;
		});
		DelegateSupport.RegisterActionType<Renderer, bool> ((target, parms, @delegate) => {
			((Action<Renderer, bool>)@delegate)((Renderer)target, (bool)parms[0]);
			return null;
		});
		DelegateSupport.RegisterActionType<ParticleSystem, bool> ((target, parms, @delegate) => {
			((Action<ParticleSystem, bool>)@delegate)((ParticleSystem)target, (bool)parms[0]);
			return null;
		});
		DelegateSupport.RegisterActionType<Collider, bool> ((target, parms, @delegate) => {
			((Action<Collider, bool>)@delegate)((Collider)target, (bool)parms[0]);
			return null;
		});
		DelegateSupport.RegisterActionType<Collider, float> ((target, parms, @delegate) => {
			((Action<Collider, float>)@delegate)((Collider)target, (float)parms[0]);
			return null;
		});
		DelegateSupport.RegisterActionType<MeshCollider, bool> ((target, parms, @delegate) => {
			((Action<MeshCollider, bool>)@delegate)((MeshCollider)target, (bool)parms[0]);
			return null;
		});
		DelegateSupport.RegisterActionType<MeshCollider, Mesh> ((target, parms, @delegate) => {
			((Action<MeshCollider, Mesh>)@delegate)((MeshCollider)target, (Mesh)parms[0]);
			return null;
		});
		// Function wrappers never read parms; they call the Func with only the target and return
		// its result boxed as object.
		DelegateSupport.RegisterFunctionType<UIElement, Vector2> ((target, parms, @delegate) =>
			((Func<UIElement, Vector2>)@delegate)((UIElement)target));		
		DelegateSupport.RegisterFunctionType<UIElement, Vector3> ((target, parms, @delegate) =>
			((Func<UIElement, Vector3>)@delegate)((UIElement)target));			
		string localPosition_PrefabLink = "localPosition";
		// Setter callbacks skip the stored delegate entirely and assign the property on the cast
		// target, returning null.
		DelegateSupport.RegisterSetMethod<Transform>(localPosition_PrefabLink, (target, parms) => {
			((Transform)target).localPosition = (Vector3)parms[0];
			return null;
		});
		string localRotation_PrefabLink = "localRotation";
		DelegateSupport.RegisterSetMethod<Transform>(localRotation_PrefabLink, (target, parms) => {
			((Transform)target).localRotation = (Quaternion)parms[0];
			return null;
		});
		string localScale_PrefabLink = "localScale";
		DelegateSupport.RegisterSetMethod<Transform>(localScale_PrefabLink, (target, parms) => {
			((Transform)target).localScale = (Vector3)parms[0];
			return null;
		});
		
		string receiveShadows_PrefabLink = "receiveShadows";
		// Registered under MeshRenderer but cast to the base Renderer, which works because
		// MeshRenderer derives from it.
		DelegateSupport.RegisterSetMethod<MeshRenderer>(receiveShadows_PrefabLink, (target, parms) => {
			((Renderer)target).receiveShadows = (bool)parms[0];
			return null;
		});
		string MeshRenderer_shadowCastingMode_PrefabLink = "shadowCastingMode";
		// parms[0] must be a boxed int; it is unboxed, then converted to ShadowCastingMode, so a
		// boxed float or long throws InvalidCastException.
		DelegateSupport.RegisterSetMethod<MeshRenderer>(MeshRenderer_shadowCastingMode_PrefabLink, (target, parms) => {
			((MeshRenderer)target).shadowCastingMode = (UnityEngine.Rendering.ShadowCastingMode)(int)parms[0];
			return null;
		});
		string castShadows_PrefabLink = "castShadows";
		DelegateSupport.RegisterSetMethod<MeshRenderer>(castShadows_PrefabLink, (target, parms) => {
			// castShadows accepts either a bool or an int: true maps to 1 (ShadowCastingMode.On)
			// and false to 0 (Off), while an int such as 3 passes straight through. A null value
			// throws at GetType.
			var val = parms[0];
			((MeshRenderer)target).shadowCastingMode = (UnityEngine.Rendering.ShadowCastingMode)((val.GetType() == typeof(bool)) ? ((bool)val ? 1 : 0) : (int)val);
			return null;
		});
		// A single delegate serves both collider types because it casts to the shared base
		// Collider.
		Func<object, object[], object> Collider_SetEnabled_PrefabLink = (target, parms) => {
			((Collider)target).enabled = (bool)parms[0];
			return null;
		};
		DelegateSupport.RegisterSetMethod<BoxCollider>("enabled", Collider_SetEnabled_PrefabLink);
		DelegateSupport.RegisterSetMethod<MeshCollider>("enabled", Collider_SetEnabled_PrefabLink);
		Func<object, object[], object> Collider_SetIsTrigger_PrefabLink = (target, parms) => {
			((Collider)target).isTrigger = (bool)parms[0];
			return null;
		};
		DelegateSupport.RegisterSetMethod<BoxCollider>("isTrigger", Collider_SetIsTrigger_PrefabLink);
		DelegateSupport.RegisterSetMethod<MeshCollider>("isTrigger", Collider_SetIsTrigger_PrefabLink);
		// size and center are registered only for BoxCollider, matching the properties BoxCollider
		// exposes.
		string BoxCollider_size_PrefabLink = "size";
		DelegateSupport.RegisterSetMethod<BoxCollider>(BoxCollider_size_PrefabLink, (target, parms) => {
			((BoxCollider)target).size = (Vector3)parms[0];
			return null;
		});
		string BoxCollider_center_PrefabLink = "center";
		DelegateSupport.RegisterSetMethod<BoxCollider>(BoxCollider_center_PrefabLink, (target, parms) => {
			((BoxCollider)target).center = (Vector3)parms[0];
			return null;
		});
		
		//Avoid warnings if we need to use them
		if (forceLinkMethods) { 
			var light = new Light();
			// IncludeGetMethod returns its argument unchanged, so each of these lines reads a
			// property and writes the same value back, referencing both its getter and its setter.
			light.intensity = IncludeGetMethod (light.intensity);
			light.range = IncludeGetMethod (light.range);

			Camera cam = new Camera();
			cam.fieldOfView = IncludeGetMethod (cam.fieldOfView );
	
			ParticleSystem particleSystem = new ParticleSystem();
			particleSystem.emissionRate = IncludeGetMethod (particleSystem.emissionRate );
			particleSystem.enableEmission = IncludeGetMethod (particleSystem.enableEmission );
			
			BoxCollider boxCollider = new BoxCollider();
			boxCollider.size = IncludeGetMethod (boxCollider.size);
		}
	}
	
	//This is absolutely necessary for the on-demand AOT compilation that happens on iOS
	static T IncludeGetMethod<T>(T obj) { return obj; }
}

}
