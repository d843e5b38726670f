/*
 * Inspector attribute carrying the enum type, stored in propType.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute {
	public System.Type propType;
	public EnumFlagsAttribute(System.Type aType)
	{
		propType = aType;
	}
}
