// Game namespaces that the shop and reward files import but that hold none of the classes present.
namespace UIManager {}
namespace Selrolor.ComponentModel {}
namespace Assets.Scripts.Managers.GameEvents {}
namespace FenvaLin.Progression.Timer {}
namespace Selrolor.Progression.Timer {}
namespace Selrolor.Authentication.Data {}
namespace FenvaLin.Leagues {}
namespace FenvaLin.Galleries {}
namespace FenvaLin.Utils {}
namespace Selrolor.Dialog.Common {}
namespace FenvaLin.TimeManagement {}
namespace FenvaLin.VisualEffects {}
namespace FenvaLin.Core.Logging {}
