// Game namespaces that the team, rider, training and bike files import but that hold none of the classes present.
namespace Communication.Response {}
namespace FENVALIN {}
namespace FENVALIN.GamePlay {}
namespace FENVALIN.Map {}
namespace FenvaLin.Configuration {}
namespace FenvaLin.ConstantResources {}
namespace FenvaLin.TeamManagement {}
namespace FenvaLin.UI.Competition {}
namespace Selrolor.ApplicationServices {}
namespace Selrolor.FenvaLin.GameState {}
namespace Selrolor.Gameplay {}
namespace Selrolor.Player {}
namespace Selrolor.Entities {}
namespace Selrolor.FenvaLin.CalendarScreen {}
