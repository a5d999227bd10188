/*
 * Option scopes: All, Application, Workgroup and User.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro
{
    public enum OptionCategory
    {
        All,
        Application,
        Workgroup,
        User,
    }
}
