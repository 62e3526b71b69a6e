/*
 * Bit flags, so axes combine: X|Z is 5, and None means no axis.
 */
using System;
using UnityEngine;

namespace IxvoNo.Data.Enums
{	
	[Flags]
	public enum AxisUsed : byte
	{
		None = 0,
		X = 1,
		Y = 2,
		Z = 4		
	}
}
