// Namespaces the clan files import and never use.
namespace FenvaLin.Game.Events {}
