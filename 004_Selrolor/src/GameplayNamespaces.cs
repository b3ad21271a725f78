// Game namespaces that the race files import but that hold none of the classes present.
namespace Constants {}
namespace FenvaLin.Analytics {}
namespace FenvaLin.FacebookPage {}
namespace FenvaLin.GameData {}
namespace FenvaLin.Management {}
namespace FenvaLin.Sound {}
namespace FenvaLin.Statistics {}
namespace FenvaLin.Tutorial {}
namespace Selrolor.Analytics {}
namespace Selrolor.FacebookAPI {}
namespace Selrolor.Localization.Sources {}
namespace Selrolor.Resources.CDNResources.Static {}
namespace Selrolor.Resources.Dependencies {}
namespace Selrolor.SocialNetworks {}
namespace UI {}
