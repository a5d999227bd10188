/*
 * Stores a graphic element's render settings and name as the configured default for its category,
 * updating the first existing default of that category or adding a new one.
 */
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    public static class GraphicElementExtensions
    {
        public static void SetAsDefault(this GraphicElement graphicElement)
        {
            bool found = false;
            // Because of the break, only the first element with a matching Category is updated.
            foreach (GraphicElement element in ConfigurationManager.Instance.DefaultGraphics.Graphics)
            {
                if (element.Category == graphicElement.Category)
                {
                    element.CopyRenderPropertiesFrom(graphicElement);
                    element.Name = graphicElement.Name;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                // Adds a separate instance filled from graphicElement rather than graphicElement
                // itself; if CreateInstance returns null, no default is stored.
                GraphicElement newElement = graphicElement.CreateInstance();
                if (newElement != null)
                {
                    newElement.CopyRenderPropertiesFrom(graphicElement);
                    newElement.Name = graphicElement.Name;
                    ConfigurationManager.Instance.DefaultGraphics.Graphics.Add(newElement);
                }
            }
        }
    }
}
