using System.Collections.Generic;

namespace Telrevex.Mapping
{
    /// <summary>
    /// The operating systems of the mapping interface, looked up by the eGather operating system.
    /// </summary>
    public class OSMappingList
    {
        private List<OSMapping> mappings = new List<OSMapping>();

        public void Add(OSMapping mapping)
        {
            mappings.Add(mapping);
        }

        public OSMapping this[OSeGatherer os]
        {
            get
            {
                foreach (OSMapping mapping in mappings)
                {
                    if (mapping.Covers(os.OSTvtia))
                    {
                        return mapping;
                    }
                }
                throw new KeyNotFoundException("No operating system mapping for " + os.OSTvtia);
            }
        }
    }
}
