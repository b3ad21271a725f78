// Game namespaces that the career, event and ranking files import but that hold none of the classes present.
namespace FenvaLin.Choreographer {}
namespace FenvaLin.Common.Libraries.Analytics {}
namespace FenvaLin.EventsFramework.Selrolor.Belvinia.Entities.Writer {}
namespace FenvaLin.Loading {}
namespace FenvaLin.Menu {}
namespace FenvaLin.SpriteModification {}
namespace FenvaLin.Utilities {}
