/*
 * Generic contract that builds one instance of an Entity subtype from a string-keyed dictionary.
 */
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;

namespace Selrolor.Belvinia.EntityFactories {
    public interface IEntityFactory<T> where T : Entity {
        T FromDictionary(IDictionary<string, object> dict);
    }
}
