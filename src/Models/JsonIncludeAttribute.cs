/*
 * Marks a property or field with a name; the metadata and state classes tag their properties with
 * it.
 */
using System;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class JsonIncludeAttribute : Attribute
    {
        public string PropertyName { get; set; }

        public JsonIncludeAttribute(string name)
        {
            PropertyName = name;
        }
    }
}
