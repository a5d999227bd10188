/*
 * Converts between the internal device and image-processing enumerations and their
 * scripting-facing counterparts, in both directions, through extension methods. Each conversion
 * goes by member name rather than by numeric value: the source value is turned into text with
 * ToString and parsed into the target type with Enum.Parse. The two enums must therefore keep
 * matching member names, while their underlying numbers may differ.
 */
namespace Zenlelio.Micro.Scripting.Enumerations
{
	using System;


	internal static class GeneratedScriptingEnumConverterLM
	{
		internal static ZenLampMode ToScriptingEnum(this Zenlelio.Micro.Devices.LampMode baseEnumItem)
		{
			// If the source value is a member whose name the target lacks, Enum.Parse throws
			// ArgumentException; a value with no named member formats as its digits, for example
			// 7, and parses into the target as the number 7 without any check that it is defined.
			return (ZenLampMode) Enum.Parse(typeof(ZenLampMode), baseEnumItem.ToString());
		}
		internal static Zenlelio.Micro.Devices.LampMode ToBaseEnum(this ZenLampMode scriptingEnumItem)
		{
			return (Zenlelio.Micro.Devices.LampMode) Enum.Parse(typeof(Zenlelio.Micro.Devices.LampMode), scriptingEnumItem.ToString());
		}
		
		internal static ZenImageCorrectionModes ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.ImageCorrectionModes baseEnumItem)
		{
			// If this enum carries flag combinations, ToString yields a comma-separated list such
			// as "A, B", which Enum.Parse also accepts, so a combination converts as long as every
			// flag name exists in both types.
			return (ZenImageCorrectionModes) Enum.Parse(typeof(ZenImageCorrectionModes), baseEnumItem.ToString());
		}
		internal static Zenlelio.Micro.Processing.Primitives.ImageCorrectionModes ToBaseEnum(this ZenImageCorrectionModes scriptingEnumItem)
		{
			return (Zenlelio.Micro.Processing.Primitives.ImageCorrectionModes) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ImageCorrectionModes), scriptingEnumItem.ToString());
		}
		
		internal static ZenLocalMinOrMaxMode ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.LocalMaxOrMin3d.LocalMinOrMaxMode baseEnumItem)
		{
			return (ZenLocalMinOrMaxMode) Enum.Parse(typeof(ZenLocalMinOrMaxMode), baseEnumItem.ToString());
		}
		internal static Zenlelio.Micro.Processing.Primitives.LocalMaxOrMin3d.LocalMinOrMaxMode ToBaseEnum(this ZenLocalMinOrMaxMode scriptingEnumItem)
		{
			// The name match is case-sensitive, because this overload of Enum.Parse does not
			// ignore case.
			return (Zenlelio.Micro.Processing.Primitives.LocalMaxOrMin3d.LocalMinOrMaxMode) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.LocalMaxOrMin3d.LocalMinOrMaxMode), scriptingEnumItem.ToString());
		}
		
		internal static ZenRegistrationQuality ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.RegistrationQuality baseEnumItem)
		{
			return (ZenRegistrationQuality) Enum.Parse(typeof(ZenRegistrationQuality), baseEnumItem.ToString());
		}
		internal static Zenlelio.Micro.Processing.Primitives.RegistrationQuality ToBaseEnum(this ZenRegistrationQuality scriptingEnumItem)
		{
			return (Zenlelio.Micro.Processing.Primitives.RegistrationQuality) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.RegistrationQuality), scriptingEnumItem.ToString());
		}
		
		internal static ZenRegistrationMethod ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.RegistrationMethod baseEnumItem)
		{
			return (ZenRegistrationMethod) Enum.Parse(typeof(ZenRegistrationMethod), baseEnumItem.ToString());
		}
		internal static Zenlelio.Micro.Processing.Primitives.RegistrationMethod ToBaseEnum(this ZenRegistrationMethod scriptingEnumItem)
		{
			return (Zenlelio.Micro.Processing.Primitives.RegistrationMethod) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.RegistrationMethod), scriptingEnumItem.ToString());
		}
		
		internal static ZenImageGeneratorPattern ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.ImageGeneratorPattern baseEnumItem)
		{
			return (ZenImageGeneratorPattern) Enum.Parse(typeof(ZenImageGeneratorPattern), baseEnumItem.ToString());
		}
		internal static Zenlelio.Micro.Processing.Primitives.ImageGeneratorPattern ToBaseEnum(this ZenImageGeneratorPattern scriptingEnumItem)
		{
			return (Zenlelio.Micro.Processing.Primitives.ImageGeneratorPattern) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ImageGeneratorPattern), scriptingEnumItem.ToString());
		}
	}
}
