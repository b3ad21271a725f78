// Game namespaces that the shop and reward files import but that hold none of the classes present.
namespace UIManager {}
namespace Selrolor.ComponentModel {}
