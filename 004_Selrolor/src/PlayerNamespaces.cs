// Game namespaces that the player data, static data and training classes import but that hold none of the classes present.
namespace ActiveCyclistStates {}
namespace FenvaLin.ActiveCyclistStates {}
namespace FenvaLin.Cycling {}
namespace FenvaLin.ServerItems {}
namespace FenvaLin.Social {}
namespace FenvaLin.Training {}
namespace Selrolor.ComponentModel {}
namespace Selrolor.Extensions {}
namespace Selrolor.FenvaLin.Inventory {}
namespace Selrolor.StageBuilder {}
