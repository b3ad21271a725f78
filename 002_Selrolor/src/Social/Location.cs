/*
 * Serializable id and name pair. ToString returns only the name, so a Location prints as its name.
 */
using System;

namespace Selrolor.Social
{
    [Serializable]
    public class Location
    {
        public string id = string.Empty;
        public string name = string.Empty;

        public Location(string _id, string _name)
        {
            id = _id;
            name = _name;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
