/*
 * Empty MonoBehaviour with only a default constructor and no behaviour of its own.
 */
using UnityEngine;

public class DressingRefGroup : MonoBehaviour
{
	public DressingRefGroup()
	{
	}
}
