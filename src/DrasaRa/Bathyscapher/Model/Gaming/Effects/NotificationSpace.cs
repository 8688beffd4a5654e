/*
 * Bit flags for where a notification appears; members can be combined with bitwise OR.
 */
using System;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects
{
	[Flags]
	public enum NotificationSpace
	{
		None = 0,
		Tray = 1 << 0,
		InGame = 1 << 1,
		WithShader = 1 << 2
	}
}
