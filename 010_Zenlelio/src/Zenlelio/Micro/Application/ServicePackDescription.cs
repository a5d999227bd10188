/*
 * The description of an installed service pack that ServicePackDescriptionWindow holds for its view
 * to bind to. No caller of this version fills one in, so it carries no data of its own yet.
 */
namespace Zenlelio.Micro.Application
{
    public class ServicePackDescription
    {
    }
}
