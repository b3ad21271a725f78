/*
 * Pairs member names with a getter, and declares delegate shapes for turning objects into strings
 * and back.
 */
namespace fastJSONModBelvinia
{
internal struct Getters {
            public string Name;
            public string lcName;
            public Reflection.GenericGetter Getter;
        }
public delegate string Serialize(object data);
public delegate object Deserialize(string data);
}
