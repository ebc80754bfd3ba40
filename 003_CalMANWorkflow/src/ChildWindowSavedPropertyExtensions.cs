using System.Collections.Generic;
using System.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Finds and adds the name/value nodes of a saved panel or workflow element.
    /// </summary>
    public static class ChildWindowSavedPropertyExtensions
    {
        /// <summary>
        /// The first node with the given name, or null.
        /// </summary>
        public static ChildWindowSavedProperty FindNode(this List<ChildWindowSavedProperty> properties, string name)
        {
            if (properties == null)
            {
                return null;
            }
            return properties.FirstOrDefault(node => node != null && node.Name == name);
        }

        public static bool TryFindNode(this List<ChildWindowSavedProperty> properties, string name, out ChildWindowSavedProperty node)
        {
            node = FindNode(properties, name);
            return node != null;
        }

        public static ChildWindowSavedProperty AddNode(this List<ChildWindowSavedProperty> properties, string name, string value)
        {
            ChildWindowSavedProperty node = new ChildWindowSavedProperty(name, value);
            properties.Add(node);
            return node;
        }
    }
}
