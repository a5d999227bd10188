/*
 * Flags enum in which Fallback 3 equals Plugin 1 combined with GlobalFallback 2.
 */
using System;

namespace Zenlelio.Micro.Localization;

[Flags]
public enum RegistrationMode
{
	Default = 0,
	Plugin = 1,
	GlobalFallback = 2,
	Fallback = 3
}
