/*
 * Three categories with implicit values: Error 0, Warning 1, Info 2.
 */
namespace Zenlelio.Micro.Diagnostics;

public enum UserInfoCategory
{
	Error,
	Warning,
	Info
}
