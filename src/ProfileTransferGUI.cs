/*
 * Declares an empty MonoSingletonAuto subclass, so all its behaviour comes from the base class.
 */
using UnityEngine;

public class ProfileTransferGUI : MonoSingletonAuto<ProfileTransferGUI>{
	
}
