// Game namespaces that the shop files import but that hold none of the classes present.
namespace UIManager {}
