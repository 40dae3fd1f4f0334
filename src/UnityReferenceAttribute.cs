/*
 * Inspector attribute that only stores a config type, a table type and an optional table field
 * name.
 */
using System;
using UnityEngine;

public class UnityReferenceAttribute : PropertyAttribute
{
	public System.Type ConfigType;
	public System.Type TableType;
	public string TableField;

	public UnityReferenceAttribute(System.Type configType, System.Type tableType, string tableField = null)
	{
		ConfigType = configType;
		TableType = tableType;
		TableField = tableField;
	}
}
