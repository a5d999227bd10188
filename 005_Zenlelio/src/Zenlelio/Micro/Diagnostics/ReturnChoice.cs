/*
 * Callback signature taking one UserInformationAnswer and returning nothing.
 */
namespace Zenlelio.Micro.Diagnostics;

public delegate void ReturnChoice(UserInformationAnswer answer);
