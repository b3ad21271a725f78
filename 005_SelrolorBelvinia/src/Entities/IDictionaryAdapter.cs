/*
 * Turns string-keyed records into entities, reporting any problem through the out error string.
 */
using System.Collections.Generic;

namespace Selrolor.Belvinia.Entities {
    public interface IDictionaryAdapter {
        IEnumerable<Entity> Adapt(IEnumerable<IDictionary<string, object>> records,
            out string error);
    }
}
