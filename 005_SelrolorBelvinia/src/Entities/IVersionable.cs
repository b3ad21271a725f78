/*
 * Gives a type an unsigned version number that callers can read and write.
 */
namespace Selrolor.Belvinia.Entities {
    public interface IVersionable {
        uint Version {get; set;}
    }
}
